/*
 * Reads item definitions from the decrypted items table in DataBase and turns an item ID and level
 * into a Hashtable of stats. GetItem then uses that table to fill a Weapon, Armour, Secondary,
 * Support or Accessory component. LoadPlayerEquip runs GetItem for each equipped inventory row and
 * stores the result in the matching player slot. GetItemsList and LoadOfferItems refill the static
 * collections, and GetItemStats reads OfferItems when pricing, so offers loaded earlier change the
 * values it returns. Inventory rows are int arrays of ID, level and an equipped flag (1 means
 * equipped).
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ItemSelector
{
	/// <summary>
	/// Item ID to the player's level at the time of the last GetItemsList run, for each ID the
	/// player does not own.
	/// </summary>
	public static Dictionary<int, int> StoreInventory = new Dictionary<int, int>();
	
	/// <summary>
	/// Item ID to the level taken from the player's first inventory row with that ID.
	/// </summary>
	public static Dictionary<int, int> PlayerDict = new Dictionary<int, int>();
	
	/// <summary>
	/// Keyed by an item's UnlockableLevel; each list holds every item that unlocks at that level.
	/// </summary>
	public static Dictionary<int, List<UnlockItem>> UnlockItems = new Dictionary<int, List<UnlockItem>>();
	
	public static List<int> UnlockItemsFactions = new List<int>();
	
	/// <summary>
	/// Item ID to price multiplier; GetItemStats scales the tier value by it. LoadOfferItems
	/// replaces the whole dictionary.
	/// </summary>
	public static Dictionary<int, float> OfferItems = new Dictionary<int, float>();
	
	public static List<int> s_weaponsPremiumList = new List<int>();
	
	public static List<int> s_weaponsBaseList = new List<int>();
	
	public static List<int> s_armoursList = new List<int>();
	
	public static List<int> s_aestheticItemsList = new List<int>();
	
	public static bool s_firstLoad = false;
	
	/// <summary>
	/// Set to false when LoadPlayerEquip starts and to true once it has gone through the whole
	/// inventory; callers poll it through GetIsLoadPlayerEquip.
	/// </summary>
	private static bool s_isLoadPlayerEquip = false;
	
	public static bool GetIsLoadPlayerEquip ()
	{
		return s_isLoadPlayerEquip;
	}
	
	public static bool ItemExistsInInventory (Player player, Hashtable item, int level = -1, int equipped = -1)
	{
		// Unboxes the "ID" entry, so the Hashtable must hold an int there, as the tables from
		// GetItemStats do.
		int iD = (int)item["ID"];
		return ItemSelector.ItemExistsInInventory(player, iD, level, equipped);
	}
	
	public static bool ItemExistsInInventory (Player player, int ID, int level = -1, int equipped = -1)
	{
		// Passing -1 for level or equipped makes that column a wildcard, because the row's value
		// is then compared with itself. For example, level -1 with equipped 1 matches an equipped
		// row of that ID at any level. Find returns null when no row matches, which gives false.
		int[] array = null;
		array = player.Inventory.Find(delegate (int[] item)
		{
			bool result;
			if (item[0] == ID && item[1] == ((level == -1) ? item[1] : level))
			{
				result = item[2] == ((equipped == -1) ? item[2] : equipped);
			}
			else
			{
				result = false;
			}
			return result;
		}
		);
		return array != null;
	}
	
	public static IEnumerator LoadPlayerEquip (Player player)
	{
		// Reset first, so a poller does not see true from an earlier run while this one is still
		// going.
		ItemSelector.s_isLoadPlayerEquip = false;

        var current = player.Inventory;
		// The coroutine pauses between rows, so the inventory list must not change until it
		// finishes; a List modified during foreach throws on the next step.
		foreach (int[] item in current)
		{
			// Stats are read for every row, but only equipped rows (flag 1) are applied. When
			// several equipped rows map to one slot, the last one in inventory order wins.
			Hashtable itemStats = ItemSelector.GetItemStats(item[0], item[1], player);
			if (item[2] == 1)
			{
				string type = (string)itemStats["Type"];
                switch (type)
                {
                    case "Armour":
                        string armourType = (string)itemStats["SubType"];
						switch (armourType)
						{
						case "Head":
							// Passing the slot's current item lets GetItem reuse that component
							// instead of creating a new object.
							player.CurrentHelmet = (Armour)ItemSelector.GetItem(item[0], item[1], player.CurrentHelmet, player);
							break;
						case "Body":
							player.CurrentBodyArmour = (Armour)ItemSelector.GetItem(item[0], item[1], player.CurrentBodyArmour, player);
							break;
						case "Legs":
							player.CurrentLegsArmour = (Armour)ItemSelector.GetItem(item[0], item[1], player.CurrentLegsArmour, player);
							break;
						// A full suit fills both the body and the leg slot with the same ID, using
						// two separate GetItem calls so that each slot keeps its own component.
						case "FullSuit":
							player.CurrentBodyArmour = (Armour)ItemSelector.GetItem(item[0], item[1], player.CurrentBodyArmour, player);
							player.CurrentLegsArmour = (Armour)ItemSelector.GetItem(item[0], item[1], player.CurrentLegsArmour, player);
							break;
						}
                        break;
					case "Secondary":
						player.CurrentSecondary = (Secondary)ItemSelector.GetItem(item[0], item[1], player.CurrentSecondary, player);
						break;
					
                    case "Weapon":
						player.CurrentWeapon = (Weapon)ItemSelector.GetItem(item[0], item[1], player.CurrentWeapon, player);
                        break;
					case "Support":
						player.CurrentSupport = (Support)ItemSelector.GetItem(item[0], item[1], player.CurrentSupport, player);
						break;
					case "Accessory":
						string accessoryType = (string)itemStats["SubType"];
						switch (accessoryType)
						{
						case "Face":
							player.CurrentFace = (Accessory)ItemSelector.GetItem(item[0], item[1], player.CurrentFace, player);
							break;
						case "FacialHair":
							player.CurrentFacialhair = (Accessory)ItemSelector.GetItem(item[0], item[1], player.CurrentFacialhair, player);
							break;
						case "Hair":
							player.CurrentHair = (Accessory)ItemSelector.GetItem(item[0], item[1], player.CurrentHair, player);
							break;
						case "Skin":
							player.CurrentSkin = (Accessory)ItemSelector.GetItem(item[0], item[1], player.CurrentSkin, player);
							break;
						case "Tatoo":
							player.CurrentTatoo = (Accessory)ItemSelector.GetItem(item[0], item[1], player.CurrentTatoo, player);
							break;
						}
						break;
                }
			}
			// Yields once per inventory row, so loading a large inventory is spread over several
			// frames.
			yield return null;
		}
		Debug.Log(player.Name + " equip loaded! (item selector)");
		ItemSelector.s_isLoadPlayerEquip = true;
		yield break;
	}
	
	/// <summary>
	/// Looks up the first node whose ID matches and builds a stats table from it. If the items
	/// table is null or no node matches, an empty Hashtable is returned.
	/// </summary>
	public static Hashtable GetItemStats (int ID, int Level, Player player = null)
	{
		DataBase.DecryptDataFile("Items.xml");
		string text = DataBase.CreateFolder("Data") + "/ItemsTemp.xml";
		Hashtable result = new Hashtable();
		if (DataBase.s_itemsXMLTable != null)
		{
			Dictionary<int, Hashtable> itemsTable = (Dictionary<int, Hashtable>)DataBase.s_itemsXMLTable["Items"];
			Hashtable root = itemsTable[0];
			Hashtable stats = new Hashtable();
			Dictionary<int, Hashtable> itemNodes = (Dictionary<int, Hashtable>)root["Item"];
			foreach (Hashtable current in itemNodes.Values)
			{
				if (ID == int.Parse((string)current["ID"]))
				{
					stats.Add("Type", (string)current["type"]);
					stats.Add("ID", int.Parse((string)current["ID"]));
					stats.Add("TextureID", (string)current["TextureID"]);
					stats.Add("UnlockableLevel", int.Parse((string)current["UnlockableLevel"]));
					stats.Add("Premium", bool.Parse((string)current["Premium"]));
					// Premium items ignore the requested level. They use the player's level once
					// the player has reached the unlock level or owns the item at any level, and
					// the unlock level otherwise. Example: unlock level 20 and player level 12
					// gives 20 if the item is not owned and 12 if it is.
					if ((bool)stats["Premium"])
					{
						player = ((!(player == null)) ? player : Player.GetPlayer(false));
						int unlockableLevel = (int)stats["UnlockableLevel"];
						if (player.Level >= unlockableLevel || ItemSelector.ItemExistsInInventory(player, ID, -1, -1))
						{
							Level = player.Level;
						}
						else
						{
							Level = unlockableLevel;
						}
					}
					else if (Level < (int)stats["UnlockableLevel"])
					{
						Level = (int)stats["UnlockableLevel"];
					}
					stats.Add("Level", Level);
					
					bool hidden = false;
					// Items whose TextureID is one of HCMap's faction names are flagged hidden.
					if (HCMap.s_factionsNamesList.Contains((string)current["TextureID"]))
					{
						hidden = true;
					}
					stats.Add("Hidden", hidden);
					string subType = string.Empty;
					string itemClass = string.Empty;
					switch ((string)current["type"])
					{
						case "Weapon":
							subType = (string)current["WeaponClass"];
							stats.Add("SubType", subType);
							float accuracy = float.Parse((string)current["Accuracy"]);
							float reloadSpeed = float.Parse((string)current["ReloadSpeed"]);
							float ammo = float.Parse((string)current["Ammo"]);
							float power = float.Parse((string)current["Power"]);
							float fireRate = float.Parse((string)current["FireRate"]);
							float range = float.Parse((string)current["Range"]);
							float accuracyMax = float.Parse((string)current["AccuracyMAX"]);
							float reloadSpeedMax = float.Parse((string)current["ReloadSpeedMAX"]);
							float ammoMax = float.Parse((string)current["AmmoMAX"]);
							float powerMax = float.Parse((string)current["PowerMAX"]);
							float fireRateMax = float.Parse((string)current["FireRateMAX"]);
							float rangeMax = float.Parse((string)current["RangeMAX"]);
							// Each weapon stat is interpolated from its base value to its MAX
							// value over levels 0 to 50 and then truncated. Mathf.Lerp clamps t,
							// so level 50 and above give the MAX values. Example: Accuracy 40,
							// AccuracyMAX 90 and level 25 give t 0.5 and 65.
							stats.Add("Accuracy", (int)Mathf.Lerp(accuracy, accuracyMax, (float)Level / 50f));
							stats.Add("ReloadSpeed", (int)Mathf.Lerp(reloadSpeed, reloadSpeedMax, (float)Level / 50f));
							stats.Add("AmmoCapacity", (int)Mathf.Lerp(ammo, ammoMax, (float)Level / 50f));
							stats.Add("Power", (int)Mathf.Lerp(power, powerMax, (float)Level / 50f));
							stats.Add("FireRate", (int)Mathf.Lerp(fireRate, fireRateMax, (float)Level / 50f));
							stats.Add("Range", (int)Mathf.Lerp(range, rangeMax, (float)Level / 50f));
							stats.Add("WeaponType", (Weapon.WeaponType)((int)Enum.Parse(typeof(Weapon.WeaponType), (string)current["WeaponType"])));
							stats.Add("Handling", (Weapon.WeaponHandling)((int)Enum.Parse(typeof(Weapon.WeaponHandling), (string)current["Handling"])));
							stats.Add("Class", (Weapon.WeaponClass)((int)Enum.Parse(typeof(Weapon.WeaponClass), (string)current["WeaponClass"])));
							stats.Add("CriticPercent", int.Parse((string)current["CriticPercent"]));
							stats.Add("Penetration", (Weapon.WeaponPenetracion)((int)Enum.Parse(typeof(Weapon.WeaponPenetracion), (string)current["Penetration"])));
							break;
						case "Armour":
							subType = (string)current["ArmourType"];
							itemClass = (string)current["ArmourClass"];
							if (current.ContainsKey("UseDefaultHair"))
							{
								stats.Add("UseDefaultHair", bool.Parse((string)current["UseDefaultHair"]));
							}
							if (current.ContainsKey("NoBeard"))
							{
								stats.Add("NoBeard", bool.Parse((string)current["NoBeard"]));
							}
							stats.Add("SubType", subType);
							stats.Add("Class", itemClass);
							// Uses the level already adjusted above, not the raw argument.
							int level = (int)stats["Level"];
							int modDexterity = 0;
							int modConstitution = 0;
							int modReload = 0;
							int modSpeed = 0;
							int multiplier = int.Parse((string)current["Multiplier"]);
							int defense = Armour.GetDefense(itemClass, (int)stats["Level"], multiplier);
							int durability = Armour.GetDurability(itemClass, (int)stats["Level"]);
							// Each class grants different modifiers, and a class not listed here
							// keeps all four at 0. Example: a Light armour at level 10 has t 0.2,
							// so Constitution and Speed are both (int)(5 + 15 * 0.2) = 8.
							switch (itemClass)
							{
								case "Heavy":
									modDexterity = (int)Mathf.Lerp(0f, 20f, (float)level / 50f);
									break;
								case "Medium":
									modReload = (int)Mathf.Lerp(5f, 20f, (float)level / 50f);
									break;
								case "Light":
									modConstitution = (int)Mathf.Lerp(5f, 20f, (float)level / 50f);
									modSpeed = (int)Mathf.Lerp(5f, 20f, (float)level / 50f);
									break;
							}
							stats.Add("Defense", defense);
							stats.Add("Durability", durability);
							stats.Add("Mod_Dexterity", modDexterity);
							stats.Add("Mod_Constitution", modConstitution);
							stats.Add("Mod_Reload", modReload);
							stats.Add("Mod_Speed", modSpeed);
							break;
						case "Secondary":
							// The indexer overwrites the Level entry added earlier (Add would
							// throw on a duplicate key). From here on Level, and so Value, follows
							// the player's level.
							stats["Level"] = ((player == null) ? Player.GetPlayer(false).Level : player.Level);
							subType = (string)current["ThrowingType"];
							itemClass = (string)current["EffectType"];
							stats.Add("SubType", subType);
							stats.Add("Class", itemClass);
							stats.Add("CurrentType", (Secondary.ThrowingType)((int)Enum.Parse(typeof(Secondary.ThrowingType), (string)current["ThrowingType"])));
							stats.Add("CurrentEffect", (Secondary.EffectType)((int)Enum.Parse(typeof(Secondary.EffectType), (string)current["EffectType"])));
							stats.Add("Angle", float.Parse((string)current["Angle"]));
							stats.Add("StartSpeed", float.Parse((string)current["StartSpeed"]));
							stats.Add("FadingTime", float.Parse((string)current["FadingTime"]));
							stats.Add("Range", int.Parse((string)current["Range"]));
							stats.Add("Power", int.Parse((string)current["Power"]));
							stats.Add("FireRate", int.Parse((string)current["FireRate"]));
							stats.Add("TTE", int.Parse((string)current["TTE"]));
							stats.Add("GeneratesExplosion", bool.Parse((string)current["GeneratesExplosion"]));
							break;
						case "Support":
							stats["Level"] = ((player == null) ? Player.GetPlayer(false).Level : player.Level);
							subType = (string)current["supportType"];
							stats.Add("SubType", subType);
							stats.Add("Size", (string)current["supportSize"]);
							stats.Add("Points", int.Parse((string)current["Points"]));
							break;
						case "Accessory":
							// Accessories are always level 1, whatever was requested.
							stats["Level"] = 1;
							if (current.ContainsKey("DefaultID"))
							{
								stats.Add("DefaultID", int.Parse((string)current["DefaultID"]));
							}
							subType = (string)current["accesoryType"];
							stats.Add("SubType", subType);
							break;
					}
					// The offer multiplier is applied to the tier value and the result floored.
					// Example: tier value 500 with multiplier 0.8 gives 400.
					int tierValue = Item.GetTierValue(int.Parse((string)current["TierValue"]), (int)stats["Level"], (bool)stats["Premium"]);
					stats["Value"] = ((OfferItems.ContainsKey(int.Parse((string)current["ID"]))) ? Mathf.FloorToInt((float)tierValue * OfferItems[int.Parse((string)current["ID"])]) : tierValue);
					// Rounds down to a multiple of 10 (at most 100) or 100 (above 100) and
					// subtracts 1. Examples: 1234 becomes 1199, 400 becomes 399, 87 becomes 79,
					// 100 becomes 99, and any value below 10 becomes -1.
					stats["Value"] = (((int)stats["Value"] <= 100) ? ((int)stats["Value"] / 10 * 10 - 1) : ((int)stats["Value"] / 100 * 100 - 1));
					result = stats;
					// Only the first node with a matching ID is used.
					break;
				}
			}
		}
		return result;
	}
	
	/// <summary>
	/// Builds or refreshes a component from GetItemStats(ID, Level, player) and returns it. If the
	/// given item already carries the needed component type, that component is reused; otherwise
	/// one is added to the same GameObject.
	/// </summary>
	public static Item GetItem (int ID, int Level, Item item, Player player = null)
	{
		if (item == null)
		{
			// A freshly constructed Item has no native Unity object, so the bool tests below treat
			// it as false and create a new GameObject.
			item = new Item();
		}
		Hashtable itemStats = ItemSelector.GetItemStats(ID, Level, player);
		string itemType = (string)itemStats["Type"];

		switch (itemType)
		{
			case "Weapon":
				Weapon weapon = item ? (!item.GetComponent<Weapon>() ? item.gameObject.AddComponent<Weapon>() : item.GetComponent<Weapon>()) : new GameObject().AddComponent<Weapon>();
				weapon.Handling = (Weapon.WeaponHandling)((int)itemStats["Handling"]);
				weapon.Power = (int)itemStats["Power"];
				weapon.Accuracy = (int)itemStats["Accuracy"];
				weapon.ReloadSpeed = (int)itemStats["ReloadSpeed"];
				weapon.FireRate = (int)itemStats["FireRate"];
				weapon.Range = (int)itemStats["Range"];
				weapon.AmmoCapacity = (int)itemStats["AmmoCapacity"];
				// The weapon class is parsed again from the SubType string (the WeaponClass
				// attribute), while the other enums are unboxed from the stored values.
				weapon.Class = (Weapon.WeaponClass)((int)Enum.Parse(typeof(Weapon.WeaponClass), (string)itemStats["SubType"]));
				weapon.CriticPercent = (int)itemStats["CriticPercent"];
				weapon.Penetration = (Weapon.WeaponPenetracion)((int)itemStats["Penetration"]);
				weapon.Type = (Weapon.WeaponType)((int)itemStats["WeaponType"]);
				item = weapon;
				break;
			case "Armour":
				string armourClass = (string)itemStats["Class"];
				Armour armour = item ? (!item.GetComponent<Armour>() ? item.gameObject.AddComponent<Armour>() : item.GetComponent<Armour>()) : new GameObject().AddComponent<Armour>();
				armour.Class = (Armour.ArmourClass)((int)Enum.Parse(typeof(Armour.ArmourClass), armourClass));
				armour.Type = (Armour.ArmourType)((int)Enum.Parse(typeof(Armour.ArmourType), (string)itemStats["SubType"]));
				armour.Defense = (int)itemStats["Defense"];
				armour.Durability = (int)itemStats["Durability"];
				armour.Mod_Dexterity = (int)itemStats["Mod_Dexterity"];
				armour.Mod_Constitution = (int)itemStats["Mod_Constitution"];
				armour.Mod_Reload = (int)itemStats["Mod_Reload"];
				armour.Mod_Speed = (int)itemStats["Mod_Speed"];
				if (itemStats.ContainsKey("UseDefaultHair"))
				{
					armour.m_useDefaultHair = (bool)itemStats["UseDefaultHair"];
				}
				if (itemStats.ContainsKey("NoBeard"))
				{
					armour.m_noBeard = (bool)itemStats["NoBeard"];
				}
				item = armour;
				break;
			case "Secondary":
				Secondary secondary = item ? (!item.GetComponent<Secondary>() ? item.gameObject.AddComponent<Secondary>() : item.GetComponent<Secondary>()) : new GameObject().AddComponent<Secondary>();
				secondary.CurrentType = (Secondary.ThrowingType)((int)Enum.Parse(typeof(Secondary.ThrowingType), (string)itemStats["SubType"]));
				secondary.CurrentEffect = (Secondary.EffectType)((int)Enum.Parse(typeof(Secondary.EffectType), (string)itemStats["Class"]));
				secondary.angle = (float)itemStats["Angle"];
				secondary.startSpeed = (float)itemStats["StartSpeed"];
				secondary.fadingTime = (float)itemStats["FadingTime"];
				secondary.Range = (int)itemStats["Range"];
				secondary.damage = (int)itemStats["Power"];
				secondary.fireRate = (int)itemStats["FireRate"];
				secondary.timeToExplode = (int)itemStats["TTE"];
				secondary.generatesExplosion = (bool)itemStats["GeneratesExplosion"];
				item = secondary;
				break;
			case "Support":
				Support support = item ? (!item.GetComponent<Support>() ? item.gameObject.AddComponent<Support>() : item.GetComponent<Support>()) : new GameObject().AddComponent<Support>();
				support.CurrentType = (Support.Type)((int)Enum.Parse(typeof(Support.Type), (string)itemStats["SubType"]));
				support.Points = (int)itemStats["Points"];
				support.CurrentClass = (Support.Class)((int)Enum.Parse(typeof(Support.Class), (string)itemStats["Size"]));
				item = support;
				break;
			case "Accessory":
				Accessory accessory = item ? (!item.GetComponent<Accessory>() ? item.gameObject.AddComponent<Accessory>() : item.GetComponent<Accessory>()) : new GameObject().AddComponent<Accessory>();
				accessory.CurrentType = (Accessory.Type)((int)Enum.Parse(typeof(Accessory.Type), (string)itemStats["SubType"]));
				if (itemStats.ContainsKey("DefaultID"))
				{
					accessory.m_defaultID = (int)itemStats["DefaultID"];
				}
				item = accessory;
				break;
		}
		// The shared fields are set on whichever component the switch produced. If the type
		// matches no case, they go onto the item as it was passed in.
		item.Premium = (bool)itemStats["Premium"];
		item.Level = (int)itemStats["Level"];
		item.ID = (int)itemStats["ID"];
		// Display name comes from the language table under the key "ITEM_NAME_" followed by the
		// ID.
		item.Name = LangText.GetText("ITEM_NAME_" + item.ID);
		item.UnlockableLevel = (int)itemStats["UnlockableLevel"];
		item.Hidden = (bool)itemStats["Hidden"];
		item.textureID = (string)itemStats["TextureID"];
		item.Value = (int)itemStats["Value"];
		return item;
	}
	
	/// <summary>
	/// Coroutine that sorts the item table for the current player: owned IDs go to PlayerDict at
	/// the level of their first inventory row and every other ID to StoreInventory at the player's
	/// level. Each ID joins the unlock list of its unlock level and the ID lists the game-complete
	/// percentage counts against; an ID whose TextureID names a faction in the scene joins the
	/// faction rewards. The two flags change nothing in the lists.
	/// </summary>
	public static IEnumerator GetItemsList (bool firstLoad, bool newGame = false)
	{
		// If the table is still null after decrypting, the coroutine ends before the lists are
		// cleared, so they keep their previous contents.
		DataBase.DecryptDataFile("Items.xml");
		if (DataBase.s_itemsXMLTable == null)
		{
			yield break;
		}
		Player player = Player.GetPlayer(false);
		Dictionary<int, Hashtable> itemsTable = (Dictionary<int, Hashtable>)DataBase.s_itemsXMLTable["Items"];
		Dictionary<int, Hashtable> itemNodes = (Dictionary<int, Hashtable>)itemsTable[0]["Item"];
		PlayerDict.Clear();
		StoreInventory.Clear();
		UnlockItems.Clear();
		UnlockItemsFactions.Clear();
		s_weaponsPremiumList.Clear();
		s_weaponsBaseList.Clear();
		s_armoursList.Clear();
		s_aestheticItemsList.Clear();
		foreach (Hashtable current in itemNodes.Values)
		{
			int id = int.Parse((string)current["ID"]);
			string type = (string)current["type"];
			string premium = (string)current["Premium"];
			int unlockableLevel = int.Parse((string)current["UnlockableLevel"]);
			// Only the first inventory row with this ID counts, at any level and whether or not it
			// is equipped.
			int[] owned = player.Inventory.Find(item => item[0] == id);
			if (owned != null)
			{
				PlayerDict[id] = owned[1];
			}
			else
			{
				StoreInventory[id] = player.Level;
			}
			// An unlock level's list is created the first time an item with that level appears.
			if (!UnlockItems.ContainsKey(unlockableLevel))
			{
				UnlockItems.Add(unlockableLevel, new List<UnlockItem>());
			}
			UnlockItems[unlockableLevel].Add(new UnlockItem(id, type, premium));
			if (Faction.GetFaction((string)current["TextureID"]) != null)
			{
				UnlockItemsFactions.Add(id);
			}
			switch (type)
			{
				// bool.Parse throws a FormatException for anything other than true or false in any
				// letter case. Secondary and Support items join none of these lists.
				case "Weapon":
					(bool.Parse(premium) ? s_weaponsPremiumList : s_weaponsBaseList).Add(id);
					break;
				case "Armour":
					s_armoursList.Add(id);
					break;
				case "Accessory":
					s_aestheticItemsList.Add(id);
					break;
			}
		}
		// The whole loop runs in one frame; this single yield only delays the coroutine's end by a
		// frame.
		yield return null;
	}
	
	/// <summary>
	/// Rebuilds OfferItems from every Shop node's offer_items string. Entries are separated by ';'
	/// and each one has the form ID_multiplier. Example: "12_0.5;30_0.75;" gives {12: 0.5, 30:
	/// 0.75}.
	/// </summary>
	public static void LoadOfferItems ()
	{
		DataBase.DecryptDataFile("Items.xml");
		ItemSelector.OfferItems.Clear();
		Dictionary<int, float> offers = new Dictionary<int, float>();
		if (DataBase.s_itemsXMLTable != null)
		{
			Dictionary<int, Hashtable> itemsTable = (Dictionary<int, Hashtable>)DataBase.s_itemsXMLTable["Items"];
			Hashtable root = itemsTable[0];
			Dictionary<int, Hashtable> shopNodes = (Dictionary<int, Hashtable>)root["Shop"];
			foreach (Hashtable current in shopNodes.Values)
			{
				string[] entries = ((string)current["offer_items"]).Split(new char[]
				{
					';'
				});
				foreach (string entry in entries)
				{
					// Skips the empty piece that a trailing ';' leaves.
					if (!string.IsNullOrEmpty(entry))
					{
						string key = entry.Split(new char[]
						{
							'_'
						})[0];
						string multiplier = entry.Split(new char[]
						{
							'_'
						})[1];
						// Add throws if one ID appears in two entries, including entries in
						// different Shop nodes.
						offers.Add(int.Parse(key), float.Parse(multiplier));
					}
				}
			}
		}
		// If the items table was null, OfferItems ends up empty.
		ItemSelector.OfferItems = offers;
	}
}
