/*
 * Runs a premium store panel that lists buyable bundles for one of three modes and turns slot taps
 * into purchases. Choosing a mode sets m_currentPremiumMode and calls ControllerUpdate, which
 * highlights that mode's tab, rebuilds m_bundlePackList through LoadPremium and then refreshes
 * either the battle HUD or the header. LoadPremium gives each bundle a Hashtable row whose
 * ButtonID is its list index, so a slot's m_ID indexes m_bundlePackList directly. A slot tap
 * checks currency caps and the diamond balance, then starts a platform purchase or a confirmation
 * popup. ItemPremiumBought and LaunchBuyPremium both lead to BuyPremium(int), which applies the
 * reward, charges the cost and reloads the list.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class HCOnlineCharacter : HUDController
{
    // ONLINESTORE BUTTONS
    public ButtonMesh Diamond_Button;
    public ButtonMesh Favorite_Button;
    public ButtonMesh Money_Button;
    public ButtonMesh FreeCoins_Button;

    // ONLINESTORE SCROLL
    public ScrollList Premium_Scroll;

    /// <summary>
    /// Selects which Load*Premium method fills the list; MONEY is the starting mode.
    /// </summary>
    public enum PremiumMode { DIAMOND, FAVORITE, MONEY };

    // SINGLETON METHODS INSTANCE
	private static HCOnlineCharacter s_HCOnlineCharacter = null;
    /// <summary>
    /// The first call finds the first HCOnlineCharacter in the scene and caches it in
    /// s_HCOnlineCharacter; later calls return the cached reference without searching.
    /// </summary>
    public static HCOnlineCharacter GetOnlineStore()
    {
        if ( s_HCOnlineCharacter == null ) s_HCOnlineCharacter = ( FindSceneObjectsOfType( typeof( HCOnlineCharacter ) )[0] as HCOnlineCharacter );
        return s_HCOnlineCharacter;
    }

    /// <summary>
    /// One Hashtable per bundle row, rebuilt by LoadPremium in the same order as m_bundlePackList.
    /// </summary>
    public List<Hashtable> m_PremiumHashtable = new List<Hashtable>();
    /// <summary>
    /// Bundles for the current mode. A bundle's index here is its row's ButtonID, so reordering the
    /// adds changes which bundle a slot buys.
    /// </summary>
    public List<BundlePack> m_bundlePackList = new List<BundlePack>();
    public PremiumMode m_currentPremiumMode = PremiumMode.MONEY;

    #region UNITY INTERFACE

    /// <summary>
    /// Maps a store product id back to a row by looking up each bundle's id string in
    /// BundlePack.m_bundlesID, then buys the first match. The list is rebuilt per mode, so only
    /// bundles of the mode now shown can match.
    /// </summary>
    public static void ItemPremiumBought( string bundleID ) {
        HCOnlineCharacter onlineStore = GetOnlineStore();
        int i = onlineStore.m_bundlePackList.FindIndex( item => BundlePack.m_bundlesID[item.GetBundleID()] == bundleID );
        onlineStore.BuyPremium( i );
    }
	/// <summary>
	/// The list is built at start only when m_active is set.
	/// </summary>
	public override void Start()
	{
		base.Start(); // Calls the method of the Ancestor Class
		if ( m_active ) LoadPremium();
	}

	/// <summary>
	/// Base handling runs first. The tapped button is then matched against m_buttonMeshList and
	/// dispatched by its GameObject name, and the loop stops after the first match.
	/// </summary>
	public override void SetButtonAction( ButtonMesh button )
	{
		base.SetButtonAction( button ); // Calls the method of the Ancestor Class

		foreach ( ButtonMesh item in m_buttonMeshList )
		{
			if ( button == item )
			{
				switch ( button.name )
				{
					case "Diamond_Button":
						ShowDiamondPremium();
						break;
					case "Favorite_Button":
						ShowFavoritePremium();
						break;
					case "Money_Button":
						ShowMoneyPremium();
						break;
					case "OnlineSlot_Button":
                        // m_ID is the ButtonID that LoadPremium gave this row, so it is the
                        // bundle's list index.
                        BundlePack bundlePack = m_bundlePackList[button.m_ID];
                        // Refuses a bundle that would push a currency over its cap: a diamond
                        // bundle when reward plus current diamonds exceeds MAX_DIAMONDS, or a
                        // money bundle when reward plus the player's money exceeds MAX_ODDS. The
                        // alert's _CURRENCY_ token gets a marker chosen by the bundle's currency.
                        if ( ( bundlePack.GetBuffsType() == BundlePack.BuffsType.DIAMOND && bundlePack.GetReward() + Settings.s_diamonds > HCHeader.MAX_DIAMONDS ) ||
                            ( bundlePack.GetBuffsType() == BundlePack.BuffsType.MONEY && bundlePack.GetReward() + m_player.Money > HCHeader.MAX_ODDS ) ) {
                            StartCoroutine( Popup.Alert( Popup.AlertType.Simple,
                                LangText.GetText( "MSG_MONEY_LIMIT_REACHED" ).Replace( "_CURRENCY_", ( bundlePack.GetBuffsType() == BundlePack.BuffsType.DIAMOND ? "[" : "{" ) ),
                                0, bundlePack.GetStringFormat() ) );
                        }
                        else if ( Settings.s_diamonds + m_bundlePackList[button.m_ID].GetCostDiamonds() >= 0 ) {
							BuyPremium( button );
						}
						else {
							StartCoroutine( Popup.Alert( Popup.AlertType.GetDiamonds, LangText.GetText( "MSG_NOTENOUGHDIAMOND" ) ) );
						}
						break;
					case "FreeCoins_Button":
						PluginManager.ShowOffers();
						break;
				} break;
			}
		}
	}

	/// <summary>
	/// Strips the _ON suffix from all three tab textures, then sets the _ON texture only on the tab
	/// for m_currentPremiumMode.
	/// </summary>
	public override void ControllerUpdate()
	{
		Diamond_Button.SetTextures( Diamond_Button.m_textureName.Replace( "_ON", string.Empty ) );
		Favorite_Button.SetTextures( Favorite_Button.m_textureName.Replace( "_ON", string.Empty ) );
		Money_Button.SetTextures( Money_Button.m_textureName.Replace( "_ON", string.Empty ) );

		switch ( m_currentPremiumMode )
		{
			case PremiumMode.DIAMOND:
				Diamond_Button.SetTextures( Diamond_Button.m_textureName + "_ON" );
				break;
			case PremiumMode.FAVORITE:
				Favorite_Button.SetTextures( Favorite_Button.m_textureName + "_ON" );
				break;
			case PremiumMode.MONEY:
				Money_Button.SetTextures( Money_Button.m_textureName + "_ON" );
				break;
		}

		// The list is rebuilt on every update, which picks up mode changes and the pass and energy
		// state that LoadFavoritePremium filters on.
		LoadPremium();

        // The battle HUD's presence decides which panel gets refreshed: the battle game-left
        // counter or the header.
        if ( (bool)HCOnlineBattle.GetOnlineBattle() )
        {
            HCOnlineBattle.GetOnlineBattle().LaunchSetGameLeft(); // Refresh GameLeft for no Character panels
        }
        else
		{
            HCHeader.GetHeader().ControllerUpdate();
		}
	}

    /// <summary>
    /// Unlike GetOnlineStore, this searches the scene on every call, caches nothing and returns
    /// null when no instance exists.
    /// </summary>
    public static HCOnlineCharacter GetHCOnlineCharacter()
    {
        if ( FindSceneObjectsOfType( typeof( HCOnlineCharacter ) ).Length > 0 ) return FindSceneObjectsOfType( typeof( HCOnlineCharacter ) )[0] as HCOnlineCharacter;
        return null;
    }


    /// <summary>
    /// These static wrappers let other code switch the store's mode through the scene instance.
    /// </summary>
    public static void CallShowFavoritePremium()
    {
        HCOnlineCharacter hcOnlineCharacter = GetHCOnlineCharacter();
        hcOnlineCharacter.ShowFavoritePremium();
    }

    public static void CallShowMoneyPremium()
    {
        HCOnlineCharacter hcOnlineCharacter = GetHCOnlineCharacter();
        hcOnlineCharacter.ShowMoneyPremium();
    }

    public static void CallShowDiamondPremium()
    {
        HCOnlineCharacter hcOnlineCharacter = GetHCOnlineCharacter();
        hcOnlineCharacter.ShowDiamondPremium();
    }
    #endregion

    /// <summary>
    /// Load the premium bundles for the Online Store
    /// </summary>
    private void LoadPremium()
    {
        // Both lists are cleared before they are refilled, so row indices restart at 0.
        m_PremiumHashtable.Clear();
        m_bundlePackList.Clear();

        switch ( m_currentPremiumMode )
        {
            case PremiumMode.DIAMOND:
                LoadDiamondPremium();
                break;
            case PremiumMode.FAVORITE:
                LoadFavoritePremium();
                break;
            case PremiumMode.MONEY:
                LoadMoneyPremium();
                break;
        }

        // Counts rows from 0 in list order. For example, the third bundle gets ButtonID 2, which
        // later comes back as button.m_ID.
        int buttonID = 0;
        foreach ( BundlePack item in m_bundlePackList )
        {
            string textureName = "Box_Double";
            // Each row shows two strings: the bundle's formatted text and its cost text.
            string[] strings = new string[2] { item.GetStringFormat(), item.GetStringCost() };

            Hashtable optionButton = new Hashtable();
            optionButton.Add( "TextureName", textureName );
            optionButton.Add( "AtlasType", AtlasResources.AtlasType.Generic );
            optionButton.Add( "Strings", strings );
            optionButton.Add( "ButtonID", buttonID );

            m_PremiumHashtable.Add( optionButton );

            buttonID++;
        }

        // The scroll list receives the rows only after every row is built.
        Premium_Scroll.SetUp( m_PremiumHashtable, ScrollList.Direction.DEFAULT, ScrollList.Alignment.DEFAULT );

        UpdateLists( transform );
    }
    /// <summary>
    /// Returns an OFF/ON texture pair for a bundle slot. In FAVORITE mode, when the balance minus
    /// GetCostDiamonds is zero or less, both entries use the disabled texture; other modes get the
    /// normal pair.
    /// </summary>
    private Texture2D[] CheckActualTexture( BundlePack bundlePack ) {
        Texture2D[] arrTex = new Texture2D[ 2 ];
        string path = string.Empty;
        path = "ProjectAssets/Textures/GUI/HUD/Character/Online/Caja_Online";
        arrTex[0] = Resources.Load( path + "_OFF" ) as Texture2D;
        arrTex[1] = Resources.Load( path + "_ON" ) as Texture2D;
        switch ( m_currentPremiumMode ) {
            case PremiumMode.FAVORITE:
                if ( Settings.s_diamonds - bundlePack.GetCostDiamonds() <= 0 ) {
                    path = "ProjectAssets/Textures/GUI/HUD/Character/Online/Caja_Online_Disable";
                    arrTex[0] = Resources.Load( path ) as Texture2D;
                    arrTex[1] = Resources.Load( path ) as Texture2D;
                }
                return arrTex;
        }
        return arrTex;
    }

    /// <summary>
    /// Adds six diamond bundles, at indices 0 to 5.
    /// </summary>
    private void LoadDiamondPremium() {
        m_bundlePackList.Add( new BundlePack( 0, true, 75, 0, 0, BundlePack.BuffsType.DIAMOND ) );
        m_bundlePackList.Add( new BundlePack( 1, true, 250, 0, 0, BundlePack.BuffsType.DIAMOND ) );
        m_bundlePackList.Add( new BundlePack( 2, true, 500, 0, 0, BundlePack.BuffsType.DIAMOND ) );
        m_bundlePackList.Add( new BundlePack( 3, true, 850, 0, 0, BundlePack.BuffsType.DIAMOND ) );
        m_bundlePackList.Add( new BundlePack( 4, true, 2000, 0, 0, BundlePack.BuffsType.DIAMOND ) );
        m_bundlePackList.Add( new BundlePack( 5, true, 8000, 0, 0, BundlePack.BuffsType.DIAMOND ) );
    }

    private void LoadFavoritePremium() {
        m_bundlePackList.Add( new BundlePack( 1, false, 15, 0, 25, BundlePack.BuffsType.ENERG ) );
        m_bundlePackList.Add( new BundlePack( 2, false, 50, 0, 50, BundlePack.BuffsType.ENERG ) );
        m_bundlePackList.Add( new BundlePack( 3, false, 75, 0, 70, BundlePack.BuffsType.ENERG ) );
        m_bundlePackList.Add( new BundlePack( 4, false, 100, 0, 90, BundlePack.BuffsType.ENERG ) );

        // The day pass is offered only while neither pass is active. The weekend pass also
        // requires Settings.dateTime to fall on a Friday.
        if ( !Settings.s_DayPass && !Settings.s_WeekendPass ) {
            m_bundlePackList.Add( new BundlePack( 5, false, 0, 0, 150, BundlePack.BuffsType.DAY_PASS ) );
        }
        if ( Settings.dateTime.DayOfWeek == System.DayOfWeek.Friday && !Settings.s_DayPass && !Settings.s_WeekendPass ) {
            m_bundlePackList.Add( new BundlePack( 6, false, 0, 0, 175, BundlePack.BuffsType.WEEKEND_PASS ) );
        }

        m_bundlePackList.Add( new BundlePack( 7, false, 5, 0, 25, BundlePack.BuffsType.XP_BOOST ) );

        // Drops ENERG bundles whose reward would take s_EnerGPremiumLeft above s_maxEnerGPremium.
        // For example, with 60 left and a max of 100, a reward of 50 is removed (110 > 100) and a
        // reward of 40 stays (100).
        m_bundlePackList.RemoveAll( bundle => bundle.GetBuffsType() == BundlePack.BuffsType.ENERG && Settings.s_EnerGPremiumLeft + bundle.GetReward() > Settings.s_maxEnerGPremium );
    }

    private void LoadMoneyPremium() {
        m_bundlePackList.Add( new BundlePack( 2, true, 5000, 0, 25, BundlePack.BuffsType.MONEY ) );
        m_bundlePackList.Add( new BundlePack( 3, true, 9500, 0, 68, BundlePack.BuffsType.MONEY ) );
        m_bundlePackList.Add( new BundlePack( 4, true, 15000, 0, 105, BundlePack.BuffsType.MONEY ) );
        m_bundlePackList.Add( new BundlePack( 5, true, 25000, 0, 135, BundlePack.BuffsType.MONEY ) );
        m_bundlePackList.Add( new BundlePack( 5, true, 75000, 0, 210, BundlePack.BuffsType.MONEY ) );
    }

    /// <summary>
    /// Each Show method switches the mode and then rebuilds the panel through ControllerUpdate.
    /// </summary>
    private void ShowDiamondPremium()
    {
        m_currentPremiumMode = PremiumMode.DIAMOND;
        ControllerUpdate();
    }

    private void ShowFavoritePremium()
    {
        m_currentPremiumMode = PremiumMode.FAVORITE;
        ControllerUpdate();
    }

    private void ShowMoneyPremium()
    {
        m_currentPremiumMode = PremiumMode.MONEY;
        ControllerUpdate();
    }

    /// <summary>
    /// Diamond bundles go to PluginManager.PurchaseItem with the bundle's id string. Every other
    /// bundle opens a Premium confirmation popup that carries button.m_ID, with _ITEMNAME_, _VALUE_
    /// (the absolute diamond cost) and _CURRENCY_ filled into MSG_SURE_BUY.
    /// </summary>
    private void BuyPremium(ButtonMesh button) {
        // Buy Diamonds with PluginManager... else, set Alert view
        BundlePack.BuffsType type = m_bundlePackList[button.m_ID].GetBuffsType();
        if ( type == BundlePack.BuffsType.DIAMOND ) {
            PluginManager.PurchaseItem( BundlePack.m_bundlesID[m_bundlePackList[button.m_ID].GetBundleID()] );
        }
        else {
            string itemName = m_bundlePackList[button.m_ID].GetStringFormat();
            string value = Mathf.Abs( m_bundlePackList[button.m_ID].GetCostDiamonds() ).ToString();
            string currency = "[ ";
            StartCoroutine( Popup.Alert( Popup.AlertType.Premium, LangText.GetText( "MSG_SURE_BUY" ).Replace( "_ITEMNAME_", itemName ).Replace( "_VALUE_", value ).Replace( "_CURRENCY_", currency ), button.m_ID ) );
        }
    }

    /// <summary>
    /// Buys row buttonID on the cached store instance.
    /// </summary>
    public static void LaunchBuyPremium( int buttonID ) {
        GetOnlineStore().BuyPremium( buttonID );
    }
    /// <summary>
    /// Applies the reward of row buttonID according to its type. Every type except DIAMOND also
    /// charges its cost and saves through ResolvedBuyPremium; DIAMOND only credits the reward
    /// through SetPlayerMoney.
    /// </summary>
    protected void BuyPremium( int buttonID ) {
		BundlePack bundlePack = m_bundlePackList[buttonID];
		BundlePack.BuffsType bundleType = bundlePack.GetBuffsType();
		int reward = bundlePack.GetReward();

		switch ( bundleType )
		{
			case BundlePack.BuffsType.ENERG:
				// Re-checks the energy cap at purchase time, requiring left plus reward to be at
				// most max. If the check fails, nothing is granted or charged, but the analytics
				// event, the Buy sound and the refresh below still run.
				if ( Settings.s_EnerGPremiumLeft + reward < Settings.s_maxEnerGPremium + 1 )
				{
					Settings.s_EnerGPremiumLeft += reward;
					ResolvedBuyPremium( buttonID );
					AudioManager.SetAudioPlay( null, Resources.Load( "Audio/SFX/Menu FX/Buttons/Perk" ) as AudioClip );
				}
				break;

			case BundlePack.BuffsType.DAY_PASS:
				Settings.s_DayPass = true;
				ResolvedBuyPremium( buttonID );
				AudioManager.SetAudioPlay( null, Resources.Load( "Audio/SFX/Menu FX/Buttons/Perk" ) as AudioClip );
				break;

			case BundlePack.BuffsType.WEEKEND_PASS:
				Settings.s_WeekendPass = true;
				ResolvedBuyPremium( buttonID );
				AudioManager.SetAudioPlay( null, Resources.Load( "Audio/SFX/Menu FX/Buttons/Perk" ) as AudioClip );
				break;

			case BundlePack.BuffsType.XP_BOOST:
				Settings.s_experienceBoost += reward;
				ResolvedBuyPremium( buttonID );
				AudioManager.SetAudioPlay( null, Resources.Load( "Audio/SFX/Menu FX/Buttons/Perk" ) as AudioClip );
				break;

			case BundlePack.BuffsType.MONEY:
				HCHeader.SetPlayerMoney( m_bundlePackList[buttonID].GetReward(), 0 );
				ResolvedBuyPremium( buttonID );
				AudioManager.SetAudioPlay( null, Resources.Load( "Audio/SFX/Menu FX/Buttons/Sell" ) as AudioClip );
				break;

			case BundlePack.BuffsType.DIAMOND:
				HCHeader.SetPlayerMoney( 0, m_bundlePackList[buttonID].GetReward() );
				AudioManager.SetAudioPlay( null, Resources.Load( "Audio/SFX/Menu FX/Buttons/Sell" ) as AudioClip );
				break;
		}

		// Logs an analytics event keyed by the mode name. Its value is the type name, plus
		// "_x<reward>%" when the reward is non-zero, so a reward of 25 gives "ENERG_x25%".
		Dictionary<string, string> flurryEvent = new Dictionary<string, string>();
		flurryEvent.Add( m_currentPremiumMode.ToString(), bundleType.ToString() + ( reward != 0 ? "_x" + reward + "%" : string.Empty ) );
		PluginManager.FlurryEvent( "BundlePack Bought", flurryEvent );

        AudioManager.SetAudioPlay( null, Resources.Load( "Audio/SFX/Menu FX/Buttons/Buy" ) as AudioClip );

		// Rebuilding afterwards drops ENERG rows that are now over the cap and pass rows that are
		// now owned.
		ControllerUpdate();
	}

    /// <summary>
    /// Passes the bundle's odd and diamond costs to SetPlayerMoney, then persists the settings.
    /// </summary>
    private void ResolvedBuyPremium(int ID) {
        HCHeader.SetPlayerMoney(
            m_bundlePackList[ID].GetCostOdd(),
            m_bundlePackList[ID].GetCostDiamonds() );

        Settings.SaveSettings();
    }
}
