/*
 * Runs the character inventory and store panel. UpdateStoreList turns ItemSelector.PlayerDict and
 * StoreInventory into the owned list (m_baseItemHashtable) and the store list
 * (m_baseStoreHashtable). SetItemList then filters one of them by m_currentItemMode, sorts it,
 * adds display keys through GetItemButtonTable and hands it to Item_Scroll. Picking a row calls
 * ShowItemInfo, which sets m_itemHolder and the state flags, shows stat differences and refreshes
 * the preview character; ControllerUpdate then lays out the action buttons from those flags.
 * SetButtonAction sends presses to EquipItem, BuyItem or UpgradeOrSellItem, which all act on
 * m_itemHolder. The static methods reach the single scene instance through GetStoreManager, so
 * they share the same m_itemHolder and lists.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Members used here without a declaration, such as m_player, m_buttonMeshList, m_active, Fade,
/// TransformToPosition, WaitForFade and UpdateLists, are inherited from HUDController.
/// </summary>
public class HCInventoryCharacter : HUDController {
	#region PUBLIC VARS
	/// <summary>
	/// outPos and inPos are the two positions the detail panel and the item scroll swap between.
	/// ShowItemInfo moves the panel to inPos and the scroll to outPos, and HideItemInfo reverses
	/// that.
	/// </summary>
	public Transform outPos;
	public Transform inPos;
	/// <summary>
	/// Category row. SetModeList fills it with one entry per ItemMode value.
	/// </summary>
	public ScrollList Top_Scroll;
	/// <summary>
	/// Receives m_itemHashtable from SetItemList. Each button's m_ID is its row index in that list.
	/// </summary>
	public ScrollList Item_Scroll;
	/// <summary>
	/// Transform of the detail panel that slides between outPos and inPos.
	/// </summary>
	public Transform ItemInfoPrefab;
	/// <summary>
	/// Large card in the detail panel. ShowItemInfo copies the picked row's texture, arrow texture,
	/// strings and ButtonID into it.
	/// </summary>
	public ButtonMesh ItemInfo;
	/// <summary>
	/// Indices 0 to 5 hold the six weapon or armour stat comparisons, index 8 holds the single stat
	/// of Secondary, Support and hair items, and index 9 holds the no-info text. The array
	/// therefore needs at least ten entries.
	/// </summary>
	public ButtonMesh[] statButtons;
	public ButtonMesh Left_Button;
	public ButtonMesh Right_Button;
	public ButtonMesh Center_Button;
	public ButtonMesh HairColor_Button;
	/// <summary>
	/// Shown only when the filtered list is empty, and hidden again at the start of every
	/// SetItemList.
	/// </summary>
	public TextMesh EmptyScroll;
	/// <summary>
	/// The filtered and ordered rows shown in Item_Scroll. A row's position equals its "ButtonID",
	/// and ShowItemInfo relies on that to map a pressed button back to its row.
	/// </summary>
	public List<Hashtable> m_itemHashtable = new List<Hashtable>();
	/// <summary>
	/// One table per ItemMode, in enum order. "ButtonID" is the enum position, which ChangeMode
	/// turns back into a mode.
	/// </summary>
	public List<Hashtable> m_itemModeHashtable = new List<Hashtable>();
	#endregion
	#region PRIVATE VARS
	/// <summary>
	/// SetButtonAction ignores every press until this is true. WaitForEndOfMovement sets it when
	/// the first HideItemInfo slide finishes.
	/// </summary>
	private bool m_isInitialized = false;
	//Item Vars
	private bool m_equipped = false;
	/// <summary>
	/// These flags, together with m_equipped, describe m_itemHolder. ShowItemInfo clears and
	/// recomputes all of them, except m_premium, which it sets from the row. ControllerUpdate and
	/// SetButtonAction read them.
	/// </summary>
	private bool m_canUnequip = false;
	private bool m_upgradeable = false;
	private bool m_canBuy = false;
	private bool m_canUpgrade = false;
	private bool m_unlocked = false;
	private bool m_premium = false;
	private bool m_canSell = false;
	/// <summary>
	/// Owned items are rebuilt from PlayerDict. Buying, selling and upgrading also move entries
	/// between this list and the store list directly, so the visible list changes before the next
	/// rebuild.
	/// </summary>
	private List<Hashtable> m_baseItemHashtable = new List<Hashtable>();
	/// <summary>
	/// Store items are rebuilt from StoreInventory, leaving out entries whose "Hidden" is true.
	/// </summary>
	private List<Hashtable> m_baseStoreHashtable = new List<Hashtable>();
	/// <summary>
	/// The item currently open in the detail panel. The static UpgradeItem, SellItem, DoBuy and
	/// DoEquip act on whatever table this holds.
	/// </summary>
	private Hashtable m_itemHolder = new Hashtable();

	//Textures Vars
	private string m_premiumTextures = "Button_Premium";
	/// <summary>
	/// Base texture names passed to SetTextures for the Center, Left and Right buttons.
	/// ControllerUpdate uses the premium name when m_premium is set and the plain name otherwise.
	/// </summary>
	private string m_premiumDisabledTextures = "Button_Premium_Disable";
	private string m_disabledTextures = "Button_Disable";
	private string m_buttonTextures = "Button";

	//Inventory Vars
	public ItemMode m_currentItemMode = ItemMode.Weapon;
	/// <summary>
	/// Inventory lists owned items and treats them all as unlocked. Store lists purchasable items
	/// and locks those above the player's level.
	/// </summary>
	public InventoryMode m_currentInventoryMode = InventoryMode.Inventory;
	/// <summary>
	/// False while LoadStoreList is running, true once it has finished. GetIsLoadStoreList exposes
	/// it for polling.
	/// </summary>
	private static bool s_isLoadStoreList = false;
	/// <summary>
	/// IDs of items to badge as "New". GetItemButtonTable shows the badge, and ShowItemInfo removes
	/// the ID once the item has been opened.
	/// </summary>
	private List<int> m_itemsNewsList = new List<int>();
	#endregion
	/// <summary>
	/// Cached instance, assigned in Start, cleared in OnDestroy and looked up lazily by
	/// GetStoreManager.
	/// </summary>
	private static HCInventoryCharacter s_HCInventoryCharacter = null;
	#region PUBLIC ENUMS
	/// <summary>
	/// ShowList while the detail panel is in view, HideList while the scroll is in view. An
	/// Item_Button press toggles between them.
	/// </summary>
	public Step m_currentStep = Step.HideList;
	#endregion
	#region PUBLIC ENUMS
	public enum Step{
		ShowList,
		HideList,
	}
	public enum InventoryMode{
		Inventory,
		Store,
	}

	/// <summary>
	/// Value names must match the "Type" or "SubType" strings in item tables, because SetItemList
	/// compares them with ToString(). They also name the category icons and are the base of
	/// GetIcon's texture names. Their order sets the ButtonID of each Top_Scroll entry.
	/// </summary>
	public enum ItemMode{
		Weapon,
		Head,
		Body,
		Legs,
		Secondary,
		Support,
		Hair,
		Face,
		FacialHair,
		Skin,
		Tatoo,
	}
	#endregion
	#region PUBLIC METHODS


	#region STATIC METHODS

	/// <summary>
	/// Returns the cached instance, or else the first HCInventoryCharacter found in the scene, and
	/// caches it. At least one must exist in the scene when no instance is cached yet.
	/// </summary>
	public static HCInventoryCharacter GetStoreManager(){
		if(s_HCInventoryCharacter == null){
			s_HCInventoryCharacter = FindSceneObjectsOfType(typeof(HCInventoryCharacter))[0] as HCInventoryCharacter;
		}
		return s_HCInventoryCharacter;
	}

	/// <summary>
	/// Opens the upgrade or sell confirmation for the current m_itemHolder.
	/// </summary>
	public static void DoUpgrade (){
		HCInventoryCharacter storeManager = GetStoreManager();
		storeManager.UpgradeOrSellItem();
	}

	public static Hashtable GetItemHolder(){
		HCInventoryCharacter storeManager = GetStoreManager();
		return storeManager.m_itemHolder;
	}
	/// <summary>
	/// With onlyEquip true, the item is equipped without charging and without moving it between
	/// lists.
	/// </summary>
	public static void DoBuy(bool onlyEquip = false){
		HCInventoryCharacter storeManager = GetStoreManager();
		storeManager.BuyItem(onlyEquip);
	}
	public static void DoEquip (){
		HCInventoryCharacter storeManager = GetStoreManager();
		storeManager.EquipItem();
	}

	#region ITEMS
	/// <summary>
	/// Raises the held item to the player's level. It drops every inventory row for the old ID and
	/// Level, swaps the owned-list table and the PlayerDict entry for stats at the player's level,
	/// equips the result, then charges the price difference.
	/// </summary>
	public static void UpgradeItem(){
		HCInventoryCharacter storeManager = GetStoreManager();
		int ID = (int)storeManager.m_itemHolder["ID"];
		int Level = (int)storeManager.m_itemHolder["Level"];
		// The price is the value at the player's level minus the value of the held copy. For
		// example, 500 at the current level against a held value of 300 charges 200.
		int itemPrice = (int)ItemSelector.GetItemStats(ID, storeManager.m_player.Level, storeManager.m_player)["Value"] - (int)storeManager.m_itemHolder["Value"];
		
		//Getting Rid of current Baseitem
		storeManager.m_player.Inventory.RemoveAll(item => item[0] == ID && item[1] == Level);
		storeManager.m_baseItemHashtable.Remove (storeManager.m_itemHolder);
		ItemSelector.PlayerDict.Remove(ID);
		// m_itemHolder now points at the new-level table. The BuyItem call below reads ID, Level
		// and Type from it, so this assignment must come first.
		storeManager.m_itemHolder =  ItemSelector.GetItemStats(ID, storeManager.m_player.Level, storeManager.m_player);
		//Creating the new Baseitem

		storeManager.m_baseItemHashtable.Add (storeManager.m_itemHolder);
		
		//Adding to Dictionary
		if (!ItemSelector.PlayerDict.ContainsKey (ID)) {
			// The owned level becomes the player's level. The guard keeps Dictionary.Add from
			// throwing on a duplicate key.
			ItemSelector.PlayerDict.Add (ID, storeManager.m_player.Level);
		}

		// onlyEquip = true equips the item without charging it again, because the price difference
		// is charged separately below. BuyItem also puts the old level back as an unequipped row,
		// which is removed again here.
		storeManager.BuyItem(true);
		storeManager.m_player.Inventory.RemoveAll(item => item[0] == ID && item[1] == Level && item[2] == 0);

        // A negative first argument deducts coins. Only the difference worked out above is taken.
        HCHeader.SetPlayerMoney(-itemPrice);
		AudioManager.SetAudioPlay(null, Resources.Load("Audio/SFX/Menu FX/Buttons/perk") as AudioClip, 0.5f, false, 1f, false, false);
	}
	/// <summary>
	/// Called when an upgrade cannot be afforded, and shows the not-enough-coins alert.
	/// </summary>
	public static void DontUpgradeItem(){
		HCInventoryCharacter storeManager = GetStoreManager();
		storeManager.StartCoroutine(Popup.Alert(Popup.AlertType.GetCoins, LangText.GetText("MSG_NOTENOUGHMONEY"),0));
	}


	/// <summary>
	/// Sells the held item. It removes its inventory rows, pays half its value, moves its table
	/// from the owned list to the store list, registers it in StoreInventory, rebuilds the visible
	/// list and saves.
	/// </summary>
	public static void SellItem(){
		HCInventoryCharacter storeManager = GetStoreManager();
		int ID = (int)storeManager.m_itemHolder["ID"];
		int Level = (int)storeManager.m_itemHolder["Level"];
		Debug.Log (ID + " " + Level);

		storeManager.m_player.Inventory.RemoveAll(item => item[0] == ID && item[1] == Level);
        // Integer division rounds down, so a value of 301 pays 150.
        HCHeader.SetPlayerMoney((int)storeManager.m_itemHolder["Value"] / 2);

		storeManager.m_baseItemHashtable.Remove (storeManager.m_itemHolder);
		ItemSelector.PlayerDict.Remove(ID);

		// Returning the table to the store list lets the item be bought again without a reload.
		// The ContainsKey guard prevents a duplicate-key exception.
		storeManager.m_baseStoreHashtable.Add(storeManager.m_itemHolder);
		if(!ItemSelector.StoreInventory.ContainsKey(ID)){
			ItemSelector.StoreInventory.Add(ID, Level);
		}

		storeManager.SetItemList(false);
        DataBase.SaveGame();
	}

	/// <summary>
	/// Grants an item by ID and level, and only when the player does not already own that ID. It
	/// overwrites m_itemHolder, then equips through the private BuyItem. isGift defaults to true,
	/// so by default nothing is charged and the visible list is not rebuilt.
	/// </summary>
	public static void BuyItem(int item_id, int item_level, bool isGift = true){
		if(!ItemSelector.PlayerDict.ContainsKey(item_id)){
			HCInventoryCharacter storeManager = GetStoreManager();
			storeManager.m_itemHolder = ItemSelector.GetItemStats(item_id, item_level, storeManager.m_player);
			storeManager.BuyItem(false, isGift);
		}
	}
	#endregion
	public static bool GetIsLoadStoreList(){
		return s_isLoadStoreList;
	}
	/// <summary>
	/// Coroutine that clears the flag, waits for UpdateStoreList on the instance, then sets the
	/// flag.
	/// </summary>
	public static IEnumerator LoadStoreList(bool reload = false){
		s_isLoadStoreList = false;
        HCInventoryCharacter hcInventory = GetStoreManager();
		yield return hcInventory.StartCoroutine(hcInventory.UpdateStoreList(reload));
		s_isLoadStoreList = true;
	}

	/// <summary>
	/// Adds the IDs of items that unlock at exactly the player's current level, not at lower
	/// levels.
	/// </summary>
	public static void SetItemsNews(){
		foreach(KeyValuePair<int, List<UnlockItem>> u in ItemSelector.UnlockItems){
			if(u.Key == Player.GetPlayer().Level){
				List<UnlockItem> list = u.Value;
				foreach(UnlockItem item in list){
					HCInventoryCharacter.GetItemsNews().Add(item.m_id);
				}
			}
		}
	}
	/// <summary>
	/// Returns the live list, so callers that add to it change what later badges show.
	/// </summary>
	public static List<int> GetItemsNews(){
		HCInventoryCharacter storeManager = GetStoreManager();
		return storeManager.m_itemsNewsList;
	}
	public static List<Hashtable> GetBaseStoreHashtable(){
		HCInventoryCharacter storeManager = GetStoreManager();
		return storeManager.m_baseStoreHashtable;
	}
	public static List<Hashtable> GetBaseItemHashtable(){
		HCInventoryCharacter storeManager = GetStoreManager();
		return storeManager.m_baseItemHashtable;
	}
	#endregion
	#region MONOBEHAVIOUR METHODS
	/// <summary>
	/// Registers this instance before base.Start runs, so static calls made during startup find it.
	/// </summary>
	public override void Start(){
		s_HCInventoryCharacter = this;
		EmptyScroll.text = LangText.GetText ("LA_NO_ITEMS");
		base.Start();
	}

	/// <summary>
	/// Rebuilds the category row. When the inventory mode changes while the detail panel is open,
	/// it starts a texture blend for the preview. ChangeMode() with no button always resets to
	/// Weapon and reloads the item list.
	/// </summary>
	public void SetUp(InventoryMode mode = InventoryMode.Inventory){
		SetModeList();
		if(mode != m_currentInventoryMode){
			m_currentInventoryMode = mode;
			if(m_currentStep == Step.ShowList){
				StartCoroutine(TBMaticTM.BlendTextures(m_player, m_player, true));
			}
		}
		ChangeMode();
	}

	/// <summary>
	/// Presses are dispatched by the button's GameObject name, and only for buttons in
	/// m_buttonMeshList. While the premium shopping tutorial is active, only Center_Button works,
	/// and it buys m_itemHolder directly with no confirmation.
	/// </summary>
	public override void SetButtonAction(ButtonMesh button){
		if(m_isInitialized){
            if (!Settings.ShowPremiumShoppingTutorial)
            {
                base.SetButtonAction(button);
                // The loop only confirms that the pressed button belongs to this panel. It breaks
                // after the first match.
                foreach (ButtonMesh buttonMesh in m_buttonMeshList)
                {
                    if (button == buttonMesh)
                    {
                        switch (button.name)
                        {
                            // In Inventory mode the Left button sells or upgrades, but not for
                            // premium items.
                            case "Left_Button":
                                switch (m_currentInventoryMode)
                                {
                                    case InventoryMode.Inventory:
                                        if (!m_premium)
                                        {
                                            UpgradeOrSellItem();
                                        }
                                        break;
                                    case InventoryMode.Store:
                                        break;
                                }
                                break;
                            // In Store mode, an unlocked and affordable item opens the buy
                            // confirmation, and an unlocked but unaffordable one opens a coins or
                            // diamonds alert. A locked item does nothing. In Inventory mode, an
                            // equipped item that cannot be unequipped takes the upgrade path,
                            // which matches ControllerUpdate's upgrade-only layout. Anything else
                            // equips or unequips.
                            case "Center_Button":
                                switch (m_currentInventoryMode)
                                {
                                    case InventoryMode.Store:
                                        if (m_unlocked && m_canBuy)
                                        {
                                            LaunchSureBuyPopUp();
                                        }
                                        else if (m_unlocked && !m_canBuy)
                                        {
                                            if (m_premium)
                                            {
                                                StartCoroutine(Popup.Alert(Popup.AlertType.GetDiamonds, LangText.GetText("MSG_NOTENOUGHDIAMOND"), 0));
                                            }
                                            else
                                            {
                                                StartCoroutine(Popup.Alert(Popup.AlertType.GetCoins, LangText.GetText("MSG_NOTENOUGHMONEY"), 0));
                                            }
                                        }
                                        break;
                                    case InventoryMode.Inventory:
                                        if (m_equipped && !m_canUnequip)
                                        {
                                            UpgradeOrSellItem();
                                        }
                                        else
                                        {
                                            EquipItem();
                                        }
                                        break;
                                }
                                break;
                            case "Right_Button":
                                switch (m_currentInventoryMode)
                                {
                                    case InventoryMode.Inventory:
                                        EquipItem();
                                        break;
                                    case InventoryMode.Store:
                                        break;
                                }
                                break;
                            // A press on an item row closes the panel if it is open and otherwise
                            // opens that row's details.
                            case "Item_Button":
                                if (m_currentStep == Step.ShowList)
                                {
                                    HideItemInfo();
                                }
                                else
                                {
                                    ShowItemInfo(button);
                                }
                                break;
                            case "Top_Button":
                                ChangeMode(button);
                                break;

                            // The hair colour button steps the preview to the next colour.
                            case "HairColor_Button":
                                StartCoroutine(SwitchHairColor(button));
                                break;
                        }
                        break;
                    }
                }
            }
            else
            {
                if (button.name == "Center_Button")
                {
                    // The private BuyItem with default arguments charges the price, moves the item
                    // to the owned list and equips it.
                    BuyItem();
                    Settings.ShowShoppingTutorial = false;
                    StartCoroutine(Popup.Tutorial(true));
                }
            }
		}
	}
	
	/// <summary>
	/// Cycles the preview character's hair colour to the next HairColor value, wrapping to the
	/// first. It reapplies the other hair slot's item, then the previewed item, so both show the
	/// new colour. After the blend it updates the button icon. The player's own colour changes only
	/// when the shown item is equipped.
	/// </summary>
	public IEnumerator SwitchHairColor(ButtonMesh button = null){
		Character.HairColor oldHairColor = m_player.currentHairColor;
		Character TBMaticTMchar = TBMaticTM.GetCharPlaceHolder();
		int index = 0;
		// The current colour is found by name. If no name matches, index stays 0 and the next step
		// selects index 1.
		for(int i = 0; i < Enum.GetNames(typeof(Character.HairColor)).Length; i++){
			if(Enum.GetNames(typeof(Character.HairColor))[i] == TBMaticTMchar.currentHairColor.ToString()){
				index = i;
				break;
			}
		}
		// Wraps after the last value. For example, with four colours, index 3 goes back to 0.
		if(index + 1 > Enum.GetNames(typeof(Character.HairColor)).Length - 1){
			index = 0;
		}else{
			index ++;
		}
		
		TBMaticTMchar.currentHairColor = (Character.HairColor)Enum.Parse(typeof(Character.HairColor), Enum.GetNames(typeof(Character.HairColor))[index]);
		
		// isHair is true in every mode except FacialHair.
		bool isHair = m_currentItemMode != ItemMode.FacialHair;
		int ID = 0;
		// Takes the item in the other slot: facial hair when browsing hair, hair when browsing
		// facial hair. An ID of 0 means that slot is empty and nothing is reapplied.
		if(isHair && m_player.CurrentFacialhair != null){
			ID = m_player.CurrentFacialhair.ID;
		}else if(!isHair && m_player.CurrentHair != null){
			ID = m_player.CurrentHair.ID;
		}
		if(ID != 0 &&ItemSelector.ItemExistsInInventory(m_player, ID, -1, 1)){
			Hashtable TBMaticTMcharHair = ItemSelector.GetItemStats(ID, m_player.Level, m_player);						
			// When TBMaticTM.GetHelmetStatus() is false and the current helmet has
			// m_useDefaultHair, the table named by "DefaultID" is applied instead of the item
			// itself.
			if(!isHair && !TBMaticTM.GetHelmetStatus() && m_player.CheckItem(m_player.CurrentHelmet) && m_player.CurrentHelmet.m_useDefaultHair && TBMaticTMcharHair.ContainsKey("DefaultID")){
				TBMaticTMcharHair = ItemSelector.GetItemStats((int)TBMaticTMcharHair["DefaultID"], m_player.Level);
			}
			TBMaticTMchar.SetTexture(false, TBMaticTMcharHair, true);
		}
		
		// The same DefaultID substitution applies to the previewed item when browsing hair.
		Hashtable previewItem = m_itemHolder;
		if(isHair && !TBMaticTM.GetHelmetStatus() && m_player.CheckItem(m_player.CurrentHelmet) && m_player.CurrentHelmet.m_useDefaultHair && m_itemHolder.ContainsKey("DefaultID")){
			previewItem = ItemSelector.GetItemStats((int)m_itemHolder["DefaultID"], m_player.Level);
		}
		TBMaticTMchar.SetTexture(false, previewItem, true);
		
		yield return StartCoroutine(TBMaticTM.BlendTextures(m_player, m_player));
		if(button != null){
			button.SetTextures("Circulo_Hair_" + TBMaticTMchar.currentHairColor.ToString());
		}
		if(m_equipped){
			m_player.currentHairColor = TBMaticTMchar.currentHairColor;
		}
	}

	
	/// <summary>
	/// Deactivating fades out at once. Activating either waits half the fade time through
	/// WaitForFade, or, without a transition, becomes active immediately, fades in and refreshes
	/// the lists and the buttons.
	/// </summary>
	public override void SetActive(bool _value, bool doTransition = true){
		float fadeTime = 0.5f;
		if(!_value){
			m_active = false;
			StartCoroutine(Fade(m_FadingType.OUT, 0, fadeTime, 1f,0f,1f, "_TintColor"));
		}else if(_value){
			if(doTransition){
				StartCoroutine(WaitForFade(fadeTime/2));
			}else{
				m_active = true;
				StartCoroutine(Fade(m_FadingType.IN, 0, fadeTime, 1f,0f,1f, "_TintColor"));
				UpdateLists(transform);
				ControllerUpdate();
			}
		}
	}
	
	/// <summary>
	/// Lays out Left, Center and Right only while the detail panel is shown. In Inventory mode, the
	/// first branch takes an unequipped sellable item or an equipped, unequippable, upgradeable
	/// one. It shows Right (equip or unequip) and Left (sell or upgrade) for standard items, and
	/// only Center for premium ones.
	/// </summary>
	public override void ControllerUpdate(){
		base.ControllerUpdate();
		if(m_currentStep == Step.ShowList){
			switch(m_currentInventoryMode){
			case InventoryMode.Inventory:{
					// && binds tighter than ||, so this reads as (!m_equipped && m_canSell) ||
					// (m_equipped && m_canUnequip && m_upgradeable).
					if(!m_equipped && m_canSell || m_equipped && m_canUnequip && m_upgradeable){
						if(!m_premium){
						Right_Button.SetVisible(true, true, true);
						Right_Button.SetActive(true, "_Disable", true);
						Right_Button.SetTextArray(new string[1]{m_equipped?LangText.GetText("UNEQUIP") : LangText.GetText("EQUIP")});
						Right_Button.SetTextures(m_buttonTextures, AtlasResources.AtlasType.Generic, false);
						
						Left_Button.SetVisible(true, true, true);
						Left_Button.SetActive(true, "_Disable", true);
						Left_Button.SetTextArray(new string[1]{m_equipped?LangText.GetText("UPGRADE") : LangText.GetText("SELL")});
						Left_Button.SetTextures(m_buttonTextures, AtlasResources.AtlasType.Generic, false);
						
						Center_Button.SetVisible(false, true, true);
						Center_Button.SetActive(false, "_Disable", true);
						}else{
							// Visible when the item can be unequipped, or when it is not equipped
							// at all. Equipped items that cannot be unequipped hide the button.
							Center_Button.SetVisible(m_canUnequip?true:m_equipped?false:true, true, true);
							Center_Button.SetActive(m_canUnequip?true:m_equipped?false:true, "_Disable", true);
							Center_Button.SetTextArray(new string[1]{m_equipped?LangText.GetText("UNEQUIP") : LangText.GetText("EQUIP")});
							Center_Button.SetTextures(m_premium?m_premiumTextures:m_buttonTextures, AtlasResources.AtlasType.Generic, false);
							
							Left_Button.SetVisible(false, true, true);
							Left_Button.SetActive(false, "_Disable", true);
							
							Right_Button.SetVisible(false, true, true);
							Right_Button.SetActive(false, "_Disable", true);
						}
					}else if(m_equipped && !m_canUnequip && m_upgradeable && !m_premium){
						//Setting Only Upgrade Button
						Center_Button.SetVisible(true, true, true);
						Center_Button.SetActive(true, "_Disable", true);
						Center_Button.SetTextArray(new string[1]{LangText.GetText("UPGRADE")});
						Center_Button.SetTextures(m_buttonTextures, AtlasResources.AtlasType.Generic, false);
						
						Left_Button.SetVisible(false, true, true);
						Left_Button.SetActive(false, "_Disable", true);
						
						Right_Button.SetVisible(false, true, true);
						Right_Button.SetActive(false, "_Disable", true);
					}else{
						Center_Button.SetVisible(m_canUnequip?true:m_equipped?false:true, true, true);
						Center_Button.SetActive(m_canUnequip?true:m_equipped?false:true, "_Disable", true);
						Center_Button.SetTextArray(new string[1]{m_equipped?LangText.GetText("UNEQUIP") : LangText.GetText("EQUIP")});
						Center_Button.SetTextures(m_premium?m_premiumTextures:m_buttonTextures, AtlasResources.AtlasType.Generic, false);
						
						Left_Button.SetVisible(false, true, true);
						Left_Button.SetActive(false, "_Disable", true);
						
						Right_Button.SetVisible(false, true, true);
						Right_Button.SetActive(false, "_Disable", true);
					}
				}
			break;
			case InventoryMode.Store:{
					// In the store, Buy is shown only for unlocked items. Locked rows show no
					// action button.
					Center_Button.SetVisible(m_unlocked?true:false, true, true);
					Center_Button.SetActive(m_unlocked?true:false, "_Disable", true);
					Center_Button.SetTextArray(new string[1]{LangText.GetText("BUY")});
					Center_Button.SetTextures(m_premium?m_premiumTextures:m_buttonTextures, AtlasResources.AtlasType.Generic, false);
					
					Left_Button.SetVisible(false, true, true);
					Left_Button.SetActive(false, "_Disable", true);
					
					Right_Button.SetVisible(false, true, true);
					Right_Button.SetActive(false, "_Disable", true);
				}
				break;
			}
		}
	}
	#endregion
	#region PRIVATE METHODS

	/// <summary>
	/// With reload, it first waits for ItemSelector to refetch its item lists. It then rebuilds
	/// both base lists from the dictionaries, each with fresh stat tables. Hidden items stay in the
	/// owned list and are dropped only from the store list.
	/// </summary>
	public IEnumerator UpdateStoreList(bool reload = false){
		if(reload){
			yield return StartCoroutine(ItemSelector.GetItemsList(false));
		}
		m_baseItemHashtable.Clear();
		foreach(KeyValuePair<int, int> unlockedItem in ItemSelector.PlayerDict){
			m_baseItemHashtable.Add(ItemSelector.GetItemStats(unlockedItem.Key, unlockedItem.Value, m_player));
		}
		m_baseStoreHashtable.Clear();
		foreach(KeyValuePair<int, int> storeItem in ItemSelector.StoreInventory){
			Hashtable item = ItemSelector.GetItemStats(storeItem.Key, storeItem.Value, m_player);
			if(!(bool)item["Hidden"]){
				m_baseStoreHashtable.Add(item);
			}
		}
    }

    /// <summary>
    /// Rebuilds and shows the filtered list for the current category and mode. UpdateStoreList has
    /// no yield when reload is false, so StartCoroutine runs it to the end before the filtering
    /// below. With reload true, it pauses at the fetch, and this call filters the lists as they
    /// were before.
    /// </summary>
    public void SetItemList(bool reload = false){
		if(EmptyScroll.gameObject.active == true){
			EmptyScroll.gameObject.active = false;
		}
		StartCoroutine(UpdateStoreList(reload));
		List<Hashtable> baseList = (m_currentInventoryMode == InventoryMode.Store)? m_baseStoreHashtable : m_baseItemHashtable;
		List<Hashtable> auxTable = new List<Hashtable>(baseList.Count);
		foreach(Hashtable item in baseList){
			// A row matches when its Type or SubType equals the mode name. FullSuit items are also
			// listed under Body. Hidden rows are skipped in both modes.
			if((string)item["Type"] == m_currentItemMode.ToString()
			   || (string)item["SubType"] == m_currentItemMode.ToString()
			   || ((string)item["SubType"] == "FullSuit" && m_currentItemMode == ItemMode.Body)
			   ){
				if(!(bool)item["Hidden"]){
					auxTable.Add(item);
				}
			}
		}
	
		m_itemHashtable.Clear();
		// Store order is unlocked premium, then unlocked standard, then locked premium, then
		// locked standard. OrderBy is stable, so each group runs by ascending UnlockableLevel with
		// ties kept in their earlier order.
		if(m_currentInventoryMode == InventoryMode.Store){
			List<Hashtable> auxHashList = new List<Hashtable>(auxTable.FindAll ((item) => (bool)item["Premium"] && (int)item["UnlockableLevel"] <= m_player.Level)
			                           .OrderBy(item => (int)item ["UnlockableLevel"]));
			m_itemHashtable.AddRange(auxHashList);
			auxHashList.Clear();
			
			auxHashList = new List<Hashtable>(auxTable.FindAll ((item) => !(bool)item["Premium"] && (int)item["UnlockableLevel"] <= m_player.Level)
			                           .OrderBy(item => (int)item ["UnlockableLevel"]));
			m_itemHashtable.AddRange(auxHashList);
			auxHashList.Clear();
			
			auxHashList = new List<Hashtable>(auxTable.FindAll ((item) => (bool)item["Premium"] && (int)item["UnlockableLevel"] > m_player.Level)
			                           .OrderBy(item => (int)item ["UnlockableLevel"]));
			m_itemHashtable.AddRange(auxHashList);
			auxHashList.Clear();
			
			auxHashList = new List<Hashtable>(auxTable.FindAll ((item) => !(bool)item["Premium"] && (int)item["UnlockableLevel"] > m_player.Level)
			                           .OrderBy(item => (int)item ["UnlockableLevel"]));
			m_itemHashtable.AddRange(auxHashList);
			auxHashList.Clear();

		}else{
			List<Hashtable> auxHashList = new List<Hashtable>(auxTable.FindAll ((item) => (bool)item["Premium"])
			                           .OrderBy(item => (int)item ["UnlockableLevel"]));
			m_itemHashtable.AddRange(auxHashList);
			auxHashList.Clear();
			
			auxHashList = new List<Hashtable>(auxTable.FindAll ((item) => !(bool)item["Premium"])
			                           .OrderBy(item => (int)item ["UnlockableLevel"]));
			m_itemHashtable.AddRange(auxHashList);
			auxHashList.Clear();
		}

		if(m_itemHashtable.Count == 0){
			EmptyScroll.gameObject.active = true;
		}
		// GetItemButtonTable writes its display keys into the same Hashtable objects that the base
		// lists hold, and assigns ButtonID as the final position.
		for(int i = 0; i < m_itemHashtable.Count; i ++){
			m_itemHashtable[i] = GetItemButtonTable(m_itemHashtable[i], i);
		}
		Item_Scroll.SetUp(m_itemHashtable);
		HideItemInfo();
		UpdateLists(transform);
	}
	/// <summary>
	/// Builds one icon button per ItemMode value, named after the value, in the Icons atlas, with
	/// no text. ButtonID is its enum position.
	/// </summary>
	internal void SetModeList(){
		string[] modeList = Enum.GetNames(typeof(ItemMode));
		m_itemModeHashtable.Clear();
		for(int i = 0; i < modeList.Length; i++){
			string texture = modeList[i].ToString();
			string[] strings = new string[0];
			Hashtable modeButtonTable = new Hashtable();
			modeButtonTable.Add("TextureName", texture);
			modeButtonTable.Add("AtlasType", AtlasResources.AtlasType.Icons);
			modeButtonTable.Add("Strings", strings);
			modeButtonTable.Add("ButtonID", i);
			m_itemModeHashtable.Add(modeButtonTable);
		}
		
		Top_Scroll.SetUp(m_itemModeHashtable);
		
		UpdateLists(transform);
	}
	
	/// <summary>
	/// With no button, it selects mode 0 (Weapon) and always reloads. With a button, it reloads
	/// only when the category actually changes, and snaps the row to the pressed button first.
	/// </summary>
	public void ChangeMode(ButtonMesh button = null){
		string[] modeList = Enum.GetNames(typeof(ItemMode));
		int buttonID = button?button.m_ID:0;
		ItemMode aux = (ItemMode)Enum.Parse(typeof(ItemMode), modeList[buttonID]);
		
		if(m_currentItemMode != aux || button == null){
			//We moved to this Inventory Mode
			m_currentItemMode = aux;
			//Scrolling if pressed
			if(button != null){
				Top_Scroll.SnapList(button);
			}
			//At the end We ask for the new list
			SetItemList();
		}
	}
	
	/// <summary>
	/// Opens the detail panel for a row. StopAllCoroutines cancels any running slide or preview
	/// coroutine before the new slides start. buttonInList.m_ID indexes m_itemHashtable, which
	/// works only while the list still matches what Item_Scroll was given.
	/// </summary>
	public void ShowItemInfo(ButtonMesh buttonInList){
        if (!Settings.ShowPremiumShoppingTutorial)
        {
            HCHeader.SetHelmetActive(false);
            HCHeader.SetWearActive(false);
        }
		Item_Scroll.SetActive(false);
		int itemID = buttonInList.m_ID;
		m_currentStep = Step.ShowList;
		StopAllCoroutines();
		StartCoroutine(TransformToPosition(ItemInfoPrefab.transform, inPos.position, 1f));
		StartCoroutine(TransformToPosition(Item_Scroll.transform, outPos.position, 1f));
		
		//Updating Item Information
		
		m_itemHolder = m_itemHashtable[itemID];
		
		ItemInfo.SetTextures((string)m_itemHolder["TextureName"], (AtlasResources.AtlasType)((int)m_itemHolder["AtlasType"]), false);
		ItemInfo.transform.FindChild("Arrow").GetComponent<ButtonMesh>().SetTextures((string)m_itemHolder["ArrowTextureName"], (AtlasResources.AtlasType)((int)m_itemHolder["AtlasType"]));
		ItemInfo.SetTextArray((string[])m_itemHolder["Strings"]);
		ItemInfo.m_ID = (int)m_itemHolder["ButtonID"];
		
		m_premium = (bool)m_itemHolder["Premium"];
		
		//Are we showing a new item?
		int ID = (int) m_itemHolder["ID"];
		// Premium items use the player's level as their item level, so the upgrade test below
		// never passes for them. Locked store items switch to their UnlockableLevel further down.
		int itemLevel = m_premium?m_player.Level:(int)m_itemHolder["Level"];
		// Opening a new item clears its badge in the table, on the scroll's copy and on the
		// pressed button, and forgets its ID.
		if(m_itemsNewsList.Count > 0){
			if(m_itemsNewsList.Contains(ID)){
				m_itemHashtable[itemID]["SecondChildTextureName"] = "Void";
				Item_Scroll.m_buttonListArray = m_itemHashtable;
				buttonInList.transform.FindChild("Icon2").GetComponent<ButtonMesh>().SetTextures("Void");
				m_itemsNewsList.Remove(ID);
			}
		}

		if(m_itemHolder.Contains("ChildTextureName")){
			ItemInfo.transform.FindChild("Icon").GetComponent<ButtonMesh>().SetTextures((string)m_itemHolder["ChildTextureName"], (AtlasResources.AtlasType)((int)m_itemHolder["ChildAtlasType"]), false);
		}
		//Refreshing the bools for the above buttons
		m_equipped = false;
		m_upgradeable = false;
		m_canUnequip = false;
		m_canBuy = false;
		m_canUpgrade = false;
		m_unlocked = false;
		m_canSell = false;
		// In Inventory mode everything counts as unlocked, whatever its UnlockableLevel.
		if((int)m_itemHolder["UnlockableLevel"] <= m_player.Level || m_currentInventoryMode == InventoryMode.Inventory){
			m_unlocked = true;
		}else{
			itemLevel = (int)m_itemHolder["UnlockableLevel"];
		}
		
		int[] itemSearcher = null;
		// Inventory rows are [ID, Level, equipped flag]. The item counts as equipped when any row
		// for its ID has the flag set to 1.
		itemSearcher = m_player.Inventory.Find(item => item[0] == ID && item[2] == 1);

		if(itemSearcher != null){
			m_equipped = true;
			// Weapons, Face and Skin items, and tables without a SubType, stay equipped and cannot
			// be removed.
			if((string)m_itemHolder["Type"] != "Weapon" && m_itemHolder.ContainsKey("SubType") && (string)m_itemHolder["SubType"] != "Face" && (string)m_itemHolder["SubType"] != "Skin"){
				m_canUnequip = true;
			}
		}else if((string)m_itemHolder["Type"] == "Weapon" 
			|| (string)m_itemHolder["Type"] == "Armour"
			|| (string)m_itemHolder["Type"] == "Secondary"
			|| (string)m_itemHolder["Type"] == "Support"){
			m_canSell = true;
		}
		
		// Only Weapon and Armour items below the player's level are upgradeable. The upgrade is
		// affordable when coins cover the difference between the value at the player's level and
		// the held value.
		if((string)m_itemHolder["Type"] == "Weapon" || (string)m_itemHolder["Type"] == "Armour"){
			if(itemLevel < m_player.Level){
				m_upgradeable = true;
				int itemPrice = (int)ItemSelector.GetItemStats(ID, m_player.Level, m_player)["Value"] - (int)m_itemHolder["Value"];
				if(m_player.Money >= itemPrice){
					m_canUpgrade = true;
				}
			}
		}

		// Standard items are checked against coins and premium items against Settings.s_diamonds.
		// Both need the item unlocked.
		if((m_player.Money >= (int)m_itemHolder["Value"] && m_unlocked && !m_premium) || (Settings.s_diamonds >= (int)m_itemHolder["Value"] && m_unlocked && m_premium)){
			m_canBuy = true;
		}
		
		ControllerUpdate();
		Texture2D defaultTexture = Resources.Load("ProjectAssets/Textures/Characters/void") as Texture2D;
		string tempString = string.Empty;
		string[] defaultStrings = new string[1]{string.Empty};
		string stat = string.Empty;
		int equippedStat = 0;
		// Clears every stat slot and hides the hair colour button first, so slots the item type
		// does not use stay blank.
		foreach(ButtonMesh stats in statButtons){
			stats.SetTextArray(defaultStrings);
			stats.SetTextures("Void");
			stats.m_textMeshArray[0].transform.renderer.material.SetColor("_TintColor", Color.white);
			if(stats.transform.FindChild("Button_Background")){
				stats.transform.FindChild("Button_Background").GetComponent<AtlasLabel>().SetTexture("Void");
			}
		}
		HairColor_Button.SetActive(false, "_Disable", true);
		HairColor_Button.SetVisible(false, true, true);
		switch((string)m_itemHolder["Type"]){
		case "Weapon":
			tempString = stat + "FirePower" + (m_premium?"_Premium":"") + ((!m_unlocked)?"_Disable":"") + "_OFF";
			// Each stat shows the item's value minus the same stat of what is equipped in that
			// slot. The subtraction is 0 when this item is itself equipped, or when nothing is
			// equipped, so the raw value shows. For example, Power 40 against an equipped 35 shows
			// "5".
			equippedStat = m_equipped?0:!m_player.CheckItem(m_player.CurrentWeapon)?0:m_player.CurrentWeapon.Power;
			defaultStrings[0] = ((int)m_itemHolder["Power"] - equippedStat).ToString();
			statButtons[0].SetTextures(tempString);
			statButtons[0].SetTextArray(defaultStrings);
			statButtons[0].transform.FindChild("Button_Background").GetComponent<AtlasLabel>().SetTexture("Circulos_Unidos" + (m_premium?"_Premium":!m_unlocked?"_Gris": "_Azul"));

			tempString = stat + "Accuracy" + (m_premium?"_Premium":"") + ((!m_unlocked)?"_Disable":"") + "_OFF";
			equippedStat = m_equipped?0:!m_player.CheckItem(m_player.CurrentWeapon)?0:m_player.CurrentWeapon.Accuracy;
			defaultStrings[0] = ((int)m_itemHolder["Accuracy"] - equippedStat).ToString();
			statButtons[1].SetTextures(tempString);
			statButtons[1].SetTextArray(defaultStrings);
			statButtons[1].transform.FindChild("Button_Background").GetComponent<AtlasLabel>().SetTexture("Circulos_Unidos" + (m_premium?"_Premium":!m_unlocked?"_Gris": "_Azul"));

			tempString = stat + "ReloadSpeed" + (m_premium?"_Premium":"") + ((!m_unlocked)?"_Disable":"") + "_OFF";
			equippedStat = m_equipped?0:!m_player.CheckItem(m_player.CurrentWeapon)?0:m_player.CurrentWeapon.ReloadSpeed;
			defaultStrings[0] = ((int)m_itemHolder["ReloadSpeed"] - equippedStat).ToString();
			statButtons[2].SetTextures(tempString);
			statButtons[2].SetTextArray(defaultStrings);
			statButtons[2].transform.FindChild("Button_Background").GetComponent<AtlasLabel>().SetTexture("Circulos_Unidos" + (m_premium?"_Premium":!m_unlocked?"_Gris": "_Azul"));
			
			tempString = stat + "FireRate" + (m_premium?"_Premium":"") + ((!m_unlocked)?"_Disable":"") + "_OFF";
			equippedStat = m_equipped?0:!m_player.CheckItem(m_player.CurrentWeapon)?0:m_player.CurrentWeapon.FireRate;
			defaultStrings[0] = ((int)m_itemHolder["FireRate"] - equippedStat).ToString();
			statButtons[3].SetTextures(tempString);
			statButtons[3].SetTextArray(defaultStrings);
			statButtons[3].transform.FindChild("Button_Background").GetComponent<AtlasLabel>().SetTexture("Circulos_Unidos" + (m_premium?"_Premium":!m_unlocked?"_Gris": "_Azul"));
			
			tempString = stat + "Aim" + (m_premium?"_Premium":"") + ((!m_unlocked)?"_Disable":"") + "_OFF";
			equippedStat = m_equipped?0:!m_player.CheckItem(m_player.CurrentWeapon)?0:m_player.CurrentWeapon.Range;
			defaultStrings[0] = ((int)m_itemHolder["Range"] - equippedStat).ToString();
			statButtons[4].SetTextures(tempString);
			statButtons[4].SetTextArray(defaultStrings);
			statButtons[4].transform.FindChild("Button_Background").GetComponent<AtlasLabel>().SetTexture("Circulos_Unidos" + (m_premium?"_Premium":!m_unlocked?"_Gris": "_Azul"));
			
			tempString = stat + "AnmoCapacity" + (m_premium?"_Premium":"") + ((!m_unlocked)?"_Disable":"") + "_OFF";
			equippedStat = m_equipped?0:!m_player.CheckItem(m_player.CurrentWeapon)?0:m_player.CurrentWeapon.AmmoCapacity;
			defaultStrings[0] = ((int)m_itemHolder["AmmoCapacity"] - equippedStat).ToString();
			statButtons[5].SetTextures(tempString);
			statButtons[5].SetTextArray(defaultStrings);
			statButtons[5].transform.FindChild("Button_Background").GetComponent<AtlasLabel>().SetTexture("Circulos_Unidos" + (m_premium?"_Premium":!m_unlocked?"_Gris": "_Azul"));
			break;			
		case "Armour":
			// The comparison slot follows SubType, with Body as the default. FullArmour is
			// compared with the body slot.
			Armour equippedItem = m_player.CurrentBodyArmour;
			switch((string)m_itemHolder["SubType"]){
			case "Head":
				equippedItem = m_player.CurrentHelmet;
				break;
			case "Body":
				equippedItem = m_player.CurrentBodyArmour;
				break;
			case "Legs":
				equippedItem = m_player.CurrentLegsArmour;
				break;
			case "FullArmour":
				equippedItem = m_player.CurrentBodyArmour;
				break;
			}
			tempString = stat + "Defense" + (m_premium?"_Premium":"") + ((!m_unlocked)?"_Disable":"") + "_OFF";
			equippedStat = m_equipped?0:!m_player.CheckItem(equippedItem)?0:equippedItem.Defense;
			defaultStrings[0] = ((int)m_itemHolder["Defense"] - equippedStat).ToString();
			statButtons[0].SetTextures(tempString);
			statButtons[0].SetTextArray(defaultStrings);
			statButtons[0].transform.FindChild("Button_Background").GetComponent<AtlasLabel>().SetTexture("Circulos_Unidos" + (m_premium?"_Premium":!m_unlocked?"_Gris": "_Azul"));
			
			tempString = stat + "Durability" + (m_premium?"_Premium":"") + ((!m_unlocked)?"_Disable":"") + "_OFF";
			equippedStat = m_equipped?0:!m_player.CheckItem(equippedItem)?0:equippedItem.Durability;
			defaultStrings[0] = ((int)m_itemHolder["Durability"] - equippedStat).ToString();
			statButtons[1].SetTextures(tempString);
			statButtons[1].SetTextArray(defaultStrings);
			statButtons[1].transform.FindChild("Button_Background").GetComponent<AtlasLabel>().SetTexture("Circulos_Unidos" + (m_premium?"_Premium":!m_unlocked?"_Gris": "_Azul"));
			
			tempString = stat + "Aim" + (m_premium?"_Premium":"") + ((!m_unlocked)?"_Disable":"") + "_OFF";
			equippedStat = m_equipped?0:!m_player.CheckItem(equippedItem)?0:equippedItem.Mod_Dexterity;
			defaultStrings[0] = ((int)m_itemHolder["Mod_Dexterity"] - equippedStat).ToString();
			statButtons[2].SetTextures(tempString);
			statButtons[2].SetTextArray(defaultStrings);
			statButtons[2].transform.FindChild("Button_Background").GetComponent<AtlasLabel>().SetTexture("Circulos_Unidos" + (m_premium?"_Premium":!m_unlocked?"_Gris": "_Azul"));
			
			tempString = stat + "Constitution" + (m_premium?"_Premium":"") + ((!m_unlocked)?"_Disable":"") + "_OFF";
			equippedStat = m_equipped?0:!m_player.CheckItem(equippedItem)?0:equippedItem.Mod_Constitution;
			defaultStrings[0] = ((int)m_itemHolder["Mod_Constitution"] - equippedStat).ToString();
			statButtons[3].SetTextures(tempString);
			statButtons[3].SetTextArray(defaultStrings);
			statButtons[3].transform.FindChild("Button_Background").GetComponent<AtlasLabel>().SetTexture("Circulos_Unidos" + (m_premium?"_Premium":!m_unlocked?"_Gris": "_Azul"));
			
			tempString = stat + "ReloadSpeed" + (m_premium?"_Premium":"") + ((!m_unlocked)?"_Disable":"") + "_OFF";
			equippedStat = m_equipped?0:!m_player.CheckItem(equippedItem)?0:equippedItem.Mod_Reload;
			defaultStrings[0] = ((int)m_itemHolder["Mod_Reload"] - equippedStat).ToString();
			statButtons[4].SetTextures(tempString);
			statButtons[4].SetTextArray(defaultStrings);
			statButtons[4].transform.FindChild("Button_Background").GetComponent<AtlasLabel>().SetTexture("Circulos_Unidos" + (m_premium?"_Premium":!m_unlocked?"_Gris": "_Azul"));
			
			tempString = stat + "Speed" + (m_premium?"_Premium":"") + ((!m_unlocked)?"_Disable":"") + "_OFF";
			equippedStat = m_equipped?0:!m_player.CheckItem(equippedItem)?0:equippedItem.Mod_Speed;
			defaultStrings[0] = ((int)m_itemHolder["Mod_Speed"] - equippedStat).ToString();
			statButtons[5].SetTextures(tempString);
			statButtons[5].SetTextArray(defaultStrings);
			statButtons[5].transform.FindChild("Button_Background").GetComponent<AtlasLabel>().SetTexture("Circulos_Unidos" + (m_premium?"_Premium":!m_unlocked?"_Gris": "_Azul"));
			break;
		case "Secondary":
			tempString = stat + "FirePower" + (m_premium?"_Premium":"") + ((!m_unlocked)?"_Disable":"") + "_OFF";
			// equippedStat is still 0 here, so Secondary items show their raw Power in slot 8.
			defaultStrings[0] = ((int)m_itemHolder["Power"] - equippedStat).ToString();
			statButtons[8].SetTextures(tempString);
			statButtons[8].SetTextArray(defaultStrings);
			statButtons[8].transform.FindChild("Button_Background").GetComponent<AtlasLabel>().SetTexture("Circulos_Unidos" + (m_premium?"_Premium":!m_unlocked?"_Gris": "_Azul"));
			break;
		case "Support":
			// Support items show "Points" in slot 8. The icon depends on SubType, and an unlisted
			// SubType leaves the texture name empty.
			switch((string)m_itemHolder["SubType"]){
			case "Speed":
				tempString = stat + "Speed" + (m_premium?"_Premium":"") + ((!m_unlocked)?"_Disable":"") + "_OFF";

                defaultStrings[0] = ((int)m_itemHolder["Points"] - equippedStat).ToString();
				break;
			case "Health":
				tempString = stat + "Health" + (m_premium?"_Premium":"") + ((!m_unlocked)?"_Disable":"") + "_OFF";
				
                defaultStrings[0] = ((int)m_itemHolder["Points"] - equippedStat).ToString();
				break;
			case "Accuracy":
				tempString = stat + "Accuracy" + (m_premium?"_Premium":"") + ((!m_unlocked)?"_Disable":"") + "_OFF";
				
                defaultStrings[0] = ((int)m_itemHolder["Points"] - equippedStat).ToString();
				break;
			}
			statButtons[8].SetTextures(tempString);
			statButtons[8].SetTextArray(defaultStrings);
			statButtons[8].transform.FindChild("Button_Background").GetComponent<AtlasLabel>().SetTexture("Circulos_Unidos" + (m_premium?"_Premium":!m_unlocked?"_Gris": "_Azul"));
			break;
		case "Accessory":
			// Hair and facial hair show an icon in slot 8 and enable the colour button with the
			// preview's current colour. Other accessories show the LA_NO_INFO text in slot 9, with
			// each "_SPLIT" turned into a line break.
			if((string)m_itemHolder["SubType"] == "Hair" || (string)m_itemHolder["SubType"] == "FacialHair"){
				tempString = stat + "Hairs" + (m_premium?"_Premium":"") + ((!m_unlocked)?"_Disable":"") + "_OFF";
				statButtons[8].SetTextures(tempString);
				statButtons[8].transform.FindChild("Button_Background").GetComponent<AtlasLabel>().SetTexture("Circulos_Unidos" + (m_premium?"_Premium":!m_unlocked?"_Gris": "_Azul"));
				
				HairColor_Button.SetActive(true, "_Disable", true);
				HairColor_Button.SetVisible(true, true, true);
				HairColor_Button.SetTextures("Circulo_Hair_" + TBMaticTM.GetCharPlaceHolder().currentHairColor.ToString());
			}else{
				defaultStrings[0] = LangText.GetText("LA_NO_INFO").Replace("_SPLIT", "\n");
				statButtons[9].SetTextArray(defaultStrings);
			}
			break;
		}
		// For items not yet equipped, the six comparison slots are coloured. A negative value
		// turns red, a positive one gets a "+" and turns green (5 becomes "+5"), zero becomes "=",
		// and empty slots are left alone.
		if(!m_equipped){
			for(int i = 0; i < 6; i ++){
				if(i != 9){
					string colored = statButtons[i].GetTextArray()[0];
					if (colored != string.Empty){
						if(int.Parse(colored) < 0){
							statButtons[i].m_textMeshArray[0].transform.renderer.material.SetColor("_TintColor", Color.red);
						}else if(int.Parse(colored) > 0){
							statButtons[i].m_textMeshArray[0].text = "+" + colored;
							statButtons[i].m_textMeshArray[0].transform.renderer.material.SetColor("_TintColor", Color.green);
						}else{
							statButtons[i].m_textMeshArray[0].text = "=";
						}
					}
					
				}
			}
		}
		//Set Player TBMatic
		StartCoroutine(SetPreviewRender());
	}
	
	/// <summary>
	/// Waits one frame, then puts the item on the preview character, passing whether a FullSuit
	/// body is equipped. When trying on a head item with "UseDefaultHair", the current hair is
	/// first swapped for its m_defaultID variant.
	/// </summary>
	public IEnumerator SetPreviewRender(){
		yield return null;
		bool fullsuitEquipped = (m_player.CheckItem(m_player.CurrentBodyArmour) && m_player.CurrentBodyArmour.Type == Armour.ArmourType.FullSuit) ? true:false;
		Hashtable previewItem = m_itemHolder;
		//if isHair, character doesnt wear helmet and there is a helmet with hair
		if(m_currentItemMode == ItemMode.Hair && !TBMaticTM.GetHelmetStatus() && m_player.CheckItem(m_player.CurrentHelmet) && m_player.CurrentHelmet.m_useDefaultHair && m_itemHolder.ContainsKey("DefaultID")){
			//Then Convert the picked hair to the default.
			previewItem = ItemSelector.GetItemStats((int)m_itemHolder["DefaultID"], m_player.Level);
		}
		//If i only want to try a head hide my hair
		if(m_currentItemMode == ItemMode.Head && m_player.CheckItem(m_player.CurrentHair) && (bool)m_itemHolder["UseDefaultHair"]){
			TBMaticTM.GetCharPlaceHolder().SetTexture(false, ItemSelector.GetItemStats(m_player.CurrentHair.m_defaultID, m_player.Level), true, fullsuitEquipped);
		}
		TBMaticTM.GetCharPlaceHolder().SetTexture(false, previewItem, true, fullsuitEquipped);
		StartCoroutine(TBMaticTM.BlendTextures(m_player, m_player));
		AudioManager.SetAudioPlay(null, Resources.Load("Audio/SFX/Menu FX/Buttons/ChangePanel") as AudioClip, 0.5f, false, 1f, false, true);
	}
	/// <summary>
	/// Closes the detail panel. It restores the header toggles outside the tutorial, reverses the
	/// slides and resets the preview blend. Input and the scroll come back only once the scroll
	/// reaches inPos.
	/// </summary>
	private void HideItemInfo(){
        if (!Settings.ShowPremiumShoppingTutorial)
        {
            HCHeader.SetHelmetActive(true);
            HCHeader.SetWearActive(true);
        }
		m_currentStep = Step.HideList;
		StopAllCoroutines();
		StartCoroutine(TransformToPosition(ItemInfoPrefab.transform, outPos.position, 1f));
		StartCoroutine(TransformToPosition(Item_Scroll.transform, inPos.position, 1f));
		StartCoroutine(TBMaticTM.BlendTextures(m_player, m_player, true));
		AudioManager.SetAudioPlay(null, Resources.Load("Audio/SFX/Menu FX/Buttons/ChangePanel") as AudioClip, 0.5f, false, 1f, false, true);
		StartCoroutine(WaitForEndOfMovement(inPos.position, Item_Scroll.transform));
	}
	
	//This Method will create the array we need for the Item List
	//0 = ID				1 = Level
	//2[].. = TEXTURE		3[].. = AtlasType
	//4[].. = TEXT[]
	//Item Holder will be a hashtable like this
	//Hashtable : ID, Level, TextureName1, AtlasType1, [0].., [0][1].., TextureName2, AtlasType2, [0], [1], ..
	//So we can Add many textures and text
	private Hashtable GetItemButtonTable(Hashtable hashtable, int buttonID){
		Texture2D[] buttonArray = new Texture2D[2];
		int id =(int)hashtable["ID"];
		bool equipped = m_player.GetEquipedItems().ContainsKey(id);
		bool unlocked = ((int)hashtable["UnlockableLevel"]) <= m_player.Level || m_currentInventoryMode == InventoryMode.Inventory?true:false;
		bool premium = (bool) hashtable["Premium"];
		bool shouldShowStats = true;
		//For Disable Purpose
		string disablePremium = "Box_Item" + (unlocked?(premium? "_Premium":"") : (premium?"_Premium_Disable":"_Disable"));
		string disableArrowPremium = "Arrow" + (unlocked?(premium? "_Premium":"") : (premium?"_Premium_Disable":"_Disable"));
		switch((string)hashtable["Type"]){
		case "Accessory":
		case "Support":
		case "Secondary":
			shouldShowStats = false;
			break;
		}
		float offerPercent = 0f;
		
		if(ItemSelector.OfferItems.ContainsKey(id)) {
			offerPercent = ItemSelector.OfferItems[id];	//This Int is the database %, so we need to substract to 1 to get the correct %
		}
		int price = (int)hashtable["Value"];
		int level = hashtable.ContainsKey("Level")? (int)hashtable["Level"]:0;
		string name = LangText.GetText("ITEM_NAME_" + id.ToString());
		// Names of equipped items longer than 15 characters are cut to 12 plus "...", which leaves
		// room for the equipped label.
		string nameToShow = ((name.Length > 15 && equipped)?name.Substring(0, 12) + "..." : name) + (equipped? LangText.GetText("LA_EQUIPPED"): string.Empty);
		// Level text is left out for locked items and for Accessory, Support and Secondary items.
		string levelText = unlocked?(shouldShowStats?LangText.GetText("LA_LVL") + ": " + level.ToString() : string.Empty):string.Empty;
		string priceText = unlocked?(price.ToString() + (premium?" [  ":"  {  ") + ((offerPercent != 0)? " (-"+ ((1f - offerPercent) * 100f) + LangText.GetText("SHOP_OFFER") + ")" : string.Empty)): string.Empty;
		string levelToUnlock = unlocked? string.Empty : LangText.GetText("LA_LVL_TO_UNLOCK") + (int)hashtable["UnlockableLevel"];
		string[] stringArray = new string[4]{nameToShow, levelText, priceText, levelToUnlock};
		if(!hashtable.ContainsKey("TextureName")){
			hashtable.Add("TextureName", disablePremium);
		}else{
			hashtable["TextureName"] = disablePremium;
		}
		
		if(!hashtable.ContainsKey("ArrowTextureName")){
			hashtable.Add("ArrowTextureName", disableArrowPremium);
		}else{
			hashtable["ArrowTextureName"] = disableArrowPremium;
		}
		
		if(!hashtable.ContainsKey("AtlasType")){
			hashtable.Add("AtlasType", AtlasResources.AtlasType.Generic);
		}else{
			hashtable["AtlasType"] = AtlasResources.AtlasType.Generic;
		}
		if(!hashtable.ContainsKey("Strings")){
			hashtable.Add("Strings", stringArray);
		}else{
			hashtable["Strings"] = stringArray;
		}
		if(!hashtable.ContainsKey("ButtonID")){
			hashtable.Add("ButtonID", buttonID);
		}else{
			hashtable["ButtonID"] = buttonID;
		}
		if(!hashtable.ContainsKey("ChildTextureName")){
			hashtable.Add("ChildTextureName", GetIcon(hashtable, equipped));
		}else{
			hashtable["ChildTextureName"] = GetIcon(hashtable, equipped);
		}
		if(!hashtable.ContainsKey("ChildAtlasType")){
			hashtable.Add("ChildAtlasType", AtlasResources.AtlasType.Icons);
		}else{
			hashtable["ChildAtlasType"] = AtlasResources.AtlasType.Icons;
		}

		if(!hashtable.ContainsKey("SecondChildTextureName")){
			string TBMaticTMstring = "Void";
			if(GetItemsNews().Contains((int) hashtable ["ID"])){
				TBMaticTMstring = "New";
			}
			hashtable.Add("SecondChildTextureName", TBMaticTMstring);
		}else{
			string TBMaticTMstring = "Void";
			if(GetItemsNews().Contains((int) hashtable ["ID"])){
				TBMaticTMstring = "New";
			}
			hashtable["SecondChildTextureName"] = TBMaticTMstring;
		}

		if(!hashtable.ContainsKey("SecondChildAtlasType")){
			hashtable.Add("SecondChildAtlasType", AtlasResources.AtlasType.Battle);
		}
		return hashtable;
	}
	/// <summary>
	/// Icon names are the mode name plus a suffix. Armour uses its Class, or "FullSuit" for full
	/// suits. Weapons use their SubType. Secondary uses Class, or "Axe" for SubType "Linear".
	/// Support uses SubType and Size. Cosmetic modes get no suffix. Equipped items always get the
	/// enabled form, whatever their lock state.
	/// </summary>
	private string GetIcon(Hashtable item, bool equipped = false){
		string baseString = m_currentItemMode.ToString();
		switch(m_currentItemMode){			
		case ItemMode.Head:
		case ItemMode.Body:
		case ItemMode.Legs:
			baseString += "_" + ((string)item["SubType"] == "FullSuit"?
			            (string)item["SubType"] : (string)item["Class"]);
			break;
		case ItemMode.Weapon:
			baseString += "_" + (string)item["SubType"];
			break;
		case ItemMode.Secondary:
			
			baseString += "_" + ((string)item["SubType"] == "Linear"?
			            "Axe" : (string)item["Class"]);
			break;
		case ItemMode.Support:
			baseString += "_" + (string)item["SubType"] +
				"_" + (string)item["Size"];
			break;
		case ItemMode.Hair:
		case ItemMode.Face:
		case ItemMode.FacialHair:
		case ItemMode.Skin:
		case ItemMode.Tatoo:
			break;			
		}
		bool unlocked = ((int)item["UnlockableLevel"]) <= m_player.Level || m_currentInventoryMode == InventoryMode.Inventory?true:false;
		bool premium = (bool) item["Premium"];
		
		string disableString = baseString + (unlocked?(premium?"_Premium":""):(premium?"_Premium_Disable":"_Disable"));
		string enableString = baseString + (premium? "_Premium":"");
		return equipped? enableString:disableString;
	}
	
	/// <summary>
	/// Shows the buy confirmation, with the name, value and the same currency marker used in the
	/// price text.
	/// </summary>
	private void LaunchSureBuyPopUp(){
		string itemID = ((int)m_itemHolder["ID"]).ToString();
		string itemName = LangText.GetText("ITEM_NAME_" + itemID);
		string quantity = ((int)m_itemHolder["Value"]).ToString();
		string currency = m_premium?"[ ":" { ";
		
		StartCoroutine(Popup.Alert(Popup.AlertType.SureBuy, LangText.GetText("MSG_SURE_BUY").Replace("_ITEMNAME_", itemName).Replace("_VALUE_", quantity).Replace("_CURRENCY_", currency), 1, LangText.GetText("BUY"), string.Empty, string.Empty, false));
	}
	// OnlyEquip = True - It Doesnt charge the player
	private void BuyItem(bool onlyEquip = false, bool isGift = false){
		int ID = (int)m_itemHolder["ID"];
		int Level = (int)m_itemHolder["Level"];
		int IDtoRemove = 0;
		int equippedLevel = 0;
		switch((string)m_itemHolder["Type"]){
		case "Armour":
			switch((string)m_itemHolder["SubType"]){
			case "Body":
				IDtoRemove = m_player.CheckItem(m_player.CurrentBodyArmour)?m_player.CurrentBodyArmour.ID:0;
				equippedLevel = m_player.CheckItem(m_player.CurrentBodyArmour)?m_player.CurrentBodyArmour.Level:0;
				// A full suit fills both the body and legs slots. Equipping body armour alone
				// demotes the suit to an unequipped row through the legs reference and empties the
				// legs slot.
				if(m_player.CheckItem(m_player.CurrentLegsArmour) && m_player.CurrentLegsArmour.Type == Armour.ArmourType.FullSuit){
					//Remove Full suit From inventory
					m_player.Inventory.RemoveAll(item => item[0] == m_player.CurrentLegsArmour.ID);
					
					//Add to inventory the old full armour as an Armour
					m_player.Inventory.Add(new int[3]{m_player.CurrentLegsArmour.ID, m_player.CurrentLegsArmour.Level, 0});
					
					m_player.CurrentLegsArmour = null;
				}
				m_player.CurrentBodyArmour = (Armour)ItemSelector.GetItem(ID, Level, m_player.CurrentBodyArmour, m_player);
				break;
			case "Legs":
				IDtoRemove = m_player.CheckItem(m_player.CurrentLegsArmour)?m_player.CurrentLegsArmour.ID:0;
				equippedLevel = m_player.CheckItem(m_player.CurrentLegsArmour)?m_player.CurrentLegsArmour.Level:0;
				// The same rule applies the other way round: equipping legs demotes a full suit
				// held in the body slot.
				if(m_player.CheckItem(m_player.CurrentBodyArmour) && m_player.CurrentBodyArmour.Type == Armour.ArmourType.FullSuit){
					//Remove Full suit From inventory
					m_player.Inventory.RemoveAll(item => item[0] == m_player.CurrentBodyArmour.ID);
					
					//Add to inventory the old full armour as an Armour
					m_player.Inventory.Add(new int[3]{m_player.CurrentBodyArmour.ID, m_player.CurrentBodyArmour.Level, 0});
					
					m_player.CurrentBodyArmour = null;
				}
				
				m_player.CurrentLegsArmour = (Armour)ItemSelector.GetItem(ID, Level, m_player.CurrentLegsArmour, m_player);
				break;
			case "Head":
				IDtoRemove = m_player.CheckItem(m_player.CurrentHelmet)?m_player.CurrentHelmet.ID:0;
				equippedLevel = m_player.CheckItem(m_player.CurrentHelmet)?m_player.CurrentHelmet.Level:0;
				m_player.CurrentHelmet = (Armour)ItemSelector.GetItem(ID, Level, m_player.CurrentHelmet, m_player);
				break;
			case "FullSuit":
				// A new full suit demotes whatever is in both slots, then assigns itself to body
				// and legs.
				if(m_player.CheckItem(m_player.CurrentLegsArmour)){
					
					//Remove Full suit From inventory
					m_player.Inventory.RemoveAll(item => item[0] == m_player.CurrentLegsArmour.ID);
					
					//Add to inventory the old full suit as an Armour
					m_player.Inventory.Add(new int[3]{m_player.CurrentLegsArmour.ID, m_player.CurrentLegsArmour.Level, 0});
					
					m_player.CurrentLegsArmour = null;
				}
				if(m_player.CheckItem(m_player.CurrentBodyArmour)){
					
					//Remove Full suit From inventory
					m_player.Inventory.RemoveAll(item => item[0] == m_player.CurrentBodyArmour.ID);
					
					//Add to inventory the old full suit as an Armour
					m_player.Inventory.Add(new int[3]{m_player.CurrentBodyArmour.ID, m_player.CurrentBodyArmour.Level, 0});
					
					m_player.CurrentBodyArmour = null;
				}
				m_player.CurrentBodyArmour = (Armour)ItemSelector.GetItem(ID, Level, m_player.CurrentBodyArmour, m_player);
				m_player.CurrentLegsArmour = (Armour)ItemSelector.GetItem(ID, Level, m_player.CurrentLegsArmour, m_player);
				break;
			}
			break;
		case "Weapon":
			IDtoRemove = m_player.CheckItem(m_player.CurrentWeapon)?m_player.CurrentWeapon.ID:0;
			equippedLevel = m_player.CheckItem(m_player.CurrentWeapon)?m_player.CurrentWeapon.Level:0;
			m_player.CurrentWeapon = (Weapon)ItemSelector.GetItem(ID, Level, m_player.CurrentWeapon, m_player);
            if (ID == 84)
            {
                Settings.StatList[5].Value = 1;
            }
			break;
		case "Secondary":
			IDtoRemove = m_player.CheckItem(m_player.CurrentSecondary)?m_player.CurrentSecondary.ID:0;
			equippedLevel = m_player.CheckItem(m_player.CurrentSecondary)?m_player.CurrentSecondary.Level:0;
			m_player.CurrentSecondary = (Secondary)ItemSelector.GetItem(ID, Level, m_player.CurrentSecondary, m_player);
			break;
		case "Accessory":
			//SubType Hair FacialHair, Face, Tatoo Skin
			switch((string)m_itemHolder["SubType"]){
			case "Skin":
				IDtoRemove = m_player.CheckItem(m_player.CurrentSkin)?m_player.CurrentSkin.ID:0;
				equippedLevel = m_player.CheckItem(m_player.CurrentSkin)?m_player.CurrentSkin.Level:0;
				m_player.CurrentSkin = (Accessory)ItemSelector.GetItem(ID, Level, m_player.CurrentSkin, m_player);
				break;
			case "Tatoo":
				IDtoRemove = m_player.CheckItem(m_player.CurrentTatoo)?m_player.CurrentTatoo.ID:0;
				equippedLevel = m_player.CheckItem(m_player.CurrentTatoo)?m_player.CurrentTatoo.Level:0;
				m_player.CurrentTatoo = (Accessory)ItemSelector.GetItem(ID, Level, m_player.CurrentTatoo, m_player);
				break;
			case "FacialHair":
				IDtoRemove = m_player.CheckItem(m_player.CurrentFacialhair)?m_player.CurrentFacialhair.ID:0;
				equippedLevel = m_player.CheckItem(m_player.CurrentFacialhair)?m_player.CurrentFacialhair.Level:0;
				m_player.CurrentFacialhair = (Accessory)ItemSelector.GetItem(ID, Level, m_player.CurrentFacialhair, m_player);
				break;
			case "Hair":
				IDtoRemove = m_player.CheckItem(m_player.CurrentHair)?m_player.CurrentHair.ID:0;
				equippedLevel = m_player.CheckItem(m_player.CurrentHair)?m_player.CurrentHair.Level:0;
				m_player.CurrentHair = (Accessory)ItemSelector.GetItem(ID, Level, m_player.CurrentHair, m_player);
				break;
			case "Face":
				IDtoRemove = m_player.CheckItem(m_player.CurrentFace)?m_player.CurrentFace.ID:0;
				equippedLevel = m_player.CheckItem(m_player.CurrentFace)?m_player.CurrentFace.Level:0;
				m_player.CurrentFace = (Accessory)ItemSelector.GetItem(ID, Level, m_player.CurrentFace, m_player);
				break;
			}
			break;
		case "Support":
			IDtoRemove = m_player.CheckItem(m_player.CurrentSupport)?m_player.CurrentSupport.ID:0;
			equippedLevel = m_player.CheckItem(m_player.CurrentSupport)?m_player.CurrentSupport.Level:0;
			m_player.CurrentSupport = (Support)ItemSelector.GetItem(ID, Level, m_player.CurrentSupport, m_player);
			break;
		}
		// equippedLevel stays 0 when the slot was empty, so nothing is demoted. When the new item
		// has the same ID as the old one, as in an upgrade, all of its rows are removed and
		// replaced with one unequipped row.
		if(equippedLevel != 0){
			//Remove Previous Equipped item from inventory
			m_player.Inventory.RemoveAll(item => item[0] == IDtoRemove);
		}
		
		if(equippedLevel != 0){
			//Add to inventory the old item as not equipped
			m_player.Inventory.Add(new int[3]{IDtoRemove, equippedLevel, 0});
		}
		
		//Charge Player
		if(!onlyEquip){
			if(!isGift){
                if (m_premium)
                {
                    HCHeader.SetPlayerMoney(0, -(int)m_itemHolder["Value"]);
                }else
                {
                    HCHeader.SetPlayerMoney(-(int)m_itemHolder["Value"]);
                }
			}
			
			// Removing from StoreInventory and adding to PlayerDict keeps the next UpdateStoreList
			// consistent with this move.
			m_baseStoreHashtable.Remove (m_itemHolder);
			ItemSelector.StoreInventory.Remove(ID);
			
			//Adding to Base Item Hash		
			m_baseItemHashtable.Add(m_itemHolder);
			
			//Adding to Dictionary
			if (!ItemSelector.PlayerDict.ContainsKey (ID)) {
				ItemSelector.PlayerDict.Add (ID, Level);
			}
			
			if(m_premium){
				Settings.SetPremiumItem(new int[3]{ID, Level, 0});
				Settings.SaveSettings();
			}			
			string itemName = LangText.GetText("ITEM_NAME_" + ID.ToString());
			bool offer = ItemSelector.OfferItems.ContainsKey(ID);
			
			Dictionary<string, string> TBMaticTMparameters = new Dictionary<string, string> ();
			TBMaticTMparameters.Add("Discount", offer?"Discounted":"Standard");
			TBMaticTMparameters.Add("Premium", m_premium?"Premium":"Standard");
			TBMaticTMparameters.Add("Player Level", m_player.Level.ToString());
			TBMaticTMparameters.Add("Item Name", itemName);
			PluginManager.FlurryEvent ("Item Bought", TBMaticTMparameters);
			Popup.GetPopupManager().StartCoroutine(Popup.Alert(Popup.AlertType.Buy, LangText.GetText("SHOP_BUY_TEXT").Replace("_ITEMNAME_", itemName), ID, LangText.GetText("SHOP_BUY_HEADER"), string.Empty, string.Empty, true));
		}
		
		// The new equipped row is added after the old rows are demoted. The player takes the
		// preview's current hair colour.
		m_player.Inventory.Add(new int[3]{ID, Level , 1});
        m_player.currentHairColor = TBMaticTM.GetCharPlaceHolder().currentHairColor;
        DataBase.SaveGame();
		// Gifts skip the list rebuild. Other calls refresh the list, which also closes the detail
		// panel.
		if(!isGift){
			SetItemList();
		}
	}
	//This method is used for centering in the current item
	private IEnumerator WaitForEndOfMovement(Vector3 finalPos, Transform transformToMove){
		while(Vector3.Distance(finalPos, transformToMove.position) > 0.1f){
			yield return null;
		}
		Item_Scroll.SetActive(true);
		Item_Scroll.RecalculateCenter();
		if(!m_isInitialized){
			m_isInitialized = true;
		}
	}
	
	/// <summary>
	/// For an equipped, upgradeable item it opens the upgrade popup with the price difference. For
	/// an unequipped, sellable item it opens the sell popup at half the value. Otherwise it does
	/// nothing.
	/// </summary>
	private void UpgradeOrSellItem(){

		int ID = (int)m_itemHolder["ID"];
		if(m_equipped){
			if(m_upgradeable){
				int itemPrice = (int)ItemSelector.GetItemStats(ID, m_player.Level, m_player)["Value"] - (int)m_itemHolder["Value"];
				StartCoroutine(Popup.Alert(Popup.AlertType.Upgrade, LangText.GetText("MSG_UPGRADE").Replace("_ITEMNAME", LangText.GetText("ITEM_NAME_" + ID.ToString())).Replace("_VALUE", itemPrice.ToString()), itemPrice));
			}
		}else if(m_canSell){
			StartCoroutine(Popup.Alert(Popup.AlertType.Sell, LangText.GetText("MSG_SELL").Replace("_ITEMNAME", LangText.GetText("ITEM_NAME_" + ID.ToString())).Replace("_VALUE", ((int)m_itemHolder["Value"]/2).ToString()), 1, LangText.GetText("SELL")));
		}
	}
	
	/// <summary>
	/// Unequipping destroys the slot's GameObject, clears the slot and marks the item's row
	/// unequipped. A full suit held in body or legs also clears the partner slot. An unequipped
	/// item is equipped through BuyItem(true), without charging.
	/// </summary>
	private void EquipItem(){
		int ID = (int)m_itemHolder["ID"];
		int Level = (int)m_itemHolder["Level"];
		if(m_equipped){
			//Equipped so is unequip
			if(m_canUnequip){
				switch((string)m_itemHolder["Type"]){
				case "Weapon":
					Destroy(m_player.CurrentWeapon.gameObject);
					m_player.CurrentWeapon = null;
					break;
				case "Armour":
					switch((string)m_itemHolder["SubType"]){
					case "Head":
						if(m_player.CurrentHelmet != null){
							Destroy(m_player.CurrentHelmet.gameObject);
						}
						m_player.CurrentHelmet = null;
						break;
					case "Body":
						if(m_player.CurrentBodyArmour != null){
							if(m_player.CurrentBodyArmour.Type == Armour.ArmourType.FullSuit){
								if(m_player.CurrentLegsArmour != null){
									Destroy(m_player.CurrentLegsArmour.gameObject);
								}
								m_player.CurrentLegsArmour = null;
							}
							Destroy(m_player.CurrentBodyArmour.gameObject);
						}
						m_player.CurrentBodyArmour = null;
						break;
					case "Legs":
						if(m_player.CurrentLegsArmour != null){
							if(m_player.CurrentLegsArmour.Type == Armour.ArmourType.FullSuit){
								if(m_player.CurrentBodyArmour != null){
									Destroy(m_player.CurrentBodyArmour.gameObject);
								}
								m_player.CurrentBodyArmour = null;
							}
							Destroy(m_player.CurrentLegsArmour.gameObject);
						}
						m_player.CurrentLegsArmour = null;
						break;						
					case "FullSuit":
						if(m_player.CurrentBodyArmour != null){
							//Remove Full suit From inventory
							m_player.Inventory.RemoveAll(item => item[0] == m_player.CurrentBodyArmour.ID);
							//Add to inventory the old full suit as an Armour
							m_player.Inventory.Add(new int[3]{m_player.CurrentBodyArmour.ID, m_player.CurrentBodyArmour.Level, 0});
							
							Destroy(m_player.CurrentBodyArmour.gameObject);
						}
						if(m_player.CurrentLegsArmour != null){
							//Remove Full suit From inventory
							m_player.Inventory.RemoveAll(item => item[0] == m_player.CurrentLegsArmour.ID);
							//Add to inventory the old full suit as an Armour
							m_player.Inventory.Add(new int[3]{m_player.CurrentLegsArmour.ID, m_player.CurrentLegsArmour.Level, 0});
							
							Destroy(m_player.CurrentLegsArmour.gameObject);
						}
						
						m_player.CurrentBodyArmour = null;
						m_player.CurrentLegsArmour = null;
						break;
					}
					break;
				case "Secondary":
					Destroy(m_player.CurrentSecondary.gameObject);
					m_player.CurrentSecondary = null;
					break;
				case "Support":
					Destroy(m_player.CurrentSupport.gameObject);
					m_player.CurrentSupport = null;
					break;
				case "Accessory":
					switch((string)m_itemHolder["SubType"]){
					case "FacialHair":
						Destroy(m_player.CurrentFacialhair.gameObject);
						m_player.CurrentFacialhair = null;
						break;
					case "Hair":
						Destroy(m_player.CurrentHair.gameObject);
						m_player.CurrentHair = null;
						break;
					case "Tatoo":
						Destroy(m_player.CurrentTatoo.gameObject);
						m_player.CurrentTatoo = null;
						break;
					}
					break;
				}
				//Unequipping
				m_player.Inventory.RemoveAll(item => item[0] == ID);
				m_player.Inventory.Add(new int[3]{ID, Level , 0});		
				
				SetItemList();
				AudioManager.SetAudioPlay(null, Resources.Load("Audio/SFX/Menu FX/Buttons/Equip") as AudioClip, 0.5f, false, 1f, false, true);
			}						
		}else{
			//Not Equipped so it is buy or Equip
			
			BuyItem(true);
			
		}
	}

	/// <summary>
	/// Clears the cache so the next GetStoreManager call searches the scene again.
	/// </summary>
	void OnDestroy(){
		s_HCInventoryCharacter = null;
	}
	#endregion
	#endregion
}
