/*
 * Models an armour item whose Absorption reduces incoming damage and wears Durability down one
 * point per hit until the piece breaks. Absorption takes a floor value from the armour class and a
 * scaled damage from the class and weapon penetration, then blends between the two by Defense. The
 * static GetDefense and GetDurability helpers derive stats from a class name and a level, and both
 * reach their maximum at level 50.
 */
using UnityEngine;
public class Armour : Item {
	public enum ArmourClass{Light, Medium, Heavy};
	public enum ArmourType{Head, Body, Legs, FullSuit};
	public ArmourClass Class = ArmourClass.Heavy;
	public ArmourType Type = ArmourType.Body;
	const float MAX_ABSORTION_FACTOR = 50f;
	public int Durability;
	public int Defense;
	public int Mod_Constitution;
	public int Mod_Speed;
	public int Mod_Reload;
	public int Mod_Dexterity;

	public bool m_useDefaultHair;
	public bool m_noBeard;

	public Sprite sprite;
	bool Broken;

	void Start() {
		sprite = gameObject.GetComponent<Sprite>();
	}

	/// <summary>
	/// Example: Damage 40, Heavy class, High penetration and Defense 50 give min 0.35 and dmg
	/// 40*0.75=30; Lerp(0.35,30,0.5)=15.175, and 40-15.175 floors to 24. Mathf.Lerp clamps its t,
	/// so a Defense above 100 acts as 100, and at Defense 0 only min is subtracted.
	/// </summary>
	public int Absorption(int Damage,Weapon.WeaponPenetracion penetration){
		if(!Broken){
			// Durability is spent before the reduction. The hit that finds Durability at 0 is
			// still reduced; only the hits after it return Damage unchanged.
			DealDurability();
			float dmg = Damage;
			float min = .1f;
			switch(Class){
			case Armour.ArmourClass.Heavy:
				min = .35f;
				break;
			case Armour.ArmourClass.Medium:
				min = .2f;
				break;
			case Armour.ArmourClass.Light:
				min = .1f;
				break;
			default:
				break;
			}
			switch(penetration){
			case Weapon.WeaponPenetracion.High:
				switch(Class){
					case Armour.ArmourClass.Heavy:
						dmg *= .75f;
						break;
					case Armour.ArmourClass.Medium:
						dmg *= .5f;
						break;
					case Armour.ArmourClass.Light:
						dmg *= .1f;
						break;
					default:
						break;
				}
				break;
			case Weapon.WeaponPenetracion.Medium:
				switch(Class){
				case Armour.ArmourClass.Heavy:
					dmg *= .75f;
					break;
				case Armour.ArmourClass.Medium:
					dmg *= .2f;
					break;
				case Armour.ArmourClass.Light:
					dmg *= .1f;
					break;
				default:
					break;
				}
				break;
			case Weapon.WeaponPenetracion.Low:
				switch(Class){
				case Armour.ArmourClass.Heavy:
					dmg *= .9f;
					break;
				case Armour.ArmourClass.Medium:
					dmg *= .5f;
					break;
				case Armour.ArmourClass.Light:
					dmg *= .2f;
					break;
				default:
					break;
				}
				break;
			}
			return Mathf.FloorToInt(Damage - Mathf.Lerp(min,dmg,(float)Defense/100));
		}
		return Damage;
	}

    /// <summary>
    /// Level is divided by 50 and clamped by Lerp. For example, level 25 Light with max 100 gives
    /// ceil(52.5)=53. An unknown class name returns 0.
    /// </summary>
    public static int GetDefense(string armour_class, int level, int max = 100){
		switch(armour_class){
		case "Light":
			return Mathf.CeilToInt(Mathf.Lerp(5,max,(float)level/MAX_ABSORTION_FACTOR));
		case "Medium":
			return Mathf.CeilToInt(Mathf.Lerp(8,max,(float)level/MAX_ABSORTION_FACTOR));
		case "Heavy":
			return Mathf.CeilToInt(Mathf.Lerp(10,max,(float)level/MAX_ABSORTION_FACTOR));
		}
		return 0;
	}

	public static int GetDurability(string armour_class, int level){
		switch(armour_class){
		case "Light":
			return Mathf.CeilToInt(Mathf.Lerp(20,100,(float)level/MAX_ABSORTION_FACTOR));
		case "Medium":
			return Mathf.CeilToInt(Mathf.Lerp(30,100,(float)level/MAX_ABSORTION_FACTOR));
		case "Heavy":
			return Mathf.CeilToInt(Mathf.Lerp(MAX_ABSORTION_FACTOR,100,(float)level/MAX_ABSORTION_FACTOR));
		}
		return 0;
	}
	
	void DealDurability(){
		if(Durability == 0){
			Broken = true;
		}else{
			Durability --;
		}
	}
}
