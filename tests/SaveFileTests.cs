using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

/// <summary>
/// Saved games (world.data) and the settings file (settings.data), written and read back through
/// DataBase and Settings. A "new run" empties the caches the program keeps, so the files are read
/// from disk as on the next start.
/// </summary>
public class SaveFileTests : EngineTestBase
{
    static readonly string[] s_lands = { "Odd City", "Abandonado", "Madera Torcida", "Paso Alto" };

    public SaveFileTests()
    {
        NewRun();
        // The item list in the data folder, as the main menu leaves it.
        DataBase.EncryptDataFile("Items.xml", ((TextAsset)Resources.Load("ProjectAssets/Misc/Items/Items")).text);
    }

    /// <summary>A fresh start of the program: no cached files, lists or factions; input open.</summary>
    internal static void NewRun()
    {
        BMManager.s_active = true;
        BMManager.s_actualLayer = ButtonMesh.ButtonLayer.BASE;
        DataBase.s_worldData = null;
        DataBase.s_worldDataTable = null;
        DataBase.s_itemsXML = null;
        DataBase.s_itemsXMLTable = null;
        DataBase.SetEncrypterAES();
        Settings.s_settings = null;
        Settings.s_settingsTable = null;
        Settings.StatList.Clear();
        Settings.StatOnlineList.Clear();
        Settings.AchivementList.Clear();
        Settings.LeaderboardList.Clear();
        Settings.PremiumItems.Clear();
        HCMap.s_factionsList = null;
        HCMap.s_factionsNamesList = new List<string>();
    }

    /// <summary>The map's territories, as the WorldMap scene holds them, and its player.</summary>
    internal static Player MapScene()
    {
        foreach (string name in s_lands)
        {
            new GameObject(name).AddComponent<Territory>();
        }
        Player player = new GameObject("Player").AddComponent<Player>();
        player.CurrentWeapon = new GameObject("Weapon").AddComponent<Weapon>();
        player.CurrentWeapon.transform.parent = player.transform;
        new GameObject("HCInventoryCharacter").AddComponent<HCInventoryCharacter>().EmptyScroll = new GameObject("EmptyScroll").AddComponent<TextMesh>();
        Engine.Run(0.1f);
        return player;
    }

    /// <summary>A game in play, its factions set up as HCManager.AddFaction sets them up.</summary>
    internal static Player PlayedGame(string playerName)
    {
        Player player = MapScene();
        player.Name = playerName;
        player.currentClass = Character.Class.Gunner;
        player.Level = 4;
        player.Money = 250;
        player.skillPoints = 2;
        player.currentHairColor = Character.HairColor.Ginger;
        player.Inventory.Add(new int[] { 0, 10, 1 });
        player.Inventory.Add(new int[] { 12, 1, 0 });
        Faction mine = AddFaction("Player_Faction", player, "Odd City", "Paso Alto");
        NonPlayer boss = Engine.BuildPrefab(() => new GameObject("boss_DesertWalkers")).AddComponent<NonPlayer>();
        boss.Name = "Rick";
        boss.Level = 3;
        boss.currentClass = Character.Class.Burly;
        AddFaction("DesertWalkers", boss, "Abandonado", "Madera Torcida");
        // Entering the map collects the scene's factions.
        Engine.BuildPrefab(() => new GameObject("HCMap")).AddComponent<HCMap>().FillFactionList();
        Assert.Contains(mine, HCMap.GetFactionsList());
        player.StartCoroutine(Settings.CreateStats());
        Settings.StatList[0].Value = 300;
        Settings.StatList[1].Value = 12;
        Settings.StatList[2].Value = 7;
        Settings.StatOnlineList[0].Value = 3;
        return player;
    }

    static Faction AddFaction(string name, Character boss, params string[] lands)
    {
        Faction faction = new GameObject(name).AddComponent<Faction>();
        faction.Name = name;
        Faction.SetFactionColor(faction);
        faction.Boss = boss;
        boss.CurrentFaction = faction;
        boss.CurrentTerritory = Territory.GetTerritory(lands[0]);
        boss.CurrentTerritory.Owner = boss;
        foreach (string land in lands)
        {
            Territory.GetTerritory(land).OwnerFaction = faction;
            faction.ConquestTerritories.Add(Territory.GetTerritory(land));
        }
        return faction;
    }

    /// <summary>An AI boss as the saved game's loader instantiates it.</summary>
    internal static void AiPrefab()
    {
        Engine.AddAsset("Prefabs/GameComponent/AI", Engine.BuildPrefab(() =>
        {
            GameObject go = new GameObject("AI");
            go.AddComponent<NonPlayer>();
            return go;
        }));
    }

    [Fact]
    public void ASavedGameLoadsBackWithItsPlayerFactionsTerritoriesAndStatistics()
    {
        // Trousers worn, a slot the loading player has no object for yet.
        PlayedGame("Laura").Inventory.Add(new int[] { 20, 1, 1 });
        Assert.True(DataBase.SaveGame(2));

        Engine.Reset();
        NewRun();
        AiPrefab();
        Player player = MapScene();
        player.StartCoroutine(DataBase.LoadGame(2, true));
        Engine.Run(1f);

        Assert.True(DataBase.GetIsLoadGame());
        Assert.Equal("Laura", player.Name);
        Assert.Equal(Character.Class.Gunner, player.currentClass);
        Assert.Equal(Character.HairColor.Ginger, player.currentHairColor);
        Assert.Equal(new[] { 4, 250, 2 }, new[] { player.Level, player.Money, player.skillPoints });
        Assert.Equal(new[] { "0,10,1", "12,1,0", "20,1,1" }, player.Inventory.Select(i => string.Join(",", i)));
        Assert.Equal(Armour.ArmourType.Legs, player.CurrentLegsArmour.Type);
        // The equipped weapon took item 0's stats at its saved level.
        Assert.Equal(Weapon.WeaponClass.Gun, player.CurrentWeapon.Class);
        Assert.Equal(40, player.CurrentWeapon.Power);

        Faction mine = player.CurrentFaction;
        Assert.Equal("Player_Faction", mine.Name);
        Assert.Same(player, mine.Boss);
        Assert.Equal(new[] { "Odd City", "Paso Alto" }, mine.ConquestTerritories.Select(t => t.Name));
        Assert.Same(player, Territory.GetTerritory("Odd City").Owner);
        Faction rival = Faction.GetFaction("DesertWalkers");
        NonPlayer boss = rival.Boss.GetComponent<NonPlayer>();
        Assert.Equal(new object[] { "Rick", 3, Character.Class.Burly, "Abandonado" }, new object[] { boss.Name, boss.Level, boss.currentClass, boss.CurrentTerritory.Name });
        Assert.Same(rival, boss.CurrentFaction);
        Assert.Same(rival, Territory.GetTerritory("Madera Torcida").OwnerFaction);

        // A load restores the completion and headshot statistics and the online ones.
        Assert.Equal(new float[] { 0, 12, 7 }, new[] { Settings.StatList[0].Value, Settings.StatList[1].Value, Settings.StatList[2].Value });
        Assert.Equal(3, Settings.StatOnlineList[0].Value);
    }

    [Fact]
    public void DeletingASlotMovesTheLaterSlotsDown()
    {
        Player player = PlayedGame("First");
        DataBase.SaveGame(1);
        player.Name = "Second";
        DataBase.SaveGame(2);
        player.Name = "Third";
        DataBase.SaveGame(3);

        Assert.True(DataBase.DeleteGame(1));

        NewRun();
        Assert.Equal(3, DataBase.CountGames());
        int[] ids = DataBase.GetGamesID().Take(3).ToArray();
        Assert.Equal(new[] { 0, 1, 2 }, ids.OrderBy(i => i));
        // Each slot's player, as the lists read them: slot 0 is the autosave of the last save.
        foreach (int id in ids) DataBase.ReadGame(id);
        string[] names = (string[])typeof(DataBase).GetField("m_name", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
        Assert.Equal(new[] { "Third", "Second", "Third" }, names.Take(3));
    }

    [Fact]
    public void TheSettingsFileKeepsItsValuesForTheNextRun()
    {
        CultureInfo culture = CultureInfo.CurrentCulture;
        // The Platform the boot scene keeps in every scene.
        new GameObject("Platform").AddComponent<Platform>();
        GameObject settings = new GameObject("Settings");
        settings.AddComponent<Settings>();
        // The first start writes the file with its defaults; then the player changes some.
        Engine.Run(0.1f);
        Settings.SFXVolume = 0.25f;
        Settings.MusicVolume = 0.5f;
        Settings.s_diamonds = 40;
        Settings.s_EnerGLeft = 20;
        Settings.s_DayPass = true;
        Settings.dateTime = DateTime.Now;
        Settings.AchivementList[2].m_progression = 37.5f;
        Settings.AchivementList[16].m_isDone = true;
        Settings.SaveSettings();

        NewRun();
        Settings.SFXVolume = Settings.MusicVolume = 1f;
        Settings.s_diamonds = Settings.s_EnerGLeft = 0;
        Settings.s_DayPass = false;
        LangText.CurrentLang = SystemLanguage.Afrikaans;
        try
        {
            // The file is read on a phone set to a language that writes 0,25.
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            Settings.LoadSettings();
        }
        finally
        {
            CultureInfo.CurrentCulture = culture;
        }

        Assert.Equal(SystemLanguage.English, LangText.CurrentLang);
        Assert.Equal(new[] { 0.25f, 0.5f }, new[] { Settings.SFXVolume, Settings.MusicVolume });
        Assert.Equal(40, Settings.s_diamonds);
        Assert.InRange(Settings.s_EnerGLeft, 20, 21);
        Assert.True(Settings.s_DayPass);
        Assert.Equal(37.5f, Settings.AchivementList[2].m_progression);
        Assert.True(Settings.AchivementList[16].m_isDone);
        Assert.Equal(16, Settings.AchivementList.Count);
    }
}
