/*
 * Runs the turn-based territory map. It keeps the territory and faction lists and the pending
 * event, lets the player pick a neighbouring territory, rolls a random event, moves the
 * computer-run faction bosses, and hands off to the Battle scene. A territory button press reaches
 * SetButtonAction, then SelectDestination, which picks an event with EventGenerator, checks boss
 * adjacency and level, and starts MoveToTerritory. That animates the character and calls
 * CheckMovement, which shows an event popup or calls ConquestTerritory. ConquestTerritory updates
 * ownership and calls CheckNextTurn, which advances to the next faction in round robin. Static
 * state such as s_factionsList and s_currentEvent is shared with static helpers like NextTurn,
 * LoadEvent and DefeatBoss, so s_factionsList must be filled before any turn method indexes it.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

public class HCMap : HUDController
{
	/// <summary>
	/// The cheat event button steps through these values in declaration order. None is last, so the
	/// step after None wraps around to FinalBoss.
	/// </summary>
	public enum EventMode
    {
        FinalBoss,
        BossDuel,
        FactionBattle,
        ShotBottles,
        SaveHostages,
        MutantDuel,
        Stealed,
        Survival,
        TrainAssault,
        StealthMission,
        Game,
        SecretCave,
        Oddlander,
        Tutorial,
        Online,
        LevelUp,
        FirstBattle,
        None
    };
	/*---------------------------------------------------*/
    public static Vector3 s_territoryOffset = new Vector3(0, 0, -1f);
    /// <summary>
    /// Event to run when the player arrives at the chosen territory. None makes CheckMovement
    /// conquer the territory directly instead of showing an event popup.
    /// </summary>
    public static EventMode s_currentEvent = EventMode.None;
    /// <summary>
    /// Rebuilt from the scene objects by FillTerritoryList on Start.
    /// </summary>
    public static List<Territory> s_territoriesList = new List<Territory>();
    /// <summary>
    /// Stays null until FillFactionList creates it. GetFactionsList fills it lazily, while other
    /// members index it directly.
    /// </summary>
    public static List<Faction> s_factionsList;
    public static List<String> s_factionsNamesList = new List<String>();
    public static Territory currentTerritory;
    /// <summary>
    /// Incremented by NextTurn, by each player arrival in CheckMovement, and by LoadMap when the
    /// player returns onto a territory after a battle.
    /// </summary>
    public static int s_turnCounter = 0;
    /// <summary>
    /// Index into s_factionsList of the faction whose turn it is. CheckNextTurn advances it with
    /// wraparound, and DefeatBoss shifts it down when an earlier entry is removed.
    /// </summary>
    public int CurrentTurnFactionIndex = 0;
    public ButtonMesh Event_Button;
    public TextMesh m_currentTerritory_Label;
    public Territory m_selectedTerritory;
    /// <summary>
    /// Set by LoadMap once only one faction remains. It changes which events EventGenerator
    /// returns.
    /// </summary>
    public static bool OddlanderMode = false;
    public Faction m_currentfactionActive;

    private bool m_playerLevelUp = false;
    /// <summary>
    /// Latch that blocks a second territory selection while one is being handled. SelectDestination
    /// clears it when it rejects a move, and CheckMovement clears it when the player arrives.
    /// </summary>
    private bool m_pressTerritory = false;
    private static HCMap s_HCMap;
    /*---------------------------------------------------*/
    public override void Start()
    {
        // Cached so the static helpers reach this instance without a scene search.
        s_HCMap = this;
        base.Start();
        FillTerritoryList();
    }
	public static HCMap GetHCMap ()
    {
        if (s_HCMap == null)
        {
            // Falls back to the first HCMap found in the scene. Indexing [0] throws if the scene
            // has none.
            s_HCMap = (HCMap)FindSceneObjectsOfType(typeof(HCMap))[0];
        }
        return s_HCMap;
    }
    /// <summary>
    /// Resets the shared map state between games. It calls Clear on s_factionsList, so that list
    /// must already have been created by FillFactionList.
    /// </summary>
    public static void ClearMap()
    {
        s_currentEvent = EventMode.None;
        currentTerritory = null;
        s_turnCounter = 0;
        s_factionsList.Clear();
        s_factionsNamesList.Clear();
        s_territoriesList.Clear();
    }
	public static List<Territory> GetTerritoriesList ()
    {
        return s_territoriesList;
    }
    /// <summary>
    /// Returns the first unowned Desert territory in list order, or null if there is none.
    /// </summary>
    public static Territory GetTerritoryDesert()
    {
        for (int i = 0; i < s_territoriesList.Count; i++)
        {
            if (s_territoriesList[i].CurrentType == Territory.Type.Desert && s_territoriesList[i].Owner == null)
            {
                return s_territoriesList[i];
            }
        }
        return null;
    }
	public static List<Faction> GetFactionsList ()
    {
        if (s_factionsList == null)
        {
            HCMap HCMap = GetHCMap();
            HCMap.FillFactionList();
        }
        return s_factionsList;
    }
	/// <summary>
	/// Ends the player's turn, counts it and passes play on through CheckNextTurn. Passing
	/// firsttime numbers the factions and starts the rotation at faction 0.
	/// </summary>
	public static void NextTurn (bool firsttime = false)
    {
        HCMap HCMap = GetHCMap();
        s_turnCounter++;
        HCMap.m_player.CurrentFaction.Turn = false;
        HCMap.CheckNextTurn(HCMap.m_player.CurrentFaction, firsttime);
        AudioManager.SetAudioPlay(null, Resources.Load("Audio/SFX/Menu FX/Buttons/NextTurn") as AudioClip, 0.5f);
    }
	/// <summary>
	/// Does nothing when no HCMap is in the scene. Otherwise it hides the map, replaces
	/// s_currentEvent only when e is given, and starts LoadBattle.
	/// </summary>
	public static void LoadEvent(Territory t, EventMode e = EventMode.None)
    {
        if (FindSceneObjectsOfType(typeof(HCMap)).Length > 0)
        {
            HCMap HCMap = GetHCMap();
            HCMap.SetActive(false);
            if (e != EventMode.None)
            {
                s_currentEvent = e;
            }
            HCMap.StartCoroutine(HCMap.LoadBattle(t));
        }
    }
    public static void CallConquestTerritory(Territory territory, Character character)
    {
        if (FindSceneObjectsOfType(typeof(HCMap)).Length > 0)
        {
            HCMap HCMap = GetHCMap();
            HCMap.ConquestTerritory(territory, character);
        }
    }
    /// <summary>
    /// Coroutine that plays the explosion on the boss, removes its faction, updates the win stat
    /// and the event, then moves the player onto the boss's territory.
    /// </summary>
    public static IEnumerator DefeatBoss (string faction_name)
    {
        Faction faction = Faction.GetFaction(faction_name);
        HCMap hcmap = GetHCMap();
        // Read before the boss is destroyed, because the player is moved onto this territory at
        // the end.
        Territory territory = faction.Boss.CurrentTerritory;
		GameObject explosion = Instantiate(Resources.Load("ProjectAssets/Prefabs/Map/ExplodeFaction"),faction.Boss.transform.position ,Quaternion.identity) as GameObject;
        Destroy(explosion,0.5f);
        UnityEngine.Object[] list = Resources.LoadAll("Audio/SFX/Weapons/Secondary/Explosion");
        AudioManager.SetAudioPlay(explosion.gameObject, list[UnityEngine.Random.Range(0, list.Length)] as AudioClip);
        int removedIndex = s_factionsList.IndexOf(faction);
        s_factionsList.Remove(faction);
        // Keeps the index on the same faction. Example: with [A,B,C,D] and index 2 (C), removing A
        // gives [B,C,D], and index 1 is still C.
        if (removedIndex >= 0 && removedIndex < hcmap.CurrentTurnFactionIndex)
        {
            hcmap.CurrentTurnFactionIndex--;
        }
        Destroy(faction.Boss.gameObject);
        Destroy(faction.gameObject);
        // Reorders the remaining factions by TurnIndex, from lowest to highest, after the boss is
        // removed. CurrentTurnFactionIndex is shifted above when a faction before it is removed.
        s_factionsList = s_factionsList.OrderBy(x=>x.TurnIndex).ToList();
        // Stat 7 is only counted while achievement 7 is not yet done.
        if(!Settings.AchivementList[7].m_isDone)
        {
            Settings.StatList[7].Value++;
        }
        // With one faction left the next arrival runs the Oddlander event. Otherwise None makes
        // the arrival a plain conquest.
        if (s_factionsList.Count == 1)
        {
            s_currentEvent = EventMode.Oddlander;
        }
        else
        {
            s_currentEvent = EventMode.None;
        }
        // Waits until Destroy(explosion, 0.5f) has removed the explosion, about half a second.
        while (explosion != null)
        {
            yield return null;
        }
        // The move ends in CheckMovement, so the player's event popup or conquest and the next
        // turn follow from here.
        hcmap.StartCoroutine(hcmap.MoveToTerritory(territory,hcmap.m_player));
    }
    /*---------------------------------------------------*/
    public void FillFactionList()
    {
        // Creates both lists on first use. After that they are cleared and refilled in the same
        // order, so a name shares its index with its faction.
        if (s_factionsList == null)
        {
            s_factionsList = new List<Faction>();
            s_factionsNamesList = new List<String>();
        }
        s_factionsList.Clear();
        s_factionsNamesList.Clear();
        foreach (Faction f in FindSceneObjectsOfType(typeof(Faction)))
        {
            s_factionsList.Add(f);
            s_factionsNamesList.Add(f.Name);
        }
    }
    public void FillTerritoryList()
    {
        s_territoriesList.Clear();
        foreach (Territory t in FindSceneObjectsOfType(typeof(Territory)))
        {
            s_territoriesList.Add(t);
            // Applies each territory's atlas graphic by its Name while collecting it.
            AtlasResources.UVLoad(t.transform, t.Name, AtlasResources.AtlasType.Territories, false);
        }
    }
    public Territory GetRandomTerrainName()
    {
        // Returns a random Territory object despite the method's name. An empty list makes the
        // index throw.
        return s_territoriesList[UnityEngine.Random.Range(0, s_territoriesList.Count)];
    }
    /*-------------------------------------- BUTTON-ACTIONS ---------------------------------------------------*/
    public override void SetButtonAction(ButtonMesh button)
    {
        base.SetButtonAction(button);

        // In cheat mode the Event button finds the current event's position by name, moves one
        // step forward, and wraps to 0 past the last value.
        if (Settings.s_cheatsActived)
        {
            if (button.name == "Event_Button")
            {
                Int32 length = System.Enum.GetNames(typeof(HCMap.EventMode)).Length;
                Int32 index = 0;
                for (int n = 0; n < length; n++)
                {
                    if (((System.Enum.GetNames(typeof(HCMap.EventMode))[n]).ToString() == s_currentEvent.ToString()))
                    {
                        index = n;
                        break;
                    }
                }
                // Example: None sits at index 17 of 18 names, so 18 > 17 resets the index to 0,
                // which is FinalBoss.
                if (index + 1 > length - 1)
                {
                    index = 0;
                }
                else
                {
                    index++;
                }
                s_currentEvent = (HCMap.EventMode)System.Enum.Parse(typeof(HCMap.EventMode), (System.Enum.GetNames(typeof(HCMap.EventMode))[index]).ToString());
                // Makes SelectDestination keep this hand-picked event instead of rolling one with
                // EventGenerator.
                GUIDebug.event_active = true;
                Event_Button.SetTextArray(new string[] { "Choose Event: " + s_currentEvent.ToString() });
            }
        }

        // Only neighbours of the player's territory respond. A button matches by territory name,
        // or, for an owned territory, when its name contains the owning faction's GameObject name.
        foreach (Territory territory in m_player.CurrentTerritory.NearTerritories)
        {
            if (button.name == territory.Name || (territory.Owner != null && button.name.Contains(territory.OwnerFaction.name)))
            {
                // Ignores repeated presses until the current selection has been handled.
                if (!m_pressTerritory)
                {
                    m_pressTerritory = true;
                    SelectDestination(territory);
                }
                break;
            }
        }
    }
    /*---------------------------------------------------------------------------------*/
    public override void SetActive(bool _value, bool doTransition = true)
    {
        base.SetActive(_value, doTransition);
        // Bosses and available ways are shown only when activating without a transition. Every
        // other call hides the non-player bosses.
        if (_value && !doTransition)
        {
            SetActiveFactions(true);
            SetActiveAvailableWays(true);
        }
        else
        {
            SetActiveFactions(false);
        }

        if (!Settings.s_cheatsActived)
        {
            Event_Button.SetVisible(false);
        }
    }
    /// <summary>
    /// After the delay, map input is re-enabled unless a popup is open, then the reachable
    /// territories are shown for the player.
    /// </summary>
    IEnumerator WaitForFadeWays(float time = 0.5f)
    {
        yield return new WaitForSeconds(time);
        if (!Popup.s_showingPopup)
        {
            BMManager.s_active = true;
        }
        SetActiveAvailableWays(true);
    }
    public void SetPlayerLevelUp(bool levelUp)
    {
        m_playerLevelUp = levelUp;
    }

    /// <summary>
    /// Rebuilds the map after the scene loads. normalLoad false means returning from a battle, with
    /// TerritoryConquest naming the battle's territory and WonBattle its outcome.
    /// </summary>
    public IEnumerator LoadMap(bool normalLoad, bool WonBattle = false, string TerritoryConquest = "")
    {
        FillFactionList();
        // Input stays off while the map is rebuilt. Only the normal-load branch turns it back on
        // here.
        BMManager.s_active = false;

        foreach (Faction faction in s_factionsList)
        {
            if (faction.Boss.GetComponent<NonPlayer>())
            {
                // Computer-run bosses are snapped onto their territory plus s_territoryOffset.
                faction.Boss.transform.position = s_territoryOffset + faction.Boss.CurrentTerritory.transform.position;
                faction.Boss.GetComponent<AtlasLabel>().SetTexture(faction.Name);
            }
            Faction.SetFactionColor(faction);
            foreach (Territory territory in faction.ConquestTerritories)
            {
                territory.StopAllCoroutines();
                territory.StartCoroutine(territory.SetColor(10f, 1f));
            }
        }
        if (s_factionsList.Count == 1)
        {
            OddlanderMode = true;
        }
        // The player's faction is given the turn before any post-battle conquest ends it again.
        m_player.CurrentFaction.Turn = true;
        if (!normalLoad)
        {
            foreach (Territory territory in s_territoriesList)
            {
                if (TerritoryConquest == territory.Name)
                {
                    m_player.transform.localScale = Vector3.one * HCManager.MAP_SCALE;
                    if (WonBattle)
                    {
                        // A won battle on a territory held by another faction's boss shows the
                        // faction-defeated popup. It lists each unlock item whose TextureID equals
                        // that faction's name.
                        if (territory.Owner != null && !territory.Owner.GetComponent<Player>())
                        {
                            String unlockeditems = String.Empty;
                            foreach (Int32 id in ItemSelector.UnlockItemsFactions)
                            {
                                Hashtable item = ItemSelector.GetItemStats(id,m_player.Level,null);
                                if (item["TextureID"].ToString() == territory.OwnerFaction.Name)
                                {
                                    // Keeps each item id at most once in the new-items list.
                                    if(!HCInventoryCharacter.GetItemsNews().Contains(id))
                                    {
                                        HCInventoryCharacter.GetItemsNews().Add(id);
                                    }
                                    unlockeditems += "- " + LangText.GetText("ITEM_NAME_" + id) + " (" + item["Type"].ToString() + ")\n";
                                }
                            }
                            StartCoroutine(Popup.Alert(Popup.AlertType.FactionDefeated,
                                       unlockeditems,
                                       0,
                                       LangText.GetText("MSG_FACTIONDEFEATED").Replace("FACTION_NAME", LangText.GetText(territory.Owner.CurrentFaction.Name)),
                                       "ProjectAssets/Textures/GUI/HUD/Oddland/Faction/" + territory.Owner.CurrentFaction.Name + "_Broke", territory.OwnerFaction.Name));

                            AudioManager.SetAudioPlay(Camera.mainCamera.gameObject, Resources.Load("Audio/SFX/Weapons/Secondary/Explosion") as AudioClip);
                        }
                        else
                        {
                            // Only x and y follow the territory, so the player keeps its own z
                            // depth.
                            m_player.transform.position = new Vector3(territory.transform.position.x, territory.transform.position.y, m_player.transform.position.z);
                            ConquestTerritory(territory, m_player);
                            s_turnCounter++;
                        }
                    }
                    else
                    {
                        // After a lost battle the player re-conquers its own current territory.
                        // ConquestTerritory then ends the turn through CheckNextTurn.
                        m_player.transform.position = new Vector3(m_player.CurrentTerritory.transform.position.x, m_player.CurrentTerritory.transform.position.y, m_player.transform.position.z);
                        ConquestTerritory(m_player.CurrentTerritory, m_player);
                        s_turnCounter++;
                    }
                    HCManager.ChangeMode(HCManager.ModeState.Map);
                    break;
                }
            }
        }
        else
        {
            BMManager.s_active = true;
        }
        yield return null;
    }
    public EventMode EventGenerator(Territory territory)
    {
        // Range(0, 100) yields 0..99, the bands below.
        Int32 rnd = UnityEngine.Random.Range(0, 100);
        // The player's own or unowned territories roll a random encounter. Territories held by
        // another faction give a boss fight, a stealth mission or a faction battle.
        if (territory.OwnerFaction == m_player.CurrentFaction || territory.OwnerFaction == null)
        {
            // The undiscovered secret cave in Oddlander mode takes priority over the roll.
            if (OddlanderMode && !Settings.SecretCaveDiscovered && territory.Name == Settings.SecretCaveName)
            {
                return EventMode.SecretCave;
            }
            else if (rnd >= 0 && rnd < 20)
            {
                if (OddlanderMode)
                {
                    return EventMode.Survival;
                }
                else
                {
                    return EventMode.MutantDuel;
                }
            }
            else if (rnd >= 20 && rnd < 50)
            {
                // Needs money above 0, and either Oddlander mode or money below a threshold rolled
                // in 8000..19999. Example: Money 10000 gives Game only when the threshold rolls
                // above 10000.
                if (m_player.Money > 0 && (m_player.Money < UnityEngine.Random.Range(8000, 20000) || OddlanderMode))
                {
                    return EventMode.Game;
                }
                else
                {
                    return EventMode.MutantDuel;
                }
            }
            else if (rnd >= 50 && rnd < 70)
            {
                if (m_player.Money > 0)
                {
                    return EventMode.ShotBottles;
                }
                else
                {
                    return EventMode.MutantDuel;
                }
            }
            else if (rnd >= 70 && rnd < 95)
            {
                return EventMode.SaveHostages;
            }
            else if (rnd >= 95 && rnd < 100)
            {
                if (m_player.Money > 0)
                {
                    return EventMode.Stealed;
                }
                else
                {
                    return EventMode.SaveHostages;
                }
            }
        }
        else
        {
            // Counts the owner faction's territories that border the target. With none, the boss
            // is isolated and can be fought directly.
            Int32 count = 0;
            foreach (Territory t in territory.NearTerritories)
            {
                if (territory.OwnerFaction.ConquestTerritories.Contains(t))
                {
                    count++;
                }
            }
            if (count == 0 && territory.Owner != null)
            {
                // Two factions left means the player and one rival, so that boss is the final one.
                if (s_factionsList.Count == 2)
                {
                    return EventMode.FinalBoss;
                }
                else
                {
                    return EventMode.BossDuel;
                }
            }
            else if ((rnd >= 60 && rnd <= 100) && m_player.CurrentWeapon.Class == Weapon.WeaponClass.Sniper)
            {
                return EventMode.StealthMission;
            }
            else
            {
                return EventMode.FactionBattle;
            }
        }
        // Reached only if no branch above returned. The bands cover every roll from 0 to 99.
        return EventMode.None;
    }
    public void SetActiveFactions(bool _value, bool _playervalue = true)
    {
        foreach (Faction faction in GetFactionsList())
        {
            if (faction.Boss != m_player)
            {
                // Shows or hides every boss renderer except the player's.
                faction.Boss.renderer.enabled = _value;
            }
        }
    }
    public void SetActiveAvailableWays(bool value)
    {
        if (value)
        {
            // Runs only during the player's turn. Neighbours are made clickable and faded in, and
            // every other territory is disabled and faded out.
            if (m_player && (m_player.CurrentFaction.Turn))
            {
                m_currentTerritory_Label.text = m_player.CurrentTerritory.Name;
                HCHeader.GetHeader().NextTurn_Button.SetVisible(true);
                foreach (Territory territory in s_territoriesList)
                {
                    StartCoroutine(territory.SetColor(1f, 1f));
                    if (m_player.CurrentTerritory.NearTerritories.Contains(territory))
                    {
                        territory.GetComponent<ButtonMesh>().collider.enabled = true;
                        StartCoroutine(Fade(territory.transform, m_FadingType.IN, 0, 1, 1f, 1f, 1f));
                    }
                    else
                    {
                        territory.GetComponent<ButtonMesh>().collider.enabled = false;
                        StartCoroutine(Fade(territory.transform, m_FadingType.OUT, 0, 1, 2f, 0.25f, 1f));
                    }
                }
                // The player is cornered when every neighbour is owned and the required level is
                // above the player's. GetLevelNeeded does not depend on the neighbour, so a high
                // enough level clears the flag at the first neighbour.
                Boolean playerCornered = true;
                for (int n = 0; n < m_player.CurrentTerritory.NearTerritories.Count && playerCornered; n++)
                {
                    if (m_player.CurrentTerritory.NearTerritories[n].Owner == null || GetLevelNeeded(m_player.Level) <= m_player.Level)
                    {
                        playerCornered = false;
                        break;
                    }
                }
                // The cornered alert is suppressed while the shopping tutorial is pending.
                if (playerCornered && !Settings.ShowShoppingTutorial)
                {
                    StartCoroutine(Popup.Alert(Popup.AlertType.Simple, LangText.GetText("MSG_YOU_ARE_CORNERED")));
                }
            }
        }
        else
        {
            // Hiding the ways disables every territory button, so no territory can be chosen
            // outside the player's turn.
            foreach (Territory territory in s_territoriesList)
            {
                territory.GetComponent<ButtonMesh>().collider.enabled = false;
                StartCoroutine(Fade(territory.transform, m_FadingType.IN, 0, 1, 1f, 1f, 1f));
            }
        }
    }
    /*---------------------------------------------------------------------------------*/
    void CheckNextTurn(Faction f, bool firsttime = false)
    {
        SetActiveAvailableWays(false);
        BMManager.s_active = false;
        // The first turn numbers TurnIndex in list order and sets the index to the last entry.
        // Example: with 4 factions the index is 3, the recursive call wraps it to 0, and faction 0
        // plays first.
        if (firsttime)
        {
            for(int i = 0; i < s_factionsList.Count; i++)
            {
                s_factionsList[i].TurnIndex = i;
            }
            s_factionsList[0].Turn = true;
            CurrentTurnFactionIndex = s_factionsList.Count - 1;
            CheckNextTurn(s_factionsList[0]);
        }
        else if (f != null)
        {
            if (CurrentTurnFactionIndex + 1 < s_factionsList.Count)
            {
                CurrentTurnFactionIndex++;
            }
            else
            {
                CurrentTurnFactionIndex = 0;
            }
            s_factionsList[CurrentTurnFactionIndex].Turn = true;
            m_currentfactionActive = s_factionsList[CurrentTurnFactionIndex];
            // A computer-run boss picks a random neighbour and moves only if it is unowned.
            // Otherwise its turn is skipped by recursing to the next faction.
            if (s_factionsList[CurrentTurnFactionIndex].Boss.GetComponent<NonPlayer>())
            {
                Territory territory = s_factionsList[CurrentTurnFactionIndex].Boss.CurrentTerritory.NearTerritories[UnityEngine.Random.Range(0, s_factionsList[CurrentTurnFactionIndex].Boss.CurrentTerritory.NearTerritories.Count)];
                if (territory.Owner == null)
                {
                    // The move ends in CheckMovement and ConquestTerritory, which call
                    // CheckNextTurn again and keep the rotation going until the player's faction
                    // comes up.
                    StartCoroutine(MoveToTerritory(territory, s_factionsList[CurrentTurnFactionIndex].Boss));
                }
                else
                {
                    CheckNextTurn(s_factionsList[CurrentTurnFactionIndex]);
                }
            }
            else
            {
                // Stat 6 records the player's territory count whenever the turn returns to the
                // player.
                Settings.StatList[6].Value = m_player.CurrentFaction.ConquestTerritories.Count;

                // A level-up flagged by SetPlayerLevelUp is shown once at the start of the
                // player's turn. While the account counter is positive it also grants a reward and
                // decrements the counter, then the game is saved.
                if (m_playerLevelUp)
                {
                    m_playerLevelUp = false;
                    if(Settings.s_countWinDiamondsForAccount > 0)
                    {
                        Settings.s_countWinDiamondsForAccount--;
                        HCHeader.SetPlayerMoney(0,5);
                    }
                    StartCoroutine(Popup.EventTerritoryMessage(m_player.CurrentTerritory, m_player, EventMode.LevelUp));
                    HCInventoryCharacter.SetItemsNews();
                    DataBase.SaveGame();
                }
                StartCoroutine(WaitForFadeWays());
            }
        }
    }
    void SelectDestination(Territory territory)
    {
        // A cheat-chosen event is kept; otherwise the event is rolled for this target.
        if(!GUIDebug.event_active)
        {
            s_currentEvent = EventGenerator(territory);
        }
        if (territory.Owner != null)
        {
            Int32 count = 0;
            foreach (Territory t in territory.NearTerritories)
            {
                if (territory.OwnerFaction.ConquestTerritories.Contains(t))
                {
                    count++;
                }
            }
            // An owned target is refused while its owner faction still holds a bordering
            // territory, so the boss can only be reached once isolated.
            if (count > 0)
            {
                StartCoroutine(Popup.Alert(Popup.AlertType.Simple, LangText.GetText("MSG_DONT_FACE_THE_BOSS")));
                m_pressTerritory = false;
                return;
            }
            // Also refused while the player's level is below GetLevelNeeded for the current number
            // of factions.
            if (GetLevelNeeded(m_player.Level) > m_player.Level)
            {
                StartCoroutine(Popup.Alert(Popup.AlertType.LevelNeeded,
                                           LangText.GetText("MSG_NOTENOUGHLEVEl").Replace("LVL_NEEDED", GetLevelNeeded(m_player.Level).ToString()),
                                           0,
                                           LangText.GetText(s_currentEvent.ToString()) + ": " + (s_factionsList.Count == 2 ? "Rick Von Hunter" : territory.Owner.Name), String.Empty, territory.Name));
                m_pressTerritory = false;
                return;
            }
            m_selectedTerritory = territory;
            StartCoroutine(MoveToTerritory(territory, m_player));
        }
        else
        {
            // An unowned target ends the player's turn and hides the ways before the move starts.
            SetActiveAvailableWays(false);
            BMManager.s_active = false;
            m_player.CurrentFaction.Turn = false;
            m_selectedTerritory = territory;
            StartCoroutine(MoveToTerritory(territory, m_player));
        }
    }
    /// <summary>
    /// Maps the number of remaining factions to a required level, e.g. 4 factions give 15. Any
    /// other count returns player_level itself, so the level check passes.
    /// </summary>
    public static Int32 GetLevelNeeded(Int32 player_level)
    {
        Int32 level = player_level;
        switch(s_factionsList.Count)
        {
            case 6: level = 5; break;
            case 5: level = 10; break;
            case 4: level = 15; break;
            case 3: level = 20; break;
            case 2: level = 30; break;
        }
        return level;
    }
    IEnumerator MoveToTerritory(Territory t, Character c)
    {
        AudioManager.SetAudioPlay(gameObject, Resources.Load("Audio/SFX/Menu FX/Alarms/Faction_Mov") as AudioClip);
        float _time = 0f;
        while (_time < 1f)
        {
            // Moves x and y toward the target and keeps the character's z. _time grows by
            // deltaTime*2 per step and snaps to the target once it passes 0.8, roughly 0.4 seconds
            // at a steady frame rate.
            c.transform.position = Vector3.Lerp(c.transform.position,new Vector3(t.transform.position.x,t.transform.position.y,c.transform.position.z),_time);
            _time += Time.deltaTime * 2f;
			yield return new WaitForSeconds(Time.deltaTime);
			if (_time > .8f)
			{
				c.transform.position = new Vector3 (t.transform.position.x, t.transform.position.y, c.transform.position.z);
				_time = 1f;

			}
        }
        yield return new WaitForSeconds(0.2f);
        // The short pause after the snap lets the arrival show before the outcome runs.
        CheckMovement(t,c);
    }
    void CheckMovement(Territory t, Character c)
    {
        // Records the arrival in the shared static field.
        currentTerritory = t;
        if(c.GetComponent<Player>())
        {
            if (s_currentEvent != EventMode.None)
            {
                StartCoroutine(Popup.EventTerritoryMessage(t, c, s_currentEvent));
            }
            else
            {
                ConquestTerritory(t, c);
            }
            m_pressTerritory = false;
            s_turnCounter++;
        }
        else
        {
            // An AI boss attacking a territory its faction doesn't hold succeeds on a roll of
            // 1..99 above 60 against the player (39 of 99 values) or above 30 against another
            // faction (69 of 99).
            if (!c.CurrentFaction.ConquestTerritories.Contains(t))
            {
                if (t.OwnerFaction != null)
                {
                    Int32 rnd = UnityEngine.Random.Range(1, 100);
                    if ((rnd > 60 && t.OwnerFaction == m_player.CurrentFaction) || (rnd > 30 && t.OwnerFaction != m_player.CurrentFaction))
                    {
                        ConquestTerritory(t, c);
                    }
                    else
                    {
                        AudioManager.SetAudioPlay(gameObject, Resources.Load("Audio/SFX/Menu FX/Alarms/Faction_Fail") as AudioClip);
                        // On failure the boss moves back to its own territory. That arrival finds
                        // the territory already in its faction and conquers it again, which
                        // continues the turn.
                        StartCoroutine(MoveToTerritory(c.CurrentTerritory, c));
                    }
                }
                else
                {
                    ConquestTerritory(t, c);
                }
            }
            else
            {
                ConquestTerritory(t, c);
            }
        }
    }
    void ConquestTerritory(Territory t, Character c)
    {
        // Frees the territory being left before the character takes the new one.
        c.CurrentTerritory.Owner = null;
        // Uses the player's z for every character, so bosses are placed at the player's depth.
        c.transform.position = new Vector3(t.transform.position.x, t.transform.position.y, m_player.transform.position.z);
        c.CurrentTerritory = t;
        c.CurrentTerritory.OwnerFaction = c.CurrentFaction;
        c.CurrentTerritory.Owner = c;
        if (!c.CurrentFaction.ConquestTerritories.Contains(t))
        {
            // Stops running colour coroutines so the conquest colour is not overwritten. The
            // colour and sound play only when the territory is new to the faction.
            c.CurrentTerritory.StopAllCoroutines();
            c.CurrentTerritory.StartCoroutine(c.CurrentTerritory.SetConquestColor(10f, 1f));
            // The sound tells whether the territory was taken from the player's faction or from
            // anyone else.
            if (m_player.CurrentFaction.ConquestTerritories.Contains(t))
            {
                AudioManager.SetAudioPlay(gameObject, Resources.Load("Audio/SFX/Menu FX/Alarms/Player_LoseTerritory") as AudioClip, 0.5f);
            }
            else
            {
                AudioManager.SetAudioPlay(gameObject, Resources.Load("Audio/SFX/Menu FX/Alarms/Faction_Succ") as AudioClip, 0.5f);
            }
        }
        c.CurrentFaction.Turn = false;
        if (!c.CurrentFaction.ConquestTerritories.Contains(t))
        {
            c.CurrentFaction.ConquestTerritories.Add(t);
        }
        // Removes the territory from every other faction, so each territory belongs to at most one
        // faction's conquest list.
        foreach (Faction f in s_factionsList)
        {
            if (f.ConquestTerritories.Contains(t) && c.CurrentFaction != f)
            {
                f.ConquestTerritories.Remove(t);
            }
        }
        if(c.GetComponent<Player>())
        {
            m_currentTerritory_Label.text = m_player.CurrentTerritory.Name;
        }
        // Every conquest hands play to the next faction.
        CheckNextTurn(c.CurrentFaction);
    }	 
    IEnumerator LoadBattle(Territory territory)
    {
        HCManager.s_currentMenuMode = HCManager.ModeState.None;
        AudioManager.StopAudioPlay();
        // Hides every mesh except this object's and blacks out the background while the battle
        // scene loads.
        foreach (MeshRenderer r in FindSceneObjectsOfType(typeof(MeshRenderer)))
        {
            if (r.gameObject != gameObject)
            {
                r.renderer.enabled = false;
            }
        }
        Camera.mainCamera.backgroundColor = Color.black; 
        DataBase.SaveGame();
        // Territory data is copied into locals before the scene change, because the map objects
        // are gone once "Battle" has loaded.
        String territoryName = territory.Name;
        String territoryFaction = String.Empty;
        if (territory.OwnerFaction)
        {
            territoryFaction = territory.OwnerFaction.Name;
        }
        DuelManager.s_eventMode = s_currentEvent;
        String player_territoryName = m_player.CurrentTerritory.Name;
        Territory.Type territoryType = territory.CurrentType;
        // Keeps this object alive across the load so the coroutine can configure the DuelManager,
        // then it destroys itself.
        DontDestroyOnLoad(gameObject);
        AsyncOperation async = Application.LoadLevelAsync("Battle");
        yield return async;
        DuelManager manager = (DuelManager)FindSceneObjectsOfType(typeof(DuelManager))[0];
        manager.SetUp(s_currentEvent,territoryFaction,territoryName,player_territoryName, territoryType, HCManager.s_gameID);
        Destroy(gameObject);
    }
}
