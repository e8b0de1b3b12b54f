/*
 * Base component for every fighter: it holds the stats, equipped items and status flags that other
 * scripts read and set. A hit enters through DealDamage, which asks GetDamageArea to turn a
 * texture coordinate on the sprite into a body region. That call applies armour absorption, plays
 * sounds, updates stats and may start the Incapacitation coroutine; DealDamage then lowers
 * CurrentHealth and tells the DuelManager about a death. CharacterStatsGenerator sets Level and
 * the stats from the class, and CharacterEquipmentGenerator reads Level and CurrentFaction to pick
 * item IDs through ItemSelector, so stats should be generated first. SetTexture copies item
 * textures onto named child renderers, and ResetCharacter clears the battle flags between fights.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Derived behaviours are told apart at runtime by GetComponent checks for Player, NonPlayer and
/// OnlinePlayer on the same GameObject, so the hit and sound logic below branches on whichever of
/// those is attached.
/// </summary>
public class Character : Photon.MonoBehaviour 
{
	#region Enums
	/// <summary>
	/// CharacterStatsGenerator switches on these values. A value with no case there leaves the old
	/// stats in place, yet the Constitution bonus is still added to the old Health.
	/// </summary>
	public enum Class { Rogue, Explorer, Gunner, Burly };			
	public enum HairColor {Blonde, Brown, Black, Grey, Ginger};
	/// <summary>
	/// None has no case in Incapacitation, so passing it starts a coroutine that ends at once
	/// without changing anything.
	/// </summary>
	public enum IncapacitationType { Blind, Stunned, Disarmed, None };
	#endregion
	#region Parameters
	public string Name;
	public int Level;
	public int Experience;
	/// <summary>
	/// Maximum health. GetDamageArea caps a single hit at this value, and CharacterStatsGenerator
	/// fills CurrentHealth from it.
	/// </summary>
	public int Health;
	public int Constitution;
    public int Speed;
    public int Reload;
    public int Aim;
    public int Luck;
    public int Precision;
    /// <summary>
    /// Lowered by DealDamage and not clamped here, so it can go below zero.
    /// </summary>
    public int CurrentHealth;
	public Territory CurrentTerritory;
	public int Money;
	public Faction CurrentFaction;								//The faction of the character
	public Weapon CurrentWeapon;								//The weapon of the character
	public Armour CurrentBodyArmour;//The current armour of the character
    public Armour CurrentLegsArmour;
    public Armour CurrentHelmet;
	public Secondary CurrentSecondary;							//The second weapon of the character
	public Support CurrentSupport;
	public Accessory CurrentFace;
	public Accessory CurrentHair;
	public Accessory CurrentFacialhair;
	public Accessory CurrentSkin;
	public Accessory CurrentTatoo;

    public bool CanMove = true;									//Flag to know if the character can move
    public bool CanShoot = true;								//Flag to know if the character can shoot
	/// <summary>
	/// When set, a lethal hit still plays the death sound, but IsDie stays false and the
	/// DuelManager is not notified.
	/// </summary>
	public bool m_inmortal;
    
    [Header("INCAPACITATION")]
    public bool m_isBlind;
    public bool m_isStunned;
    public bool m_isDisarmed;
    /// <summary>
    /// Arm hits on a boss play a laugh instead of disarming, and CharacterEquipmentGenerator gives
    /// bosses an extra secondary item.
    /// </summary>
    public bool m_imABoss;
    public bool OnRazor;
    public bool IsThird = true;									//Flag to know if the character is in third person
    public bool Active;
    public bool IsDie;
    public bool IsPointed;

    /// <summary>
    /// Set by a head hit and cleared by DealDamage on any hit that does not kill, so it stays true
    /// only after the killing blow.
    /// </summary>
    public bool Headshoted = false;                            //Flag to know if the player has been headshoted
    /// <summary>
    /// Gates the headshot popup for targets without a Player component and gates the headshot stat
    /// counters.
    /// </summary>
    public bool IsHeadshoted = true;
    
    [Header("STATUS")]
    public bool reloading;
    public bool shooting;
    public bool aiming;
    public bool throwing;
    #region Visual Representation
    public Class currentClass;									//The class of the character    
	public Sprite BodySkin;										//The body skin of the character
	public Sprite LegsSkin;										//The legs skin of the character
	public HairColor colorState = HairColor.Black;				//The color state of the character (usually depending on hair color)
	public HairColor currentHairColor = HairColor.Black;		//The current color (hair) of the character
	#endregion
	#endregion
	#region Unity Callbacks
	public virtual void Start () {}
    #endregion
    #region Public Methods
	/// <summary>
	/// Clears the status and battle flags and starts removing leftover particle planes. Stats,
	/// health and equipment are left as they are.
	/// </summary>
	public virtual void ResetCharacter()
	{
        StartCoroutine(DestroyParticlePlanes());
		this.m_isBlind = false;
		this.m_isStunned = false;
		this.m_isDisarmed = false;
		this.m_imABoss = false;
		this.OnRazor = false;
		this.CanMove = true;
		this.CanShoot = true;
		this.Active = false;
		this.IsDie = false;
		this.IsPointed = false;
		this.IsThird = true;
		this.Headshoted = false;
		this.IsHeadshoted = true;
		this.reloading = false;
		this.shooting = false;
		this.aiming = false;
		this.throwing = false;
	}
	public virtual void SetActive(bool _value)
	{
		if(this.Active !=_value)
		{
			this.Active = _value;
		}
	}

    /// <summary>
    /// Maps a hit point in sprite texture space to a region by distance to fixed centres. It
    /// returns the damage after region scaling and armour, clamped to 1..Health and rounded up, or
    /// 0 when no region matches.
    /// </summary>
    public virtual int GetDamageArea(Vector2 texCoor, int damage, Weapon.WeaponPenetracion penetration)
    {
        Vector2 headCoords = new Vector2(0.46f, 0.77f);
        Vector2 bodyCoords = new Vector2(0.5f, 0.61f);
        Vector2 armsCoords = new Vector2(0.35f, 0.68f);
        Vector2 armsCoords2 = new Vector2(0.65f, 0.6f);
        Vector2 legsCoords = new Vector2(0.5f, 0.35f);
        float _damage = 0;

        // The checks run in order and the first match wins. The body and head circles overlap
        // slightly (centres 0.165 apart, radii 0.111 + 0.061), so a point in both counts as a body
        // hit.
        if (Vector2.Distance(texCoor, bodyCoords) <= 0.111f)
        {
            // For example, 40 damage fully soaked by armour still deals 1, and 5000 damage on a
            // character with Health 900 deals 900.
            _damage = Mathf.Clamp(this.CurrentBodyArmour ? this.CurrentBodyArmour.Absorption(damage, penetration) : damage, 1, this.Health);
        }
        else if(Vector2.Distance(texCoor, headCoords) < 0.061f)
        {
            // Head hits double the damage before the helmet: 30 becomes 60, then absorption and
            // the clamp apply.
            _damage = Mathf.Clamp(this.CurrentHelmet ? this.CurrentHelmet.Absorption(damage * 2, penetration) : damage * 2, 1, this.Health);
            this.Headshoted = true;
            // The popup and announcer line appear for online players, and for targets without a
            // Player component when IsHeadshoted is set.
            if (this.gameObject.GetComponent<OnlinePlayer>() || (!this.gameObject.GetComponent<Player>() && this.IsHeadshoted))
            {
                DuelManager.GetDuelManager().m_battlecontroller.SetVisibleHeadshot();
                AudioManager.SetAudioPlay(Camera.mainCamera.gameObject, Resources.Load("Audio/Dialogues/Events/Headshot") as AudioClip, 1.0f, false, 1.0f, false, false);
                // Stat entry 16 counts only offline, and only while the local player is aiming.
                if (Player.GetPlayer(false).aiming && OnlineManager.GetOnlineDuelManager() == null)
                {
                    Settings.StatList[16].Value++;
                }
            }
            // The clips are loaded from Resources on every head hit and one is picked at random;
            // the int Random.Range excludes its upper bound, so every index is valid.
            Object[] headshotSounds = Resources.LoadAll("Audio/SFX/Battle FX/Impacts/NonPlayer/Headshot");
            AudioManager.SetAudioPlay(this.gameObject, headshotSounds[Random.Range(0, headshotSounds.Length)] as AudioClip, 1.0f, false, 1.0f, true, false);
            // Online hits on someone other than the local player go to the online stat list, offline
            // hits to the offline list. Hits on the local player are not counted.
            if (Settings.StatList.Count > 0 && this.IsHeadshoted)
            {
                // Online hits on someone other than the local player go to the online stat list,
                // offline hits to the offline list. Hits on the local player are not counted.
                if (OnlineManager.GetOnlineDuelManager() && this != Player.GetPlayer(false))
                {
                    Settings.StatOnlineList[4].Value++;
                }
                else if (this != Player.GetPlayer(false))
                {
                    Settings.StatList[2].Value++;
                }
            }
        }
        else if (Vector2.Distance(texCoor, armsCoords) < 0.111f)
        {
            // The 0.8 factor applies only to the value handed to the armour: 50 damage sends 40 to
            // Absorption, while without body armour the full 50 is used.
            _damage = Mathf.Clamp(this.CurrentBodyArmour ? this.CurrentBodyArmour.Absorption(Mathf.FloorToInt(damage * 0.8f), penetration) : damage, 1, this.Health);
            // Targets that are not the local Player, or that are online players, react to arm
            // hits: a boss plays a laugh, anyone else is disarmed for 4 seconds.
            if (!this.GetComponent<Player>() || this.GetComponent<OnlinePlayer>())
            {
                if (this.m_imABoss)
                {
                    Object[] hintsounds = Resources.LoadAll("Audio/Dialogues/Hints/" + (this.Name == "Rick Von Hunter" ? "RickVonHunter/Laugh" : "Minion/Laugh"));
                    AudioManager.SetAudioPlay(this.gameObject, hintsounds[Random.Range(0, hintsounds.Length)] as AudioClip, 1.0f, false, 1.0f, false, false);
                }
                else
                {
                    StartCoroutine(Incapacitation(4, IncapacitationType.Disarmed));
                }
            }
        }
        else if (Vector2.Distance(texCoor, armsCoords2) < 0.101f)
        {
            // The second arm circle has a smaller radius (0.101), scales damage like the first,
            // and never disarms.
            _damage = Mathf.Clamp(this.CurrentBodyArmour ? this.CurrentBodyArmour.Absorption(Mathf.FloorToInt(damage * 0.8f), penetration) : damage, 1, this.Health);
        }
        else if(Vector2.Distance(texCoor, legsCoords) < 0.171f)
        {
            // Leg hits use the leg armour with the same 0.8 reduction and the largest radius,
            // 0.171.
            _damage = Mathf.Clamp(this.CurrentLegsArmour ? this.CurrentLegsArmour.Absorption(Mathf.FloorToInt(damage * 0.8f), penetration) : damage, 1, this.Health);
        }
        // A miss on every region leaves 0, which DealDamage treats as a ricochet.
        return Mathf.CeilToInt(_damage);
    }

    /// <summary>
    /// Applies one hit and returns the damage actually taken. Callers get 0 for a ricochet and the
    /// clamped regional value otherwise.
    /// </summary>
    public virtual int DealDamage(int damage, Vector2 texCoor, Weapon.WeaponPenetracion penetration)
	{
        damage = GetDamageArea(texCoor, damage, penetration);
        // A positive value plays an impact. Zero plays a ricochet and leaves CurrentHealth
        // unchanged, because 0 is subtracted.
        if (damage > 0)
        {
            Object[] damageArray = Resources.LoadAll("Audio/SFX/Battle FX/Impacts/Both");
            AudioManager.SetAudioPlay(this.gameObject, damageArray[Random.Range(0, damageArray.Length)] as AudioClip, 1.0f, false, 1.0f, true, false);
            // A result of exactly 1 is the clamp floor, meaning armour soaked the hit, so
            // NonPlayer and OnlinePlayer targets laugh it off.
            if (damage == 1 && (this.GetComponent<NonPlayer>() || this.GetComponent<OnlinePlayer>()))
            {
                Object[] hintsounds = Resources.LoadAll("Audio/Dialogues/Hints/" + (this.Name == "Rick Von Hunter" ? "RickVonHunter/Laugh" : "Minion/Laugh"));
                AudioManager.SetAudioPlay(this.gameObject, hintsounds[Random.Range(0, hintsounds.Length)] as AudioClip, 1.0f, false, 1.0f, false, false);
            }
        }
        else
        {
            Object[] ricochetSounds = Resources.LoadAll("Audio/SFX/Battle FX/Ricochet");
            AudioManager.SetAudioPlay(this.gameObject, ricochetSounds[Random.Range(0, ricochetSounds.Length)] as AudioClip, 1.0f, false, 1.0f, true, false);
        }
        this.CurrentHealth -= damage;
        // The IsDie guard keeps later hits on a dead character from replaying the death sound or
        // notifying the DuelManager again. An immortal character never sets IsDie, so each hit at
        // or below zero replays the sound.
        if (this.CurrentHealth <= 0 && !this.IsDie)
        {
            Object[] deathtSounds = Resources.LoadAll("Audio/SFX/Battle FX/Impacts/NonPlayer/Death");
            AudioManager.SetAudioPlay(this.gameObject, deathtSounds[Random.Range(0, deathtSounds.Length)] as AudioClip, 1.0f, false, 1.0f, true, false);
            if (!this.m_inmortal)
            {
                this.IsDie = true;

                if (DuelManager.GetDuelManager() != null)
                {
                    DuelManager _duelManager = DuelManager.GetDuelManager();
                    _duelManager.UpdateStatus(this);
                }
            }
        }
        else
        {
            // This also runs for hits on an already dead character, so Headshoted ends true only
            // when this hit was the one that brought health to zero.
            this.Headshoted = false;
        }
        return damage;
	}
	/// <summary>
	/// Coroutine that applies one incapacitation, waits for the given time, then undoes it. If the
	/// same type is already active, incapable stays false and the coroutine ends without extending
	/// the running effect.
	/// </summary>
	public virtual IEnumerator Incapacitation(float time, IncapacitationType _type)
	{
		bool incapable = false;
		// The values are captured before blindness overwrites them so they can be restored
		// afterwards; with no weapon the saved accuracy is 1.
		int temp_precision = this.Precision;
        int temp_accuracy = this.CurrentWeapon ? this.CurrentWeapon.Accuracy : 1;

		switch(_type)
		{
		case IncapacitationType.Blind:
			if(!this.m_isBlind)
			{
				this.m_isBlind = true;
				incapable = true;
                // Shows the status icon over the character for the same duration the effect lasts.
                ParticleTextManager.SetText(this.transform, string.Empty, time, false, Resources.Load("ProjectAssets/textures/GUI/HUD/Battle/Popup/Gafas") as Texture2D, true, _type);
				// Blindness forces both Precision and the weapon's Accuracy down to 1.
				this.Precision = 1;
				if(this.CurrentWeapon)
				{
					this.CurrentWeapon.Accuracy = 1;
				}
			}
			break;
		case IncapacitationType.Disarmed:
			if(!this.m_isDisarmed)
			{
				this.m_isDisarmed = true;
				incapable = true;
                ParticleTextManager.SetText(this.transform, string.Empty, time, false, Resources.Load("ProjectAssets/textures/GUI/HUD/Battle/Popup/No_weapons") as Texture2D, true, _type);
				this.CanShoot = false;
			}
			break;
		case IncapacitationType.Stunned:
			if(!this.m_isStunned)
			{
				this.m_isStunned = true;
				incapable = true;
                ParticleTextManager.SetText(this.transform, string.Empty, time, false, Resources.Load("ProjectAssets/textures/GUI/HUD/Battle/Popup/Patetes") as Texture2D, true, _type);
				this.CanMove = false;
				this.CanShoot = false;
			}
			break;
		}
		 if(incapable)
		{
			float t = 0;
			// Runs until the summed Time.deltaTime values reach time, and each step waits at least
			// one frame. For example, the 4-second disarm on an arm hit runs about 240 steps at 60
			// fps.
			while(t<time)
			{
				t += Time.deltaTime;
				
				yield return new WaitForSeconds(Time.deltaTime);
			}
			
			// Undoes only what this type set: blindness restores the saved Precision and Accuracy,
			// disarm re-enables shooting, and stun re-enables both moving and shooting.
			switch(_type)
			{
			case IncapacitationType.Blind:
				this.m_isBlind = false;
				this.Precision = temp_precision;
				if(this.CurrentWeapon)
				{
					this.CurrentWeapon.Accuracy = temp_accuracy;
				}
				break;
			case IncapacitationType.Disarmed:
				this.m_isDisarmed = false;
				this.CanShoot = true;
				break;
			case IncapacitationType.Stunned:
				this.m_isStunned = false;
				this.CanMove = true;
				this.CanShoot = true;
				break;
			}
		}
	}
    #endregion
    #region Static Methods
    /// <summary>
    /// Builds a random "First Last" name from two space-separated word lists and draws again until
    /// the result is no longer than nameLength.
    /// </summary>
    public static string CharacterNameGenerator()
	{
		int nameLength = 9;
	
		TextAsset names = Resources.Load ("ProjectAssets/Misc/Names/names") as TextAsset;
		TextAsset last = Resources.Load ("ProjectAssets/Misc/Names/last") as TextAsset;
		
		var firstNames = new List<string>();
		// Entries are split on spaces only, so words separated by a newline stay joined in one
		// entry.
		foreach(string line in names.text.Split(new char[]{ ' '}, System.StringSplitOptions.RemoveEmptyEntries))  // split on spaces
		{
			if(line!=" ")
			{
				firstNames.Add (line);
			}
		}
		
		var lastNames = new List<string>();
		foreach(string line in last.text.Split(new char[]{ ' '}, System.StringSplitOptions.RemoveEmptyEntries))  // split on spaces
		{
			if(line!=" ")
			{
				lastNames.Add (line);
			}
		}

		// The int Random.Range excludes its upper bound, so every list entry can be picked.
		string characterName = firstNames[Random.Range (0, firstNames.Count)] + " " + lastNames[Random.Range (0, lastNames.Count)];

		// The 9-character limit includes the separating space: "Ann Lee" (7) is kept, while
		// "Robert Smith" (12) triggers a new draw, which reloads both text assets.
		if(characterName.Length>nameLength)
		{
			characterName = CharacterNameGenerator();
		}
		
		return characterName;
	}
    /// <summary>
    /// Sets Level and derives every stat from the class by interpolating between a level-0 value
    /// and a level-50 value, then adds a Constitution bonus to Health.
    /// </summary>
    public void CharacterStatsGenerator(int level, bool randomclass = false)
	{
		this.Level = level;
		if(randomclass)
		{
			// Picks one of the class names with an exclusive upper bound, so every class is
			// reachable, and parses it back to the enum.
			this.currentClass = (Class)System.Enum.Parse(typeof(Class), 
			                                             System.Enum.GetNames(typeof(Class))[Random.Range(0, System.Enum.GetNames(typeof(Class))
                                                                                                              .Length)]);
		}
		switch(this.currentClass)
		{
		case Character.Class.Burly:
            // Mathf.Lerp clamps t = level / 50 to 0..1, so level 0 gives the first value and level
            // 50 or above gives the second.
            Health = Mathf.CeilToInt(Mathf.Lerp(220, 1200, (level / 50f)));
			Constitution = Mathf.CeilToInt(Mathf.Lerp(3,100, (level / 50f)));
			Speed = Mathf.CeilToInt(Mathf.Lerp(1, 33, (level / 50f)));
			Reload = Mathf.CeilToInt(Mathf.Lerp(2, 75, (level / 50f)));
			Aim = Mathf.CeilToInt(Mathf.Lerp(1, 50, (level / 50f)));
            Precision = Mathf.CeilToInt(Mathf.Lerp(3, 90, (level / 50f))); 
			Luck = Mathf.CeilToInt(Mathf.Lerp(1, 33, (level / 50f)));
			break;
		case Character.Class.Explorer:
            Health = Mathf.CeilToInt(Mathf.Lerp(190, 900, (level / 50f)));
			Constitution = Mathf.CeilToInt(Mathf.Lerp(1, 33, (level / 50f)));;
            Speed = Mathf.CeilToInt(Mathf.Lerp(1, 50, (level / 50f)));
            Reload = Mathf.CeilToInt(Mathf.Lerp(1, 50, (level / 50f)));
            Aim = Mathf.CeilToInt(Mathf.Lerp(3, 90, (level / 50f)));
            Precision = Mathf.CeilToInt(Mathf.Lerp(3, 90, (level / 50f)));
            Luck = Mathf.CeilToInt(Mathf.Lerp(2, 75, (level / 50f)));
			break;
		case Character.Class.Gunner:
            Health = Mathf.CeilToInt(Mathf.Lerp(200, 850, (level / 50f)));
            Constitution = Mathf.CeilToInt(Mathf.Lerp(1, 33, (level / 50f)));
            Speed = Mathf.CeilToInt(Mathf.Lerp(2, 75, (level / 50f)));
            Reload = Mathf.CeilToInt(Mathf.Lerp(3, 90, (level / 50f)));
            Aim = Mathf.CeilToInt(Mathf.Lerp(3, 90, (level / 50f)));
            Precision = Mathf.CeilToInt(Mathf.Lerp(2, 75, (level / 50f)));
            Luck = Mathf.CeilToInt(Mathf.Lerp(1, 50, (level / 50f)));
			break;
		case Character.Class.Rogue:
            Health = Mathf.CeilToInt(Mathf.Lerp(210, 920, (level / 50f)));
            Constitution = Mathf.CeilToInt(Mathf.Lerp(1, 50, (level / 50f)));
            Speed = Mathf.CeilToInt(Mathf.Lerp(3, 90, (level / 50f)));
            Reload = Mathf.CeilToInt(Mathf.Lerp(2, 75, (level / 50f)));
            Aim = Mathf.CeilToInt(Mathf.Lerp(1, 50, (level / 50f)));
            Precision = Mathf.CeilToInt(Mathf.Lerp(1, 66, (level / 50f)));
            Luck = Mathf.CeilToInt(Mathf.Lerp(1, 50, (level / 50f)));
            break;
		}
        // Constitution acts as a percentage bonus. For Burly at level 25: Health 710, Constitution
        // ceil(51.5) = 52, bonus ceil(710 × 0.52) = 370, final Health 1080.
        int additionalHealth = Mathf.CeilToInt(Health * (Constitution / 100f));
        Health += additionalHealth;
		// The character starts at full health.
		this.CurrentHealth = Health;  
	}
    /// <summary>
    /// Picks items by ID range through ItemSelector, passing the slot object to fill. Item levels
    /// are drawn around Level and mostly clamped to 1..50. power_multiply is handed to the weapon
    /// setup, and isThird decides whether the first-person weapon sprite is rebuilt.
    /// </summary>
    public virtual void CharacterEquipmentGenerator(bool isRandom = true, bool isThird = true, float power_multiply = 1)
    {
        int index = 0;
        // Hair colour is rerolled on every call, even when isRandom is false.
        currentHairColor = (HairColor)System.Enum.Parse(typeof(HairColor), 
                                                        System.Enum.GetNames(typeof(HairColor))[Random.Range(0, System.Enum.GetNames(typeof(HairColor))
                                                                                                             .Length)]);
        if (isRandom)
        {
            // The level bands widen the weapon ID range, and the upper bound is exclusive: level
            // 1–5 gives ID 0, level 6–10 gives 0–1, and so on up to level 26–35, which gives 0–5.
            // Levels above 35 match no band, so index stays 0.
            if (this.Level <= 5)
            {
                index = Random.Range(0, 1);
            }
            else if (this.Level > 5 && this.Level <= 10)
            {
                index = Random.Range(0, 2);
            }
            else if (this.Level > 10 && this.Level <= 15)
            {
                index = Random.Range(0, 3);
            }
            else if (this.Level > 15 && this.Level <= 20)
            {
                index = Random.Range(0, 4);
            }
            else if (this.Level > 20 && this.Level <= 25)
            {
                index = Random.Range(0, 5);
            }
            else if (this.Level > 25 && this.Level <= 35)
            {
                index = Random.Range(0, 6);
            }
            // After the lookup, SetUpWeapon is called on CurrentWeapon with power_multiply.
            Weapon _weapon = ItemSelector.GetItem(index, Mathf.Clamp(Random.Range(this.Level + 2, this.Level - 2), 1, 50), this.CurrentWeapon)
                .GetComponent<Weapon>();
            this.CurrentWeapon.SetUpWeapon(power_multiply);
            if (this.m_imABoss)
            {
                // Bosses get an extra secondary with ID 74, 75 or 76.
                ItemSelector.GetItem(Random.Range(74, 77), 1, this.CurrentSecondary);
            }
            // A faction maps to one fixed body armour ID from 7 to 11 by name; a faction whose
            // name matches none of these gets no body armour here. Characters without a faction
            // get a random ID from 7 to 17.
            if (this.CurrentFaction != null)
            {
                if (this.CurrentFaction.Name == "AngryPostmen")
                    ItemSelector.GetItem(7, Random.Range(this.Level + 2, this.Level - 2), this.CurrentBodyArmour)
                        .GetComponent<Armour>();
                if (this.CurrentFaction.Name == "BlackWidows")
                    ItemSelector.GetItem(8, Random.Range(this.Level + 2, this.Level - 2), this.CurrentBodyArmour)
                        .GetComponent<Armour>();
                if (this.CurrentFaction.Name == "DesertWalkers")
                    ItemSelector.GetItem(9, Random.Range(this.Level + 2, this.Level - 2), this.CurrentBodyArmour)
                        .GetComponent<Armour>();
                if (this.CurrentFaction.Name == "NewWestMayhem")
                    ItemSelector.GetItem(10, Random.Range(this.Level + 2, this.Level - 2), this.CurrentBodyArmour)
                        .GetComponent<Armour>();
                if (this.CurrentFaction.Name == "MotoRiders")
                    ItemSelector.GetItem(11, Random.Range(this.Level + 2, this.Level - 2), this.CurrentBodyArmour)
                        .GetComponent<Armour>();
            }
            else
            {
                index = Random.Range(7, 18);
                Armour _bodyArmour = ItemSelector.GetItem(index, Mathf.Clamp(Random.Range(this.Level + 2, this.Level - 2), 1, 50), this.CurrentBodyArmour)
                    .GetComponent<Armour>();
            }
            // Legs use IDs 20–24, and the helmet uses IDs 26–33.
            index = Random.Range(20, 25);
            Armour legArmour = ItemSelector.GetItem(index, Mathf.Clamp(Random.Range(this.Level + 2, this.Level - 2), 1, 50), this.CurrentLegsArmour)
                .GetComponent<Armour>();
            index = Random.Range(26, 34);
            Armour helmet = ItemSelector.GetItem(index, Mathf.Clamp(Random.Range(this.Level + 2, this.Level - 2), 1, 50), this.CurrentHelmet)
                .GetComponent<Armour>();

            // Only the character whose name equals its faction boss's name gets the faction's
            // face, with an ID from 63 to 67; everyone else gets a random face from 54 to 61.
            if (this.CurrentFaction != null && this.CurrentFaction.Boss && this.Name == this.CurrentFaction.Boss.Name)
            {
                if (this.CurrentFaction.Name == "AngryPostmen")
                    ItemSelector.GetItem(63, Mathf.Clamp(Random.Range(this.Level + 2, this.Level - 2), 1, 50), this.CurrentFace)
                        .GetComponent<Accessory>();
                if (this.CurrentFaction.Name == "BlackWidows")
                    ItemSelector.GetItem(64, Mathf.Clamp(Random.Range(this.Level + 2, this.Level - 2), 1, 50), this.CurrentFace)
                        .GetComponent<Accessory>();
                if (this.CurrentFaction.Name == "DesertWalkers")
                    ItemSelector.GetItem(65, Mathf.Clamp(Random.Range(this.Level + 2, this.Level - 2), 1, 50), this.CurrentFace)
                        .GetComponent<Accessory>();
                if (this.CurrentFaction.Name == "NewWestMayhem")
                    ItemSelector.GetItem(66, Mathf.Clamp(Random.Range(this.Level + 2, this.Level - 2), 1, 50), this.CurrentFace)
                        .GetComponent<Accessory>();
                if (this.CurrentFaction.Name == "MotoRiders")
                    ItemSelector.GetItem(67, Mathf.Clamp(Random.Range(this.Level + 2, this.Level - 2), 1, 50), this.CurrentFace)
                        .GetComponent<Accessory>();
            }
            else
            {
                index = Random.Range(54, 62);
                Accessory face = ItemSelector.GetItem(index, Mathf.Clamp(Random.Range(this.Level + 2, this.Level - 2), 1, 50), this.CurrentFace)
                    .GetComponent<Accessory>();
            }
            // Hair uses IDs 36–43, facial hair 45–52, and skin 68–70.
            index = Random.Range(36, 44);
            Accessory hair = ItemSelector.GetItem(index, Mathf.Clamp(Random.Range(this.Level + 2, this.Level - 2), 1, 50), this.CurrentHair)
                .GetComponent<Accessory>();
            index = Random.Range(45, 53);
            Accessory facialHair = ItemSelector.GetItem(index, Mathf.Clamp(Random.Range(this.Level + 2, this.Level - 2), 1, 50), this.CurrentFacialhair)
                .GetComponent<Accessory>();
            index = Random.Range(68, 71);
            Accessory skin = ItemSelector.GetItem(index, Mathf.Clamp(Random.Range(this.Level + 2, this.Level - 2), 1, 50), this.CurrentSkin)
                .GetComponent<Accessory>();
            // Only characters with a Player component receive a secondary from IDs 74–77 here.
            if (this.GetComponent<Player>())
            {
                index = Random.Range(74, 78);
                Secondary seco = ItemSelector.GetItem(index, Mathf.Clamp(Random.Range(this.Level + 2, this.Level - 2), 1, 50), this.CurrentSecondary)
                    .GetComponent<Secondary>();
            }
        }
        // For first person, the weapon sprite gets its texture from GetTexture and is set up
        // again; this runs whether or not isRandom is set.
        if (!isThird)
        {
            this.CurrentWeapon.sprite.texture = this.CurrentWeapon.GetTexture(this, false, Armour.ArmourType.Body);
            this.CurrentWeapon.sprite.SetUp();
        }
    }
    /// <summary>
    /// Either repaints every equipment layer from the current items (onlyequip) or updates the
    /// single slot described by an item hashtable. Afterwards it unloads unused assets.
    /// </summary>
    public void SetTexture(bool onlyequip, Hashtable item = null, bool isEditor = true, bool fullsuitEquipped = false)
	{
        // Empty slots, and legs hidden under a full suit, get this blank texture.
        Texture2D voidTexture = Resources.Load("ProjectAssets/Textures/Characters/void") as Texture2D;
        Character thisCharacter = this;
        // Each named child must exist under this transform, because FindChild returns null for a
        // missing name.
        if (onlyequip)
        {
            thisCharacter.transform.FindChild("Weapon").renderer.material.mainTexture = thisCharacter.CurrentWeapon ? 
                                                                thisCharacter.CurrentWeapon.GetTexture(thisCharacter, isEditor, Armour.ArmourType.Body)[0] : voidTexture;
            thisCharacter.transform.FindChild("Body").renderer.material.mainTexture = thisCharacter.CurrentBodyArmour ?
                                                                thisCharacter.CurrentBodyArmour.GetTexture(thisCharacter, isEditor, Armour.ArmourType.Body)[0] : voidTexture;
            // Legs armour of type FullSuit is drawn blank, since the suit is painted on the body
            // layer.
            thisCharacter.transform.FindChild("Legs").renderer.material.mainTexture = thisCharacter.CurrentLegsArmour ?
                                    thisCharacter.CurrentLegsArmour.Type == Armour.ArmourType.FullSuit ? voidTexture : thisCharacter.CurrentLegsArmour.GetTexture(thisCharacter, isEditor, Armour.ArmourType.Body)[0] : voidTexture;
            thisCharacter.transform.FindChild("Face").renderer.material.mainTexture = thisCharacter.CurrentFace ?
                                    thisCharacter.CurrentFace.GetTexture(thisCharacter, isEditor, Armour.ArmourType.Body)[0] : voidTexture;
            thisCharacter.transform.FindChild("Facial Hair").renderer.material.mainTexture = thisCharacter.CurrentFacialhair ?
                                    thisCharacter.CurrentFacialhair.GetTexture(thisCharacter, isEditor, Armour.ArmourType.Body)[0] : voidTexture;
            thisCharacter.transform.FindChild("Hair").renderer.material.mainTexture = thisCharacter.CurrentHair ?
                                    thisCharacter.CurrentHair.GetTexture(thisCharacter, isEditor, Armour.ArmourType.Body)[0] : voidTexture;
            thisCharacter.transform.FindChild("Hat").renderer.material.mainTexture = thisCharacter.CurrentHelmet ?
                                    thisCharacter.CurrentHelmet.GetTexture(thisCharacter, isEditor, Armour.ArmourType.Body)[0] : voidTexture;
            thisCharacter.transform.FindChild("Support").renderer.material.mainTexture = thisCharacter.CurrentSupport ?
                                    thisCharacter.CurrentSupport.GetTexture(thisCharacter, isEditor, Armour.ArmourType.Body)[0] : voidTexture;
            thisCharacter.transform.FindChild("Secondary").renderer.material.mainTexture = thisCharacter.CurrentSecondary ?
                                    thisCharacter.CurrentSecondary.GetTexture(thisCharacter, isEditor, Armour.ArmourType.Body)[0] : voidTexture;
            thisCharacter.transform.FindChild("Tatoo").renderer.material.mainTexture = thisCharacter.CurrentTatoo ?
                                    thisCharacter.CurrentTatoo.GetTexture(thisCharacter, isEditor, Armour.ArmourType.Body)[0] : voidTexture;
            thisCharacter.transform.FindChild("Skin").renderer.material.mainTexture = thisCharacter.CurrentSkin ?
                                    thisCharacter.CurrentSkin.GetTexture(thisCharacter, isEditor, Armour.ArmourType.Body)[0] : voidTexture;
        }
        else if (item != null)
        {
            // The hashtable must carry string "Type" and, for Armour and Accessory, "SubType"
            // entries; values that match no case change nothing.
            switch ((string)item["Type"])
            {
                case "Armour":
                    switch ((string)item["SubType"])
                    {
                        case "Head":
                            Item.GetUV(thisCharacter.CurrentHelmet, item, thisCharacter, isEditor);
                            break;
                        case "Body":
                            Item.GetUV(thisCharacter.CurrentBodyArmour, item, thisCharacter, isEditor);                   
                            // When a full suit is equipped, the other half of the outfit is
                            // blanked with the "Void" UV so the suit is not drawn twice.
                            if (fullsuitEquipped)
                            {
                                AtlasResources.UVLoad(thisCharacter.CurrentLegsArmour.transform, "Void", AtlasResources.AtlasType.Generic);
                            }
                            break;
                        case "Legs":
                            Item.GetUV(thisCharacter.CurrentLegsArmour, item, thisCharacter, isEditor, false, 0, Armour.ArmourType.Legs);
                            if (fullsuitEquipped)
                            {
                                AtlasResources.UVLoad(thisCharacter.CurrentBodyArmour.transform, "Void", AtlasResources.AtlasType.Generic);
                            }
                            break;
                        case "FullSuit":
                            Item.GetUV(thisCharacter.CurrentBodyArmour, item, thisCharacter, isEditor);
                            AtlasResources.UVLoad(thisCharacter.CurrentLegsArmour.transform, "Void", AtlasResources.AtlasType.Generic);
                            break;
                    }
                    break;
                case "Secondary":
                    Item.GetUV(thisCharacter.CurrentSecondary, item, thisCharacter, isEditor);
                    break;
                case "Weapon":
                    Item.GetUV(thisCharacter.CurrentWeapon, item, thisCharacter, isEditor);
                    break;
                case "Support":
                    Item.GetUV(thisCharacter.CurrentSupport, item, thisCharacter, isEditor);
                    break;
                case "Accessory":
                    switch ((string)item["SubType"])
                    {
                        case "Face":
                            Item.GetUV(thisCharacter.CurrentFace, item, thisCharacter, isEditor);
                            break;
                        case "FacialHair":
                            Item.GetUV(thisCharacter.CurrentFacialhair, item, thisCharacter, isEditor);
                            break;
                        case "Hair":
                            Item.GetUV(thisCharacter.CurrentHair, item, thisCharacter, isEditor);
                            break;
                        case "Skin":
                            Item.GetUV(thisCharacter.CurrentSkin, item, thisCharacter, isEditor);
                            break;
                        case "Tatoo":
                            Item.GetUV(thisCharacter.CurrentTatoo, item, thisCharacter, isEditor);
                            break;
                    }
                    break;
            }
        }
        // Runs on every call, including when onlyequip is false and item is null, so that case
        // only unloads assets.
        Resources.UnloadUnusedAssets();
	}

    #region Getters
    /// <summary>
    /// Returns item ID mapped to item Level for each slot that passes CheckItem. Dictionary.Add
    /// throws ArgumentException if two slots hold items with the same ID.
    /// </summary>
    public Dictionary<int, int> GetEquipedItems()
    {
        Dictionary<int, int> items = new Dictionary<int, int>();
        if (this.CheckItem(this.CurrentWeapon))
        {
            items.Add(this.CurrentWeapon.ID, this.CurrentWeapon.Level);
        }
        if (this.CheckItem(this.CurrentSecondary))
        {
            items.Add(this.CurrentSecondary.ID, this.CurrentSecondary.Level);
        }
        if (this.CheckItem(this.CurrentSupport))
        {
            items.Add(this.CurrentSupport.ID, this.CurrentSupport.Level);
        }
        if (this.CheckItem(this.CurrentBodyArmour))
        {
            items.Add(this.CurrentBodyArmour.ID, this.CurrentBodyArmour.Level);
        }
        if (this.CheckItem(this.CurrentSkin))
        {
            items.Add(this.CurrentSkin.ID, this.CurrentSkin.Level);
        }
        if (this.CheckItem(this.CurrentHelmet))
        {
            items.Add(this.CurrentHelmet.ID, this.CurrentHelmet.Level);
        }
        if (this.CheckItem(this.CurrentFace))
        {
            items.Add(this.CurrentFace.ID, this.CurrentFace.Level);
        }
        if (this.CheckItem(this.CurrentHair))
        {
            items.Add(this.CurrentHair.ID, this.CurrentHair.Level);
        }
        if (this.CheckItem(this.CurrentFacialhair))
        {
            items.Add(this.CurrentFacialhair.ID, this.CurrentFacialhair.Level);
        }
        if (this.CheckItem(this.CurrentLegsArmour))
        {
            // Legs are left out when the body slot holds a full suit. For example, a FullSuit body
            // plus legs armour reports only the body item.
            if (!this.CheckItem(this.CurrentBodyArmour) || this.CurrentBodyArmour.Type != Armour.ArmourType.FullSuit)
            {
                items.Add(this.CurrentLegsArmour.ID, this.CurrentLegsArmour.Level);
            }
        }
        if (this.CheckItem(this.CurrentTatoo))
        {
            items.Add(this.CurrentTatoo.ID, this.CurrentTatoo.Level);
        }
        return items;
    }
    /// <summary>
    /// An item counts as equipped unless it is null or has both ID 0 and Level 0; ID 0 with Level 3
    /// still counts.
    /// </summary>
    public bool CheckItem(Item item)
    {
        return item == null ? false : item.ID == 0 && item.Level == 0 ? false : true;
    }
    #endregion

    /// <summary>
    /// Removes "Plane(Clone)" children one at a time. FindChild returns only one match and Destroy
    /// takes effect later in the frame, so the loop waits until the destroyed object compares as
    /// null, then restarts itself to look for the next plane; it stops when none is left.
    /// </summary>
    protected IEnumerator DestroyParticlePlanes()
    {
        Transform plane = transform.FindChild("Plane(Clone)");
        if (plane != null)
        {
            Destroy(plane.gameObject);
            while (plane)
            {
                yield return null;
            }

            StartCoroutine(DestroyParticlePlanes());
        }
    }
    #endregion
}
