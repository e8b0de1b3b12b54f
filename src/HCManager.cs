/*
 * Runs the single-player hub screen. It keeps one HUD controller per menu mode and switches
 * between them, moves the player figure, and tells the header and control panel which mode is
 * current. A new game runs CreateFactions, which places five rival factions and the player faction
 * on named territories and ends in character creation. A loaded or post-battle game runs
 * LoadFactions, which loads saved data, applies battle results and ends on the map. Both paths
 * wait for the loading screen that Start sets up, step its progress and finish it before switching
 * mode. Mode, current controller, singleton and game id live in static fields, and ChangeMode
 * reads s_HCManager, which Start assigns.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

public class HCManager : UniversalManager
{
    /// <summary>
    /// Uniform scales given to the player figure by ChangeMode: NORMAL_SCALE at the start position,
    /// ZOOMED_SCALE at the zoom position, MAP_SCALE on the map.
    /// </summary>
    public const float NORMAL_SCALE = 20f;
    public const float ZOOMED_SCALE = 45f;
    public const float MAP_SCALE = 3f;

    /// <summary>
    /// None is the starting mode and the only one with no entry in m_State.
    /// </summary>
    public enum ModeState { 
        Map, 
        CreateCharacter, 
        StatusCharacter, 
        InventoryCharacter, 
        StatsCharacter, 
        StoreCharacter, 
        OnlineCharacter, 
        SaveGameData, 
        LoadGameData, 
        DeleteGameData, 
        Options, 
        None 
    }

    /// <summary>
    /// Each ChangeMode call compares the requested mode against this one. An equal request does
    /// nothing at all.
    /// </summary>
    public static HCManager.ModeState s_currentMenuMode = HCManager.ModeState.None;
    public static HUDController s_currentHC = null;
    /// <summary>
    /// The start and zoom positions differ only in y (-2 versus -22). SetPrefabsMobile can
    /// overwrite both x values to match the repositioned figure.
    /// </summary>
    public static Vector3 s_charStartPosition = new Vector3(-14.5f, -2f, 3f);
    public static Vector3 s_charZoomPosition = new Vector3(-14.5f, -22f, 3f);
    /// <summary>
    /// Chooses between the zoom position with ZOOMED_SCALE and the start position with NORMAL_SCALE
    /// in every character-screen tween.
    /// </summary>
    public static bool s_playerIsZoomed = false;

    public HCMap m_HCMap;
    public HCHeader m_HCHeader;
    public HCCreateCharacter m_HCCreateCharacter;
    public HCStatusCharacter m_HCStatusCharacter;
    public HCInventoryCharacter m_HCInventoryCharacter;
    public HCStatsCharacter m_HCStatsCharacter;
    public HCOnlineCharacter m_HCOnlineCharacter;
    public HCDataFile m_HCDataFile;
    public HCOptions m_HCOptions;
    public HCControlPanel m_HCControlPanel;
    public Loading loading;
    private bool loaded;

    /// <summary>
    /// Filled in Start. The three data-file modes share m_HCDataFile, and inventory and store share
    /// m_HCInventoryCharacter.
    /// </summary>
    private Dictionary<HCManager.ModeState, HUDController> m_State = new Dictionary<HCManager.ModeState, HUDController>();
    
    public static int s_gameID = 0;
    public Player m_player;
    /// <summary>
    /// Falls back to the first HCManager found in the scene when Start has not yet assigned the
    /// singleton, or after OnDestroy cleared it.
    /// </summary>
    public static HCManager GetHCManager()
    {
        if (s_HCManager == null)
        { s_HCManager = FindSceneObjectsOfType(typeof(HCManager))[0] as HCManager; }
        return s_HCManager;
    }
    static HCManager s_HCManager;

    public void Start()
    {
        // Assigned before anything else in Start so the static ChangeMode and GetHCManager see
        // this instance.
        s_HCManager = this;

        base.Start();

        loading = Loading.GetLoading();
        // Places the loading screen 0.5 units in front of the main camera along z. CreateFactions
        // and LoadFactions wait until this field is non-null.
        loading.SetUp(Camera.mainCamera.transform.position + new Vector3(0f, 0f, 0.5f), true);

        SetPrefabsTablet();

        // Every mode except None gets a controller, so a lookup with None as the key has nothing
        // to find.
        m_State.Add(HCManager.ModeState.CreateCharacter, (HUDController)m_HCCreateCharacter);
        m_State.Add(HCManager.ModeState.DeleteGameData, (HUDController)m_HCDataFile);
        m_State.Add(HCManager.ModeState.LoadGameData, (HUDController)m_HCDataFile);
        m_State.Add(HCManager.ModeState.Map, (HUDController)m_HCMap);
        m_State.Add(HCManager.ModeState.OnlineCharacter, (HUDController)m_HCOnlineCharacter);
        m_State.Add(HCManager.ModeState.Options, (HUDController)m_HCOptions);
        m_State.Add(HCManager.ModeState.SaveGameData, (HUDController)m_HCDataFile);
        m_State.Add(HCManager.ModeState.StatsCharacter, (HUDController)m_HCStatsCharacter);
        m_State.Add(HCManager.ModeState.StatusCharacter, (HUDController)m_HCStatusCharacter);
        m_State.Add(HCManager.ModeState.InventoryCharacter, (HUDController)m_HCInventoryCharacter);
        m_State.Add(HCManager.ModeState.StoreCharacter, (HUDController)m_HCInventoryCharacter);
        
        s_currentHC = null;
        s_currentMenuMode = HCManager.ModeState.None;

        // Hides every screen except the create-character one. The mode is reset to None just
        // above, so the first ChangeMode call deactivates no previous screen.
        m_HCDataFile.SetActive(false, true);
        m_HCInventoryCharacter.SetActive(false, true);
        m_HCStatusCharacter.SetActive(false, true);
        m_HCOnlineCharacter.SetActive(false, true);
        m_HCOptions.SetActive(false, true);
        m_HCStatsCharacter.SetActive(false, true);
        m_HCMap.SetActive(false, true);

        // Unsubscribed in OnDestroy. Removing a freshly built delegate works because delegates for
        // the same target and method compare equal.
        BMManager.ReturnButton += new BMManager.ButtonHandler(BMManager_ReturnButton);

        // Picks one clip at random from everything in the folder (Random.Range with ints excludes
        // the upper bound) and plays it as a single looping track.
        UnityEngine.Object[] menutracks = Resources.LoadAll("Audio/Music/GameModes/SinglePlayer");
        AudioClip[] newtracks = new AudioClip[] { menutracks[UnityEngine.Random.Range(0, menutracks.Length)] as AudioClip };
        bool[] loop = new bool[] { true };
        AudioManager.SetUpTrack(newtracks, loop);
    }
    public void OnDestroy()
    {
        s_HCManager = null;
        BMManager.ReturnButton -= new BMManager.ButtonHandler(BMManager_ReturnButton);
    }

    /// <summary>
    /// Leaves the current screen, records the new mode and its controller, and logs a screen-view
    /// event. It then positions the player figure, runs per-mode setup, activates the new screen
    /// and updates the header and control panel.
    /// </summary>
    public static void ChangeMode(HCManager.ModeState state)
    {
        HCManager hcm = s_HCManager;

        if (state != s_currentMenuMode)
        {
            if (s_currentHC)
            {
                // Load, save and delete share one controller. Moving between them only clears
                // m_active, while going to Map or OnlineCharacter fully deactivates it.
                if (s_currentMenuMode == HCManager.ModeState.DeleteGameData || s_currentMenuMode == HCManager.ModeState.LoadGameData || s_currentMenuMode == HCManager.ModeState.SaveGameData)
                {
                    if (state == HCManager.ModeState.Map || state == HCManager.ModeState.OnlineCharacter)
                        s_currentHC.SetActive(false);
                    else
                        s_currentHC.m_active = false;
                }
                else
                {
                    s_currentHC.SetActive(false);
                }

                if (s_currentMenuMode == HCManager.ModeState.InventoryCharacter)
                {
                    // Removes "_ON" from the header button's texture name, switching it back to
                    // its unselected texture.
                    hcm.m_HCHeader.Inventory_Button.SetTextures(hcm.m_HCHeader.Inventory_Button.m_textureName.Replace("_ON", string.Empty));
                    if (hcm.m_HCInventoryCharacter.m_currentStep == HCInventoryCharacter.Step.ShowList)
                    {
                        // Leaving the inventory or store while an item's details (and its try-on)
                        // are shown starts TBMaticTM.BlendTextures on the player, at 512 for
                        // inventory and with the default arguments for store.
                        hcm.StartCoroutine(TBMaticTM.BlendTextures(hcm.m_player, hcm.m_player, true, false, 512));
                    }
                }
                if (s_currentMenuMode == HCManager.ModeState.StoreCharacter)
                {
                    hcm.m_HCHeader.Store_Button.SetTextures(hcm.m_HCHeader.Store_Button.m_textureName.Replace("_ON", string.Empty));
                    if (hcm.m_HCInventoryCharacter.m_currentStep == HCInventoryCharacter.Step.ShowList)
                    {
                        hcm.StartCoroutine(TBMaticTM.BlendTextures(hcm.m_player, hcm.m_player));
                    }
                }
                if (s_currentMenuMode == HCManager.ModeState.StatusCharacter)
                {
                    hcm.m_HCHeader.Status_Button.SetTextures(hcm.m_HCHeader.Status_Button.m_textureName.Replace("_ON", string.Empty));
                }
                if (s_currentMenuMode == HCManager.ModeState.StatsCharacter)
                {
                    hcm.m_HCHeader.Statistics_Button.SetTextures(hcm.m_HCHeader.Statistics_Button.m_textureName.Replace("_ON", string.Empty));
                }
            }
            s_currentMenuMode = state;
            // Looks up the controller for the new mode. The switch below relies on it for Options,
            // and the activation after the switch uses it for every mode.
            s_currentHC = hcm.m_State[s_currentMenuMode];
            
            if (s_currentMenuMode != HCManager.ModeState.None)
            {
                // Flurry - BEGIN
                float gameTimeSeconds = Settings.StatList[0].Value;
                // Splits the stored seconds into hours, minutes and seconds. For example, 3725
                // gives h=1, m=2, s=5, formatted "01:02.05". A dot separates minutes from seconds,
                // and hours above 99 print with more digits.
                int h = (int)(gameTimeSeconds / (60 * 60));
                int m = (int)((gameTimeSeconds / (60)) % 60);
                int s = (int)(gameTimeSeconds % 60);
                string gameTime = h.ToString("00") + ":" + m.ToString("00") + "." + s.ToString("00");

                Dictionary<string, string> flurryParams = new Dictionary<string, string>();
                flurryParams.Add("Level", Player.GetPlayer(false).Level.ToString());
                flurryParams.Add("Money", Player.GetPlayer(false).Money.ToString());
                flurryParams.Add("Diamonds", Settings.s_diamonds.ToString());
                flurryParams.Add("Game Time", gameTime);

                // Sent to Flurry with the player's level, money, diamonds and play time, once per
                // actual mode change.
                PluginManager.FlurryEvent("Screen View: " + s_currentMenuMode.ToString(), flurryParams);
                // Flurry - END
            }

            switch (state)
            {
                // Every character mode tweens the header's player to the zoom or start position.
                // Inventory and store first call SetUp on their shared controller with the
                // matching InventoryMode.
                case HCManager.ModeState.CreateCharacter:
                    hcm.m_HCMap.SetActive(false, true);
                    hcm.m_HCMap.SetActiveFactions(false, true);
                    hcm.StartCoroutine(hcm.m_HCHeader.TransformToPosition(hcm.m_HCHeader.m_player.transform, s_playerIsZoomed ? s_charZoomPosition : s_charStartPosition, s_playerIsZoomed ? Vector3.one * ZOOMED_SCALE : Vector3.one * NORMAL_SCALE, 1f));
                    break;
                case HCManager.ModeState.DeleteGameData:
                    hcm.m_HCDataFile.ShowDeleteDataFile();
                    break;
                case HCManager.ModeState.InventoryCharacter:
                    hcm.m_HCInventoryCharacter.SetUp(HCInventoryCharacter.InventoryMode.Inventory);
                    hcm.StartCoroutine(hcm.m_HCHeader.TransformToPosition(hcm.m_HCHeader.m_player.transform, s_playerIsZoomed ? s_charZoomPosition : s_charStartPosition, s_playerIsZoomed ? Vector3.one * ZOOMED_SCALE : Vector3.one * NORMAL_SCALE, 1f));
                    break;
                case HCManager.ModeState.LoadGameData:
                    hcm.m_HCDataFile.ShowLoadDataFile();
                    break;
                case HCManager.ModeState.Map:
                    // On the map, the figure moves over its current territory, keeping its own z,
                    // and shrinks to MAP_SCALE. Its renderers are switched back on, undoing
                    // Options and SaveGameData, which hide them.
                    hcm.StartCoroutine(hcm.m_HCHeader.TransformToPosition(hcm.m_HCHeader.m_player.transform, new Vector3(hcm.m_HCHeader.m_player.CurrentTerritory.transform.position.x, hcm.m_HCHeader.m_player.CurrentTerritory.transform.position.y, hcm.m_player.transform.position.z), Vector3.one * MAP_SCALE, 1f));
                    HUDController.SetActiveRendererRecursively(hcm.m_player.transform, true);

                    if (Settings.ShowMapTutorial)
                    {
                        hcm.StartCoroutine(Popup.Tutorial(true));
                    }

                    break;
                case HCManager.ModeState.OnlineCharacter:
                    hcm.StartCoroutine(hcm.m_HCHeader.TransformToPosition(hcm.m_HCHeader.m_player.transform,  s_playerIsZoomed ? s_charZoomPosition : s_charStartPosition, s_playerIsZoomed ? Vector3.one * ZOOMED_SCALE : Vector3.one * NORMAL_SCALE, 1f));

                    if (Settings.ShowPremiumShoppingTutorial)
                    {
                        hcm.StartCoroutine(Popup.Tutorial(true));
                    }
                    break;
                case HCManager.ModeState.Options:
                    HUDController.SetActiveRendererRecursively(hcm.m_player.transform, false);
                    ((HCOptions)(object)s_currentHC).SetStartOptions();
                    break;
                case HCManager.ModeState.SaveGameData:
                    hcm.m_HCDataFile.ShowSaveDataFile();
                    HUDController.SetActiveRendererRecursively(hcm.m_player.transform, false);
                    break;
                case HCManager.ModeState.StatsCharacter:
                    hcm.StartCoroutine(hcm.m_HCHeader.TransformToPosition(hcm.m_HCHeader.m_player.transform,  s_playerIsZoomed ? s_charZoomPosition : s_charStartPosition, s_playerIsZoomed ? Vector3.one * ZOOMED_SCALE : Vector3.one * NORMAL_SCALE, 1f));
                    break;
                case HCManager.ModeState.StatusCharacter:
                    hcm.StartCoroutine(hcm.m_HCHeader.TransformToPosition(hcm.m_HCHeader.m_player.transform, s_playerIsZoomed ? s_charZoomPosition : s_charStartPosition, s_playerIsZoomed ? Vector3.one * ZOOMED_SCALE : Vector3.one * NORMAL_SCALE, 1f));
                    break;
                case HCManager.ModeState.StoreCharacter:
                    hcm.m_HCInventoryCharacter.SetUp(HCInventoryCharacter.InventoryMode.Store);
                    hcm.StartCoroutine(hcm.m_HCHeader.TransformToPosition(hcm.m_HCHeader.m_player.transform, s_playerIsZoomed ? s_charZoomPosition : s_charStartPosition, s_playerIsZoomed ? Vector3.one * ZOOMED_SCALE : Vector3.one * NORMAL_SCALE, 1f));
                    break;
            }
            // The new controller is activated only after the mode-specific setup above has run.
            s_currentHC.SetActive(true, true);
            hcm.m_HCHeader.SetModes(s_currentMenuMode);
            hcm.m_HCControlPanel.SetModes(s_currentMenuMode);
            
            // The info-button flicker hint runs once, only after the create-character, map and
            // both shopping tutorials are off. The flag is cleared first so it cannot trigger
            // again.
            if(Settings.ShowFlickeringTutorial
                && !Settings.ShowCreateCharaTutorial
                && !Settings.ShowMapTutorial
                && !Settings.ShowPremiumShoppingTutorial
                && !Settings.ShowShoppingTutorial)
            {
                Settings.ShowFlickeringTutorial = false;
                FlickeringBright.SetFlickering(GameObject.Find("Info_Button").transform, -0.05f, 1, true);
            }
        }
    }

    /// <summary>
    /// Builds a new game. It resets stats and every tutorial flag, creates the factions, loads the
    /// item list, opens character creation and picks the secret cave territory.
    /// </summary>
    public IEnumerator CreateFactions()
    {
        m_HCCreateCharacter.gameObject.SetActiveRecursively(true);

        StartCoroutine(Settings.CreateStats());

        Settings.ShowFlickeringTutorial = true;
        Settings.ShowOdd23Tutorial = true;
        Settings.ShowPlatformTutorial = true;
        Settings.ShowCreateCharaTutorial = true;
        Settings.ShowMapTutorial = true;
        Settings.ShowShoppingTutorial = true;
        Settings.ShowPremiumShoppingTutorial = true;
        Settings.ShowOnlineTutorial = true;

        // Start assigns loading; this wait covers the case where the coroutine begins before that.
        while (loading == null)
        {
            yield return null;
        }
        loading.LoadingStatus(loading.actualLoadingPhase + 1);

        s_gameID = 0;
        // StartCoroutine runs AddFaction up to its first yield, and the rival branch has no yield
        // before registering the faction. Each rival is therefore fully placed when the call
        // returns, and call order decides who claims shared neighbouring territories.
        StartCoroutine(AddFaction("DesertWalkers", Territory.GetTerritory("Abandonado")));
        StartCoroutine(AddFaction("NewWestMayhem", Territory.GetTerritory("Madera Torcida")));

        loading.LoadingStatus(loading.actualLoadingPhase + 1);

        StartCoroutine(AddFaction("MotoRiders",    Territory.GetTerritory("Old Buffalo Lake")));
        StartCoroutine(AddFaction("BlackWidows",   Territory.GetTerritory("Paso Alto")));

        loading.LoadingStatus(loading.actualLoadingPhase + 1);

        StartCoroutine(AddFaction("AngryPostmen", Territory.GetTerritory("Bullhead Camp")));
        // Only the player faction is awaited, because its branch yields on equipment loading and
        // texture blending.
        yield return StartCoroutine(AddFaction("Player_Faction", Territory.GetTerritory("Odd City")));

        loading.LoadingStatus(loading.actualLoadingPhase + 1);

        m_HCCreateCharacter.gameObject.SetActiveRecursively(true);
        
        StartCoroutine(ItemSelector.GetItemsList(false, true));

        loading.LoadingStatus(loading.actualLoadingPhase + 1);

        // Go to the next mode of the game
        ChangeMode(HCManager.ModeState.CreateCharacter);
        
        // Update the content of the controller. In this case update all the labels
        m_State[s_currentMenuMode].ControllerUpdate();
        // Repeated here because ChangeMode skips SetModes when the mode was already
        // CreateCharacter.
        m_HCHeader.SetModes(s_currentMenuMode);

        // Picks one territory uniformly from the full list, after all factions have been placed.
        Settings.SecretCaveName = HCMap.GetTerritoriesList()[UnityEngine.Random.Range(0, HCMap.GetTerritoriesList().Count)].Name;

        loaded = true;

        yield return StartCoroutine(loading.Loaded());

        if (Settings.ShowCreateCharaTutorial)
        {
            StartCoroutine(Popup.Tutorial(true));
        }
    }

    /// <summary>
    /// Restores game gameID and applies battle results: level-up from EarnedExperience, used
    /// grenade and support items, and a won boss duel. It then waits for equipment, the store list
    /// and texture rendering before finishing the loading screen and opening the map.
    /// </summary>
    public IEnumerator LoadFactions(int gameID, bool normalLoad, bool WonBattle = false, string TerritoryConquest = "", int EarnedMoney = 0, int EarnedExperience = 0, int grenadeUsed=0, int supportUsed=0)
    {
        while (loading == null)
        {
            yield return null;
        }
        loading.LoadingStatus(loading.actualLoadingPhase + 1);

        s_gameID = gameID;

        yield return StartCoroutine(DataBase.LoadGame(s_gameID, normalLoad));

        bool fromOnline = DuelManager.s_eventMode == HCMap.EventMode.Online ? true : false;

        // Returning from an online event is always treated as a normal load.
        normalLoad = fromOnline ? true : normalLoad;
        if (normalLoad && m_HCHeader.CreatePlayer != null)
        {
            Destroy(m_HCHeader.CreatePlayer);
            Destroy(m_HCHeader.ModeName);
        }

        // LoadGame was already awaited, but this keeps waiting until the database reports the game
        // loaded.
        while (!DataBase.GetIsLoadGame())
        {
            yield return null;
        }
        loading.LoadingStatus(loading.actualLoadingPhase + 1);

        bool levelUp = false;

        levelUp = m_player.LevelUp(EarnedExperience);
        m_HCMap.SetPlayerLevelUp(levelUp);

        loading.LoadingStatus(loading.actualLoadingPhase + 1);

        // An id of 0 means no item was used. Otherwise every inventory entry whose first element
        // equals the id is removed. Without a level-up, the item also leaves PlayerDict and goes
        // back to the store at the player's level, and the ContainsKey check keeps it from being
        // added twice.
        if (grenadeUsed > 0)
        {
            m_player.Inventory.RemoveAll(item => item[0] == grenadeUsed);
            if (!levelUp)
            {
                ItemSelector.PlayerDict.Remove(grenadeUsed);
                if (!ItemSelector.StoreInventory.ContainsKey(grenadeUsed))
                {
                    ItemSelector.StoreInventory.Add(grenadeUsed, m_player.Level);
                }
            }
        }
        if (supportUsed > 0)
        {
            m_player.Inventory.RemoveAll(item => item[0] == supportUsed);
            if (!levelUp)
            {
                ItemSelector.PlayerDict.Remove(supportUsed);
                if (!ItemSelector.StoreInventory.ContainsKey(supportUsed))
                {
                    ItemSelector.StoreInventory.Add(supportUsed, m_player.Level);
                }
            }
        }

        loading.LoadingStatus(loading.actualLoadingPhase + 1);
            

        // The store list is rebuilt with true on a normal load or after winning a boss duel;
        // otherwise the value of levelUp is passed.
        if (normalLoad)
        {
            StartCoroutine(HCInventoryCharacter.LoadStoreList(true));
        }
        else if (DuelManager.s_eventMode == HCMap.EventMode.BossDuel && WonBattle)
        {
            // Removes from s_factionsNamesList the name of the faction that owns the conquered
            // territory.
            HCMap.s_factionsNamesList.Remove(Faction.GetFaction(Territory.GetTerritory(TerritoryConquest).OwnerFaction.Name).Name);
            StartCoroutine(HCInventoryCharacter.LoadStoreList(true));
        }
        else
        {
            StartCoroutine(HCInventoryCharacter.LoadStoreList(levelUp));
        }

        loading.LoadingStatus(loading.actualLoadingPhase + 1);
        StartCoroutine(ItemSelector.LoadPlayerEquip(m_player));

        // Money is shown with 0 while loading. The earned amount is passed only after the map mode
        // is active.
        HCHeader.SetPlayerMoney(0, 0);
        loaded = true;

        while (!ItemSelector.GetIsLoadPlayerEquip())
        {
            yield return null;
        }

        StartCoroutine(TBMaticTM.BlendTextures(m_player, m_player, true, false, 512));
        // Waits for the store list and for TBMaticTM rendering, including the 512 blend just
        // started, before closing the loading screen.
        while (!HCInventoryCharacter.GetIsLoadStoreList() || TBMaticTM.IsRendering())
        {
            yield return null;
        }

        yield return StartCoroutine(loading.Loaded());

        // Map loading is started without waiting, so the switch to Map mode happens right away.
        StartCoroutine(m_HCMap.LoadMap(normalLoad, WonBattle, TerritoryConquest));
        
        // Go to the next mode of the game
        ChangeMode(HCManager.ModeState.Map);

        // Update the content of the controller. In this case update all the labels
        m_State[s_currentMenuMode].ControllerUpdate();
        m_HCHeader.SetModes(s_currentMenuMode);
        HCHeader.SetPlayerMoney(EarnedMoney, 0);

        // Recalculate EnerG
        DateTime oldDateTime = Settings.dateTime;
        // Adds the EnerG accrued since Settings.dateTime and clamps the total to 0..s_maxEnerG.
        // For example, 3 left plus 10 accrued with a maximum of 10 gives 10.
        Settings.s_EnerGLeft += Settings.CalculateEnerG(oldDateTime, true);
        Settings.s_EnerGLeft = Mathf.Clamp(Settings.s_EnerGLeft, 0, Settings.s_maxEnerG);
    }

    void BMManager_ReturnButton(ButtonMesh button)
    {
        // The header and the control panel see every button press, null included. The current
        // screen, if any, gets only the non-null ones.
        m_HCHeader.SetButtonAction(button);
        m_HCControlPanel.SetButtonAction(button);
        if (button != null && s_currentMenuMode != HCManager.ModeState.None)
        {
            m_State[s_currentMenuMode].SetButtonAction(button);
        }
    }

    /// <summary>
    /// Creates a faction GameObject with its color. A rival gets a boss from the prefab, its
    /// territory and unowned neighbours. The player faction instead sets up the player as boss with
    /// starting stats, items and money. The faction is appended to HCMap's list last.
    /// </summary>
    IEnumerator AddFaction(string Name, Territory territory_owner)
    {
        // Faction object
        Faction fac = new GameObject(Name).AddComponent<Faction>();
        fac.Name = Name;

        // Set texture
        Faction.SetFactionColor(fac);

        // Creation Boss
        if(Name != "Player_Faction")
        {
            // Instantiate the boss and add the attributes
            GameObject go_boss = Instantiate(Resources.Load("ProjectAssets/Prefabs/Map/BossFaction")) as GameObject;
            NonPlayer boss = go_boss.GetComponent<NonPlayer>();
            fac.Boss = boss;
            // The faction logo is set as the boss's main texture and later as its
            // "_ParticleTexture".
            fac.Boss.renderer.material.mainTexture = fac.Logo;
            boss.CurrentFaction = fac;
            boss.Name = Character.CharacterNameGenerator();
            boss.name = Name;
            boss.GetComponent<AtlasLabel>().SetTexture(Name);
            go_boss.name = "boss_" + Name;

            // Territory Owner
            if (territory_owner.Owner == null)
            {
                // The boss takes its territory only if no one owns it yet.
                boss.CurrentTerritory = territory_owner;
                territory_owner.OwnerFaction = fac;
                territory_owner.Owner = boss;
                territory_owner.StartCoroutine(territory_owner.SetColor(10, 1, false));
                fac.ConquestTerritories.Add(territory_owner);
            }
            else
                Debug.LogWarning("No puede estar en un ");

            // Territory near the other
            if (boss.CurrentTerritory.NearTerritories.Count > 0)
            {
                // Claims only neighbours with no owning faction, so a territory already taken by
                // an earlier AddFaction call keeps its faction.
                foreach (Territory t in boss.CurrentTerritory.NearTerritories)
                {
                    if (t.OwnerFaction == null)
                    {
                        fac.ConquestTerritories.Add(t);
                        t.OwnerFaction = fac;
                        t.StartCoroutine(t.SetColor(10, 1, false));
                    }
                }
            }

            // The boss is placed at its territory's position plus HCMap.s_territoryOffset.
            fac.Boss.transform.position = HCMap.s_territoryOffset + fac.Boss.CurrentTerritory.transform.position;
            boss.renderer.material.SetTexture("_ParticleTexture", fac.Logo);
        }
        else // Player
        {
            m_player.CurrentFaction = fac;
            m_player.CurrentFaction.Boss = m_player;
            m_player.CurrentTerritory = territory_owner;
            m_player.CurrentTerritory.Owner = m_player;
            m_player.CurrentTerritory.OwnerFaction = m_player.CurrentFaction;
            m_player.CurrentTerritory.StartCoroutine(m_player.CurrentTerritory.SetColor(10, 1, false));
            // New player: stats generated with 1 as the argument, 3 skill points, brown hair.
            m_player.CharacterStatsGenerator(1);
            m_player.skillPoints = 3;

            m_player.currentHairColor = Character.HairColor.Brown;
            // Each inventory entry is an int array whose first element is the item id. That id is
            // what LoadFactions matches when it removes used grenades and supports.
            m_player.Inventory.Add(new int[] { 0, 1, 1 });

            // Random.Range with ints excludes the upper bound, so these pick 12 or 13, then 20 or
            // 21.
            m_player.Inventory.Add(new int[] { UnityEngine.Random.Range(12, 14), 1, 1 });
            m_player.Inventory.Add(new int[] { UnityEngine.Random.Range(20, 22), 1, 1 });
            m_player.Inventory.Add(new int[] { 80, 1, 1 });
            m_player.Inventory.Add(new int[] { 74, 1, 1 });
            m_player.Inventory.Add(new int[] { 53, 1, 1 });
            m_player.Inventory.Add(new int[] { 54, 1, 0 });
            m_player.Inventory.Add(new int[] { 55, 1, 0 });
            m_player.Inventory.Add(new int[] { 56, 1, 0 });
            m_player.Inventory.Add(new int[] { 57, 1, 0 });
            m_player.Inventory.Add(new int[] { 37, 1, 1 });
            m_player.Inventory.Add(new int[] { 38, 1, 0 });
            m_player.Inventory.Add(new int[] { 39, 1, 0 });
            m_player.Inventory.Add(new int[] { 40, 1, 0 });
            m_player.Inventory.Add(new int[] { 67, 1, 1 });
            m_player.Inventory.Add(new int[] { 68, 1, 0 });
            m_player.Inventory.Add(new int[] { 69, 1, 0 });
            m_player.Inventory.Add(new int[] { 70, 1, 0 });
            m_player.Inventory.Add(new int[] { 71, 1, 0 });

            // ADD NEW ITEMS PREMIUM

            foreach (int[] itemPremium in Settings.GetPremiumItems())
            {
                // Premium items are added with a third element of 0.
                m_player.Inventory.Add(new int[] { itemPremium[0], 1, 0 });
            }
            

            // Equipment must load before money is set and the character textures are blended.
            yield return StartCoroutine(ItemSelector.LoadPlayerEquip(m_player));

            m_player.Money = 100;

            yield return StartCoroutine(TBMaticTM.BlendTextures(m_player, m_player, true, false, 512));
        }

        // For the player faction this runs only after both awaited coroutines finish.
        HCMap.GetFactionsList().Add(fac);
        yield return null;
    }

    /// <summary>
    /// Layout for phone screens: it enlarges the grid, then moves the mannequin and the panels
    /// horizontally to fixed fractions of the screen width, keeping their y and z.
    /// </summary>
    private void SetPrefabsMobile()
    {
        Vector3 newPosition;
        //========================GRID========================\\
        GameObject grid = GameObject.Find("Grid");
        grid.transform.localScale = new Vector3(50, 50, 50);

        //====================MANIQUI_EDITOR==================\\
        GameObject hcManiqui = GameObject.Find("Maniqui_Editor");
        float distance = hcManiqui.transform.position.z - Camera.mainCamera.transform.position.z;
        // The mannequin goes to 25% of the screen width at mid-height. Its new x is also copied
        // into both character positions so later tweens land on it.
        newPosition = Camera.mainCamera.ScreenToWorldPoint(new Vector3(Screen.width * 0.25f, Screen.height * 0.5f, distance - Camera.mainCamera.nearClipPlane));
        newPosition.y = hcManiqui.transform.position.y;
        newPosition.z = hcManiqui.transform.position.z;

        s_charStartPosition.x = newPosition.x;
        s_charZoomPosition.x = newPosition.x;
        hcManiqui.transform.position = newPosition;

        //==========================PANELS=======================\\
        GameObject panels = GameObject.Find("Panels");
        distance = panels.transform.position.z - Camera.mainCamera.transform.position.z;
        // The panels go to 65% of the screen width, and that x becomes the create-character step
        // start.
        newPosition = Camera.mainCamera.ScreenToWorldPoint(new Vector3(Screen.width * 0.65f, Screen.height * 0.5f, distance - Camera.mainCamera.nearClipPlane));
        newPosition.y = panels.transform.position.y;
        newPosition.z = panels.transform.position.z;
        panels.transform.position = newPosition;
        m_HCCreateCharacter.SetStepStartPositionX(newPosition.x);

    }
    /// <summary>
    /// Tablet layout: the create-character step start x is fixed at 11 instead of being derived
    /// from the screen.
    /// </summary>
    private void SetPrefabsTablet()
    {
        m_HCCreateCharacter.SetStepStartPositionX(11f);
    }
}
