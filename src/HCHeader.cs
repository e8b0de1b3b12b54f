/*
 * Runs the header bar of the character and map menus: it shows and hides header buttons for each
 * menu mode, turns button presses into mode changes, and animates the money and diamond counter.
 * It also draws two energy bars and runs online matchmaking. Most other code reaches the single
 * instance through GetHeader. SetButtonAction and SetModes each end in ControllerUpdate, which
 * redraws the energy bars and the Play button texture. For online play, LoadOnline finds or
 * creates a room while CheckConnection polls for failures. The two coroutines share the
 * connecting, m_lostFocus and m_joinFailed flags, which the Photon callbacks at the end of the
 * class also set.
 */
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class HCHeader : HUDController
{


    /// <summary>
    /// SetButtonAction picks the action by the pressed button's GameObject name, so each of these
    /// objects must be named exactly like its case string there.
    /// </summary>
    public ButtonMesh	Status_Button;
    public ButtonMesh   Inventory_Button;
    public ButtonMesh   Statistics_Button;
    public ButtonMesh   Store_Button;
    public ButtonMesh	QuitMenu_Button;
    public ButtonMesh	Back_Button;
    public ButtonMesh	G4M3_Button;
    public ButtonMesh	PremiumShop_Button;
    public ButtonMesh	Info_Button;
    public ButtonMesh	Wear_Button;
    public ButtonMesh	Helmet_Button;
    public ButtonMesh   Zoom_Button;
    public ButtonMesh	Play_Button;
    public ButtonMesh	NextTurn_Button;
    public ButtonMesh   Quit_Button;
    public ButtonMesh   Options_Button;
    public ButtonMesh   GameData_Button;
    public ButtonMesh   Resume_Button;
    public ButtonMesh   Save_Button;
    public ButtonMesh   Load_Button;
    public ButtonMesh   Delete_Button;
    public ButtonMesh   PlusMoney_Button;
    public ButtonMesh   MinusMoney_Button;
    public ButtonMesh   PlusDiamond_Button;
    public ButtonMesh   MinusDiamond_Button;
    /// <summary>
    /// Text of the counter that UpdatePlayerMoney rewrites, during the LerpPlayerMoney animation
    /// and whenever the values are refreshed.
    /// </summary>
    public TextMesh     PlayerCurrentMoney;
    public TextMesh     ModeName;
    public TextMesh     CreatePlayer;

    /// <summary>
    /// Root of the quit menu: ShowQuitMenu and HideQuitMenu fade it, and SetModes turns off its
    /// renderers in every mode it handles.
    /// </summary>
    public GameObject   QuitMenu;

    /// <summary>
    /// Upper clamp for money in LerpPlayerMoney; the lower clamp is 0.
    /// </summary>
    public const int    MAX_ODDS = 999999;
    /// <summary>
    /// Upper clamp for diamonds (Settings.s_diamonds) in LerpPlayerMoney.
    /// </summary>
    public const int    MAX_DIAMONDS = 99999;

    /// <summary>
    /// Localized title of the current mode, set by SetModes. Only the CreateCharacter case also
    /// writes it into ModeName.
    /// </summary>
    public static string s_modeName;
    /// <summary>
    /// Toggle state for helmet display. HelmetVisibility picks the button texture from it before
    /// DealHelmet flips it.
    /// </summary>
    private bool    m_changeHelmet = false;
    private bool    m_changeWear = false;
    private bool    m_changeZoom = false;

	/// <summary>
	/// Overlay renderer; Start gives it the 90 percent opaque black pixel made in SetPixelColor.
	/// </summary>
	public MeshRenderer Black;
	
    /// <summary>
    /// Cached instance for GetHeader, cleared in OnDestroy so that a newly loaded header is found
    /// again.
    /// </summary>
    private static HCHeader s_HCHeader;

    /// <summary>
    /// Set after the store offers popup has been shown once, so later Store presses by this header
    /// instance skip it.
    /// </summary>
    private bool    popup_shop = false;

    /// <summary>
    /// Raised when the connection fails or the application loses focus during matchmaking.
    /// CheckConnection reads it, shows a no-internet alert and resets it.
    /// </summary>
    private bool    m_lostFocus = false;

    /// <summary>
    /// Returns the cached header, or searches the scene the first time and after the cached one is
    /// destroyed. Indexing [0] needs at least one HCHeader in the scene.
    /// </summary>
    public static HCHeader GetHeader()
    {
        if (s_HCHeader == null)
            s_HCHeader = FindSceneObjectsOfType(typeof(HCHeader))[0] as HCHeader;

        return s_HCHeader;
    }

    /// <summary>
    /// base.Start runs first so that inherited state such as m_player is ready before it is used
    /// here.
    /// </summary>
    public override void Start()
    {
        base.Start();

        // Must run before the next line, which uses m_pixelBlack, created by SetPixelColor.
        SetPixelColor();
		Black.material.mainTexture = m_pixelBlack;
        // Shows the stored money and diamonds directly, with no animation.
        UpdatePlayerMoney(m_player.Money, Settings.s_diamonds);

        // Labels are set from localized text once at start; they are not refreshed if the language
        // changes later.
        GameData_Button.SetTextArray(new string[] { LangText.GetText("GameData") });
        Options_Button.SetTextArray(new string[] { LangText.GetText("Options") });
        Quit_Button.SetTextArray(new string[] { LangText.GetText("QUIT") });
        Resume_Button.SetTextArray(new string[] { LangText.GetText("RESUME") });
        NextTurn_Button.SetTextArray(new string[] { LangText.GetText("NEXT_TURN") });

        // Cheat buttons are only made visible when cheats are on; their actions are also gated on
        // the same flag in SetButtonAction.
        if (Settings.s_cheatsActived)
        {
            PlusMoney_Button.SetVisible(true, true, true);
            MinusMoney_Button.SetVisible(true, true, true);
            PlusDiamond_Button.SetVisible(true, true, true);
            MinusDiamond_Button.SetVisible(true, true, true);
        }
    }

    /// <summary>
    /// Static reader of m_showPlatform; ShowPlatform sets it and any handled header button press
    /// resets it to false.
    /// </summary>
    public static bool GetShowPlatform()
    {
        return GetHeader().m_showPlatform;
    }
    
    /// <summary>
    /// Header buttons work normally when the premium shopping tutorial is not pending or the player
    /// is creating a character. Otherwise the only accepted press is PremiumShop, and only when the
    /// shopping tutorial is also off. ControllerUpdate runs on every call, including rejected
    /// presses.
    /// </summary>
    public override void SetButtonAction( ButtonMesh button )
    {
        if ((!Settings.ShowPremiumShoppingTutorial || HCManager.s_currentMenuMode == HCManager.ModeState.CreateCharacter))
        {
            base.SetButtonAction(button);
            // Only buttons registered in the inherited m_buttonMeshList are handled, which keeps
            // presses meant for other controllers out of this switch.
            if (m_buttonMeshList.Contains(button))
            {
                // Any handled press leaves the platform view. G4M3_Button then recomputes the flag
                // inside ShowPlatform.
                m_showPlatform = false;

                // Leaving the Options screen through any header button discards unsaved option
                // changes. The cast assumes the current controller is an HCOptions whenever the
                // mode is Options.
                if (HCManager.s_currentMenuMode == HCManager.ModeState.Options)
                    ((HCOptions)HCManager.s_currentHC).DiscardOptions();

                // Dispatch on the GameObject name; names that match no case fall through with no
                // action other than the click sound below.
                switch (button.name)
                {
                    case "Status_Button":
                        HCManager.ChangeMode(HCManager.ModeState.StatusCharacter);
                        break;

                    case "Inventory_Button":
                        HCManager.ChangeMode(HCManager.ModeState.InventoryCharacter);
                        break;

                    case "Statistics_Button":
                        HCManager.ChangeMode(HCManager.ModeState.StatsCharacter);
                        break;

                    case "Store_Button":
                        // The offers popup appears only when entering the store from another mode,
                        // there is at least one offer and it has not been shown yet. The mode
                        // change on the next lines still happens in every case.
                        if (HCManager.s_currentMenuMode != HCManager.ModeState.StoreCharacter && ItemSelector.OfferItems.Count > 0 && !popup_shop)
                        {
                            string _msg = string.Empty;
                            foreach (KeyValuePair<int, float> _offer in ItemSelector.OfferItems)
                            {
                                // Each offer's value is treated as a price factor, and the
                                // discount shown is (1 - value) * 100. For example, a value of
                                // 0.75 lists the item with "-25" followed by the localized offer
                                // text, one item per line.
                                _msg += "-" + LangText.GetText("ITEM_NAME_" + _offer.Key) + " (-" + (1 - _offer.Value) * 100 + LangText.GetText("SHOP_OFFER") + ")" + '\n';
                            }

                            StartCoroutine(Popup.Alert(
                                Popup.AlertType.Simple,
                                _msg,
                                0,
                                LangText.GetText("SHOP_WELCOME_INGAME"),
                                "ProjectAssets/Textures/GUI/HUD/Oddland/Event/Icon/Shop"
                            ));

                            // Marked here, so the popup is shown once per header instance even if
                            // the player leaves and reenters the store.
                            popup_shop = true;
                        }
                        HCManager.ChangeMode(HCManager.ModeState.StoreCharacter);
                        break;

                    case "Options_Button":
                        HCManager.ChangeMode(HCManager.ModeState.Options);
                        HideQuitMenu();
                        break;

                    // GameData opens the save screen and marks Save_Button as the last pressed
                    // button with its "_ON" texture, so the save tab appears selected. The quit
                    // menu is hidden as well.
                    case "GameData_Button":
                        HCManager.ChangeMode(HCManager.ModeState.SaveGameData);
                        BMManager.SetLastButtonClic(Save_Button);
                        Save_Button.SetTextures(Save_Button.m_textureName + "_ON");                        
                        HideQuitMenu();
                        break;

                    case "Save_Button":
                        HCManager.ChangeMode(HCManager.ModeState.SaveGameData);
                        break;

                    case "Load_Button":
                        HCManager.ChangeMode(HCManager.ModeState.LoadGameData);
                        break;

                    case "Delete_Button":
                        HCManager.ChangeMode(HCManager.ModeState.DeleteGameData);
                        break;

                    case "PremiumShop_Button":
                        HCManager.ChangeMode(HCManager.ModeState.OnlineCharacter);
                        break;

                    case "NextTurn_Button":
                        // The button hides and disables itself before the turn advances, so a
                        // second press cannot trigger another NextTurn in the meantime.
                        if (NextTurn_Button.m_active)
                        {
                            NextTurn_Button.SetVisible(false, true, true);
                            NextTurn_Button.SetActive(false, "_Disable", true);
                            HCMap.NextTurn(false);
                        }
                        break;

                    case "QuitMenu_Button":
                        ShowQuitMenu();
                        break;

                    case "Resume_Button":
                        HideQuitMenu();
                        break;

                    // Only opens the exit confirmation popup; leaving the game is left to the
                    // popup.
                    case "Quit_Button":
                        StartCoroutine(Popup.Alert(Popup.AlertType.Exit, LangText.GetText("MSG_QUIT")));
                        break;

                    case "Back_Button":
                        HCManager.ChangeMode(HCManager.ModeState.Map);
                        break;

                    case "Helmet_Button":
                        HelmetVisibility();
                        break;

                    case "Info_Button":
                        LaunchInfo();
                        break;

                    case "Wear_Button":
                        WearVisibility();
                        break;

                    case "Zoom_Button":
                        ChangeZoom();
                        break;

                    // Toggles between the current menu and the platform view; see ShowPlatform.
                    case "G4M3_Button":
                        ShowPlatform();
                        break;

                    case "Play_Button":
                        PlayOnline();
                        break;
                }

                // Cheat actions add +10000 or -5000 to money or diamonds through the animated
                // counter. LerpPlayerMoney clamps the results to 0..MAX_ODDS and 0..MAX_DIAMONDS.
                if (Settings.s_cheatsActived)
                {
                    switch (button.name)
                    {
                        case "PlusMoney_Button":
                            SetPlayerMoney(10000, 0);
                            break;
                        
                        case "MinusMoney_Button":
                            SetPlayerMoney(-5000, 0);
                            break;

                        case "PlusDiamond_Button":
                            SetPlayerMoney(0, 10000);
                            break;
                        
                        case "MinusDiamond_Button":
                            SetPlayerMoney(0, -5000);
                            break;
                    }
                }

                // The click sound plays for every handled header button, including names with no
                // case above.
                AudioManager.SetAudioPlay(null, Resources.Load("Audio/SFX/Menu FX/Buttons/Click") as AudioClip, 0.5f, false, 1f, false, true);
            }
        }
        else if (!Settings.ShowShoppingTutorial && button != null && button.name == "PremiumShop_Button")
        {
            // Fallback path while the premium tutorial blocks the header: the premium shop can
            // still be opened, but without the click sound and without the shared handling above.
            HCManager.ChangeMode(HCManager.ModeState.OnlineCharacter);
        }
        // Refreshes the energy bars and Play button on every press, whether or not the press was
        // handled.
        ControllerUpdate();
    }

    /// <summary>
    /// Base update first, then the energy bars and the Play button texture, both of which depend on
    /// current Settings values.
    /// </summary>
    public override void ControllerUpdate()
    {
        base.ControllerUpdate(); 
        SetGameLeft();
        SetCanPlayOnline();
    }

    /// <summary>
    /// Finds the header by scene search rather than the cached GetHeader instance. Both amounts are
    /// deltas; the stored totals change at once, and only the display is animated.
    /// </summary>
    public static void SetPlayerMoney(int Money = 0, int Diamonds = 0)
    {
        HCHeader _header = FindSceneObjectsOfType(typeof(HCHeader))[0] as HCHeader;
        // Stops every coroutine on this header, not only a running counter animation, before
        // starting the new one, so two animations never write the counter at the same time.
        _header.StopAllCoroutines();
        _header.StartCoroutine( _header.LerpPlayerMoney( Money, Diamonds ) );
    }

    /// <summary>
    /// Sets the visibility of every header button for a menu mode, then refreshes through
    /// ControllerUpdate. Modes with no case, and the Load and Delete cases, leave the current
    /// layout as it is.
    /// </summary>
    public void SetModes(HCManager.ModeState mode)
    {
        switch (mode)
        {
            case HCManager.ModeState.CreateCharacter:
                Back_Button.SetVisible(false, true, false);
                Delete_Button.SetVisible(false, true, false);
                G4M3_Button.SetVisible(false, true, false);
                Helmet_Button.SetVisible(true, true, false);
                Info_Button.SetVisible(true, true, false);
                Inventory_Button.SetVisible(false, true, false);
                Load_Button.SetVisible(false, true, false);
                NextTurn_Button.SetVisible(false, true, false);
                PremiumShop_Button.SetVisible(false, true, false);
                Play_Button.SetVisible(false, true, false);
                QuitMenu_Button.SetVisible(false, true, false);
                Save_Button.SetVisible(false, true, false);
                Statistics_Button.SetVisible(false, true, false);
                Status_Button.SetVisible(false, true, false);
                Store_Button.SetVisible(false, true, false);
                Wear_Button.SetVisible(true, true, false);
                Zoom_Button.SetVisible(true, true, false);
                // Character creation hides the energy box and the quit menu and sets both the
                // visible mode title and the create-player caption; the other cases only update
                // s_modeName.
                SetActiveRendererRecursively(GameLeft.transform, false);
                SetActiveRendererRecursively(QuitMenu.transform, false);
                s_modeName = LangText.GetText("Character");
                ModeName.text = s_modeName;
                CreatePlayer.text = LangText.GetText("CREATE_CHARACTER");
                break;

            case HCManager.ModeState.Map:
                Back_Button.SetVisible(false, true, false);
                Delete_Button.SetVisible(false, true, false);
                G4M3_Button.SetVisible(true, true, false);
                Helmet_Button.SetVisible(false, true, false);
                Info_Button.SetVisible(false, true, false);
                Inventory_Button.SetVisible(true, true, false);
                Load_Button.SetVisible(false, true, false);
                // NextTurn is only shown when not in OddlanderMode and the player's faction has
                // the turn. Otherwise this case leaves the button as it already was instead of
                // hiding it.
                if(!HCMap.OddlanderMode && m_player.CurrentFaction.Turn)
                {
                    NextTurn_Button.SetVisible(true, true, false);
                }
                PremiumShop_Button.SetVisible(true, true, false);
                Play_Button.SetVisible(true, true, false);
                QuitMenu_Button.SetVisible(true, true, false);
                Save_Button.SetVisible(false, true, false);
                Statistics_Button.SetVisible(true, true, false);
                Status_Button.SetVisible(true, true, false);
                Store_Button.SetVisible(true, true, false);
                Wear_Button.SetVisible(false, true, false);
                Zoom_Button.SetVisible(false, true, false);
                SetActiveRendererRecursively(GameLeft.transform, true);
                SetActiveRendererRecursively(QuitMenu.transform, false);
                s_modeName = LangText.GetText("Oddland");
                break;

            case HCManager.ModeState.Options:
                Back_Button.SetVisible(true, true, false);
                Delete_Button.SetVisible(false, true, false);
                G4M3_Button.SetVisible(true, true, false);
                Helmet_Button.SetVisible(false, true, false);
                Info_Button.SetVisible(false, true, false);
                Inventory_Button.SetVisible(true, true, false);
                Load_Button.SetVisible(false, true, false);
                NextTurn_Button.SetVisible(false, true, false);
                PremiumShop_Button.SetVisible(true, true, false);
                Play_Button.SetVisible(true, true, false);
                QuitMenu_Button.SetVisible(false, true, false);
                Save_Button.SetVisible(false, true, false);
                Statistics_Button.SetVisible(true, true, false);
                Status_Button.SetVisible(true, true, false);
                Store_Button.SetVisible(true, true, false);
                Wear_Button.SetVisible(false, true, false);
                Zoom_Button.SetVisible(false, true, false);
                SetActiveRendererRecursively(GameLeft.transform, true);
                SetActiveRendererRecursively(QuitMenu.transform, false);
                s_modeName = LangText.GetText("Options");
                break;

            case HCManager.ModeState.SaveGameData:
                Back_Button.SetVisible(true, true, false);
                Delete_Button.SetVisible(true, true, false);
                G4M3_Button.SetVisible(true, true, false);
                Helmet_Button.SetVisible(false, true, false);
                Info_Button.SetVisible(false, true, false);
                Inventory_Button.SetVisible(false, true, false);
                Load_Button.SetVisible(true, true, false);
                NextTurn_Button.SetVisible(false, true, false);
                PremiumShop_Button.SetVisible(true, true, false);
                Play_Button.SetVisible(true, true, false);
                QuitMenu_Button.SetVisible(false, true, false);
                Save_Button.SetVisible(true, true, false);
                Statistics_Button.SetVisible(false, true, false);
                Status_Button.SetVisible(false, true, false);
                Store_Button.SetVisible(false, true, false);
                Wear_Button.SetVisible(false, true, false);
                Zoom_Button.SetVisible(false, true, false);
                SetActiveRendererRecursively(GameLeft.transform, true);
                SetActiveRendererRecursively(QuitMenu.transform, false);
                s_modeName = LangText.GetText("GameData");
                break;

            // Load and Delete keep the save screen's layout; SetBlock likewise maps these two
            // modes to the SaveGameData layout.
            case HCManager.ModeState.LoadGameData:
                break;

            case HCManager.ModeState.DeleteGameData:
                break;

            case HCManager.ModeState.StatusCharacter:
                Back_Button.SetVisible(true, true, false);
                Delete_Button.SetVisible(false, true, false);
                G4M3_Button.SetVisible(true, true, false);
                Helmet_Button.SetVisible(true, true, false);
                Info_Button.SetVisible(true, true, false);
                Inventory_Button.SetVisible(true, true, false);
                Load_Button.SetVisible(false, true, false);
                NextTurn_Button.SetVisible(false, true, false);
                PremiumShop_Button.SetVisible(true, true, false);
                Play_Button.SetVisible(false, true, false);
                QuitMenu_Button.SetVisible(false, true, false);
                Save_Button.SetVisible(false, true, false);
                Statistics_Button.SetVisible(true, true, false);
                Status_Button.SetVisible(true, true, false);
                Store_Button.SetVisible(true, true, false);
                Wear_Button.SetVisible(true, true, false);
                Zoom_Button.SetVisible(true, true, false);
                // The character-based modes make the player model visible, since ShowPlatform may
                // have hidden it.
                m_player.renderer.enabled = true;   // enable player
                SetActiveRendererRecursively(GameLeft.transform, false);
                SetActiveRendererRecursively(QuitMenu.transform, false);
                s_modeName = LangText.GetText("Status");
                break;

            case HCManager.ModeState.InventoryCharacter:
                Back_Button.SetVisible(true, true, false);
                Delete_Button.SetVisible(false, true, false);
                G4M3_Button.SetVisible(true, true, false);
                Inventory_Button.SetVisible(true, true, false);
                Load_Button.SetVisible(false, true, false);
                NextTurn_Button.SetVisible(false, true, false);
                PremiumShop_Button.SetVisible(true, true, false);
                QuitMenu_Button.SetVisible(false, true, false);
                Save_Button.SetVisible(false, true, false);
                Statistics_Button.SetVisible(true, true, false);
                Status_Button.SetVisible(true, true, false);
                Store_Button.SetVisible(true, true, false);
                Helmet_Button.SetVisible(true, true, false);
                Info_Button.SetVisible(true, true, false);
                Play_Button.SetVisible(false, true, false);
                Wear_Button.SetVisible(true, true, false);
                Zoom_Button.SetVisible(true, true, false);
                m_player.renderer.enabled = true;   // enable player
                SetActiveRendererRecursively(GameLeft.transform, false);
                SetActiveRendererRecursively(QuitMenu.transform, false);
                s_modeName = LangText.GetText("Inventory");
                break;

            case HCManager.ModeState.OnlineCharacter:
                Back_Button.SetVisible(true, true, false);
                Delete_Button.SetVisible(false, true, false);
                G4M3_Button.SetVisible(true, true, false);
                Helmet_Button.SetVisible(false, true, false);
                Info_Button.SetVisible(false, true, false);
                Inventory_Button.SetVisible(true, true, false);
                Load_Button.SetVisible(false, true, false);
                NextTurn_Button.SetVisible(false, true, false);
                PremiumShop_Button.SetVisible(true, true, false);
                Play_Button.SetVisible(true, true, false);
                QuitMenu_Button.SetVisible(false, true, false);
                Save_Button.SetVisible(false, true, false);
                Statistics_Button.SetVisible(true, true, false);
                Status_Button.SetVisible(true, true, false);
                Store_Button.SetVisible(true, true, false);
                Wear_Button.SetVisible(false, true, false);
                Zoom_Button.SetVisible(false, true, false);
                m_player.renderer.enabled = true;   // enable player
                SetActiveRendererRecursively(GameLeft.transform, true);
                SetActiveRendererRecursively(QuitMenu.transform, false);
                s_modeName = LangText.GetText("Online");
                break;
            
            case HCManager.ModeState.StatsCharacter:
                Back_Button.SetVisible(true, true, false);
                Delete_Button.SetVisible(false, true, false);
                G4M3_Button.SetVisible(true, true, false);
                Inventory_Button.SetVisible(true, true, false);
                Load_Button.SetVisible(false, true, false);
                NextTurn_Button.SetVisible(false, true, false);
                PremiumShop_Button.SetVisible(true, true, false);
                QuitMenu_Button.SetVisible(false, true, false);
                Save_Button.SetVisible(false, true, false);
                Statistics_Button.SetVisible(true, true, false);
                Status_Button.SetVisible(true, true, false);
                Store_Button.SetVisible(true, true, false);
                Helmet_Button.SetVisible(true, true, false);
                Info_Button.SetVisible(true, true, false);
                Play_Button.SetVisible(false, true, false);
                Wear_Button.SetVisible(true, true, false);
                Zoom_Button.SetVisible(true, true, false);
                m_player.renderer.enabled = true;   // enable player
                SetActiveRendererRecursively(GameLeft.transform, false);
                SetActiveRendererRecursively(QuitMenu.transform, false);
                s_modeName = LangText.GetText("Statistics");
                break;

            case HCManager.ModeState.StoreCharacter:
                Back_Button.SetVisible(true, true, false);
                Delete_Button.SetVisible(false, true, false);
                G4M3_Button.SetVisible(true, true, false);
                Inventory_Button.SetVisible(true, true, false);
                Load_Button.SetVisible(false, true, false);
                NextTurn_Button.SetVisible(false, true, false);
                PremiumShop_Button.SetVisible(true, true, false);
                QuitMenu_Button.SetVisible(false, true, false);
                Save_Button.SetVisible(false, true, false);
                Statistics_Button.SetVisible(true, true, false);
                Status_Button.SetVisible(true, true, false);
                Store_Button.SetVisible(true, true, false);
                Helmet_Button.SetVisible(true, true, false);
                Info_Button.SetVisible(true, true, false);
                Play_Button.SetVisible(false, true, false);
                Wear_Button.SetVisible(true, true, false);
                Zoom_Button.SetVisible(true, true, false);
                m_player.renderer.enabled = true;   // enable player
                SetActiveRendererRecursively(GameLeft.transform, false);
                SetActiveRendererRecursively(QuitMenu.transform, false);
                s_modeName = LangText.GetText("Store");
                break;
        }

        // Also called from SetBlock(true), so restoring a blocked header refreshes the energy bars
        // and the Play texture.
        ControllerUpdate();
    }

    /// <summary>
    /// With true, rebuilds the current mode's layout through SetModes rather than re-enabling each
    /// button one by one. With false, each listed button gets SetActive(false) with the "_Disable"
    /// suffix. NextTurn_Button is not in this list.
    /// </summary>
    public static void SetBlock(bool _value)
    {
        HCHeader _header = GetHeader();                
        if (_value)
        {
            // Load and Delete have empty cases in SetModes, so the SaveGameData layout is used for
            // them instead.
            if (HCManager.s_currentMenuMode == HCManager.ModeState.LoadGameData
                || HCManager.s_currentMenuMode == HCManager.ModeState.DeleteGameData)
            {
                _header.SetModes(HCManager.ModeState.SaveGameData);
            }
            else
            {
                _header.SetModes(HCManager.s_currentMenuMode);
            }
        }
        else
        {
            // _value is always false in this branch.
            _header.Back_Button.SetActive( _value, "_Disable", false);
            _header.Delete_Button.SetActive( _value, "_Disable", false);
            _header.G4M3_Button.SetActive( _value, "_Disable", false);
            _header.Helmet_Button.SetActive( _value, "_Disable", false);
            _header.Info_Button.SetActive( _value, "_Disable", false);
            _header.Inventory_Button.SetActive( _value, "_Disable", false);
            _header.Load_Button.SetActive( _value, "_Disable", false);
            _header.Play_Button.SetActive( _value, "_Disable", false);
            _header.PremiumShop_Button.SetActive( _value, "_Disable", false);
            _header.QuitMenu_Button.SetActive( _value, "_Disable", false);
            _header.Save_Button.SetActive( _value, "_Disable", false);
            _header.Statistics_Button.SetActive( _value, "_Disable", false);
            _header.Status_Button.SetActive( _value, "_Disable", false);
            _header.Store_Button.SetActive( _value, "_Disable", false);
            _header.Wear_Button.SetActive( _value, "_Disable", false);
            _header.Zoom_Button.SetActive( _value, "_Disable", false);
        }
    }

    //quit menu
    private void ShowQuitMenu()
    {
        // Fades the quit menu in over 0.25 seconds through its "_TintColor" shader property.
        StartCoroutine(Fade(QuitMenu.transform, m_FadingType.IN, 0, 0.25f, 1, 0, 1, "_TintColor"));
        // Switches input to the pop-up button layer; HideQuitMenu switches it back to BASE.
        BMManager.s_actualLayer = ButtonMesh.ButtonLayer.POP_UP;
    }
    
    private void HideQuitMenu()
    {
        // Also called from Options and GameData when the quit menu is not open; it fades out and
        // resets the layer to BASE all the same.
        StartCoroutine(Fade(QuitMenu.transform, m_FadingType.OUT, 0, 0.25f, 1, 0, 1, "_TintColor"));
        BMManager.s_actualLayer = ButtonMesh.ButtonLayer.BASE;
    }

    /// <summary>
    /// Toggles the platform view. If the current menu controller is active, the platform is shown
    /// and the scene is turned off; otherwise the scene is turned back on and the platform is
    /// hidden. _activeScene is always the opposite of m_showPlatform.
    /// </summary>
    private void ShowPlatform()
    {        
        bool _activeScene = true;
        
        // The current controller's active flag decides the direction, so repeated presses
        // alternate between the two views.
        if( HCManager.s_currentHC.m_active )
        {   
            m_showPlatform = true;
            _activeScene  = false;
        }
        else
        {
            m_showPlatform = false;
        }
        
        // On the map, the faction objects follow the scene's state.
        if (HCManager.s_currentMenuMode == HCManager.ModeState.Map)
        {
            ((HCMap)HCManager.s_currentHC).SetActiveFactions(_activeScene, true);
        }

        HCManager.s_currentHC.SetActive(_activeScene, true);

		// In the options and save/load/delete screens the player model's renderer is not touched.
		if (HCManager.s_currentMenuMode != HCManager.ModeState.Options
			&& HCManager.s_currentMenuMode != HCManager.ModeState.SaveGameData
			&& HCManager.s_currentMenuMode != HCManager.ModeState.DeleteGameData
			&& HCManager.s_currentMenuMode != HCManager.ModeState.LoadGameData) {	
            m_player.renderer.enabled = _activeScene;
		}

        // In the four character screens, the helmet, info, wear and zoom buttons are shown only
        // while the scene is visible.
        if (HCManager.s_currentMenuMode == HCManager.ModeState.StatusCharacter
            || HCManager.s_currentMenuMode == HCManager.ModeState.InventoryCharacter
            || HCManager.s_currentMenuMode == HCManager.ModeState.StatsCharacter
            || HCManager.s_currentMenuMode == HCManager.ModeState.StoreCharacter)
        {
            Helmet_Button.SetVisible(_activeScene, true, true);
            Info_Button.SetVisible(_activeScene, true, true);
            Wear_Button.SetVisible(_activeScene, true, true);
            Zoom_Button.SetVisible(_activeScene, true, true);
        }

        // Outside the online and create screens, the Play button and energy box are shown only
        // with the platform.
        if( HCManager.s_currentMenuMode != HCManager.ModeState.OnlineCharacter 
                 && HCManager.s_currentMenuMode != HCManager.ModeState.CreateCharacter)
        {
            Play_Button.SetVisible(m_showPlatform, true, true);
            SetActiveRendererRecursively(GameLeft.transform, m_showPlatform);
        }

        // The platform tutorial popup opens when the platform is shown and Settings still asks for
        // it.
        if (m_showPlatform && Settings.ShowPlatformTutorial)
        {
            StartCoroutine(Popup.Tutorial(true));
        }

        // When the platform opens, its main screen is launched and NextTurn is hidden and
        // disabled. It only returns when SetModes shows it again.
        if (m_showPlatform)
        {
            Platform.GetPlatform().LaunchMainScreen();            
            NextTurn_Button.SetVisible(false, true, true);
            NextTurn_Button.SetActive(false, "_Disable", true);
        }

        // Showing the platform passes false, which disables the header buttons. Hiding it passes
        // true, which reapplies the mode layout and can override visibilities set above.
        SetBlock( _activeScene );
        // Must come after SetBlock, because SetBlock(false) also disables G4M3_Button and the
        // player needs it to switch back.
        G4M3_Button.SetActive(true, "_Disable", true);

        // Tells the platform which view is now active.
        Platform.GetPlatform().SetShowPlatform(m_showPlatform);
    }

    /// <summary>
    /// Applies the money and diamond deltas to the stored values at once, then moves the displayed
    /// numbers from the old to the new values over about one second. A left mouse click skips to
    /// the end.
    /// </summary>
    private IEnumerator LerpPlayerMoney( int moneyToAdd = 0, int diamondToAdd = 0 )
    {
        float _time = 0;

        // With both deltas zero, only the display is redrawn from the stored values.
        if( moneyToAdd != 0 || diamondToAdd != 0)
        {   
            // Clamped sum; for example, money 3000 with -5000 gives 0, and 995000 with +10000
            // gives 999999.
            int _finalMoney = Mathf.Clamp( m_player.Money + moneyToAdd , 0, MAX_ODDS);
            int _intimoney  = m_player.Money;

            int _finalDiamontes = Mathf.Clamp( Settings.s_diamonds + diamondToAdd, 0, MAX_DIAMONDS );
            int _initDiamontes  = Settings.s_diamonds;

            // Stored values change before the animation, so code reading Money or s_diamonds sees
            // the final amounts at once, even if this coroutine is stopped early.
            m_player.Money      = _finalMoney;
            Settings.s_diamonds = _finalDiamontes;

            // Settings are saved only when diamonds change; money is not saved here.
            if(diamondToAdd != 0)
            { 
                Settings.SaveSettings();
            }

            // _time grows by the frame time each step, so t runs from 0 to 1 in about a second.
            // For example, going from 500 to 10500, the counter shows about 5500 halfway.
            while( _time < 1 )
            {
                UpdatePlayerMoney( (int) Mathf.Lerp( _intimoney, _finalMoney, _time ), (int) Mathf.Lerp( _initDiamontes, _finalDiamontes, _time )  );
                _time += Time.deltaTime;

                yield return new WaitForSeconds(Time.deltaTime);
                // A click pushes _time past 1, so the next check writes the final values and ends
                // the loop.
                if (Input.GetMouseButtonDown(0))
                {
                    _time = 1.1f;
                }

                // Writes the exact final values, since casting the last lerp result to int can
                // stop short of them.
                if( _time > 1 )
                {
                    UpdatePlayerMoney( _finalMoney , _finalDiamontes );
                    break;
                }
            }
        }
        else
        {
            // Redraws the counter from the stored values when there is no change to animate.
            UpdatePlayerMoney( m_player.Money, Settings.s_diamonds );
        }
    }

    /// <summary>
    /// Only formats and displays the values; it does not change any stored amount.
    /// </summary>
    private void UpdatePlayerMoney( int Money , int Diamonds )
    {
        // Money, a fixed separator, diamonds, then a fixed suffix; the separator and suffix
        // characters are drawn by the counter's font.
        PlayerCurrentMoney.text = Money.ToString() + "  {   " + Diamonds.ToString() + " [";
    }

    /// <summary>
    /// Picks the button texture from the flag's current value, before DealHelmet flips it. The
    /// texture changes even when DealHelmet declines to toggle.
    /// </summary>
    private void HelmetVisibility()
    {
        if( m_changeHelmet == true )
        {
            Helmet_Button.SetTextures("Quit_Helmet");
        }
        else
        {
            Helmet_Button.SetTextures("Set_Helmet");
        }
        DealHelmet();
    }

    /// <summary>
    /// Opens the tutorial popup with false, while ShowPlatform opens it with true for the platform
    /// tutorial.
    /// </summary>
    private void LaunchInfo()
    {
        StartCoroutine(Popup.Tutorial(false));
    }

    /// <summary>
    /// Works like HelmetVisibility for the body armor: texture from the current flag, then DealWear
    /// flips it.
    /// </summary>
    private void WearVisibility()
    {
        if( m_changeWear == true )
        {
            Wear_Button.SetTextures("Quit_Armor");
        }
        else
        {
            Wear_Button.SetTextures("Set_Armor");
        }
        DealWear();
    }

    /// <summary>
    /// Shows "Lupa+" while zoomed, since the next press zooms out, and "Lupa-" otherwise. DealZoom
    /// then flips the state.
    /// </summary>
    private void ChangeZoom()
    {
        if( m_changeZoom == true )
        {
            Zoom_Button.SetTextures("Lupa+");
        }
        else
        {
            Zoom_Button.SetTextures("Lupa-");
        }
        DealZoom();
    }

    /// <summary>
    /// The helmet toggles only when the inventory step is not ShowList, or during character
    /// creation. The toggle plays the equip sound, updates TBMaticTM and rebuilds the player's
    /// textures.
    /// </summary>
    private void DealHelmet()
    {
        if( HCInventoryCharacter.GetStoreManager().m_currentStep != HCInventoryCharacter.Step.ShowList || HCManager.s_currentMenuMode == HCManager.ModeState.CreateCharacter ) {
            AudioManager.SetAudioPlay(null, Resources.Load("Audio/SFX/Menu FX/Buttons/Equip") as AudioClip, 0.5f, false, 1, false, true);
            if (m_changeHelmet == false) {
                m_changeHelmet = true;
            }
            else {
                m_changeHelmet = false;            
            }
            // The new helmet state is passed on before the blend, so the rebuilt 512 texture
            // reflects it.
            TBMaticTM.SetHelmet( m_changeHelmet );
            StartCoroutine( TBMaticTM.BlendTextures(m_player, m_player, true, false, 512));
        }
    }

    /// <summary>
    /// Same gate and flow as DealHelmet, using the wear flag and TBMaticTM.SetBody.
    /// </summary>
    private void DealWear()
    {
        if (HCInventoryCharacter.GetStoreManager().m_currentStep != HCInventoryCharacter.Step.ShowList 
            || HCManager.s_currentMenuMode == HCManager.ModeState.CreateCharacter ) {
            AudioManager.SetAudioPlay(null, Resources.Load("Audio/SFX/Menu FX/Buttons/Equip") as AudioClip, 0.5f, false, 1, false, true);
            if (m_changeWear == false) {
                m_changeWear = true;
            }
            else {
                m_changeWear = false;            
            }
            TBMaticTM.SetBody( m_changeWear );
            StartCoroutine( TBMaticTM.BlendTextures(m_player, m_player, true, false, 512));
        }
    }

    /// <summary>
    /// Flips the zoom state and moves and scales the player over one second between the stored
    /// start and zoom positions. HCManager.s_playerIsZoomed is kept in step with the local flag.
    /// </summary>
    private void DealZoom()
    {
        // Stops any running move, and every other coroutine on this header, so two moves never act
        // on the player transform at once.
        StopAllCoroutines(); 
        if( m_changeZoom == true )
        {
            m_changeZoom = false;
            HCManager.s_playerIsZoomed = false;

            // Zooming out restores the start position with NORMAL_SCALE on all axes; zooming in
            // uses the zoom position and ZOOMED_SCALE.
            StartCoroutine( TransformToPosition( m_player.transform, HCManager.s_charStartPosition, Vector3.one * HCManager.NORMAL_SCALE, 1f ) );

            AudioManager.SetAudioPlay(null, Resources.Load("Audio/SFX/Menu FX/Buttons/ZoomOut") as AudioClip, 0.5f, false, 1, false, true);
        }
        else
        {
            m_changeZoom = true;
            HCManager.s_playerIsZoomed = true;
            
            StartCoroutine( TransformToPosition( m_player.transform, HCManager.s_charZoomPosition, Vector3.one * HCManager.ZOOMED_SCALE, 1f ) );

            AudioManager.SetAudioPlay(null, Resources.Load("Audio/SFX/Menu FX/Buttons/ZoomIn") as AudioClip, 0.5f, false, 1, false, true);
        }
    }
    
    /// <summary>
    /// Static hooks for other screens to enable or disable the helmet and wear buttons, using the
    /// "_Disable" texture suffix.
    /// </summary>
    public static void SetHelmetActive(bool active)
    {
        HCHeader header = HCHeader.GetHeader();
        header.Helmet_Button.SetActive(active, "_Disable", true);
    }
    public static void SetWearActive(bool active)
    {
        HCHeader header = HCHeader.GetHeader();
        header.Wear_Button.SetActive(active, "_Disable", true);
    }

    #region on line
    /// <summary>
    /// Starts LoadOnline by name. Unity can only stop a coroutine by name if it was started by
    /// name, so this lets CheckConnection stop it with StopCoroutine("LoadOnline").
    /// </summary>
    public static void StartLoadOnline()
    {
        GetHeader().StartCoroutine("LoadOnline");
    }

    /// <summary>
    /// Background and bar renderers of the regular and premium energy boxes; SetGameLeft scales the
    /// bars and SetPixelColor colors them.
    /// </summary>
    public  MeshRenderer GameLeftBoxColorBackGround;
    public  MeshRenderer GameLeftBoxColorBar;

    public  MeshRenderer GameLeftOnlineBoxColorBackGround;
    public  MeshRenderer GameLeftOnlineBoxColorBar;

    /// <summary>
    /// GameLeft is the energy box root that SetModes and ShowPlatform show and hide. Loading is an
    /// indicator that StopLoading hides.
    /// </summary>
    public GameObject GameLeft;
    public GameObject Loading;
    public GameObject EnerG;

    /// <summary>
    /// 1x1 textures built in SetPixelColor and used as flat colors.
    /// </summary>
    private Texture2D m_pixelFull;
    private Texture2D m_pixelFullGold;
    private Texture2D m_pixelBlack;

    /// <summary>
    /// Builds three 1x1 colored textures and assigns two of them to the energy bars. Apply uploads
    /// each pixel change to the GPU, and without it the textures would not show the color.
    /// </summary>
    private void SetPixelColor()
    {
        m_pixelFull = new Texture2D(1, 1);
        m_pixelFull.SetPixel(0, 0, Color.blue);
        m_pixelFull.Apply();

        m_pixelFullGold = new Texture2D(1, 1);
        m_pixelFullGold.SetPixel(0, 0, Color.yellow);
        m_pixelFullGold.Apply();

        m_pixelBlack = new Texture2D(1, 1);
        // Black at 0.9 alpha, used by the overlay in Start.
        m_pixelBlack.SetPixel(0, 0, new Color(0,0,0, 0.9f));
        m_pixelBlack.Apply();

        // The regular energy bar is blue and the premium bar is yellow.
        GameLeftBoxColorBar.material.mainTexture = m_pixelFull;
        GameLeftOnlineBoxColorBar.material.mainTexture = m_pixelFullGold;
    }

    /// <summary>
    /// Sets both energy bars to the fraction of energy left. An active day or weekend pass shows
    /// the premium bar full.
    /// </summary>
    private void SetGameLeft()
    {
        // Fraction of regular energy left relative to Settings.s_maxEnerG.
        float energyProgress = HCOptions.getPercentCurrent(0, (float)Settings.s_maxEnerG, (float)Settings.s_EnerGLeft);
        // Mathf.Lerp from 0 to 1 clamps its input, so this only limits the fraction to 0..1, for
        // example 1.3 becomes 1.
        energyProgress = Mathf.Lerp(0, 1, energyProgress);
        HUDController.ProgressBar(GameLeftBoxColorBar.transform, energyProgress);

        float premiumEnergyProgress = 0;
        // Either pass shows the premium bar full, whatever premium energy is left.
        if (Settings.s_DayPass || Settings.s_WeekendPass)
            premiumEnergyProgress = 1;
        else
        {
            premiumEnergyProgress = HCOptions.getPercentCurrent(0, (float)Settings.s_maxEnerGPremium, (float)Settings.s_EnerGPremiumLeft);
            premiumEnergyProgress = Mathf.Lerp(0, 1, premiumEnergyProgress);
        }
        HUDController.ProgressBar(GameLeftOnlineBoxColorBar.transform, premiumEnergyProgress);
    }

    /// <summary>
    /// Decides which popup the Play button opens: the online tutorial first, then the waiting popup
    /// when play is possible. Otherwise it shows an error that tells no internet apart from not
    /// enough energy.
    /// </summary>
    private void PlayOnline()
    {
        // While the online tutorial is still due, its text is shown in a PlayOnline popup, even if
        // play is not possible.
        if (Settings.ShowOnlineTutorial)
        {
            string _msg = LangText.GetText("TUT_ONLINE");
            StartCoroutine(Popup.Alert(Popup.AlertType.PlayOnline, _msg));
        }
        else
        {
            // Both energy and internet are checked by CanPlayOnline.
            if (CanPlayOnline())
            {
                string _msg = LangText.GetText("ON_WAITING_PLAYERS");
                StartCoroutine(Popup.Alert(Popup.AlertType.PlayOnline, _msg));
            }
            else
            {
                // Play is not possible here, so the only other cause is energy: the GetSlots popup
                // reports that no more games are left.
                if (!UniversalGUI.HasInternet())
                {
                    StartCoroutine(Popup.Alert(
                        Popup.AlertType.Simple,
                        LangText.GetText("ON_NOINTERNET")
                    ));
                }
                else
                {
                    // Internet is available, so the refusal comes from energy and no pass; this
                    // popup type offers getting more.
                    StartCoroutine(Popup.Alert(
                        Popup.AlertType.GetSlots,
                        LangText.GetText("MSG_DONT_HAVE_MORE_GAMES")
                    ));
                }
            }
        }
    }
    /// <summary>
    /// Ends a matchmaking attempt. Without reload, the Play button is shown again, the loading
    /// indicator hidden, buttons re-enabled and the Play texture refreshed. With reload, the Play
    /// flow starts again from PlayOnline.
    /// </summary>
    private void StopLoading(bool reload = false)
    {
        // reload is true only after a failed join or room creation, as set in CheckConnection.
        if (!reload)
        {
            Play_Button.SetVisible(true, true, true);
            Loading.renderer.enabled = false;
            BMManager.s_active = true;
            SetCanPlayOnline();
        }
        else
        {
            // Restarting through PlayOnline shows the waiting popup again if play is still
            // possible.
            PlayOnline();
        }
    }
    /// <summary>
    /// Grey "Play_Gris" texture when play is not possible, normal "Play" texture otherwise.
    /// </summary>
    private void SetCanPlayOnline()
    {
        if (!CanPlayOnline())
        {
            Play_Button.SetTextures("Play_Gris");
        }
        else
        {
            Play_Button.SetTextures("Play");
        }
    }
    /// <summary>
    /// Runs alongside LoadOnline, checking once a second whether matchmaking should be dropped. On
    /// any trigger it stops LoadOnline, clears the shared flags, leaves any room, disconnects from
    /// Photon and waits for the disconnect before handing off to StopLoading.
    /// </summary>
    IEnumerator CheckConnection()
    {
        // LoadOnline sets connecting to false just before the scene load, which ends this loop
        // without tearing anything down.
        while (connecting)
        {
            // Drop triggers: no internet, connection failure or lost focus, a found room, or a
            // failed join or create.
            if (!UniversalGUI.HasInternet()
                || m_lostFocus
                || m_roomFound
                || m_joinFailed)
            {   
                // LoadOnline is stopped first so it does not keep creating or joining rooms during
                // teardown.
                StopCoroutine("LoadOnline");
                
                bool _reload                = false;
                
                // Clearing connecting also ends this loop once teardown finishes.
                connecting                  = false;
                BMManager.s_active          = true;
                TextBox.createBox           = false;
                TextBox.waiting             = false;

                // Lost focus and connection failure both show the no-internet alert.
                if (m_lostFocus)
                {
                    StartCoroutine(Popup.Alert(
                        Popup.AlertType.Simple,
                        LangText.GetText("ON_NOINTERNET")
                    ));
                    m_lostFocus = false;
                }
                // A failed join or create leads to a retry through StopLoading(true).
                if (m_joinFailed)
                {
                    _reload         = true;
                    m_joinFailed    = false;
                }

                // The room is closed before leaving so no other player joins it while this client
                // goes.
                if (PhotonNetwork.room != null)
                {
                    PhotonNetwork.room.open = false;
                    PhotonNetwork.LeaveRoom();
                    while (PhotonNetwork.room != null)
                    {
                        yield return new WaitForSeconds(Time.deltaTime);
                    }
                }
                
                // Waits for Disconnected so that a new attempt, which may call
                // ConnectUsingSettings, does not start while a disconnect is still in progress.
                PhotonNetwork.Disconnect();
                while (  PhotonNetwork.connectionState != ConnectionState.Disconnected )
                {
                    yield return null;
                }

                StopLoading(_reload);
            }
            else
            {
                // Polling interval while everything is fine.
                yield return new WaitForSeconds(1);
            }
        }
    }
    
    /// <summary>
    /// True only when there is enough regular or premium energy, or either pass, and internet is
    /// available. Energy is checked first; the internet check runs only if it passes.
    /// </summary>
    public bool CanPlayOnline()
    {
        if ((Settings.s_EnerGLeft    >= Settings.ENERG_TO_PLAY
            || Settings.s_EnerGPremiumLeft >= Settings.ENERG_TO_PLAY 
            || Settings.s_DayPass 
            || Settings.s_WeekendPass))
        {
            if (!UniversalGUI.HasInternet())
            {
                return false;
            }
            return true;
        }
        return false;
    }

    /// <summary>
    /// Matchmaking coroutine. It saves, connects and publishes the player's data, then joins a room
    /// near the player's online level or creates one and waits for an opponent. When the room is
    /// full it loads the "Online" scene. If the room does not fill, m_joinFailed is set for
    /// CheckConnection.
    /// </summary>
    IEnumerator LoadOnline()
    {
        // Header buttons stay inactive for the whole attempt; StopLoading re-enables them.
        BMManager.s_active = false;
        connecting = true;

        // Saves to slot 0 before going online.
        DataBase.SaveGame(0);

        // The watcher starts before connecting, so failures during the connect phase are caught
        // too.
        StartCoroutine( CheckConnection() );

        // An existing connection is reused; ConnectUsingSettings only runs when not connected.
        if (!PhotonNetwork.connected)
        {
            PhotonNetwork.ConnectUsingSettings("1.0");            
        }
        
        int playerLevel = m_player.GetOnlineLevel();

        PhotonNetwork.playerName = m_player.Name;
        // Custom properties other players can read: level, stats, equipped items, hair color,
        // money and a lobby flag.
        PhotonNetwork.SetPlayerCustomProperties(new Hashtable() 
            {
                {"OnlineLevel", playerLevel},
                {"Stats", m_player.GetStats()},
                {"Equip", m_player.GetEquipedItems()},
                {"HairColor", m_player.currentHairColor},
                {"Money", m_player.Money},
                {"InLobby", true}
            }
        );

        // Waits out the Connecting state before reading the room list.
        while (PhotonNetwork.connectionState == ConnectionState.Connecting)
        {
            yield return null;
        }
        // Waits in proportion to ping, for example 0.8 seconds at 80 ms, so the room list has time
        // to arrive.
        yield return new WaitForSeconds(PhotonNetwork.GetPing() / 100f);
        RoomInfo roomToJoin = null;
        // Room search runs only when the server listed at least one room.
        if( FillRoomList() )
        {
            int tryCount = 0;
            roomToJoin = FindRoom(HOOK_INIC_LENGTH);
            
            Debug.Log("Room to join:" + roomToJoin);

            // Each retry widens the level window. The first search covers 25 levels each way;
            // retries 1 to 5 cover 200, 400, 600, 800 and 1000, waiting 0.5 seconds between tries.
            while (roomToJoin == null && tryCount < TRY_COUNT)
            {
                yield return new WaitForSeconds(0.5f);
                tryCount++;
                // For example, try 2 of 5 gives 1000 * 2 / 5 = 400. The clamp keeps the window at
                // no less than HOOK_INIC_LENGTH.
                int newLength = HOOK_MAX_LENGTH * tryCount / TRY_COUNT; 
                newLength = Mathf.Clamp(newLength, HOOK_INIC_LENGTH, HOOK_MAX_LENGTH * tryCount / TRY_COUNT);
                roomToJoin = FindRoom(newLength);
                Debug.Log("Room to join ("+tryCount+"):" + roomToJoin);
            }
        }

        // Joining is asynchronous. Failure arrives through OnPhotonJoinRoomFailed, which sets
        // m_joinFailed.
        if (roomToJoin != null)
        {
            PhotonNetwork.JoinRoom(roomToJoin);
        }
        else
        {   
            // A new room gets a random territory and day time from all names of each enum, plus
            // the creator's level and online level.
            Hashtable roomProperties = new Hashtable();
            roomProperties.Add("Territory", (Territory.Type)System.Enum.Parse( typeof(Territory.Type) ,System.Enum.GetNames(typeof(Territory.Type))[Random.Range(0, System.Enum.GetNames(typeof(Territory.Type)).Length)] ));
            roomProperties.Add("DayTime", (DuelManager.DayTime)System.Enum.Parse(typeof(DuelManager.DayTime), System.Enum.GetNames(typeof(DuelManager.DayTime))[Random.Range(0, System.Enum.GetNames(typeof(DuelManager.DayTime)).Length)]));
            roomProperties.Add("Level", m_player.Level);
            roomProperties.Add("OnlineLevel", playerLevel);

            // Player objects stay in the room when their owner leaves, rather than being cleaned
            // up automatically.
            PhotonNetwork.autoCleanUpPlayerObjects = false;
            // The name starts with the online level and a hyphen, which FillRoomList parses. The
            // GUID in "N" format has no hyphens, so the level is the part before the first hyphen.
            // The room is visible, open and capped at 2 players.
            PhotonNetwork.CreateRoom(playerLevel.ToString() + "-" + System.Guid.NewGuid().ToString("N"), true, true, 2, roomProperties, null);            
            while (PhotonNetwork.room == null)
            {
                yield return new WaitForSeconds(Time.deltaTime);
            }

            float _time = 0;
            // Waits up to waitingTime (10.5 seconds) for a second player.
            while ((PhotonNetwork.room.playerCount < PhotonNetwork.room.maxPlayers) && _time < waitingTime)
            {
                _time += Time.deltaTime;
                yield return new WaitForSeconds(Time.deltaTime);                
            }
            // On timeout the room is closed, hidden and capped at 1 player, with a "Bot" property
            // added. Since it already has 1 player, the full-room checks below pass.
            if (_time >= waitingTime)
            {
                PhotonNetwork.room.open = false;
                PhotonNetwork.room.visible = false;
                PhotonNetwork.room.maxPlayers = 1;
                PhotonNetwork.room.customProperties.Add("Bot", true);
            }
        }

        // After a join request, waits until the peer leaves the Joining state.
        while (PhotonNetwork.networkingPeer.State == PeerState.Joining)
        {
            yield return null;
        }
        
        // Waits until this client is in a room and the room is full.
        while (PhotonNetwork.room == null || (PhotonNetwork.room != null && PhotonNetwork.room.playerCount < PhotonNetwork.room.maxPlayers))
        {
            yield return null;
        }

        // The scene loads only if focus was not lost and the room is full; otherwise a failed join
        // is flagged for CheckConnection to retry.
        if (!m_lostFocus && PhotonNetwork.room != null && (PhotonNetwork.room.playerCount == PhotonNetwork.room.maxPlayers))
        {
            AudioManager.StopAudioPlay();

            // This header survives the scene load so the coroutine can finish; it destroys itself
            // at the end.
            DontDestroyOnLoad(this.gameObject);
            AsyncOperation async = Application.LoadLevelAsync("Online");

            Popup.returnedButton = "Online Loaded!";
            
            Settings.SpendEnerG();

            // Cleared before the load so CheckConnection ends its loop instead of tearing down the
            // room.
            connecting = false;

            yield return async;
            // After the Online scene has loaded, the menu mode is reset and this header is
            // destroyed, which also clears the cached instance in OnDestroy.
            HCManager.s_currentMenuMode = HCManager.ModeState.None;
            Destroy(this.gameObject);    
        }
        else
        {
            // CheckConnection sees this flag, tears the connection down and retries through
            // StopLoading(true).
            m_joinFailed = true;
        }
    }

    /// <summary>
    /// Level windows for the search: 25 for the first search, up to 1000 over TRY_COUNT retries.
    /// FillRoomList also uses HOOK_MAX_LENGTH as its level filter.
    /// </summary>
    private const int HOOK_INIC_LENGTH = 25;
    private const int HOOK_MAX_LENGTH = 1000;
    private const int TRY_COUNT = 5;

    /// <summary>
    /// Open, non-full rooms grouped by the level parsed from their names, filled by FillRoomList
    /// and read by FindRoom.
    /// </summary>
    private Dictionary<int, List<RoomInfo>> PhotonRoomDict = new Dictionary<int, List<RoomInfo>>();
    
    /// <summary>
    /// Rebuilds PhotonRoomDict from the server's room list and returns whether the list had any
    /// rooms. It can return true even when every room was filtered out, in which case FindRoom
    /// finds nothing.
    /// </summary>
    bool FillRoomList()
    {
        RoomInfo[] rooms = PhotonNetwork.GetRoomList();
        int playerLevel = m_player.GetOnlineLevel();
        // With an empty list the dictionary is left untouched and false is returned, so LoadOnline
        // goes straight to creating a room.
        if (rooms.Length > 0)
        {
            PhotonRoomDict.Clear();
            foreach (RoomInfo foundRoom in rooms)
            {
                // Skips the room this client is currently in, if any.
                if(PhotonNetwork.room == null || (PhotonNetwork.room != null && PhotonNetwork.room != foundRoom))
                {
                    Debug.Log(foundRoom);
                    // The level is the text before the first hyphen of the room name, matching the
                    // names created in LoadOnline.
                    int level = int.Parse(foundRoom.name.Split('-')[0]);
                    Debug.Log(level);
                    // Keeps rooms whose level is within 999 of the player's in either direction
                    // and that are open and not full.
                    if (level < playerLevel + HOOK_MAX_LENGTH
                        && level > playerLevel - HOOK_MAX_LENGTH
                        && foundRoom.playerCount != foundRoom.maxPlayers
                        && foundRoom.open)
                    {
                        if (!PhotonRoomDict.ContainsKey(level))
                        {
                            List<RoomInfo> roomList = new List<RoomInfo>();
                            roomList.Add(foundRoom);
                            PhotonRoomDict.Add(level, roomList);
                        }
                        else
                        {
                            PhotonRoomDict[level].Add(foundRoom);
                        }
                    }
                }    
            }
            // Returns true once the list has been processed, whatever the filter kept.
            return true;
        }
        
        return false;
    }
    /// <summary>
    /// Scans outward from the player's level, checking each distance upward first and then
    /// downward, and returns a random room at the first level that has any. For example, at level
    /// 40 with rooms at 38 and 43, distance 2 checks 42 and then finds 38.
    /// </summary>
    RoomInfo FindRoom(int hookLength = HOOK_MAX_LENGTH)
    {
        int playerLevel = m_player.GetOnlineLevel();        
        
        // A room at exactly hookLength levels away is outside the scan.
        for (int i = 0; i < hookLength; i++)
        {
            // Upward wins ties: with rooms at both level+i and level-i, the higher level is
            // chosen.
            if (PhotonRoomDict.ContainsKey(playerLevel + i))
            {
                int roomId = Random.Range(0, PhotonRoomDict[playerLevel + i].Count);
                return PhotonRoomDict[playerLevel + i][roomId];
            }
            else 
            if (PhotonRoomDict.ContainsKey(playerLevel - i))
            {
                int roomId = Random.Range(0, PhotonRoomDict[playerLevel - i].Count);
                return PhotonRoomDict[playerLevel - i][roomId];
            }
        }
        return null;
    }

    #region CallBacks

    /// <summary>
    /// Photon calls these by name. Failing to join or create a room sets m_joinFailed, so
    /// CheckConnection tears down and retries.
    /// </summary>
    void OnPhotonJoinRoomFailed()
    {
        Debug.LogWarning("OnPhotonJoinRoomFailed");
        m_joinFailed = true;
    }
    void OnPhotonCreateRoomFailed()
    {
        Debug.LogWarning("OnPhotonCreateRoomFailed");
        m_joinFailed = true;
    }
    /// <summary>
    /// A dropped connection is reported through m_lostFocus, so the player sees the no-internet
    /// alert.
    /// </summary>
    void OnConnectionFail()
    {
        Debug.LogWarning("OnConnectionFail");
        m_lostFocus = true;
    }

    /// <summary>
    /// Clears the cache so GetHeader searches again after this header is destroyed, for example
    /// after the Online scene load.
    /// </summary>
    void OnDestroy()
    {
        s_HCHeader = null;
    }

    /// <summary>
    /// True while the platform view is shown; set by ShowPlatform and cleared by any handled header
    /// button press.
    /// </summary>
    bool m_showPlatform;
    /// <summary>
    /// Losing focus during matchmaking sets m_lostFocus, and CheckConnection then aborts the
    /// attempt. Regaining focus does not clear it; CheckConnection clears it after showing the
    /// alert.
    /// </summary>
    void OnApplicationFocus(bool focus)
    {
        if (!focus)
        {   
            // Outside matchmaking, losing focus clears the flag.
            m_lostFocus = (connecting ? true : false);
        }
    }

    /// <summary>
    /// Shared state between LoadOnline, CheckConnection and the Photon callbacks: connecting marks
    /// an attempt in progress, and m_joinFailed requests a retry.
    /// </summary>
    bool connecting = false;
    bool m_joinFailed = false;
    bool m_roomFound = false;
    bool m_canSearch = true;
    /// <summary>
    /// Seconds a newly created room waits for a second player before it is converted into a
    /// one-player "Bot" room.
    /// </summary>
    float waitingTime = 10.5f;
    #endregion

    #endregion
}
