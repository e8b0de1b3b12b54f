/*
 * Extends Character for the locally controlled player, tracking bonus stats, skill points, bullet
 * time and an inventory. A static reference to the local instance is kept by GetPlayer, Start and
 * OnDestroy. Damage goes through the base Character calculation before sounds and HCPlayer HUD
 * effects are triggered. LevelUp adds experience point by point and calls StatsUp, which rebuilds
 * stats from the class curve while keeping the player's earlier offsets from it.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class Player : Character {
	#region "PLAYER ATTRIBUTES"
	public int BonusConstitution;
	public int BonusSpeed;
	public int BonusReload;
	public int BonusAim;
	public int BonusLuck;
	public int GPoints;

	public int skillPoints;

	public float BulletTimeMax;
	public float BulletTime;

	public HCPlayer m_playercontroller;
	public Title currentTitle;

	public enum Title {
		The_Oddlander,
		Nameless,
		Eagle_Eye,
		Gunman,
		Defender
	}
	#endregion
	protected new Camera cam;
	private ColorDesaturationEffect desaturation;
	public float Range;
	public bool isBlackScreen;
	public bool isHeal;
	
	public List<int[]> Inventory = new List<int[]>();
	
	public bool CanReload;
	public bool CanAimMode;
	public Vector3 m_collidePointerPosition = Vector3.zero;
	public Vector3 m_targetWidthPosition = Vector3.zero;
	public bool CanLook = true;
	public bool CanThrow = true;
	
	public Dictionary<string, int> statList = new Dictionary<string, int>();
	/// <summary>
	/// This reference is cleared by OnDestroy on any Player, including the temporary one StatsUp
	/// creates.
	/// </summary>
	private static Player s_Player;
	#region "METHODS"

	// Get Player instance
	public static Player GetPlayer(bool reload = false){
		// The scene is searched only when nothing is cached or reload is set. Names containing
		// "TBMaticTM" are skipped, and a networked player is taken only if the local Photon player
		// owns its view. If nothing matches, the previous cached value is returned, which may be
		// null.
		if (s_Player == null || reload){
			if (FindSceneObjectsOfType(typeof(Player)).Length > 0){
				foreach(Player _player in FindSceneObjectsOfType(typeof(Player)) as Player[]){
					if(!_player.name.Contains("TBMaticTM")){
						if(_player.GetComponent<OnlinePlayer>()){
							if(_player.GetComponent<OnlinePlayer>().photonView.owner == PhotonNetwork.player){
								s_Player = _player;
								return s_Player;
							}
						}else{
							s_Player = _player;
							return s_Player;
						}
					}
				}
			}
		}
		return s_Player;
	}
	
	public override void Start() {
		// Registers itself under the same rules as GetPlayer before the base Character start runs.
		if(!this.name.Contains("TBMaticTM")){
			if(this.GetComponent<OnlinePlayer>()){
				if(this.GetComponent<OnlinePlayer>().photonView.owner == PhotonNetwork.player){
					Debug.Log(this.name + " " + PhotonNetwork.player + " " + this.GetComponent<OnlinePlayer>().photonView.owner);
					s_Player = this;
				}
			}else{
				s_Player = this;
			}
		}
		base.Start();		
	}
	
	// Set player activation
	public override void SetActive(bool _value) {
		base.SetActive(_value);
		if (m_playercontroller) {
			m_playercontroller.SetActive(_value, true);
		} else {
			Debug.LogWarning("PLAYER CONTROLLER CANNOT BE NULL");
		}
	}
	
	// Action when the player gets Damage
	public override int DealDamage(int damage,Vector2 texCoor,Weapon.WeaponPenetracion penetration) {

		// The base Character computes the damage actually taken. A positive result plays a player
		// impact sound and the damage effect; zero or less plays a ricochet.
		damage = base.DealDamage(damage,texCoor,penetration);
		if (damage>0){
			// sounds
			UnityEngine.Object[] sounds = Resources.LoadAll("Audio/SFX/Battle FX/Impacts/Player");
			AudioManager.SetAudioPlay(this.gameObject,sounds[UnityEngine.Random.Range(0,sounds.Length-1)] as AudioClip,1,false,1,true);
			DealDamageEffect();
		}else{
			UnityEngine.Object[] sounds = Resources.LoadAll("Audio/SFX/Battle FX/Ricochet");
			AudioManager.SetAudioPlay(this.gameObject,sounds[UnityEngine.Random.Range(0,sounds.Length-1)] as AudioClip,1,false,1,true);
		}
		return damage;
	}

	public virtual void DealDamageEffect(){
		m_playercontroller.SetVisibleDamage(false);
		// With Health 100, dropping to 30 or less current health advances the music track list.
		if (CurrentHealth <= Health * 0.3f){
			AudioManager.TrackListNextTrack();
		}
	}

	public override void ResetCharacter(){
		base.ResetCharacter();
		isBlackScreen = false;
		isHeal = false;
		CanReload = false;
		CanAimMode = false;
		CanLook = true;
		CanThrow = true;
		BulletTime = BulletTimeMax;
	}

	/// <summary>
	/// Experience is cumulative and is not reduced on level up. Each point is checked against the
	/// threshold for the current Level, so one large gain can raise several levels, each adding 3
	/// skill points and calling StatsUp.
	/// </summary>
	public bool LevelUp(int exp) {
		bool LevelUp = false;
		if (Level < 50) {
			for (int i=0; i<exp; i++){
			int nextExperience = GetEXPtoLevelUp(Level);
			if (Experience + 1 >= nextExperience) {
				LevelUp = true;
				skillPoints += 3;
				Level += 1;
				StatsUp();
			}
				Experience += 1;
			}
		}
		return LevelUp;
	}

	/// <summary>
	/// Level 10 gives multiplier 0.4 and floor(0.2*40)=8, so the threshold is 10*8+1000=1080. Level
	/// 1 gives 100, and level 25 gives 25*50+2500=3750.
	/// </summary>
	public int GetEXPtoLevelUp(int leveltolevelup) {
		float upLimitMultiplier = (leveltolevelup/50f) * 2f;
		return leveltolevelup * Mathf.FloorToInt((leveltolevelup/50f) * (100f * upLimitMultiplier)) + (leveltolevelup*100);
	}

	public Dictionary<string, int> GetStats(){
		Dictionary<string, int> statsList = new Dictionary<string, int>();
		statsList.Add("Level", Level);
		statsList.Add("Experience", Experience);
		statsList.Add("Health", Health);
		statsList.Add("Constitution", Constitution);
		statsList.Add("Speed", Speed);
		statsList.Add("Reload", Reload);
		statsList.Add("Dexterity", Aim);
		statsList.Add("Luck", Luck);
		statsList.Add("Accuracy", Precision);
		return statsList;
	}

	/// <summary>
	/// Unlisted keys are ignored. "Dexterity" maps to Aim and "Accuracy" to Precision, matching
	/// GetStats, and current health is refilled to Health afterwards.
	/// </summary>
	public void SetStats(Dictionary<string, int> Stats){
		foreach (KeyValuePair<string,int> Stat in Stats){
			switch (Stat.Key){
			case "Level":
				Level = Stat.Value;
				break;
			case "Experience":
				Experience = Stat.Value;
				break;
			case "Health":
				Health = Stat.Value;
				break;
			case "Constitution":
				Constitution = Stat.Value;
				break;
			case "Speed":
				Speed = Stat.Value;
				break;
			case "Reload":
				Reload = Stat.Value;
				break;
			case "Dexterity":
				Aim = Stat.Value;
				break;
			case "Luck":
				Luck = Stat.Value;
				break;
			case "Accuracy":
				Precision = Stat.Value;
				break;
			}
		}

		CurrentHealth = Health;
	}

	/// <summary>
	/// Runs after Level is raised. A temporary Player of the same class supplies the generated
	/// stats for the old level, and the player's offset from them is re-added to the stats for the
	/// new level. For example, Speed 40 against a generated 35 keeps +5, so a new generated 38
	/// becomes 43. Every stat is clamped to 1..100 except Health.
	/// </summary>
	private void StatsUp(){
		Player LastAttributes;

		LastAttributes = new GameObject().AddComponent<Player>();
		LastAttributes.currentClass = this.currentClass;
		LastAttributes.CharacterStatsGenerator(Level - 1,false);
		int health_diff = Health - LastAttributes.Health;
		int constitution_diff = Constitution - LastAttributes.Constitution;
		int speed_diff = Speed - LastAttributes.Speed;
		int reload_diff = Reload - LastAttributes.Reload;
		int dexterity_diff = Aim - LastAttributes.Aim;
		int luck_diff = Luck - LastAttributes.Luck;
		int accuracy_diff = Precision - LastAttributes.Precision;

		LastAttributes.CharacterStatsGenerator(Level,false);

		Dictionary<string, int> NewAttibutes = new Dictionary<string, int>();
		NewAttibutes.Add("Health", health_diff + LastAttributes.Health);
		NewAttibutes.Add("Constitution", Mathf.Clamp(constitution_diff + LastAttributes.Constitution, 1, 100));
		NewAttibutes.Add("Speed", Mathf.Clamp(speed_diff + LastAttributes.Speed, 1, 100));
		NewAttibutes.Add("Reload", Mathf.Clamp(reload_diff + LastAttributes.Reload, 1, 100));
		NewAttibutes.Add("Dexterity", Mathf.Clamp(dexterity_diff + LastAttributes.Aim, 1, 100));
		NewAttibutes.Add("Luck", Mathf.Clamp(luck_diff + LastAttributes.Luck, 1, 100));
		NewAttibutes.Add("Accuracy", Mathf.Clamp(accuracy_diff + LastAttributes.Precision, 1, 100));

		SetStats(NewAttibutes);

		// Destroying the temporary object also clears s_Player, so the next GetPlayer call
		// searches the scene again.
		Destroy(LastAttributes.gameObject); 

	}

	/// <summary>
	/// Level is doubled before normalising. Other stats except Experience and Health, weapon damage
	/// and the Defense of each equipped armour piece are added too. The last term multiplies Level
	/// by the whole-number part of a ratio of two settings values; the +1 keeps the divisor nonzero
	/// when the second value is 0.
	/// </summary>
	public int GetOnlineLevel() {
		int normalizer = 1000;

		int level = 0;
		foreach (KeyValuePair<string,int> stat in GetStats()){
			if (stat.Key == "Level"){
				level += (int)Settings.NormalizeValue(stat.Value*2,100,normalizer,0.1f);
			}else if(stat.Key != "Experience" && stat.Key != "Health"){
				level += (int)Settings.NormalizeValue(stat.Value,100,normalizer,0.05f);
			}
		}
		level += (int)Settings.NormalizeValue(CurrentWeapon.GetDamage(), 200,normalizer,0.2f);
		if (CheckItem(CurrentBodyArmour)){
			level += (int)Settings.NormalizeValue(CurrentBodyArmour.Defense, 200,normalizer,0.1f);
		}
		if (CheckItem(CurrentLegsArmour)){
			level += (int)Settings.NormalizeValue(CurrentLegsArmour.Defense, 200,normalizer,0.1f);
		}
		if (CheckItem(CurrentHelmet)){
			level += (int)Settings.NormalizeValue(CurrentHelmet.Defense, 200,normalizer,0.1f);
		}
		level += Level *(int)((Settings.StatList[17].Value + 1) /( Settings.StatList[18].Value + 1)); 
		return level;
	}

	/// <summary>
	/// Each entry's first two values select the item stats. Premium items count at 235 times their
	/// Value, so a premium item worth 10 adds 2350.
	/// </summary>
	public int GetInventoryValue() {
		int _inventoryvalue = 0;
		for (int i=0; i<Inventory.Count; i++){
			Hashtable item = ItemSelector.GetItemStats(Inventory[i][0],Inventory[i][1]);
			if((bool)item["Premium"]){
				_inventoryvalue += (int)item["Value"] * 235;
			}else{
				_inventoryvalue += (int)item["Value"];
			}
		}
		return _inventoryvalue;
	}

	/// <summary>
	/// The base incapacitation runs as its own coroutine. In first-person mode, an aiming player
	/// also triggers bullet time, and a stun shows the flash for the same duration.
	/// </summary>
	public override IEnumerator Incapacitation(float time, IncapacitationType _type){
		StartCoroutine(base.Incapacitation(time,_type));
		if (!IsThird){
			if (aiming){
				m_playercontroller.LaunchBulletTime();
			}
			switch (_type){
			case IncapacitationType.Stunned:
				StartCoroutine(m_playercontroller.SetVisibleFlash(time));
				break;
			}
		}
		yield return null;
	}

	void OnDestroy() {
		s_Player = null;
	}
	#endregion
}
