/*
 * Keeps the game's global options, energy economy, statistics, achievements and leaderboards in
 * static fields and saves them as an XML document that is handed to DataBase for encryption. Start
 * runs on a persistent object: on first run it seeds defaults, achievements and leaderboards and
 * saves them, and otherwise LoadSettings rebuilds state from the decrypted table in
 * s_settingsTable. A coroutine ticks about once a second, advancing the play-time statistic and
 * completing achievements against StatList, and it saves after each completion. SaveSettings
 * pushes improved leaderboard scores to the platform before writing the file, and LoadSettings
 * adds the energy regenerated since the saved timestamp. CreateStats must fill StatList before
 * SetPercentGameComplete indexes it; the tracker and the stats part of SaveSettings skip their
 * stat work while it is empty.
 */
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using System.IO;
using System;

using UnityEngine;

public class Settings : MonoBehaviour
{
    #region Constants

    /// <summary>
    /// Joystick sensitivity bounds. On first run Sensitivity is set to Lerp(150, 50, 0.5) = 100,
    /// replacing the field default of 80.
    /// </summary>
    public const float MAX_JOY_SENSITIVITY = 150.0f;
    public const float MIN_JOY_SENSITIVITY = 50.0f;
    /// <summary>
    /// Accelerometer bounds. On first run Accelerometer is set to Lerp(0.01, 0.3, 0.5) = 0.155.
    /// </summary>
    public const float MAX_ACC_SENSITIVITY = 0.01f;
    public const float MIN_ACC_SENSITIVITY = 0.3f;

    /// <summary>
    /// Energy taken by SpendEnerG for one online match, from the free pool first and from the
    /// premium pool only when the free pool is short.
    /// </summary>
    public const int ENERG_TO_PLAY = 15;
    /// <summary>
    /// Regeneration rate used by CalculateEnerG. At 0.4 per minute, an empty free pool of 100
    /// refills in 250 minutes.
    /// </summary>
    public const float ENERG_PER_MINUTE = 0.4f;

    public const int DIAMONDS_WIN_FOR_LEVEL = 5;

    // Achivemens Percent
    private const int PERCENT_FACTIONS_DEFEATS_MAX = 60;
    /// <summary>
    /// Used by SetPercentGameComplete as (TOTAL_FACTIONS - (remaining - 1)) * 12. For example, 3
    /// remaining factions give (5 - 2) * 12 = 36.
    /// </summary>
    private const int TOTAL_FACTIONS = 5;
    private const int PERCENT_CONQUEST_TERRITORY_MAX = 5;
    private const int PERCENT_ACHIVIEMENTS_MAX = 5;
    private const int PERCENT_BASE_WEAPONS_MAX = 5;
    private const int PERCENT_BASE_ARMOURS_MAX = 5;
    private const int PERCENT_BASE_ITEMS_MAX = 10;
    private const int PERCENT_BASE_ODDGUN_MAX = 5;
    private const int PERCENT_BASE_ODD23_MAX = 1;
    private const int PERCENT_BASE_BOTTLES_MAX = 1;
    private const int PERCENT_BASE_HOSTAGES_MAX = 1;
    private const int PERCENT_BASE_MUTANTE_MAX = 1;
    private const int PERCENT_BASE_SURVIVAL_MAX = 1;
    private const int TOTAL_EVENT_WIN = 5;
    /// <summary>
    /// Seconds in 24 hours. Stat 0 rises by one on each tracker tick, so DAY AND NIGHT needs that
    /// many ticks of tracked time.
    /// </summary>
    private const int ACHIVIEMENT_DAY_AND_NIGHT = 86400;
    private const int ACHIVIEMENT_BULLETHEAD = 250;
    private const int ACHIVIEMENT_LUCKY_SEVEN = 777;
    private const int ACHIVIEMENT_DESERT_WALKER = 25;
    private const int ACHIVIEMENT_BETTER_WITH_EXPLOSIVES = 30;
    private const int ACHIVIEMENT_I_AM_THE_LAW = 50;
    private const int ACHIVIEMENT_THE_COLLECTIONIST = 15;
    private const int ACHIVIEMENT_MUTANT_KILLER = 200;
    private const int ACHIVIEMENT_RAZOR_EDGE = 30;
    private const int ACHIVIEMENT_UNBREAKABLE = 25;
    /// <summary>
    /// Evaluates to 5 * 15 = 75, the value DODGE THIS requires.
    /// </summary>
    private const int ACHIVIEMENT_DODGE_THIS = (int)(PERCENT_ACHIVIEMENTS_MAX * 15);
    
    #endregion

    #region Variables

    #region Variables Static

    public static byte[] s_settings;
    /// <summary>
    /// Not assigned in this class. LoadSettings reads it as nested Dictionary&lt;int, Hashtable&gt;
    /// maps keyed by element name, with index 0 as the first element and every attribute value as a
    /// string. When it is null, LoadSettings changes nothing.
    /// </summary>
    public static Hashtable s_settingsTable;
    
    public static float SFXVolume = 1.0f;
    public static float MusicVolume = 1.0f;
    public static float Sensitivity = 80f;
    public static float Accelerometer = 0.05f;

    public static bool ShowFlickeringTutorial = false;
    public static bool ShowOdd23Tutorial = false;
    public static bool ShowPlatformTutorial = false;
    public static bool ShowCreateCharaTutorial = false;
    public static bool ShowMapTutorial = false;
    public static bool ShowShoppingTutorial = false;
    public static bool ShowPremiumShoppingTutorial = false;
    public static bool ShowOnlineTutorial = false;

    public static bool s_hiGraphics = false;

    public static bool s_cheatsActived = false;
    public static bool s_firstPlay = false;

    /// <summary>
    /// Timestamp stored in the Times element. It is replaced by NISTTime.GetTime() on first run and
    /// on every load, and the loaded value is compared with the saved one to regenerate energy and
    /// expire passes.
    /// </summary>
    public static System.DateTime dateTime = System.DateTime.Now;
    public static bool SecretCaveDiscovered = false;
    public static string SecretCaveName = string.Empty;

    // ONLINE
    public static int s_maxEnerG = 100;
    /// <summary>
    /// Upper bounds used when LoadSettings clamps the free and premium energy pools.
    /// </summary>
    public static int s_maxEnerGPremium = 100;

    /// <summary>
    /// While either pass is set, SpendEnerG takes no energy and sends no analytics event.
    /// LoadSettings clears the passes according to the current date.
    /// </summary>
    public static bool s_DayPass = false;
    public static bool s_WeekendPass = false;
    public static int s_diamonds = 0;
    public static int s_countWinDiamondsForAccount = 0;
    public static int s_experienceBoost = 0;

    /// <summary>
    /// Achievements are keyed 1 to 16 by CreateAchivements, or by the saved IDs when loaded. Each
    /// one names a StatList key and a target value.
    /// </summary>
    public static Dictionary<int, Achievement> AchivementList = new Dictionary<int, Achievement>();
    public static Dictionary<int, Leaderboard> LeaderboardList = new Dictionary<int, Leaderboard>();
    public static Dictionary<int, Statistic> StatList = new Dictionary<int, Statistic>();
    public static Dictionary<int, Statistic> StatOnlineList = new Dictionary<int, Statistic>();
    /// <summary>
    /// Each entry is {ID, Level, Equipped}. SetPremiumItem keeps at most one entry per ID.
    /// </summary>
    public static List< int[] > PremiumItems = new List< int[] >();

    // ACHIEVEMENT
    public static float s_percentFactionsDefeats = 0;
    public static float s_percentConquestTerritory = 0;
    public static float s_percentAchiviements = 0;
    public static float s_percentBaseWeapons = 0;
    public static float s_percentBaseArmours = 0;
    public static float s_percentBaseItems = 0;
    public static float s_percentBaseOddgun = 0;
    public static float s_percentBaseOdd23 = 0;
    public static float s_percentBaseBottles = 0;
    public static float s_percentBaseHostages = 0;
    public static float s_percentBaseMutante = 0;
    public static float s_percentBaseSurvival = 0;

    #endregion

    #region Variables Non-Static

    /// <summary>
    /// Seconds the tracker waits after showing an achievement popup, so consecutive completions are
    /// spaced at least this far apart.
    /// </summary>
    private float achievementLifeTime = 2.0f;

    /// <summary>
    /// Set from LangText.CurrentLang when saving and parsed back from the Language element when
    /// loading.
    /// </summary>
    public static SystemLanguage currentLanguage;
    
    /// <summary>
    /// The free pool regenerates through CalculateEnerG when loading. The premium pool below is
    /// only clamped, never regenerated.
    /// </summary>
    public static int s_EnerGLeft;
    public static int s_EnerGPremiumLeft;

    public static float s_experienceBoostValue = 1.5f;

    #endregion

    #endregion

    #region Methods

    /// <summary>
    /// Runs once when the object starts. It keeps the object alive across scenes, prepares the
    /// language, starts the tracker, and then either creates and saves defaults (no settings file)
    /// or loads the saved ones.
    /// </summary>
    void Start()
    {
        // Keeps the object across scene loads, so the tracker coroutine started on it keeps
        // running.
        DontDestroyOnLoad(gameObject);
        // Runs before any save or load, because both SaveSettings and LoadSettings call into
        // LangText.
        LangText.SetUp();
        // Started before any statistics exist; the tracker idles until StatList has entries.
        StartCoroutine(AchivementTracker());

        DataBase.CreateFolder("Data");

        // A missing settings file is treated as the first run.
        if (!DataBase.CheckFile("settings.data"))
        {
            // Enables high graphics only when the operating system description contains "4.".
            if (SystemInfo.operatingSystem.Contains("4."))
                s_hiGraphics = true;

            dateTime = NISTTime.GetTime();
            Accelerometer = Mathf.Lerp(MAX_ACC_SENSITIVITY, MIN_ACC_SENSITIVITY, 0.5f);
            Sensitivity = Mathf.Lerp(MAX_JOY_SENSITIVITY, MIN_JOY_SENSITIVITY, 0.5f);
            
            // A new player starts with a full free pool of s_maxEnerG.
            s_EnerGLeft = s_maxEnerG;
            s_countWinDiamondsForAccount = ACHIVIEMENT_I_AM_THE_LAW;
            // Achievements and leaderboards are created before SaveSettings, so the first file
            // already holds them and the leaderboard block in SaveSettings has keys to index.
            CreateAchivements();
            CreateLeaderboards();

            SaveSettings();
        }
        else
            LoadSettings();

        // Runs on both the first-run path and the load path.
        Platform.GetPlatform().SetPlatformText();
    }

    /// <summary>
    /// Clamps value to at most maxValue and fraction to at most 1, then returns value / maxValue *
    /// maxGlobalValue * fraction. For example, value 30, maxValue 20, maxGlobalValue 100 and
    /// fraction 0.5 give 20 / 20 * 100 * 0.5 = 50. Nothing is clamped from below, so a negative
    /// value gives a negative result.
    /// </summary>
    public static float NormalizeValue(float value, float maxValue, float maxGlobalValue = 1, float fraction = 1)
    {
        if (value > maxValue)
            value = maxValue;

        if (fraction > 1)
            fraction = 1;

        value = (value / maxValue) * (maxGlobalValue * fraction);

        return value;
    }

    /// <summary>
    /// Takes ENERG_TO_PLAY from the free pool, or from the premium pool when the free pool is
    /// short, and records which pool paid in an analytics event. Passes bypass the whole charge.
    /// </summary>
    public static void SpendEnerG()
    {
        if (!s_DayPass && !s_WeekendPass)
        {
            Dictionary<string, string> flurryDict = new Dictionary<string, string>();

            // With 20 free and 50 premium, 15 comes from the free pool, leaving 5 free. A second
            // call finds 5 < 15 and takes from premium, leaving 35.
            if (s_EnerGLeft >= ENERG_TO_PLAY)
            {
                s_EnerGLeft -= ENERG_TO_PLAY;
                flurryDict.Add("Online Match", "Free EnerG spent");
            }
            else if (s_EnerGPremiumLeft >= ENERG_TO_PLAY)
            {
                s_EnerGPremiumLeft -= ENERG_TO_PLAY;
                flurryDict.Add("Online Match", "Premium EnerG spent");
            }

            // Sent even when neither pool had 15. In that case nothing is deducted and the
            // dictionary is empty.
            PluginManager.FlurryEvent("Play Online", flurryDict);
        }
    }

	/// <summary>
	/// Coroutine that rebuilds both statistic tables from scratch and then yields once.
	/// </summary>
	public static IEnumerator CreateStats()
    {
        // Clearing first lets the method run again without Add throwing on duplicate keys.
        StatList.Clear();
        StatOnlineList.Clear();

        // Each key equals the Statistic's second argument. Other code indexes by these numbers,
        // for example 0 for play time, 2 for headshots, 3 for rounds shot, 17 for victories and 24
        // for accuracy.
        StatList.Add(0, new Statistic("ST_GAME_TIME", 0, 0));
        StatList.Add(1, new Statistic("ST_GAME_PERCENT", 1, 0));
        StatList.Add(2, new Statistic("ST_HEADSHOTS", 2, 0));
        StatList.Add(3, new Statistic("ST_ROUND_SHOT", 3, 0));
        StatList.Add(4, new Statistic("ST_BETS_WON", 4, 0));
        StatList.Add(5, new Statistic("ST_ODDGUN", 5, 0, true));
        StatList.Add(6, new Statistic("ST_ALL_TERRITORIES", 6, 0, true));
        StatList.Add(7, new Statistic("ST_FIRST_FACTION_DEFEATED", 7, 0, true));
        StatList.Add(8, new Statistic("ST_HOSTAGES_SAVED", 8, 0));
        StatList.Add(9, new Statistic("ST_UNLOCKED_HIDDEN_CAVE", 9, 0, true));
        StatList.Add(10, new Statistic("ST_DIFFERENT_WEAPONS_EQUIP", 10, 0, true));
        StatList.Add(11, new Statistic("ST_MUTANTS_DEFEATED", 11, 0));
        StatList.Add(12, new Statistic("ST_WON_BATTLES_20_PERCENT_HEALT", 12, 0, true));
        StatList.Add(13, new Statistic("ST_PERFECT_BATTLES", 13, 0));
        StatList.Add(14, new Statistic("ST_FIRST_BATTLE_WON", 14, 0, true));
        StatList.Add(15, new Statistic("ST_KILL_BY_EXPLOSIVES", 15, 0));
        StatList.Add(16, new Statistic("ST_HEADSHOTS_AIM", 16, 0, true));
        StatList.Add(17, new Statistic("ST_VICTORIES", 17, 0));
        StatList.Add(18, new Statistic("ST_DEFEATS", 18, 0));
        StatList.Add(19, new Statistic("ST_ENEMIES_DEFEATED", 19, 0));
        StatList.Add(20, new Statistic("ST_END_GAME", 20, 0, true));
        StatList.Add(21, new Statistic("ST_ODD23", 21, 0, true));
        StatList.Add(22, new Statistic("ST_BOTTLES", 22, 0, true));
        StatList.Add(23, new Statistic("ST_SURVIVAL", 23, 0, true));
        StatList.Add(24, new Statistic("ST_ACCURACY", 24, 0, true));

        // The online table has its own numbering, 0 to 6. SaveSettings reads keys 0, 1, 4, 5 and 6
        // of it.
        StatOnlineList.Add(0, new Statistic("ST_VICTORIES", 0, 0));
        StatOnlineList.Add(1, new Statistic("ST_DEFEATS", 1, 0));
        StatOnlineList.Add(2, new Statistic("ST_PERFECT_BATTLES", 2, 0));
        StatOnlineList.Add(3, new Statistic("ST_WON_BATTLES_20_PERCENT_HEALT", 3, 0));
        StatOnlineList.Add(4, new Statistic("ST_HEADSHOTS", 4, 0));
        StatOnlineList.Add(5, new Statistic("ST_ROUND_SHOT", 5, 0));
        StatOnlineList.Add(6, new Statistic("ST_ACCURACY", 6, 0, true));

        // All work happens before this single yield, so both tables are complete as soon as the
        // coroutine first runs.
        yield return null;
    }

    /// <summary>
    /// Recomputes the completion shares from the player's inventory, StatList and the faction list,
    /// then writes their sum into StatList[1].
    /// </summary>
    public static void SetPercentGameComplete()
    {
        int armoursCount = 0;
        int weaponsCount = 0;
        int premiumWeaponsCount = 0;
        float itemsCount = 0;

        // The first element of each inventory entry is the item ID. An ID counts only in the first
        // list that contains it, checked in the order armours, base weapons, premium weapons,
        // aesthetic items.
        for (int i = 0; i < Player.GetPlayer(false).Inventory.Count; ++i)
        {
            int idItem = Player.GetPlayer(false).Inventory[i][0];

            if (ItemSelector.s_armoursList.Contains(idItem))
                armoursCount++;
            else if (ItemSelector.s_weaponsBaseList.Contains(idItem))
                weaponsCount++;
            else if (ItemSelector.s_weaponsPremiumList.Contains(idItem))
                premiumWeaponsCount++;
            else if (ItemSelector.s_aestheticItemsList.Contains(idItem))
                itemsCount++;
        }

        Settings.StatList[PERCENT_BASE_ITEMS_MAX].Value = weaponsCount + premiumWeaponsCount;

        // A remaining count of 6 gives 0, and a remaining count of 1 gives 4 * 12 + 12 = 60.
        s_percentFactionsDefeats = (TOTAL_FACTIONS - (HCMap.GetFactionsList().Count - 1)) * 12;
        // Territory share is all or nothing: 5 once stat 6 reaches 25, otherwise 0.
        s_percentConquestTerritory = StatList[6].Value < ACHIVIEMENT_DESERT_WALKER ? 0 : PERCENT_CONQUEST_TERRITORY_MAX;
        
        // Adds one point per milestone met, up to 5: 86400 seconds played, end game reached, 15
        // different weapons equipped (5 * 3), 250 headshots, and 777 bets won.
        float AchivimentsCount = 0;
		AchivimentsCount += (StatList[0].Value >= ACHIVIEMENT_DAY_AND_NIGHT) ? 1 : 0;
		AchivimentsCount += (StatList[20].Value >= 1) ? 1 : 0;
		AchivimentsCount += (StatList[10].Value >= PERCENT_BASE_ODDGUN_MAX * 3) ? 1 : 0;
		AchivimentsCount += (StatList[2].Value >= ACHIVIEMENT_BULLETHEAD) ? 1 : 0;
		AchivimentsCount += (StatList[4].Value >= ACHIVIEMENT_LUCKY_SEVEN) ? 1 : 0;

        s_percentAchiviements = AchivimentsCount;
        // Each collection share is all or nothing. It is paid only when the owned count reaches
        // the size of the matching ItemSelector list.
        s_percentBaseWeapons = weaponsCount >= ItemSelector.s_weaponsBaseList.Count ? PERCENT_BASE_WEAPONS_MAX : 0;
		s_percentBaseArmours = armoursCount >= ItemSelector.s_armoursList.Count ? PERCENT_BASE_ARMOURS_MAX : 0;
		s_percentBaseItems = itemsCount >= ItemSelector.s_aestheticItemsList.Count ? PERCENT_BASE_ITEMS_MAX : 0;
        // The oddgun share needs a stat of 1. The five shares below each need a stat of at least
        // 5.
        s_percentBaseOddgun = StatList[5].Value < 1 ? 0 : 1;
        s_percentBaseOdd23 = StatList[21].Value < 5 ? 0 : PERCENT_BASE_ODD23_MAX;
        s_percentBaseBottles = StatList[22].Value < 5 ? 0 : PERCENT_BASE_BOTTLES_MAX;
        s_percentBaseHostages = StatList[8].Value < 5 ? 0 : PERCENT_BASE_HOSTAGES_MAX;
        s_percentBaseMutante = StatList[11].Value < 5 ? 0 : PERCENT_BASE_MUTANTE_MAX;
        s_percentBaseSurvival = StatList[23].Value < 5 ? 0 : PERCENT_BASE_SURVIVAL_MAX;

        // The total of all shares is stored as the game-percent statistic, stat 1.
        StatList[1].Value = s_percentAchiviements + s_percentBaseArmours + s_percentBaseBottles + s_percentBaseHostages + s_percentBaseItems + s_percentBaseMutante + s_percentBaseOdd23 + s_percentBaseOddgun + s_percentBaseSurvival + s_percentBaseWeapons + s_percentConquestTerritory + s_percentFactionsDefeats;
    }

    /// <summary>
    /// Adds the item only when no stored entry has the same ID in element 0, so the first entry for
    /// an ID is kept and a later level for it is ignored. The array reference itself is stored.
    /// </summary>
    public static void SetPremiumItem(int[] item)
    {
        List<int> listId = new List<int>();

        foreach (int[] _item in PremiumItems)
            listId.Add(_item[0]);

        if (!listId.Contains(item[0]))
            PremiumItems.Add(item);
    }

    /// <summary>
    /// Returns the live list rather than a copy, so a caller's changes reach what SaveSettings
    /// writes.
    /// </summary>
    public static List<int[]> GetPremiumItems()
    {
        return PremiumItems;
    }

    /// <summary>
    /// Endless loop, about once a second: completes achievements whose stat has reached its target,
    /// updates progress on the others, then advances play time in stat 0.
    /// </summary>
    private IEnumerator AchivementTracker()
    {
        while (true)
        {
            // StatList is empty until CreateStats runs, and nothing here, including the play-time
            // count, happens until then.
            if (StatList.Count > 0)
            {
                foreach (Achievement ach in AchivementList.Values)
                {
                    if (!ach.m_isDone)
                    {
                        // Completion also requires the WorldMap scene. If the target is met in
                        // another scene, the else branch runs instead and completion waits for a
                        // later tick in WorldMap.
                        if (StatList[ach.m_requiredStatID].Value >= ach.m_requiredStatValue && Application.loadedLevelName == "WorldMap")
                        {
                            Dictionary<string, string> flurryDict = new Dictionary<string, string>();
                            flurryDict.Add(ach.m_name, "Done");
                            PluginManager.FlurryEvent("Achievements", flurryDict);
                            ach.SetDone();
                            Popup.Achievement(ach);
                            // Saves at once so the completion is kept even if the game stops
                            // before the next save.
                            SaveSettings();
                            // The wait happens inside the scan, so the remaining achievements and
                            // the stat 0 increment are delayed by the popup time. Stat 0 still
                            // rises only once for that tick.
                            yield return new WaitForSeconds(achievementLifeTime);
                        }
                        else
                        {
                            float percentCurrent = HCOptions.getPercentCurrent(0, ach.m_requiredStatValue, StatList[ach.m_requiredStatID].Value) * 100;
                            float modulo = (int)(percentCurrent * 10 % 10);
                            modulo /= 10;
                            percentCurrent = Mathf.FloorToInt(percentCurrent) + modulo;
                            
                            // Progress is stored only when it increases, so a shown percentage
                            // never goes down.
                            if (percentCurrent > ach.m_progression)
                                ach.m_progression = percentCurrent;
                        }
                    }
                }

                // Play time in seconds. It feeds DAY AND NIGHT and the 86400 check in
                // SetPercentGameComplete.
                StatList[0].Value++;
            }

            yield return new WaitForSeconds(1.0f);
        }
    }

    /// <summary>
    /// Adds 16 achievements keyed 1 to 16, each with a StatList key and a target value.
    /// Dictionary.Add throws on an existing key; LoadSettings calls this only inside its empty-list
    /// check.
    /// </summary>
    private static void CreateAchivements()
    {
        // Stat 0 rises once per tracker tick, so 86400 ticks are needed.
        AchivementList.Add(1, new Achievement("DAY AND NIGHT", 0, ACHIVIEMENT_DAY_AND_NIGHT)); // id, name, statID time(24 hours = 86400 seconds)
        AchivementList.Add(2, new Achievement("BULLETHEAD", 2, ACHIVIEMENT_BULLETHEAD)); // id, name, statID headshots
        AchivementList.Add(3, new Achievement("THE ODDLANDER", 20, 1)); // id, name, statID end game
        AchivementList.Add(4, new Achievement("ODDGUNNER", 5, 1)); // id, name, statID oddgun
        AchivementList.Add(5, new Achievement("LUCKY SEVEN", 4, ACHIVIEMENT_LUCKY_SEVEN)); // id, name, statID bets win
        AchivementList.Add(6, new Achievement("DESERT WALKER", 6, ACHIVIEMENT_DESERT_WALKER)); // id, name, statID all territory conquer
        AchivementList.Add(7, new Achievement("BEGINNING OF THE WAY", 7, 1)); // id, name, statID faction defeat
        AchivementList.Add(8, new Achievement("BETTER WITH EXPLOSIVES", 15, ACHIVIEMENT_BETTER_WITH_EXPLOSIVES)); // id, name, statID kills by exploisves
        AchivementList.Add(9, new Achievement("IM THE LAW", 8, ACHIVIEMENT_I_AM_THE_LAW)); // id, name, statID hostages saved
        AchivementList.Add(10, new Achievement("TREASURE HUNTER", 9, 1)); // id, name, statID unclock hidden cave
        AchivementList.Add(11, new Achievement("THE COLLECTIONIST", 10, ACHIVIEMENT_THE_COLLECTIONIST)); // id, name, statID differents items discovery
        AchivementList.Add(12, new Achievement("MUTANT KILLER", 11, ACHIVIEMENT_MUTANT_KILLER)); // id, name, statID mutants defeated
        AchivementList.Add(13, new Achievement("RAZOR EDGE", 12, ACHIVIEMENT_RAZOR_EDGE)); // id, name, statID
        AchivementList.Add(14, new Achievement("UNBREAKABLE", 13, ACHIVIEMENT_UNBREAKABLE)); // id, name, statID
        // Target 75 comes from PERCENT_ACHIVIEMENTS_MAX * 15.
        AchivementList.Add(15, new Achievement("DODGE THIS", 16, ACHIVIEMENT_DODGE_THIS)); // id, name, statID headshots aim
        AchivementList.Add(16, new Achievement("FIRST BLOOD", 14, 1)); // id, name, statID
    }

    /// <summary>
    /// Adds leaderboards keyed 0 to 10. SaveSettings feeds keys 0 to 6 from player values and
    /// StatList, and keys 7 to 10 from StatOnlineList.
    /// </summary>
    private static void CreateLeaderboards()
    {
        LeaderboardList.Add(0, new Leaderboard("LEADERBOARD_LEVEL"));
        LeaderboardList.Add(1, new Leaderboard("LEADERBOARD_VICTORY"));
        LeaderboardList.Add(2, new Leaderboard("LEADERBOARD_DEFEAT"));
        LeaderboardList.Add(3, new Leaderboard("LEADERBOARD_HEADSHOT"));
        LeaderboardList.Add(4, new Leaderboard("LEADERBOARD_ACCURACY"));
        LeaderboardList.Add(5, new Leaderboard("LEADERBOARD_MONEY"));
        LeaderboardList.Add(6, new Leaderboard("LEADERBOARD_INVENTORY_VALUE"));
        LeaderboardList.Add(7, new Leaderboard("LEADERBOARD_VICTORY_ONLINE"));
        LeaderboardList.Add(8, new Leaderboard("LEADERBOARD_DEFEAT_ONLINE"));
        LeaderboardList.Add(9, new Leaderboard("LEADERBOARD_HEADSHOT_ONLINE"));
        LeaderboardList.Add(10, new Leaderboard("LEADERBOARD_ACCURACY_ONLINE"));
    }

    /// <summary>
    /// First raises local leaderboard scores and pushes any change through Platform.SetScore. Then
    /// it builds the full XML in memory and passes it to DataBase.EncryptDataFile under the name
    /// LoadSettings later decrypts.
    /// </summary>
    public static void SaveSettings()
    {
        if (LeaderboardList.Count > 0)
        {
			int levelScore = 0;
			int money = 0;
			int inventoryValue = 0;

            // Uses Unity's object-to-bool conversion. With no player, level, money and inventory
            // value stay 0, which never raises a score.
            if (Player.GetPlayer(false))
            {
				levelScore = Player.GetPlayer(false).Level;
				money = Player.GetPlayer(false).Money;
				inventoryValue = Player.GetPlayer(false).GetInventoryValue();
			}

            // Every board except local accuracy only ever rises, and the platform is called only
            // when a new best is stored.
            if (LeaderboardList[0].Score < levelScore)
            {
                LeaderboardList[0].Score = levelScore;
                Platform.GetPlatform().SetScore(ID.GetID("LEADERBOARD_LEVEL"), (long)LeaderboardList[0].Score);
            }

            if (StatList.Count > 0)
            {
				if(LeaderboardList[1].Score < StatList[17].Value)
				{
					LeaderboardList[1].Score = StatList[17].Value;
					Platform.GetPlatform().SetScore(ID.GetID("LEADERBOARD_VICTORY"), (long)LeaderboardList[1].Score);
				}

				if(LeaderboardList[2].Score < StatList[18].Value)
				{
					LeaderboardList[2].Score = StatList[18].Value;
					Platform.GetPlatform().SetScore(ID.GetID("LEADERBOARD_DEFEAT"), (long)LeaderboardList[2].Score);
				}

				if(LeaderboardList[3].Score < StatList[2].Value)
				{
					LeaderboardList[3].Score = StatList[2].Value;
					Platform.GetPlatform().SetScore(ID.GetID("LEADERBOARD_HEADSHOT"), (long)LeaderboardList[3].Score);
				}

                // Skipped while no rounds have been shot, which avoids dividing by zero.
                if (StatList[3].Value != 0)
                {
                    // Example: stat 24 at 30 with 120 rounds gives 30 / 120 * 100 = 25. The later
                    // cast to long drops any fraction.
                    float accuracy = (StatList[24].Value / (StatList[3].Value)) * 100;

                    // Unlike the other boards, local accuracy is stored and sent on any change, so
                    // it can go down.
                    if (accuracy != LeaderboardList[4].Score)
                    {
                        LeaderboardList[4].Score = accuracy;
                        Platform.GetPlatform().SetScore(ID.GetID("LEADERBOARD_ACCURACY"), (long)LeaderboardList[4].Score);
                    }
                }
			}

			if(LeaderboardList[5].Score < money)
			{
				LeaderboardList[5].Score = money;
				Platform.GetPlatform().SetScore(ID.GetID("LEADERBOARD_MONEY"), (long)LeaderboardList[5].Score);
			}

			if(LeaderboardList[6].Score < inventoryValue)
			{
				LeaderboardList[6].Score = inventoryValue;
				Platform.GetPlatform().SetScore(ID.GetID("LEADERBOARD_INVENTORY_VALUE"), (long)LeaderboardList[6].Score);
			}

            if (StatOnlineList.Count > 0)
            {
                if (LeaderboardList[7].Score < StatOnlineList[0].Value)
                {
                    LeaderboardList[7].Score = StatOnlineList[0].Value;
                    Platform.GetPlatform().SetScore(ID.GetID("LEADERBOARD_VICTORY_ONLINE"), (long)LeaderboardList[7].Score);
                }

                if (LeaderboardList[8].Score < StatOnlineList[1].Value)
                {
                    LeaderboardList[8].Score = StatOnlineList[1].Value;
                    Platform.GetPlatform().SetScore(ID.GetID("LEADERBOARD_DEFEAT_ONLINE"), (long)LeaderboardList[8].Score);
                }

                if (LeaderboardList[9].Score < StatOnlineList[4].Value)
                {
                    LeaderboardList[9].Score = StatOnlineList[4].Value;
                    Platform.GetPlatform().SetScore(ID.GetID("LEADERBOARD_HEADSHOT_ONLINE"), (long)LeaderboardList[9].Score);
                }

                if (StatOnlineList[5].Value != 0)
                {
                    float accuracy = (StatOnlineList[6].Value / (StatOnlineList[5].Value)) * 100;

                    // Online accuracy only rises, unlike the local accuracy board above.
                    if (LeaderboardList[10].Score < accuracy)
                    {
                        LeaderboardList[10].Score = accuracy;
                        Platform.GetPlatform().SetScore(ID.GetID("LEADERBOARD_ACCURACY_ONLINE"), (long)LeaderboardList[10].Score);
                    }
                }
            }
        }

        string xml = " ";
        string path = DataBase.CreateFolder("Data") + "/" + "settings.data";
		FileInfo t = new FileInfo(path);
        // The document is written into this StringWriter and read back as a string after the
        // flush.
        StringWriter sw = new StringWriter();

        using (FileStream stream = new FileStream(path, FileMode.OpenOrCreate))
        {
            using (XmlTextWriter settings_doc = new XmlTextWriter(sw))
            {
				settings_doc.WriteStartElement("Settings");
				settings_doc.WriteStartElement("Language");
				settings_doc.WriteStartAttribute("current");
                // Before the language is written, it is reloaded from the device's system
                // language. The saved value is whatever LangText.CurrentLang is after that call.
                LangText.LoadLanguage(Application.systemLanguage);
                currentLanguage = LangText.CurrentLang;
                settings_doc.WriteValue(LangText.CurrentLang.ToString());
                settings_doc.WriteEndAttribute();
                settings_doc.WriteEndElement();

                settings_doc.WriteStartElement("Times");
                settings_doc.WriteStartAttribute("DateTime");
                // XmlWriter writes a DateTime in a culture-independent ISO 8601 form, which
                // LoadSettings reads back with DateTime.Parse.
                settings_doc.WriteValue(dateTime);
                settings_doc.WriteEndAttribute();
                settings_doc.WriteEndElement();

                settings_doc.WriteStartElement("SecretCave");
                settings_doc.WriteStartAttribute("TerrainName");
                settings_doc.WriteValue(SecretCaveName);
                settings_doc.WriteEndAttribute();
                settings_doc.WriteStartAttribute("Discovered");
                settings_doc.WriteValue(SecretCaveDiscovered);
                settings_doc.WriteEndAttribute();
                settings_doc.WriteEndElement();

                settings_doc.WriteStartElement("Online");
                settings_doc.WriteStartAttribute("Diamonds");
                settings_doc.WriteValue(s_diamonds);
                settings_doc.WriteEndAttribute();
                settings_doc.WriteStartAttribute("CountWinDiamondsForAccount");
                settings_doc.WriteValue(s_countWinDiamondsForAccount);
                settings_doc.WriteEndAttribute();
                settings_doc.WriteStartAttribute("EnerG");
                settings_doc.WriteValue(s_EnerGLeft);
                settings_doc.WriteEndAttribute();
                settings_doc.WriteStartAttribute("PremiumEnerG");
                settings_doc.WriteValue(s_EnerGPremiumLeft);
                settings_doc.WriteEndAttribute();
                settings_doc.WriteStartAttribute("DayPass");
                settings_doc.WriteValue(s_DayPass);
                settings_doc.WriteEndAttribute();
                settings_doc.WriteStartAttribute("WeekendPass");
                settings_doc.WriteValue(s_WeekendPass);
                settings_doc.WriteEndAttribute();
                settings_doc.WriteStartAttribute("ExperienceBoost");
                settings_doc.WriteValue(s_experienceBoost);
                settings_doc.WriteEndAttribute();
                settings_doc.WriteEndElement();

                settings_doc.WriteStartElement("Options");
                settings_doc.WriteStartAttribute("SFXVolume");
                settings_doc.WriteValue(SFXVolume);
                settings_doc.WriteEndAttribute();
                settings_doc.WriteStartAttribute("MusicVolume");
                settings_doc.WriteValue(MusicVolume);
                settings_doc.WriteEndAttribute();
                settings_doc.WriteStartAttribute("Sensitivity");
                settings_doc.WriteValue(Sensitivity);
                settings_doc.WriteEndAttribute();
                settings_doc.WriteStartAttribute("Accelerometer");
                settings_doc.WriteValue(Accelerometer);
                settings_doc.WriteEndAttribute();
                settings_doc.WriteStartAttribute("HiGraphics");
                settings_doc.WriteValue(s_hiGraphics);
                settings_doc.WriteEndAttribute();
                settings_doc.WriteEndElement();

                // Only ShowFlickeringTutorial and ShowOdd23Tutorial are saved from their fields.
                // The other six are written as false, so they load back as false.
                settings_doc.WriteStartElement("Tutorial");
                settings_doc.WriteStartAttribute("ShowFlickeringTutorial");
                settings_doc.WriteValue(ShowFlickeringTutorial);
                settings_doc.WriteEndAttribute();
                settings_doc.WriteStartAttribute("ShowCreateCharaTutorial");
                settings_doc.WriteValue(false);
                settings_doc.WriteEndAttribute();
                settings_doc.WriteStartAttribute("ShowMapTutorial");
                settings_doc.WriteValue(false);
                settings_doc.WriteEndAttribute();
                settings_doc.WriteStartAttribute("ShowOdd23Tutorial");
                settings_doc.WriteValue(ShowOdd23Tutorial);
                settings_doc.WriteEndAttribute();
                settings_doc.WriteStartAttribute("ShowPlatformTutorial");
                settings_doc.WriteValue(false);
                settings_doc.WriteEndAttribute();
                settings_doc.WriteStartAttribute("ShowShoppingTutorial");
                settings_doc.WriteValue(false);
                settings_doc.WriteEndAttribute();
                settings_doc.WriteStartAttribute("ShowPremiumShoppingTutorial");
                settings_doc.WriteValue(false);
                settings_doc.WriteEndAttribute();
                settings_doc.WriteStartAttribute("ShowOnlineTutorial");
                settings_doc.WriteValue(false);
                settings_doc.WriteEndAttribute();
                settings_doc.WriteEndElement();

                // Equipped is written from item[2], but LoadSettings rebuilds each entry with
                // Equipped set to 0.
                settings_doc.WriteStartElement("PremiumItems");
                foreach (int[] item in PremiumItems)
                {
                    settings_doc.WriteStartElement("PremiumItem");
                    settings_doc.WriteStartAttribute("ID");
                    settings_doc.WriteValue(item[0]);
                    settings_doc.WriteEndAttribute();
                    settings_doc.WriteStartAttribute("Level");
                    settings_doc.WriteValue(item[1]);
                    settings_doc.WriteEndAttribute();
                    settings_doc.WriteStartAttribute("Equipped");
                    settings_doc.WriteValue(item[2]);
                    settings_doc.WriteEndAttribute();
                    settings_doc.WriteEndElement();
                }
                settings_doc.WriteEndElement();

                // The full definition of each achievement is saved, so a load can rebuild the list
                // without CreateAchivements.
                settings_doc.WriteStartElement("Achievements");
                foreach (KeyValuePair<int, Achievement> achievement in AchivementList)
                {
                    settings_doc.WriteStartElement("Achievement");
                    settings_doc.WriteStartAttribute("ID");
                    settings_doc.WriteValue(achievement.Key);
                    settings_doc.WriteEndAttribute();
                    settings_doc.WriteStartAttribute("Name");
                    settings_doc.WriteValue(achievement.Value.m_name);
                    settings_doc.WriteEndAttribute();
                    settings_doc.WriteStartAttribute("statID");
                    settings_doc.WriteValue(achievement.Value.m_requiredStatID);
                    settings_doc.WriteEndAttribute();
                    settings_doc.WriteStartAttribute("StatRequiredvalue");
                    settings_doc.WriteValue(achievement.Value.m_requiredStatValue);
                    settings_doc.WriteEndAttribute();
                    settings_doc.WriteStartAttribute("Done");
                    settings_doc.WriteValue(achievement.Value.m_isDone);
                    settings_doc.WriteEndAttribute();
                    settings_doc.WriteStartAttribute("Progression");
                    settings_doc.WriteValue(achievement.Value.m_progression);
                    settings_doc.WriteEndAttribute();
                    settings_doc.WriteEndElement();
                }
                settings_doc.WriteEndElement();

                // Name and score are saved per key, and LoadSettings rebuilds LeaderboardList from
                // them when it is empty.
                settings_doc.WriteStartElement("Leaderboards");
                foreach (KeyValuePair<int, Leaderboard> leaderboard in LeaderboardList)
                {
                    settings_doc.WriteStartElement("Leaderboard");
                    settings_doc.WriteStartAttribute("ID");
                    settings_doc.WriteValue(leaderboard.Key);
                    settings_doc.WriteEndAttribute();
                    settings_doc.WriteStartAttribute("Name");
                    settings_doc.WriteValue(leaderboard.Value.Name);
                    settings_doc.WriteEndAttribute();
                    settings_doc.WriteStartAttribute("Score");
                    settings_doc.WriteValue(leaderboard.Value.Score);
                    settings_doc.WriteEndAttribute();
                    settings_doc.WriteEndElement();
                }
                settings_doc.WriteEndElement();

                settings_doc.WriteEndElement();

                // Flushing pushes any buffered output into the StringWriter before its text is
                // taken.
                settings_doc.Flush();
                xml = sw.ToString();
            }
        }

        // The XML declaration is added by hand in front of the root element.
        xml = "<?xml version=" + '"' + "1.0" + '"' + " encoding=" + '"' + "UTF-8" + '"' + "?>\n" + xml;

        DataBase.EncryptDataFile("settings.data", xml);
	}

    /// <summary>
    /// Reads every saved section from s_settingsTable after DataBase.DecryptDataFile and applies
    /// it. It adds regenerated energy and expires passes according to the current time, and falls
    /// back to creating achievements or leaderboards when none are saved.
    /// </summary>
    public static void LoadSettings()
    {
        // Every lookup below depends on s_settingsTable being non-null after this call. Each
        // section is taken from index 0 of its element map.
        DataBase.DecryptDataFile("settings.data");

        if (s_settingsTable != null)
        {
            Dictionary<int, Hashtable> settings = (Dictionary<int, Hashtable>)s_settingsTable["Settings"];

            Hashtable settings_node = settings[0];

            Dictionary<int, Hashtable> language = (Dictionary<int, Hashtable>)settings_node["Language"];

            Hashtable language_node = language[0];
            // Enum.Parse throws if the saved name is not a SystemLanguage member.
            currentLanguage = (SystemLanguage)Enum.Parse(typeof(SystemLanguage), (string)language_node["current"]);

            // An unavailable saved language falls back to the first language LangText lists.
            if (LangText.GetAvailableLanguageList().Contains(currentLanguage))
                LangText.ChangeLanguage(currentLanguage);
            else
                LangText.LoadLanguage(LangText.GetAvailableLanguageList()[0]);

            Dictionary<int, Hashtable> options = (Dictionary<int, Hashtable>)settings_node["Options"];

            Hashtable options_node = options[0];

            // Parsing with the invariant culture matches the culture-independent number format
            // XmlWriter produces.
            SFXVolume = float.Parse((string)options_node["SFXVolume"], System.Globalization.CultureInfo.InvariantCulture);
            MusicVolume = float.Parse((string)options_node["MusicVolume"], System.Globalization.CultureInfo.InvariantCulture);
            s_hiGraphics = bool.Parse((string)options_node["HiGraphics"]);

            // Volumes are applied to the audio manager right away instead of waiting for the
            // options screen.
            AudioManager.SetMusicVolume(MusicVolume);
            AudioManager.SetFXVolume(SFXVolume);

            Sensitivity = float.Parse((string)options_node["Sensitivity"], System.Globalization.CultureInfo.InvariantCulture);
            Accelerometer = float.Parse((string)options_node["Accelerometer"], System.Globalization.CultureInfo.InvariantCulture);

            Dictionary<int, Hashtable> tutorial = (Dictionary<int, Hashtable>)settings_node["Tutorial"];

            Hashtable tutorial_node = tutorial[0];

            ShowFlickeringTutorial = bool.Parse((string)tutorial_node["ShowFlickeringTutorial"]);
            ShowCreateCharaTutorial = bool.Parse((string)tutorial_node["ShowCreateCharaTutorial"]);
            ShowMapTutorial = bool.Parse((string)tutorial_node["ShowMapTutorial"]);
            ShowOdd23Tutorial = bool.Parse((string)tutorial_node["ShowOdd23Tutorial"]);
            ShowPlatformTutorial = bool.Parse((string)tutorial_node["ShowPlatformTutorial"]);
            ShowShoppingTutorial = bool.Parse((string)tutorial_node["ShowShoppingTutorial"]);
            ShowPremiumShoppingTutorial = bool.Parse((string)tutorial_node["ShowPremiumShoppingTutorial"]);
            ShowOnlineTutorial = bool.Parse((string)tutorial_node["ShowOnlineTutorial"]);
            
            Dictionary<int, Hashtable> premiumItems = (Dictionary<int, Hashtable>)settings_node["PremiumItems"];

            Hashtable premiumItemList_node = premiumItems[0];

            Dictionary<int, Hashtable> items = (Dictionary<int, Hashtable>)premiumItemList_node["PremiumItem"];

            // items is null when the PremiumItems element has no children, and then no items are
            // added.
            if (items != null)
                foreach (Hashtable item in items.Values)
                    SetPremiumItem(new int[] { int.Parse((string)item["ID"]), int.Parse((string)item["Level"]), 0 });

            // Skipped when achievements already exist, which avoids duplicate keys in Add.
            if (AchivementList.Count <= 0)
            {
                Dictionary<int, Hashtable> achievements = (Dictionary<int, Hashtable>)settings_node["Achievements"];
                Hashtable achievementList_node = achievements[0];

                Dictionary<int, Hashtable> achievement = (Dictionary<int, Hashtable>)achievementList_node["Achievement"];

                if (achievement != null)
                    foreach (Hashtable ach in achievement.Values)
                        AchivementList.Add(
                            int.Parse((string)ach["ID"]),
                            new Achievement((string)ach["Name"], int.Parse((string)ach["statID"]), int.Parse((string)ach["StatRequiredvalue"]), bool.Parse((string)ach["Done"]), float.Parse((string)ach["Progression"], System.Globalization.CultureInfo.InvariantCulture)));
                else
                    CreateAchivements();
            }

            // Same rule as achievements: saved boards are used only when the list is empty, and
            // defaults are created when no Leaderboard element exists.
            if (LeaderboardList.Count <= 0)
            {
                Dictionary<int, Hashtable> leaderboards = (Dictionary<int, Hashtable>)settings_node["Leaderboards"];
                Hashtable leaderboardList_node = leaderboards[0];

                Dictionary<int, Hashtable> leaderboard = (Dictionary<int, Hashtable>)leaderboardList_node["Leaderboard"];

                if (leaderboard != null)
                    foreach (Hashtable ach in leaderboard.Values)
                        LeaderboardList.Add(
                            int.Parse((string)ach["ID"]),
                            new Leaderboard((string)ach["Name"], float.Parse((string)ach["Score"], System.Globalization.CultureInfo.InvariantCulture)));
                else
                    CreateLeaderboards();
            }

           
            Dictionary<int, Hashtable> times = (Dictionary<int, Hashtable>)settings_node["Times"];

            Hashtable time_node = times[0];

            // The current time is fetched before the saved one is parsed. Both are used below for
            // energy and passes.
            dateTime = NISTTime.GetTime();
            DateTime oldDateTime = DateTime.Parse((string)time_node["DateTime"]);


            Dictionary<int, Hashtable> online = (Dictionary<int, Hashtable>)settings_node["Online"];

            Hashtable online_node = online[0];

            // Saved energy plus regenerated energy, clamped to 0 to 100. Example: 40 saved and 60
            // minutes away gives 40 + ceil(60 * 0.4) = 64.
            s_EnerGLeft = int.Parse((string)online_node["EnerG"]) + CalculateEnerG(oldDateTime);
            s_EnerGLeft = Mathf.Clamp(s_EnerGLeft, 0, s_maxEnerG);

            // Premium energy gets no regeneration; it is only clamped to its maximum.
            s_EnerGPremiumLeft = int.Parse((string)online_node["PremiumEnerG"]);
            s_EnerGPremiumLeft = Mathf.Clamp(s_EnerGPremiumLeft, 0, s_maxEnerGPremium);

            s_diamonds = int.Parse((string)online_node["Diamonds"]);
            s_countWinDiamondsForAccount = int.Parse((string)online_node["CountWinDiamondsForAccount"]);
            s_experienceBoost = int.Parse((string)online_node["ExperienceBoost"]);

            // DayPass is kept only while today's day of the year is not later than the saved one.
            s_DayPass = dateTime.DayOfYear > oldDateTime.DayOfYear ? false : bool.Parse((string)online_node["DayPass"]);
            // WeekendPass is kept only on a Friday, Saturday or Sunday and is cleared on any other
            // day.
            s_WeekendPass = dateTime.DayOfWeek != DayOfWeek.Saturday && dateTime.DayOfWeek != DayOfWeek.Sunday && dateTime.DayOfWeek != DayOfWeek.Friday ? false : bool.Parse((string)online_node["WeekendPass"]);

            Dictionary<int, Hashtable> secretCave = (Dictionary<int, Hashtable>)settings_node["SecretCave"];

            Hashtable secretCave_node = secretCave[0];

            SecretCaveName = (string)secretCave_node["TerrainName"];
            SecretCaveDiscovered = bool.Parse((string)secretCave_node["Discovered"]);
        }
	}

    /// <summary>
    /// Returns the energy regenerated since oldDateTime. With reload set, dateTime is refreshed
    /// first. Elapsed time is built from the day-of-year, hour and minute fields only, ignoring
    /// seconds and the year.
    /// </summary>
    public static int CalculateEnerG(DateTime oldDateTime, bool reload = false)
    {
        int energ = 0;

        if (reload)
            dateTime = NISTTime.GetTime();

        // Example: from 10:50 to 11:05 on the same day, days 0, hours 1 and minutes -45 give 60 -
        // 45 = 15 minutes.
        int days = (dateTime.DayOfYear - oldDateTime.DayOfYear);
        int hours = (dateTime.Hour - oldDateTime.Hour);
        int minutes = (dateTime.Minute - oldDateTime.Minute);

        long elapsedMinutes = days * 1440 + hours * 60 + minutes;

        // Rounds up, so 1 minute gives ceil(0.4) = 1 and 15 minutes give ceil(6.0) = 6.
        energ = Mathf.CeilToInt(elapsedMinutes * ENERG_PER_MINUTE);

        return energ;
    }

    #endregion
}
