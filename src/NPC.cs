/*
 * Defines two NonPlayer characters. The first rolls weapon, secondary and armour items around its
 * level and plays a death or headshot clip. The second is a stationary target that loops its idle
 * clip and maps hit texture coordinates to body, head or arm areas. For the target, DealDamage
 * takes its value from GetDamageArea and picks an impact or ricochet sound by whether that value
 * is positive.
 */
using UnityEngine;

public class RickVonHunter : NonPlayer {

    public override void CharacterEquipmentGenerator(bool isRandom = true, bool isThird = true, float power_multiply = 1){
		string path = "ProjectAssets/Textures/Characters/PNJs/Rick Von Hunter/";

		// Integer Random.Range excludes its upper bound, so this roll is always 2. The later rolls
		// give 74–76, 26–33 and 20–24.
		int itemRoller = Random.Range(2,3);
		ItemSelector.GetItem(itemRoller,Mathf.Clamp(Random.Range(Level+2,Level-2),1,50),CurrentWeapon).GetComponent<Weapon>();
		ItemSelector.GetItem(Random.Range(74,77),1,CurrentSecondary);
		CurrentWeapon.SetUpWeapon(power_multiply);
		itemRoller=Random.Range(26,34);
		ItemSelector.GetItem(itemRoller,Mathf.Clamp(Random.Range(Level+2,Level-2),1,50),CurrentBodyArmour).GetComponent<Armour>();
		itemRoller=Random.Range(20,25);
		ItemSelector.GetItem(itemRoller,Mathf.Clamp(Random.Range(Level+2,Level-2),1,50),CurrentLegsArmour).GetComponent<Armour>();
		BodySkin.SetUp();
		LegsSkin.SetUp();
	}

	public override void AnimDeath(bool headshot = false){
		Debug.Log(Name + " is dead");
		
		Transform deathPoint = transform.FindChild("DeathPoint");
		if(headshot){
			BodySkin.Play("Headshot");
			LegsSkin.Play("Headshot");
		}else{
			BodySkin.Play("Death");
			LegsSkin.Play("Death");
		}
	}
}


public class ScareCrow : NonPlayer {

    /// <summary>
    /// Restarts the idle clip whenever no clip is playing, so an impact clip returns to idle once
    /// it ends.
    /// </summary>
    void Update() {
		if (!BodySkin.IsPlaying()){
			BodySkin.Play("Idle");
		}
	}
	
	public override int GetDamageArea(Vector2 texCoor,int damage,Weapon.WeaponPenetracion penetration) {
		
		Vector2 headArea = new Vector2(.5f,.8f);
		Vector2 bodyArea = new Vector2(.5f,.55f);
		Vector2 rightArmArea = new Vector2(.29f,.67f);
		
		
		
		// Areas are tested in the order body, head, arm, and a point inside two circles counts for
		// the first one that matches. For example, (0.5,0.72) is 0.17 from the body centre and
		// counts as a body hit, even though it is also within 0.101 of the head. A point in no
		// area leaves result at 0.
		float result =0;
		if (Vector2.Distance(texCoor, bodyArea) < .191f)
		{
			result = Mathf.Clamp(damage,1,Health);
			BodySkin.Play("BodyImpact");
		}
		else if (Vector2.Distance(texCoor, headArea) < .101f)
		{
			// Head hits double the damage. The clamp means a 30 hit on a 50-health target deals
			// 50, and any hit deals at least 1.
			result = Mathf.Clamp(damage * 2,1,Health);
			Headshoted = true;
			if(gameObject.GetComponent<OnlinePlayer>() || ! gameObject.GetComponent<Player>()){
				DuelManager.GetDuelManager().m_battlecontroller.SetVisibleHeadshot();
				AudioManager.SetAudioPlay(Camera.mainCamera.gameObject,Resources.Load("Audio/Dialogues/Events/Headshot") as AudioClip,1,false,1,false);
			}
			UnityEngine.Object[] sounds = Resources.LoadAll("Audio/SFX/Battle FX/Impacts/NonPlayer/Headshot");
			AudioManager.SetAudioPlay(this.gameObject,sounds[UnityEngine.Random.Range(0,sounds.Length-1)] as AudioClip,1,false,1,true);
			
			BodySkin.Play("Headshot");
		}
		else if (Vector2.Distance(texCoor, rightArmArea) < .131f)
		{
			result = Mathf.Clamp(damage,1,Health);
			BodySkin.Play("RightImpact");
		}
		
		
		HCBattleTutorial.LaunchControllerUpdate(result);
		
		return Mathf.CeilToInt(result);
	}
	
	public override int DealDamage(int damage,Vector2 texCoor,Weapon.WeaponPenetracion penetration) {
		
		damage = GetDamageArea(texCoor,damage,penetration);
		if (damage>0){
			AudioManager.SetAudioPlay(this.gameObject,Resources.Load("Audio/SFX/Battle FX/Impacts/Neutral/WickedMan") as AudioClip,1,false,1,true);
			ParticleTextManager.SetText(this.transform,damage.ToString(),1,true);			
		}else{
			UnityEngine.Object[] sounds = Resources.LoadAll("Audio/SFX/Battle FX/Ricochet");
			AudioManager.SetAudioPlay(this.gameObject,sounds[UnityEngine.Random.Range(0,sounds.Length-1)] as AudioClip,1,false,1,true);
		}
		return damage;
		
	}

	public override void CharacterEquipmentGenerator(bool isRandom=true, bool isThird=true, float power_multiply = 1) {
		BodySkin.SetUp();
        CharacterStatsGenerator(5,false);
	}
}
