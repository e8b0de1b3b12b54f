/*
 * Saves, lists, loads and deletes game slots, each kept as one World element in a single encrypted
 * world file, and also encrypts and decrypts the items and settings files. EncryptDataFile and
 * DecryptDataFile do all reading and writing of file contents. For each known file they keep the
 * decoded bytes and a parsed Hashtable in static fields, and DecryptDataFile skips the disk once
 * those bytes exist, so after the first read the in-memory copy leads. SaveGame builds new file
 * text from the cached lines plus a World element from GameWriter, and DeleteGame filters and
 * renumbers those lines. The count, read and load methods walk the parsed table, and
 * SetEncrypterAES must run before any read or write.
 */
using UnityEngine;
using System.IO;
using System;
using System.Xml;
using System.Collections;
using System.Collections.Generic;
using clientPlatform;

/// <summary>
/// Class to Encrypt and dEncrypt XML Data
/// Class to read and save the character and game data
/// </summary>

public class DataBase
{
	public const string WORLD_FILE_NAME_TEMP = "worldTemp.data";
	public const string ITEM_FILE_NAME_TEMP = "ItemsTemp.xml";
	public const string SETTING_FILE_NAME_TEMP = "settingsTemp.data";

	/// <summary>
	/// EncryptDataFile and DecryptDataFile compare a given name against these three to choose which
	/// cache to fill, so any other name is written or read without touching a cache.
	/// </summary>
	public const string WORLD_FILE_NAME = "world.data";
	public const string ITEM_FILE_NAME = "Items.xml";
	public const string SETTING_FILE_NAME = "settings.data";

	/// <summary>
	/// Decoded UTF-8 bytes of the decrypted file; null means not read yet, which is what makes
	/// DecryptDataFile go to disk.
	/// </summary>
	public static byte[] s_itemsXML = null;
	public static byte[] s_worldData = null;

	/// <summary>
	/// Parsed form as the readers cast it: each element name maps to a Dictionary&lt;int,
	/// Hashtable&gt; of its occurrences (key 0 is the first), and attributes are string values.
	/// </summary>
	public static Hashtable s_itemsXMLTable = null;
	public static Hashtable s_worldDataTable = null;

	/// <summary>
	/// Slot summaries indexed by save id and filled by ReadGame; with ten entries, an id outside
	/// 0–9 cannot be stored.
	/// </summary>
	internal static string[] m_date = new string[10];
	internal static string[] m_name = new string[10];
	internal static int[] m_level= new int[10];
	internal static int[] m_money= new int[10];

	/// <summary>
	/// Changed only by CountGames(true); CountGames(false) returns it as it stands.
	/// </summary>
	public static int s_countGames = 0;
	/// <summary>
	/// Cleared at the start and set at the end of LoadPlayer and LoadGame, so code outside the
	/// coroutines can poll for completion through the getters.
	/// </summary>
	private static bool s_isLoadPlayer = false;
	private static bool s_isLoadGame = false;
	public static EncrypterAES s_encrypterAES = null;
	/// <summary>
	/// Written into every non-item file's DataFile wrapper and compared on read.
	/// </summary>
	private static string s_deviceUUID = null;
	
	
	/// <summary>
	/// Must run before EncryptDataFile or DecryptDataFile, because both call s_encrypterAES without
	/// a null check.
	/// </summary>
	public static void SetEncrypterAES()
	{
		s_encrypterAES = new EncrypterAES(Constants.globalG4M3AESPASS, true);
        s_deviceUUID = SystemInfo.deviceUniqueIdentifier;
	}
	
	public static bool GetIsLoadPlayer()
	{
		return s_isLoadPlayer;
	}
	
	public static bool GetIsLoadGame()
	{
		return s_isLoadGame;
	}
	
	/// <summary>
	/// In the Windows or macOS editor the root is Application.dataPath; on every other platform it
	/// is persistentDataPath. The returned path has no trailing slash, so callers add "/" before a
	/// file name.
	/// </summary>
	public static string CreateFolder(string folder)
    {
        if (Application.platform == RuntimePlatform.WindowsEditor || Application.platform == RuntimePlatform.OSXEditor)
        {
            if (!Directory.Exists(Application.dataPath + "/" + folder))
            {
                Directory.CreateDirectory(Application.dataPath + "/" + folder);
            }
            return (Application.dataPath + "/" + folder);
        }
        else 
        {
            if (!Directory.Exists(Application.persistentDataPath + "/" + folder))
            {
                Directory.CreateDirectory(Application.persistentDataPath + "/" + folder);
            }
            return (Application.persistentDataPath + "/" + folder);
        }
    }

    /// <summary>
    /// Uses the same root choice as CreateFolder but only tests for the file, without creating the
    /// Data folder.
    /// </summary>
    public static bool CheckFile(string name)
    {
        if (Application.platform == RuntimePlatform.WindowsEditor || Application.platform == RuntimePlatform.OSXEditor)
        {
            if (!File.Exists(Application.dataPath + "/Data/" + name))
            {
                return false;
            }
        }
        else
        {
            if (!File.Exists(Application.persistentDataPath + "/Data/" + name))
            {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Always goes through DecryptDataFile, which reads disk only while the cache is empty; returns
    /// 0 when no world file exists, because the table then stays null.
    /// </summary>
    public static int CountGames()
    {
		DataBase.DecryptDataFile(WORLD_FILE_NAME);
		int countID = 0;
		if(s_worldDataTable != null)
		{
			Dictionary<int, System.Collections.Hashtable> worldDataTableDict = (Dictionary<int, System.Collections.Hashtable>)s_worldDataTable["SavedGames"];
			System.Collections.Hashtable worldDataTable = worldDataTableDict[0];
			
			Dictionary<int, System.Collections.Hashtable> worlds = (Dictionary<int, System.Collections.Hashtable>)worldDataTable["World"];
			countID = worlds.Count;
		}
		return countID;
    }
    
    /// <summary>
    /// With reload false this returns the value stored by the last CountGames(true) and never
    /// touches the file.
    /// </summary>
    public static int CountGames(bool reload)
    {
		if(reload)
		{
		    DataBase.DecryptDataFile(WORLD_FILE_NAME);
			int countID = 0;
			if(s_worldDataTable != null)
			{
				Dictionary<int, System.Collections.Hashtable> worldDataTableDict = (Dictionary<int, System.Collections.Hashtable>)s_worldDataTable["SavedGames"];
				System.Collections.Hashtable worldDataTable = worldDataTableDict[0];
			
				Dictionary<int, System.Collections.Hashtable> worlds = (Dictionary<int, System.Collections.Hashtable>)worldDataTable["World"];
				countID = worlds.Count;
			}
			s_countGames = countID;
			return s_countGames;
		}
		else
		{
			return s_countGames;
		}
    }
    
    /// <summary>
    /// Matches ids by parsing each World's id attribute as an integer.
    /// </summary>
    public static bool CheckID (int ID)
    {
		DataBase.DecryptDataFile(WORLD_FILE_NAME);
        string key = CreateFolder("Data");
        string line = string.Empty;
		if(s_worldDataTable != null)
		{
			Dictionary<int, System.Collections.Hashtable> worldDataTableDict = (Dictionary<int, System.Collections.Hashtable>)s_worldDataTable["SavedGames"];
			System.Collections.Hashtable worldDataTable = worldDataTableDict[0];
			
			Dictionary<int, System.Collections.Hashtable> worlds = (Dictionary<int, System.Collections.Hashtable>)worldDataTable["World"];
			
			foreach(System.Collections.Hashtable world in worlds.Values)
			{
				if (ID == int.Parse((string)world["id"]))
				{
					return true;
				}
			}
		}

        return false;
    }

    /// <summary>
    /// Ids are written in file order, which is save order rather than numeric order; slots past the
    /// last World stay 0, the same value as id 0.
    /// </summary>
    public static int[] GetGamesID ()
    {
		DataBase.DecryptDataFile(WORLD_FILE_NAME);
        int countID = 0;
        int[] key = new int[10];

		if(s_worldDataTable != null)
		{
			Dictionary<int, System.Collections.Hashtable> worldDataTableDict = (Dictionary<int, System.Collections.Hashtable>)s_worldDataTable["SavedGames"];
			System.Collections.Hashtable worldDataTable = worldDataTableDict[0];
			
			Dictionary<int, System.Collections.Hashtable> worlds = (Dictionary<int, System.Collections.Hashtable>)worldDataTable["World"];
			
			foreach(System.Collections.Hashtable world in worlds.Values)
			{
				key[countID] = int.Parse((string)world["id"]);
				countID += 1;
			}
		}
        return key;
    }

    /// <summary>
    /// Fills only the entries at index id, taking the name, level and money from the boss of the
    /// faction whose ia is "false" (the human one).
    /// </summary>
    public static void ReadGame (int id)
    {
		DataBase.DecryptDataFile(WORLD_FILE_NAME);
		
		if(s_worldDataTable != null)
		{
			Dictionary<int, System.Collections.Hashtable> worldDataTableDict = (Dictionary<int, System.Collections.Hashtable>)s_worldDataTable["SavedGames"];
			System.Collections.Hashtable worldDataTable = worldDataTableDict[0];
			
			Dictionary<int, System.Collections.Hashtable> worlds = (Dictionary<int, System.Collections.Hashtable>)worldDataTable["World"];
			
			foreach(System.Collections.Hashtable world in worlds.Values)
			{
				if (id == int.Parse((string)world["id"]))
				{
					Dictionary<int, System.Collections.Hashtable> factions = (Dictionary<int, System.Collections.Hashtable>)world["Faction"];
					m_date[id] = (string)world["date"];
					
					foreach(System.Collections.Hashtable node in factions.Values)
					{
						Dictionary<int, System.Collections.Hashtable> bossnodeDict = (Dictionary<int, System.Collections.Hashtable>)node["Boss"];
						System.Collections.Hashtable bossnode = bossnodeDict[0];
						
						if ((string)node["ia"] == "false")
						{
							m_name[id] = (string)bossnode["name"];
							m_level[id] = int.Parse((string)bossnode["level"]);
							m_money[id] = int.Parse((string)bossnode["money"]);
						}
					}
				}
			}
		}
    }

    /// <summary>
    /// Rebuilds the whole file text: the XML header, the root element, every cached line except
    /// this slot's World, and a fresh World for this slot at the end.
    /// </summary>
    public static bool SaveGame (int id = 0)
    {
        string key = CreateFolder("Data");
        List<string> overWrite = new List<string>();
        int save_id = id;
        DateTime data_igual = DateTime.MaxValue;

        // Without an existing file there is nothing to keep, so the new text holds only the new
        // World.
        if (CheckFile(WORLD_FILE_NAME))
        {
            overWrite = CheckOverWrite(id);
        }

        // Must match the header string CheckOverWrite skips exactly, or each save would copy the
        // old header into the body.
        string result = "<?xml version=" + '"' + "1.0" + '"' + " encoding=" + '"' + "UTF-8" + '"' + "?>\n"; 
        result += "<SavedGames>\n";

        if (overWrite.Count > 0)
        {
            foreach (string line in overWrite)
            {
                result += line + "\n";
            }
        }

        // The new World always goes last, so a resaved slot moves to the end of the file and
        // GetGamesID order changes with it.
        result += GameWriter(save_id) + "\n";
        result += "</SavedGames>";
        
        // EncryptDataFile also replaces the cached bytes and table, so later reads see this save
        // without going to disk.
        DataBase.EncryptDataFile(WORLD_FILE_NAME, result);
		
		// Saving to a nonzero slot also writes the same state to slot 0; the inner call has id 0,
		// so the recursion is one level deep. Example: SaveGame(3) writes World 3, then
		// SaveGame(0) drops the World 0 line from the updated cache and appends a new World 0.
		if(id != 0)
		{
			SaveGame(0);
		}

        return true;
    }

    /// <summary>
    /// Returns the cached lines to keep, leaving out the header, both root tags and every line
    /// containing the text &lt;World id=" followed by id.
    /// </summary>
    private static List<string> CheckOverWrite(int id = 0)
    {
		DataBase.DecryptDataFile(WORLD_FILE_NAME);
        List<string> list = new List<string>();

        string key = CreateFolder("Data");
        string line = string.Empty;
		
		Stream memStream = new MemoryStream(s_worldData);
		using (StreamReader sr = new StreamReader(memStream))
        {
            // Line filtering removes a whole slot because GameWriter emits each World on a single
            // line and SaveGame joins lines with "\n".
            while ((line = sr.ReadLine()) != null)
            {
                if (!line.Contains("<World id=" + '"' + id) 
				&& (line != "<SavedGames>") 
                && (line != "</SavedGames>") 
                && (line != "<?xml version=" + '"' + "1.0" + '"' + " encoding=" + '"' + "UTF-8" + '"' + "?>"))
                {
                    list.Add(line);
                }
            }
        }
        return list;
    }

    /// <summary>
    /// Reads live game state from HCMap, Player, HCInventoryCharacter and Settings. The
    /// XmlTextWriter uses its default unindented formatting and never calls WriteStartDocument, so
    /// the result is one World element on one line with no declaration, ready to be placed inside
    /// SavedGames.
    /// </summary>
    public static string GameWriter(int id)
    {
        Player main = Player.GetPlayer(false);
        string OutStr = string.Empty;

        using (StringWriter writer = new StringWriter())
        {
            using (XmlTextWriter xmlWriter = new XmlTextWriter(writer))
            {
                    xmlWriter.WriteStartElement("World");
                    xmlWriter.WriteStartAttribute("id");
                    xmlWriter.WriteValue(id);
                    xmlWriter.WriteEndAttribute();
                    xmlWriter.WriteStartAttribute("date");
                    // Stored in the current culture's format and shown unchanged by ReadGame
                    // through m_date.
                    xmlWriter.WriteValue(DateTime.Now.ToString());
                    xmlWriter.WriteEndAttribute();
                    xmlWriter.WriteStartAttribute("turnCounter");
                    xmlWriter.WriteValue(HCMap.s_turnCounter);
                    xmlWriter.WriteEndAttribute();
                    for (int i = 0; i < HCMap.GetFactionsList().Count; i++)
                    {
                        Faction faction = HCMap.GetFactionsList()[i];
                        xmlWriter.WriteStartElement("Faction");
                        xmlWriter.WriteStartAttribute("name");
                        xmlWriter.WriteValue(faction.Name);
                        xmlWriter.WriteEndAttribute();
                        xmlWriter.WriteStartAttribute("Turn");
                        xmlWriter.WriteValue(faction.TurnIndex);
                        xmlWriter.WriteEndAttribute();
                        xmlWriter.WriteStartAttribute("ia");
                        // "true" marks a boss with a NonPlayer component; every loader treats the
                        // faction with ia "false" as the human player's.
                        if (faction.Boss.GetComponent<NonPlayer>())
                        {
                            xmlWriter.WriteValue("true");
                        }
                        else
                        {
                            xmlWriter.WriteValue("false");
                        }
                        xmlWriter.WriteEndAttribute();
                        xmlWriter.WriteStartElement("Boss");
                        xmlWriter.WriteStartAttribute("name");
                        xmlWriter.WriteValue(faction.Boss.Name);
                        xmlWriter.WriteEndAttribute();
                        xmlWriter.WriteStartAttribute("currentTerritory");
                        xmlWriter.WriteValue(faction.Boss.CurrentTerritory.Name);
                        xmlWriter.WriteEndAttribute();

                        // Every boss gets its stats, which LoadGame reads back for AI bosses. Only
                        // the human player's boss gets skill points, a position, the inventory and
                        // the list of new items. Inventory and ItemsNews are children of Faction,
                        // not of Boss.
                        if (faction.Boss.GetComponent<Player>())
                        {
                            xmlWriter.WriteStartAttribute("skillpoints");
                            xmlWriter.WriteValue(main.skillPoints);
                            xmlWriter.WriteEndAttribute();
                            xmlWriter.WriteStartAttribute("worldpositionX");
                            xmlWriter.WriteValue(main.transform.position.x);
                            xmlWriter.WriteEndAttribute();
                            xmlWriter.WriteStartAttribute("worldpositionY");
                            xmlWriter.WriteValue(main.transform.position.y);
                            xmlWriter.WriteEndAttribute();
                            xmlWriter.WriteStartAttribute("worldpositionZ");
                            xmlWriter.WriteValue(main.transform.position.z);
                            xmlWriter.WriteEndAttribute();
                        }
                            // These attribute names are read back by LoadPlayer and LoadGame,
                            // which map "dexterity" to Aim and "accuracy" to Precision in the same
                            // way.
                            xmlWriter.WriteStartAttribute("level");
                            xmlWriter.WriteValue(faction.Boss.Level);
                            xmlWriter.WriteEndAttribute();
                            xmlWriter.WriteStartAttribute("experience");
                            xmlWriter.WriteValue(faction.Boss.Experience);
                            xmlWriter.WriteEndAttribute();
                            xmlWriter.WriteStartAttribute("constitution");
                            xmlWriter.WriteValue(faction.Boss.Constitution);
                            xmlWriter.WriteEndAttribute();
                            xmlWriter.WriteStartAttribute("dexterity");
                            xmlWriter.WriteValue(faction.Boss.Aim);
                            xmlWriter.WriteEndAttribute();
                            xmlWriter.WriteStartAttribute("health");
                            xmlWriter.WriteValue(faction.Boss.Health);
                            xmlWriter.WriteEndAttribute();
                            xmlWriter.WriteStartAttribute("speed");
                            xmlWriter.WriteValue(faction.Boss.Speed);
                            xmlWriter.WriteEndAttribute();
                            xmlWriter.WriteStartAttribute("reload");
                            xmlWriter.WriteValue(faction.Boss.Reload);
                            xmlWriter.WriteEndAttribute();
                            xmlWriter.WriteStartAttribute("accuracy");
                            xmlWriter.WriteValue(faction.Boss.Precision);
                            xmlWriter.WriteEndAttribute();
                            xmlWriter.WriteStartAttribute("luck");
                            xmlWriter.WriteValue(faction.Boss.Luck);
                            xmlWriter.WriteEndAttribute();
                            xmlWriter.WriteStartAttribute("money");
                            xmlWriter.WriteValue(faction.Boss.Money);
                            xmlWriter.WriteEndAttribute();
                            xmlWriter.WriteStartAttribute("haircolor");
                            xmlWriter.WriteValue(faction.Boss.currentHairColor.ToString());
                            xmlWriter.WriteEndAttribute();
                            xmlWriter.WriteStartAttribute("class");
                            xmlWriter.WriteValue(faction.Boss.currentClass.ToString());
                            xmlWriter.WriteEndAttribute();
                            xmlWriter.WriteEndElement();
                        if (faction.Boss.GetComponent<Player>())
                        {
                            xmlWriter.WriteStartElement("Inventory");
                            Dictionary<int, int> equipedItems = main.GetEquipedItems();
                            // Each entry is an int[] of id, level and equipped; LoadPlayer
                            // rebuilds it in that index order.
                            foreach (int[] item in main.Inventory)
                            {
                                xmlWriter.WriteStartElement("item");
                                xmlWriter.WriteStartAttribute("id");
                                xmlWriter.WriteValue(item[0]);
                                xmlWriter.WriteEndAttribute();
                                xmlWriter.WriteStartAttribute("level");
                                xmlWriter.WriteValue(item[1]);
                                xmlWriter.WriteEndAttribute();
                                xmlWriter.WriteStartAttribute("equipped");
                                xmlWriter.WriteValue(item[2]);
                                xmlWriter.WriteEndAttribute();
                                xmlWriter.WriteEndElement();
                            }
                            xmlWriter.WriteEndElement();
                            xmlWriter.WriteStartElement("ItemsNews");
                            foreach (int itmnews in HCInventoryCharacter.GetItemsNews())
                            {
                                xmlWriter.WriteStartElement("itemNew");
                                xmlWriter.WriteStartAttribute("id");
                                xmlWriter.WriteValue(itmnews);
                                xmlWriter.WriteEndAttribute();
                                xmlWriter.WriteEndElement();
                            }
                            xmlWriter.WriteEndElement();
                        }
                        // Territories are stored by name and resolved again with
                        // Territory.GetTerritory when loading.
                        xmlWriter.WriteStartElement("ConquestTerritories");
                        foreach (Territory territory in faction.ConquestTerritories)
                        {
                            xmlWriter.WriteStartElement("Territory");
                            xmlWriter.WriteStartAttribute("name");
                            xmlWriter.WriteValue(territory.Name);
                            xmlWriter.WriteEndAttribute();
                            xmlWriter.WriteEndElement();
                        }
                        xmlWriter.WriteEndElement();
                        xmlWriter.WriteEndElement();
                    }
                    // Statistics and StatisticsOnline are children of World and come after all
                    // factions.
                    xmlWriter.WriteStartElement("Statistics");
                    foreach (Statistic stat in Settings.StatList.Values)
                    {
                        xmlWriter.WriteStartElement("Stat");
                        xmlWriter.WriteStartAttribute("ID");
                        xmlWriter.WriteValue(stat.ID);
                        xmlWriter.WriteEndAttribute();
                        xmlWriter.WriteStartAttribute("Name");
                        xmlWriter.WriteValue(stat.Name);
                        xmlWriter.WriteEndAttribute();
                        xmlWriter.WriteStartAttribute("Value");
                        xmlWriter.WriteValue(stat.Value.ToString());
                        xmlWriter.WriteEndAttribute();
                        xmlWriter.WriteStartAttribute("Hidden");
                        xmlWriter.WriteValue(stat.Hidden.ToString());
                        xmlWriter.WriteEndAttribute();
                        xmlWriter.WriteEndElement();
                    }
                    xmlWriter.WriteEndElement();

                    xmlWriter.WriteStartElement("StatisticsOnline");
                    foreach (Statistic stat in Settings.StatOnlineList.Values)
                    {
                        xmlWriter.WriteStartElement("StatOnline");
                        xmlWriter.WriteStartAttribute("ID");
                        xmlWriter.WriteValue(stat.ID);
                        xmlWriter.WriteEndAttribute();
                        xmlWriter.WriteStartAttribute("Name");
                        xmlWriter.WriteValue(stat.Name);
                        xmlWriter.WriteEndAttribute();
                        xmlWriter.WriteStartAttribute("Value");
                        xmlWriter.WriteValue(stat.Value.ToString());
                        xmlWriter.WriteEndAttribute();
                        xmlWriter.WriteStartAttribute("Hidden");
                        xmlWriter.WriteValue(stat.Hidden.ToString());
                        xmlWriter.WriteEndAttribute();
                        xmlWriter.WriteEndElement();
                    }
                    xmlWriter.WriteEndElement();
                    // Closes World; the elements opened and closed must stay balanced, or the
                    // single-line slot no longer parses.
                    xmlWriter.WriteEndElement(); 
                    // The writer is flushed before reading the StringWriter so that buffered
                    // output is included in the result.
                    xmlWriter.Flush();
                    OutStr = writer.ToString();
            }
        }
        return OutStr;
    }
    
	/// <summary>
	/// Coroutine run through StartCoroutine; s_isLoadGame is false until the world, factions and
	/// statistics are all restored. normalLoad is passed to Player.GetPlayer and also controls
	/// whether statistics are restored.
	/// </summary>
	public static IEnumerator LoadGame(int id, bool normalLoad = false, bool loadPlayerEquip = true)
	{
		s_isLoadGame = false;

		if (Player.GetPlayer(normalLoad) == null)
		{
			UnityEngine.Debug.LogWarning("GPGS: main Null");
		}

        if (Player.GetPlayer(normalLoad).Name == string.Empty)
        {
            UnityEngine.Debug.LogWarning("GPGS: Name vazio");
        }

        // Waits for the player's stats and inventory before the factions are built, because the
        // human faction reuses the player's GameObject as its boss.
        yield return Player.GetPlayer(normalLoad).StartCoroutine(
			LoadPlayer(id, Player.GetPlayer(normalLoad)));
		// After LoadPlayer this normally hits the cache rather than the disk.
		DataBase.DecryptDataFile(WORLD_FILE_NAME);
		System.Collections.Hashtable statsWorld = null;
		
		if(s_worldDataTable != null)
		{
			Dictionary<int, System.Collections.Hashtable> worldDataTableDict = (Dictionary<int, System.Collections.Hashtable>)s_worldDataTable["SavedGames"];
			System.Collections.Hashtable worldDataTable = worldDataTableDict[0];
			
			Dictionary<int, System.Collections.Hashtable> worlds = (Dictionary<int, System.Collections.Hashtable>)worldDataTable["World"];
			foreach(System.Collections.Hashtable world in worlds.Values)
			{
				if (id == int.Parse((string)world["id"]))
				{
					statsWorld = world;
					Dictionary<int, System.Collections.Hashtable> factions = (Dictionary<int, System.Collections.Hashtable>)world["Faction"];
					foreach(System.Collections.Hashtable faction in factions.Values)
					{
						GameObject bossObject = null;
						// The human faction takes the existing player object; each AI faction gets
						// a new instance of the AI prefab on every load.
						if ((string)faction["ia"] == "false")
						{
							if (Player.GetPlayer(normalLoad) == null)
							{
								UnityEngine.Debug.LogWarning("GPGS: Player.GetPlayer(JOGADOR_LOGADO_GPGS) Null");
							}
							else if (Player.GetPlayer(normalLoad).gameObject == null)
							{
                                while(Player.GetPlayer(normalLoad) == null)
                                {
                                    UnityEngine.Debug.LogWarning("GPGS: Waiting null");
                                    yield return null;
                                }
                                UnityEngine.Debug.LogWarning("GPGS: Waiting");
                                yield return null;
								bossObject = Player.GetPlayer(normalLoad).gameObject;
							}
							else
							{
                                UnityEngine.Debug.LogWarning("GPGS: OK");
								bossObject = Player.GetPlayer(normalLoad).gameObject;
							}
						}
						else
						{
							bossObject = (GameObject)UnityEngine.Object.Instantiate(Resources.Load("Prefabs/GameComponent/AI"));
						}

						Dictionary<int, System.Collections.Hashtable> bossnodeDict = (Dictionary<int, System.Collections.Hashtable>)faction["Boss"];
						System.Collections.Hashtable bossnode = bossnodeDict[0];
						
						// A freshly loaded map holds no factions, so each is made as HCManager.AddFaction
						// makes it, with its boss standing on and owning its territory.
						Faction newFaction = new GameObject((string)faction["name"]).AddComponent<Faction>();
						newFaction.Name = (string)faction["name"];
						bossObject.GetComponent<Character>().Name = (string)bossnode["name"];
						bossObject.GetComponent<Character>().CurrentTerritory = Territory.GetTerritory((string)bossnode["currentTerritory"]);
						newFaction.Boss = bossObject.GetComponent<Character>();
						newFaction.Boss.CurrentFaction = newFaction;
						newFaction.Boss.CurrentTerritory.Owner = newFaction.Boss;
						// Only AI bosses take stats from the file here, since LoadPlayer already
						// filled the human boss; CurrentHealth starts at the saved full health.
						if ((string)faction["ia"] == "true")
						{
							bossObject.GetComponent<Character>().Level = int.Parse((string)bossnode["level"]);
							bossObject.GetComponent<Character>().Constitution = int.Parse((string)bossnode["constitution"]);
							bossObject.GetComponent<Character>().Aim = int.Parse((string)bossnode["dexterity"]);
							bossObject.GetComponent<Character>().Health = int.Parse((string)bossnode["health"]);
							bossObject.GetComponent<Character>().Speed = int.Parse((string)bossnode["speed"]);
							bossObject.GetComponent<Character>().Reload = int.Parse((string)bossnode["reload"]);
							bossObject.GetComponent<Character>().Precision = int.Parse((string)bossnode["accuracy"]);
							bossObject.GetComponent<Character>().Luck = int.Parse((string)bossnode["luck"]);
							bossObject.GetComponent<Character>().Money = int.Parse((string)bossnode["money"]);
							bossObject.GetComponent<Character>().Experience = int.Parse((string)bossnode["experience"]);
							bossObject.GetComponent<Character>().currentHairColor = (Character.HairColor)System.Enum.Parse(typeof(Character.HairColor), (string)bossnode["haircolor"]);
							bossObject.GetComponent<Character>().CurrentHealth = int.Parse((string)bossnode["health"]);
							bossObject.GetComponent<Character>().currentClass = (Character.Class)System.Enum.Parse(typeof(Character.Class), (string)bossnode["class"]);
							string out_red;
							string out_green;
							string out_blue;
							if (faction["color"] != null)
							{
								Dictionary<int, System.Collections.Hashtable> colorsDict = (Dictionary<int, System.Collections.Hashtable>)faction["color"];
								System.Collections.Hashtable colors = colorsDict[0];
								out_red = (string)colors["red"];
								out_green = (string)colors["green"];
								out_blue = (string)colors["blue"];
								newFaction.FactionColor = (new Color(uint.Parse(out_red, System.Globalization.NumberStyles.Float), uint.Parse(out_green, System.Globalization.NumberStyles.Float), uint.Parse(out_blue, System.Globalization.NumberStyles.Float)));
							}
							Dictionary<int, System.Collections.Hashtable> itemlistDict = (Dictionary<int, System.Collections.Hashtable>)faction["items"];
							if (itemlistDict != null)
							foreach(System.Collections.Hashtable item in itemlistDict.Values)
							{
								out_red = (string)item["red"];
								out_green = (string)item["green"];
								out_blue = (string)item["blue"];
								newFaction.Inventory.Add(new int[]{int.Parse((string)item["id"]), int.Parse((string)item["amount"]), new Color(uint.Parse(out_red, System.Globalization.NumberStyles.Float), uint.Parse(out_green, System.Globalization.NumberStyles.Float), uint.Parse(out_blue, System.Globalization.NumberStyles.Float)).GetHashCode()});
							}
						}
						else
						{
							// For the human boss, equipment is applied again once the faction
							// links are set.
							Player bossPlayer = bossObject.GetComponent<Player>();
							yield return bossPlayer.StartCoroutine(ItemSelector.LoadPlayerEquip(bossPlayer));
						}
						// Each Territory is a child of the faction's one ConquestTerritories element.
						Dictionary<int, System.Collections.Hashtable> conquestTerritoriesDict = (Dictionary<int, System.Collections.Hashtable>)((Dictionary<int, System.Collections.Hashtable>)faction["ConquestTerritories"])[0]["Territory"];
						if (conquestTerritoriesDict != null)
						{
							foreach(System.Collections.Hashtable conquestTerritories in conquestTerritoriesDict.Values)
							{
								newFaction.ConquestTerritories.Add(Territory.GetTerritory((string)conquestTerritories["name"]));
								// Sets the owner on the territory just appended, so every listed
								// territory points back to the new faction.
								newFaction.ConquestTerritories[newFaction.ConquestTerritories.Count - 1].OwnerFaction = newFaction;
							}
						}
					}
				}
			}
		}
		
		// The statistics come from the loaded World. On a first load in this run the lists are
		// created first, so there are entries to restore.
		if (statsWorld != null)
		{
			if (Settings.StatList.Count == 0)
			{
				yield return Player.GetPlayer(normalLoad).StartCoroutine(Settings.CreateStats());
			}
			Dictionary<int, System.Collections.Hashtable> statsDataTableDict = (Dictionary<int, System.Collections.Hashtable>)statsWorld["Statistics"];
			System.Collections.Hashtable statsDataTable = statsDataTableDict[0];
			
			Dictionary<int, System.Collections.Hashtable> statsDataTableList = (Dictionary<int, System.Collections.Hashtable>)statsDataTable["Stat"];
			foreach(System.Collections.Hashtable statData in statsDataTableList.Values)
			{
				int statID = int.Parse((string)statData["ID"]);
				// Statistics are restored only when normalLoad is true, and from the offline list
				// only IDs 1 and 2; every other stat keeps its current value.
				if(Settings.StatList.ContainsKey(statID) && normalLoad == true)
				{
					switch (statID)
					{
					case 1:
						Settings.StatList[statID].Value = int.Parse((string)statData["Value"]);
						break;
					case 2:
						Settings.StatList[statID].Value = int.Parse((string)statData["Value"]);
						break;
					default:
						break;
					}
				}
			}

			Dictionary<int, System.Collections.Hashtable> statsDataTableOnlineDict = (Dictionary<int, System.Collections.Hashtable>)statsWorld["StatisticsOnline"];
			System.Collections.Hashtable statsDataTableOnline = statsDataTableOnlineDict[0];
			
			Dictionary<int, System.Collections.Hashtable> statsDataTableListONline = (Dictionary<int, System.Collections.Hashtable>)statsDataTableOnline["StatOnline"];
			foreach(System.Collections.Hashtable statData in statsDataTableListONline.Values)
			{
				int statID = int.Parse((string)statData["ID"]);
				// Unlike the offline list, every online stat whose ID exists in StatOnlineList is
				// restored.
				if(Settings.StatOnlineList.ContainsKey(statID) && normalLoad == true)
				{
					switch (statID)
					{
					default:
						Settings.StatOnlineList[statID].Value = int.Parse((string)statData["Value"]);
						break;
					}
				}
			}
		}
		
		// Set last, so pollers see true only after the statistics have been applied as well.
		s_isLoadGame = true;
	}

	/// <summary>
	/// Coroutine that copies the human boss of slot id onto player. Fields are overwritten, but
	/// items are appended to player.Inventory, which is not cleared here. s_isLoadPlayer turns true
	/// when it finishes, even if no matching slot was found.
	/// </summary>
	public static IEnumerator LoadPlayer(int id, Player player)
    {
        s_isLoadPlayer = false;

		DataBase.DecryptDataFile(WORLD_FILE_NAME);
		if(s_worldDataTable != null)
		{
			Dictionary<int, System.Collections.Hashtable> worldDataTableDict = (Dictionary<int, System.Collections.Hashtable>)s_worldDataTable["SavedGames"];
			System.Collections.Hashtable worldDataTable = worldDataTableDict[0];
			
			Dictionary<int, System.Collections.Hashtable> worlds = (Dictionary<int, System.Collections.Hashtable>)worldDataTable["World"];
			foreach(System.Collections.Hashtable world in worlds.Values)
			{
				if (id == int.Parse((string)world["id"]))
				{
					Dictionary<int, System.Collections.Hashtable> factions = (Dictionary<int, System.Collections.Hashtable>)world["Faction"];
					foreach(System.Collections.Hashtable node in factions.Values)
					{
						Dictionary<int, System.Collections.Hashtable> bossnodeDict = (Dictionary<int, System.Collections.Hashtable>)node["Boss"];
						System.Collections.Hashtable bossnode = bossnodeDict[0];
						if ((string)node["ia"] == "false")
						{
							player.Name = (string)bossnode["name"];
							player.Level = int.Parse((string)bossnode["level"]);
							player.Constitution = int.Parse((string)bossnode["constitution"]);
							player.Aim = int.Parse((string)bossnode["dexterity"]);
							player.Health = int.Parse((string)bossnode["health"]);
							player.Speed = int.Parse((string)bossnode["speed"]);
							player.Reload = int.Parse((string)bossnode["reload"]);
							player.Precision = int.Parse((string)bossnode["accuracy"]);
							player.Luck = int.Parse((string)bossnode["luck"]);
							player.Money = int.Parse((string)bossnode["money"]);
							player.skillPoints = int.Parse((string)bossnode["skillpoints"]);
							player.Experience = int.Parse((string)bossnode["experience"]);
							player.currentHairColor = (Character.HairColor)Enum.Parse(typeof(Character.HairColor), (string)bossnode["haircolor"]);
							player.currentClass = (Character.Class)Enum.Parse(typeof(Character.Class), (string)bossnode["class"]);
							// The player is restored at full health, since current health is not
							// saved.
							player.CurrentHealth = player.Health;
							Dictionary<int, System.Collections.Hashtable> inventory = (Dictionary<int, System.Collections.Hashtable>)node["Inventory"];
							if (inventory.Count > 0)
							{
								foreach(System.Collections.Hashtable invent in inventory.Values)
								{
									Dictionary<int, System.Collections.Hashtable> itemlist = (Dictionary<int, System.Collections.Hashtable>)invent["item"];
									// Collects loaded ids so that premium items already in the
									// save keep their saved level and equipped values.
									List<int> inventoryIDs = new List<int>();
									foreach(System.Collections.Hashtable item in itemlist.Values)
									{
										player.Inventory.Add(new int[]{int.Parse((string)item["id"]), int.Parse((string)item["level"]), int.Parse((string)item["equipped"])});
										inventoryIDs.Add(int.Parse((string)item["id"]));
									}
									// Each premium item from Settings whose id is not in the save
									// is appended. Example: saved ids {4, 7} and premium ids {7,
									// 9} add only the entry for 9.
									foreach (int [] item in Settings.GetPremiumItems())
									{
										if (!inventoryIDs.Contains (item[0]))
										{
											player.Inventory.Add(item);
										}
									}
									// Equipment is applied only after the inventory list is
									// complete.
									yield return player.StartCoroutine(ItemSelector.LoadPlayerEquip(player));
								}
							}
						}
					}
				}
			}
		}
		
        s_isLoadPlayer = true;
		
		yield return null;
    }

    /// <summary>
    /// Removes slot id and moves every higher slot down by one, then rewrites the file and its
    /// cache through EncryptDataFile.
    /// </summary>
    public static bool DeleteGame(int id)
    {
		DataBase.DecryptDataFile(WORLD_FILE_NAME);
		if(s_worldDataTable != null)
		{
			Dictionary<int, System.Collections.Hashtable> worldDataTableDict = (Dictionary<int, System.Collections.Hashtable>)s_worldDataTable["SavedGames"];
			System.Collections.Hashtable worldDataTable = worldDataTableDict[0];
			
			Dictionary<int, System.Collections.Hashtable> worlds = (Dictionary<int, System.Collections.Hashtable>)worldDataTable["World"];
			int worldCount = 0;
			foreach(KeyValuePair<int, System.Collections.Hashtable> node in worlds)
			{
				// If no World has this id, worldCount stays 0 and the entry under key 0 is
				// removed.
				if(node.Value.ContainsKey("id") && int.Parse((string)node.Value["id"]) == id)
				{
					worldCount = node.Key;
					break;
				}
			}
			worlds.Remove(worldCount);
		}

        string key = CreateFolder("Data");
        List<string> overWrite = new List<string>();
        string line = string.Empty;
		// The text pass works on the cached bytes, which DecryptDataFile above has filled whenever
		// the file exists.
		if (s_worldData != null)
		{
			Stream memStream = new MemoryStream(s_worldData);
			using (StreamReader sr = new StreamReader(memStream))
			{
				while ((line = sr.ReadLine()) != null)
				{
					// Header and root lines are kept because they do not contain the World prefix.
					if (!line.Contains("<World id=" + '"' + id))
					{
						overWrite.Add(line);
					}
				}
			}
		}
        string result = string.Empty;
        if (overWrite.Count > 0)
        {
            foreach (string giveline in overWrite)
            {
                string cline = giveline;
                // Each line is tested against its original text, so it shifts at most once.
                // Example: deleting id 2 from worlds 0–3 turns <World id="3" into <World id="2"
                // when i is 2; i then runs past id 3, and no other original line matches.
                for (int i = id; i < overWrite.Count; i++)
                {
                    if (giveline.Contains("<World id=" + '"' + (i + 1)))
                    {
                        cline = cline.Replace("<World id=" + '"' + (i + 1), "<World id=" + '"' + i);
                    }
                }
                result += cline + "\n";
            }
        }
        // An empty result is still encrypted and written when there were no lines to keep.
        DataBase.EncryptDataFile(WORLD_FILE_NAME, result);

        return true;
    }
    
    /// <summary>
    /// Path of the world temp file in the Data folder for Android, iOS, the two editors and the
    /// Windows player; any other platform gets an empty string.
    /// </summary>
    public static string GetDataPath()
    {
        string file = string.Empty;
        switch (Application.platform)
        {
            case RuntimePlatform.Android:
                file = Application.persistentDataPath + "/Data/" + WORLD_FILE_NAME_TEMP;
                break;
            case RuntimePlatform.IPhonePlayer:
                file = Application.persistentDataPath + "/Data/" + WORLD_FILE_NAME_TEMP;
                break;
            case RuntimePlatform.WindowsEditor:
                file = Application.dataPath + "/Data/" + WORLD_FILE_NAME_TEMP;
                break;
            case RuntimePlatform.OSXEditor:
                file = Application.dataPath + "/Data/" + WORLD_FILE_NAME_TEMP;
                break;
            case RuntimePlatform.WindowsPlayer:
                file = Application.persistentDataPath + "/Data/" + WORLD_FILE_NAME_TEMP;
                break;
        }

        return file;
    }
    
	/// <summary>
	/// Wrapper that JsonFx serializes around non-item files, pairing the content with the saving
	/// device's identifier.
	/// </summary>
	public class DataFile 
	{
		public string m_deviceUUID = null;
		public string m_data = null;
		public DataFile(string deviceUUID, string data)
		{
			m_deviceUUID = deviceUUID;
			m_data = data;
		}
		/// <summary>
		/// The parameterless constructor lets JsonReader.Deserialize create the object before
		/// filling its public fields.
		/// </summary>
		public DataFile(){}
	}

    /// <summary>
    /// The cache is updated before the disk, so the in-memory copy reflects dataFile even if the
    /// write below throws.
    /// </summary>
    public static void EncryptDataFile(string fileName, string dataFile)
    {
        DataBase.DataFile df = new DataBase.DataFile(s_deviceUUID, dataFile);
		if(fileName == WORLD_FILE_NAME)
		{
			s_worldData = new System.Text.UTF8Encoding().GetBytes(dataFile);
			s_worldDataTable = XMLparser.ConvertToHashtable(s_worldData);
		}
		else if(fileName == ITEM_FILE_NAME)
		{
			s_itemsXML = new System.Text.UTF8Encoding().GetBytes(dataFile);
			s_itemsXMLTable = XMLparser.ConvertToHashtable(s_itemsXML);
		}
		else if(fileName == SETTING_FILE_NAME)
		{
			Settings.s_settings = new System.Text.UTF8Encoding().GetBytes(dataFile);
			Settings.s_settingsTable = XMLparser.ConvertToHashtable(Settings.s_settings);
		}
		
		string encryptedDataFile = string.Empty;
		// The items file is encrypted as raw XML; every other file is first wrapped in DataFile
		// JSON, and DecryptDataFile follows the same rule when unwrapping.
		if(fileName == ITEM_FILE_NAME)
		{
			encryptedDataFile = dataFile;
		}
		else
		{
			encryptedDataFile = JsonFx.Json.JsonWriter.Serialize(df);
		}
        encryptedDataFile = s_encrypterAES.encryptString(encryptedDataFile);
        
		// Overwrites the whole file in the Data folder under its plain name.
		File.WriteAllText(CreateFolder("Data") + "/" + fileName, encryptedDataFile);
    }
    
    /// <summary>
    /// Reads the file only when its cache is empty and the file exists; otherwise nothing changes,
    /// so a missing file leaves the table null, which callers test for.
    /// </summary>
    public static void DecryptDataFile(string fileName)
    {
		bool doDecrypt = true;
		if(fileName == WORLD_FILE_NAME && s_worldData != null)
		{
			doDecrypt = false;
		}
		else if(fileName == ITEM_FILE_NAME && s_itemsXML != null)
		{
			doDecrypt = false;
		}
		else if(fileName == SETTING_FILE_NAME && Settings.s_settings != null)
		{
			doDecrypt = false;
		}
		
		string worldPath = DataBase.CreateFolder("Data") + "/" + fileName;
		if(CheckFile(fileName) && doDecrypt)
		{
			FileStream fs = new FileStream(worldPath, FileMode.Open, FileAccess.Read);
            int fileSize = (int)fs.Length;
            byte[] data = new byte[fileSize];
            try
            {
                int n;
                int offset = 0;
                // Loops because a single Read may return fewer bytes than requested; it stops when
                // Read returns 0 or the buffer is full.
                while ((n = fs.Read(data, offset, fileSize - offset)) > 0)
                {
                    offset += n;
                }
            }
            catch (Exception e)
            {
				UnityEngine.Debug.LogWarning("Exception: " + e.ToString());
            }
            finally
            {
                fs.Close();
            }
			// The file holds the encrypted text as UTF-8, matching File.WriteAllText in
			// EncryptDataFile.
			string dataFile = new System.Text.UTF8Encoding().GetString(data);

            dataFile = s_encrypterAES.decryptString(dataFile);
            
            // Non-item files carry the DataFile wrapper, so only its m_data is kept as the XML
            // text.
            if(fileName != ITEM_FILE_NAME)
			{
				DataBase.DataFile df = JsonFx.Json.JsonReader.Deserialize<DataBase.DataFile>(dataFile);
	            dataFile = df.m_data;
	            if(!df.m_deviceUUID.Equals(s_deviceUUID))
	            {
	            }
			}
			
			// Only the three known names fill a cache; a file with any other name is decrypted and
			// then discarded.
			if(fileName == WORLD_FILE_NAME)
			{
				worldPath = DataBase.CreateFolder("Data") + "/" + WORLD_FILE_NAME_TEMP;
				s_worldData = new System.Text.UTF8Encoding().GetBytes(dataFile);
				s_worldDataTable = XMLparser.ConvertToHashtable(s_worldData);
			}
			else if(fileName == ITEM_FILE_NAME)
			{
				worldPath = DataBase.CreateFolder("Data") + "/" + ITEM_FILE_NAME_TEMP;
				s_itemsXML = new System.Text.UTF8Encoding().GetBytes(dataFile);
				s_itemsXMLTable = XMLparser.ConvertToHashtable(s_itemsXML);
			}
			else if(fileName == SETTING_FILE_NAME)
			{
				worldPath = DataBase.CreateFolder("Data") + "/" + SETTING_FILE_NAME_TEMP;
				Settings.s_settings = new System.Text.UTF8Encoding().GetBytes(dataFile);
				Settings.s_settingsTable = XMLparser.ConvertToHashtable(Settings.s_settings);
			}
		}
	}

	/// <summary>
	/// Deletes the named file inside the Data folder, creating that folder first if it is missing;
	/// File.Delete does not throw when the file itself is absent.
	/// </summary>
	public static void DeleteDataFileTemp(string fileName)
	{
		File.Delete(DataBase.CreateFolder("Data") + "/" + fileName);
	}
}
