/*
 * Shows modal dialogs (event offers, alerts, menu tutorials, battle tutorial steps, first-battle
 * hints, rules) and a sliding achievement banner. Each dialog coroutine waits until no dialog or
 * banner is busy, clears returnedButton, disables BMManager input and builds a Hashtable layout
 * that it hands to NewBox. It then polls returnedButton until a label arrives, restores input and
 * acts on which localized label was pressed. Popup sizes are computed once in Start from the
 * screen size, and the object survives scene loads so its coroutines keep running. Because
 * returnedButton and the busy flags are static, only one dialog can be answered at a time.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// A single instance in the scene, found through GetPopupManager, runs every coroutine below; the
/// static entry points never use their own object.
/// </summary>
public class Popup : TextBox
{
	/// <summary>
	/// Picks the buttons, default header and icon in the first switch of Alert, and the follow-up
	/// action in the second switch, which matches on the pressed label.
	/// </summary>
	public enum AlertType
	{
		Simple,						// Display just (Ok) button, no action
		LevelNeeded,					// Display 2 buttons (FIGHT, Cancel)
		GetCoins,					// Display 2 buttons (NO_THANKS, GET_COINS)
		GetDiamonds,				// Display 2 buttons (NO_THANKS, GET_COINS)
		GetSlots,					// Display 2 buttons (NO_THANKS, GET_ENERG)
		Overwrite,					// Display 2 buttons (Yes, Cancel)
		LoadGame,					// Display 2 buttons (Yes, Cancel)
		Sell,						// Display 2 buttons (Yes, No)
		Upgrade,					// Display 2 buttons (Yes, No)
		Delete,						// Display 2 buttons (Yes, No)
		Exit,						// Display 2 buttons (Yes, No)
		NoInternet,					// Display 1 button  (Ok)
		CreatePlayer,				// Display 2 buttons (Yes, No)
		FactionDefeated,			// Display 1 button  (Ok)
		PlayOnline,					// Display 1 button  (Ok)
		Buy,						// Display 1 button  (Ok)
		SureBuy,					// Display 2 button  (Yes, No)
		Premium,					// Display 2 button  (Yes, No)
		Retry,						// Display 2 button (Yes, No) (Online only)
		PlayerDisconnected,			// Display 1 button  (Ok) (Online only)
		OnlineBuySupport,			// Display 2 buttons (Yes, No) (Online only)
		OnlineBuySecondary,			// Display 2 buttons (Yes, No) (Online only)
		OnlineBuyEnerG,				// Display 2 buttons (Yes, No) (Online only)
		OnlineNoEnerG,				// Display 1 button  (Ok) (Online only)
		OnlineNotEnoughDiamonds		// Display 1 button  (Ok) (Online only)
	};
	
	/// <summary>
	/// Chooses the text and header shown by FirstBattle and which HCFirstBattle launcher runs when
	/// OK is pressed.
	/// </summary>
	public enum FirstBattleType
	{
		HealPack,
		Disarm,
		Reload
	};
	
	/// <summary>
	/// Seconds the achievement banner stays fully raised between its slide in and its slide out.
	/// </summary>
	public const float ACHIEVEMENT_WAITING_TIME							= 5;
	/// <summary>
	/// True while a dialog from this class is waiting for an answer; dialog coroutines set it
	/// before showing the box and clear it after reading the answer.
	/// </summary>
	public static bool s_showingPopup									= false;
	/// <summary>
	/// Bounds passed, with the screen size in inches, to HCOptions.getPercentCurrent in Start;
	/// Start uses one minus that result, so a larger result gives a shorter popup.
	/// </summary>
	private const float INCHES_SCREEN_MIN								= 3.5f;
	private const float INCHES_SCREEN_MAX								= 10.1f;
	/// <summary>
	/// Banner scales used outside a duel; SetPositionAchievement falls back to the battle scales
	/// below when DuelManager.GetDuelManager() returns an object.
	/// </summary>
	private const float ACHIEVEMENT_WORLD_LOCALSCALE_X					= 0.25f;
	private const float ACHIEVEMENT_WORLD_LOCALSCALE_Y					= 0.03125f;
	private const float ACHIEVEMENT_BATTLE_LOCALSCALE_X					= 0.4f;
	private const float ACHIEVEMENT_BATTLE_LOCALSCALE_Y					= 0.05f;
	/// <summary>
	/// Each MIN/MAX pair is the height range Start interpolates between for one family of boxes:
	/// event offers, alerts and tutorials.
	/// </summary>
	private const float EVENT_PERCENT_HEIGHT_POP_UP_MIN					= 30;
	private const float EVENT_PERCENT_HEIGHT_POP_UP_MAX					= 50;
	private const float ALERT_PERCENT_HEIGHT_POP_UP_MIN					= 30;
	private const float ALERT_PERCENT_HEIGHT_POP_UP_MAX					= 50;
	private const float TUTORIAL_PERCENT_HEIGHT_POP_UP_MIN				= 40;
	private const float TUTORIAL_PERCENT_HEIGHT_POP_UP_MAX				= 60;
	/// <summary>
	/// The banner instance built from the prefab; it is hidden by switching its renderers off, not
	/// destroyed, and rebuilt by SetupAchievement if it ever becomes null.
	/// </summary>
	private GameObject AchievementPopUp									= null;
	/// <summary>
	/// The achievement most recently shown; set when a banner starts and not cleared when it hides,
	/// so GetActualAchievementPopUp keeps returning it afterwards.
	/// </summary>
	private static Achievement s_achievement							= null;
	/// <summary>
	/// Set only when a Buy alert is answered; GetItemID exposes it.
	/// </summary>
	private static int s_itemID											= 0;
	/// <summary>
	/// True from the moment a banner is claimed until it has slid away; every dialog coroutine and
	/// every queued banner waits on it, so a dialog never opens over a banner.
	/// </summary>
	private static bool s_showAchievement								= false;
	/// <summary>
	/// Filled in by Start; until then all three stay zero, so a box opened before Start runs would
	/// get a zero final size.
	/// </summary>
	private Vector4 m_eventFinalSize									= Vector4.zero;
	private Vector4 m_alertFinalSize									= Vector4.zero;
	private Vector4 m_tutorialFinalSize									= Vector4.zero;
	
	public Popup() {}
	
	/// <summary>
	/// Null means a dialog is still open; otherwise it holds the localized text of the pressed
	/// button. The methods here only ever clear it to null, and every answer check compares it
	/// against LangText.GetText, so two buttons with the same localized text cannot be told apart.
	/// </summary>
	public static string returnedButton = string.Empty;
	
	/// <summary>
	/// Keeps this object across scenes, runs the base setup, then derives the three popup sizes,
	/// sets fonts for the device type and finally builds the achievement banner.
	/// </summary>
	public override void Start()
	{
		// The Exit alert calls Application.LoadLevel while running on this object, and other
		// coroutines chain from here, so the popup manager must outlive a scene change.
		DontDestroyOnLoad(gameObject);
		base.Start();
		
		// Worked example: if getPercentCurrent returns 0.25, localPercent is 0.75; the event
		// height is then Mathf.Lerp(30, 50, 0.75) = 45, the alert height 45 and the tutorial
		// height Mathf.Lerp(40, 60, 0.75) = 55. Mathf.Lerp clamps its last argument to 0..1, so
		// every height stays within its MIN/MAX pair.
		float localPercent = 1 - HCOptions.getPercentCurrent(INCHES_SCREEN_MIN, INCHES_SCREEN_MAX, (float)UniversalGUI.GetInchesScreen());
		
		float locPercentHeight = Mathf.Lerp(EVENT_PERCENT_HEIGHT_POP_UP_MIN, EVENT_PERCENT_HEIGHT_POP_UP_MAX, localPercent);
		// The event box keeps 2 and 98 as its outer values and centres its height on 50; with a
		// height of 45 it becomes (2, 27.5, 98, 72.5).
		m_eventFinalSize = new Vector4(2,50 - locPercentHeight / 2,98, 50 + locPercentHeight / 2);
		
		locPercentHeight = Mathf.Lerp(ALERT_PERCENT_HEIGHT_POP_UP_MIN, ALERT_PERCENT_HEIGHT_POP_UP_MAX, localPercent);
		// The alert box is centred the same way but gains 4 extra on each side: a height of 45
		// gives (2, 23.5, 98, 76.5), the minimum of 30 gives (2, 31, 98, 69).
		m_alertFinalSize = new Vector4(2,46 - locPercentHeight / 2,98, 54 + locPercentHeight / 2);
		
		locPercentHeight = Mathf.Lerp(TUTORIAL_PERCENT_HEIGHT_POP_UP_MIN, TUTORIAL_PERCENT_HEIGHT_POP_UP_MAX, localPercent); 
		// The tutorial box is anchored at 95 and grows away from it: a height of 55 gives (2, 40,
		// 98, 95).
		m_tutorialFinalSize = new Vector4(2, 95 - locPercentHeight, 98, 95);
		
		// Only MOBILE and TABLET replace the Title, PopupText and button fonts; any other device
		// type keeps whatever fonts the skin already has.
		switch(UniversalGUI.GetDeviceType())
		{
		case UniversalGUI.TypeDevice.MOBILE:	
			UniversalGUI.FindStyle("Title").font 		= Resources.Load("ProjectAssets/Textures/Fonts/Futured_Mobile_Title") as Font;
			UniversalGUI.FindStyle("PopupText").font 	= Resources.Load("ProjectAssets/Textures/Fonts/Futured_Mobile") as Font;
			UniversalGUI.GetSkin().button.font 			= Resources.Load("ProjectAssets/Textures/Fonts/Futured_Mobile_Title") as Font;
			break;
			
		case UniversalGUI.TypeDevice.TABLET:
			// Tablets under 220 dpi get the ordinary font set; denser tablets get the MaxiTablet
			// set.
			if(Screen.dpi < 220)
			{
				UniversalGUI.FindStyle("Title").font 		= Resources.Load("ProjectAssets/Textures/Fonts/Futured_Title") as Font;
				UniversalGUI.FindStyle("PopupText").font 	= Resources.Load("ProjectAssets/Textures/Fonts/Futured") as Font;
				UniversalGUI.GetSkin().button.font 			= Resources.Load("ProjectAssets/Textures/Fonts/Futured_Title") as Font;			
			}
			else
			{
				UniversalGUI.FindStyle("Title").font 		= Resources.Load("ProjectAssets/Textures/Fonts/Futured_MaxiTablet_Title") as Font;
				UniversalGUI.FindStyle("PopupText").font 	= Resources.Load("ProjectAssets/Textures/Fonts/Futured_MaxiTablet") as Font;
				UniversalGUI.GetSkin().button.font 			= Resources.Load("ProjectAssets/Textures/Fonts/Futured_MaxiTablet_Title") as Font;
			}
			break;
		}
		// Built last, after the fonts, so the banner exists before any achievement can be shown.
		CreateAchievementPrefab(); 
	}
	
	/// <summary>
	/// Instantiates the banner prefab, keeps it across scenes and hides it at once by disabling its
	/// renderers; ShowAchievement turns them back on.
	/// </summary>
	private void CreateAchievementPrefab()
	{
		AchievementPopUp = Instantiate(Resources.Load("ProjectAssets/Prefabs/GUI/AchiviementPopUp")) as GameObject;
		DontDestroyOnLoad(AchievementPopUp);
		
		HUDController.SetActiveRendererRecursively(AchievementPopUp.transform, false);
	}
	
	/// <summary>
	/// Takes the first Popup in the scene; if none exists the index 0 access throws, and if several
	/// exist which one is returned is not fixed.
	/// </summary>
	public static Popup GetPopupManager()
	{
		return FindSceneObjectsOfType(typeof(Popup))[0] as Popup;
	}
	
	/// <summary>
	/// Called when battle or oddland game starts.</summary>
	public static IEnumerator EventTerritoryMessage(Territory territory, Character character, HCMap.EventMode eventmode)
	{		
		// Every dialog starts with this wait, so a new dialog queues behind an open box (waiting)
		// or a banner (s_showAchievement).
		while(waiting || s_showAchievement)
			yield return null;
		
		// The answer is cleared before the box is shown so a label left over from an earlier
		// dialog cannot end the wait below at once; BMManager input stays off until an answer
		// arrives.
		returnedButton = null;
		BMManager.s_active = false;
		s_showingPopup = true;
		
		Popup popup = GetPopupManager();
		
		Hashtable popUpLayout = new Hashtable();
		
		LangText.scrollPosition = Vector2.zero;
		
		String text 			= string.Empty;
		// Defaults the header to the localized event mode name; concatenating string.Empty turns a
		// null result into an empty string.
		String header  			= LangText.GetText(eventmode.ToString()) + string.Empty;
		String path				= "ProjectAssets/Textures/GUI/HUD/Oddland/Event/Icon/";
		
		// Modes missing from the switch below keep this Odd23 icon and an empty body text.
		Texture2D leftImage 	= Resources.Load(path + "Odd23", typeof(Texture2D)) as Texture2D;
		
		switch(eventmode)
		{
		case HCMap.EventMode.Game:
			leftImage = Resources.Load(path + "Odd23", typeof(Texture2D)) as Texture2D;
			text = LangText.GetText("EV_ODD23");
			break;
		case HCMap.EventMode.LevelUp:
			leftImage = Resources.Load(path + "LevelUp", typeof(Texture2D)) as Texture2D;
			// The level-up header shows the current level in place of _VALUE.
			header = LangText.GetText("MSG_LEVEL_UP_HEADER").Replace("_VALUE", Player.GetPlayer(false).Level.ToString());
			text = LangText.GetText("MSG_LEVEL_UP");
			break;
		case HCMap.EventMode.MutantDuel:
			leftImage = Resources.Load(path + "Mutant", typeof(Texture2D)) as Texture2D;
			text = LangText.GetText("EV_MUTANT");
			break;
		case HCMap.EventMode.SaveHostages:
			leftImage = Resources.Load(path + "Hostages", typeof(Texture2D)) as Texture2D;
			text = LangText.GetText("EV_HOSTAGES");
			break;
		case HCMap.EventMode.SecretCave:
			leftImage = Resources.Load(path + "Oddgun", typeof(Texture2D)) as Texture2D;
			text = LangText.GetText("EV_ODDGUN");
			// SecretCave and Oddlander start reloading the store list on the popup's object, so it
			// runs while the dialog is open; both modes later call HCInventoryCharacter.BuyItem
			// when accepted.
			popup.StartCoroutine(HCInventoryCharacter.LoadStoreList(true));
			break;
		case HCMap.EventMode.ShotBottles:
			leftImage = Resources.Load(path + "Bottles", typeof(Texture2D)) as Texture2D;
			text = LangText.GetText("EV_BOTTLES");
			break;
		case HCMap.EventMode.Stealed:
			leftImage = Resources.Load(path + "Stealed", typeof(Texture2D)) as Texture2D;
			text = LangText.GetText("EV_STEALED");
			break;
		case HCMap.EventMode.StealthMission:
			leftImage = Resources.Load(path + "Stealth", typeof(Texture2D)) as Texture2D;
			text = LangText.GetText("EV_STEALTH");
			break;
		case HCMap.EventMode.Survival:
			leftImage = Resources.Load(path + "Survival", typeof(Texture2D)) as Texture2D;
			text = LangText.GetText("EV_SURVIVAL");
			break;
		case HCMap.EventMode.BossDuel:
			leftImage = Resources.Load(path + "BossDuel", typeof(Texture2D)) as Texture2D;
			// The body names the territory owner in place of BOSS_NAME.
			text = LangText.GetText("EV_BOSSDUEL").Replace("BOSS_NAME", territory.Owner.Name);
			break;
		case HCMap.EventMode.Oddlander:
			leftImage = Resources.Load(path + "Oddlander", typeof(Texture2D)) as Texture2D;
			text = LangText.GetText("EV_ODDLANDER");
			popup.StartCoroutine(HCInventoryCharacter.LoadStoreList(true));
			break;
		case HCMap.EventMode.FinalBoss:
			leftImage = Resources.Load(path + "BossDuel", typeof(Texture2D)) as Texture2D;
			text = LangText.GetText("EV_FINALBOSS");
			break;
		case HCMap.EventMode.FactionBattle:
			// Faction battles show the owning faction's logo instead of a loaded icon.
			leftImage = territory.OwnerFaction.Logo;
			text = LangText.GetText("EV_FACTIONBATTLE").Replace("FACTION_NAME", LangText.GetText(territory.OwnerFaction.Name));
			break;
		}
		
		// Every dialog in this class starts from this same vector and grows toward a finalSize
		// chosen per dialog family.
		Vector4 startSize 	= new Vector4(49, 51, 51, 49);
		Vector4 finalSize 	= popup.m_eventFinalSize;
		String[] buttons	= new String[]{LangText.GetText("OK")};

		// These five modes offer NO then YES; other modes keep the single OK, except LevelUp,
		// which builds its own buttons below.
		if(eventmode == HCMap.EventMode.Game 		||
		   eventmode == HCMap.EventMode.SaveHostages||
		   eventmode == HCMap.EventMode.ShotBottles	||
		   eventmode == HCMap.EventMode.MutantDuel 	||
		   eventmode == HCMap.EventMode.Survival)
		{
			buttons = new String[]{LangText.GetText("NO"), LangText.GetText("YES")};
		}
		else if(eventmode == HCMap.EventMode.LevelUp)
		{
			// Level-up lists the items unlocked at the new level and picks buttons from whether
			// that list is empty.
			string unlockItems 			= string.Empty;
			int playerlevel 			= Player.GetPlayer(false).Level;
			// Waits until ItemSelector.UnlockItems has at least one entry; BMManager input is
			// already off during this wait.
			while(ItemSelector.UnlockItems.Count < 1)
				yield return null;
			
			if(ItemSelector.UnlockItems.ContainsKey(playerlevel))
			{
				List<UnlockItem>	unlockItemsList 	= ItemSelector.UnlockItems[playerlevel];
				for(int j = 0; j < unlockItemsList.Count; ++j)
				{
					int id 					= unlockItemsList[j].m_id;
					string type 			= unlockItemsList[j].m_type;
					string premium 			= unlockItemsList[j].m_premium;
					// Each unlocked item adds a line such as "\n- <item name> (<item type>)
					// <premium>", with the name and type looked up by id and type keys.
					unlockItems 			+= "\n- " + LangText.GetText("ITEM_NAME_" + id) + " (" + LangText.GetText("ITEM_TYPE_" + type) + ") " + premium;
				}
			}
			
			// With nothing unlocked at this level the body text is emptied rather than showing
			// only the level-up message.
			if(!string.IsNullOrEmpty(unlockItems))
				text 					= text + "\n" + unlockItems;
			else
				text 					= string.Empty;
			
			// Example: at level 5 with unlocks the buttons are GOTO_STATUS and GOTO_STORE; at
			// level 5 without unlocks GOTO_STATUS and NO_THANKS; at levels 1 and 2 only
			// GOTO_STORE.
			if(playerlevel > 2)
				buttons = new String[]{LangText.GetText("GOTO_STATUS"), string.IsNullOrEmpty(unlockItems) ? LangText.GetText("NO_THANKS") : LangText.GetText("GOTO_STORE")};
			else
				buttons = new String[]{LangText.GetText("GOTO_STORE")};
			
			AudioManager.SetAudioPlay(Camera.mainCamera.gameObject, Resources.Load("Audio/SFX/Menu FX/Alarms/LevelUp") as AudioClip, 1f, false, 1, false, false);
		}
		
		// The layout keys carry everything NewBox receives: texts, both sizes, button labels,
		// styles and the left image.
		popUpLayout.Add("mainText", 		text);
		popUpLayout.Add("startSize", 		startSize);
		popUpLayout.Add("finalSize", 		finalSize);
		popUpLayout.Add("buttons", 			buttons);
		popUpLayout.Add("header", 			header);
		popUpLayout.Add("areaStyle", 		UniversalGUI.FindStyle("SuperOpaco"));
		popUpLayout.Add("leftImage", 		leftImage);
		popUpLayout.Add("GUIskin", 			UniversalGUI.GetSkin());
		popUpLayout.Add("headerLabelStyle",	UniversalGUI.FindStyle("Title"));
		popUpLayout.Add("textLabelStyle", 	UniversalGUI.FindStyle("PopupText"));
		popUpLayout.Add("imageLabelStyle",	UniversalGUI.FindStyle("PopupImages"));
		popUpLayout.Add("shadowedBackground",null);
		
		// NewBox runs as its own coroutine and is not awaited; this coroutine only polls
		// returnedButton for the result.
		popup.StartCoroutine(NewBox(popUpLayout));
		
		UnityEngine.Object[] list = Resources.LoadAll("Audio/SFX/Menu FX/Popups");
		// Plays a randomly picked clip from the popup sound folder on the popup object.
		AudioManager.SetAudioPlay(popup.gameObject, list[UnityEngine.Random.Range(0, list.Length-1)] as AudioClip, 1f, false, 1, false, true);
		
		// Polls once per frame until a label is stored in returnedButton.
		while(returnedButton == null)
			yield return null;
		
		// Input is restored before acting on the answer so the screens opened below can take
		// clicks.
		BMManager.s_active = true;
		s_showingPopup = false;	
		
		if(eventmode == HCMap.EventMode.LevelUp)
		{
			int playerlevel = Player.GetPlayer(false).Level;
			
					
			// Any label other than GOTO_STORE or GOTO_STATUS, such as NO_THANKS, falls to the last
			// branch; all three branches log a Level Up event with the level and the next screen.
			if(returnedButton == LangText.GetText("GOTO_STORE"))
			{
				HCManager.ChangeMode(HCManager.ModeState.StoreCharacter);
				ButtonMesh button 			= HCHeader.GetHeader().Store_Button;
				BMManager.SetLastButtonClic(button);
				button.SetTextures(button.m_textureName + "_ON");
				Dictionary<string, string> flurryDict = new Dictionary<string, string>();
				flurryDict.Add("Player level", playerlevel.ToString());
				flurryDict.Add("Next Screen", "Store");
				PluginManager.FlurryEvent("Level Up", flurryDict);
				
				// After switching to the store, the shopping tutorial follows if it is still
				// pending.
				if(Settings.ShowShoppingTutorial)
					popup.StartCoroutine(Tutorial());
			}
			else if(returnedButton == LangText.GetText("GOTO_STATUS"))
			{
				HCManager.ChangeMode(HCManager.ModeState.StatusCharacter);
				ButtonMesh button 			= HCHeader.GetHeader().Status_Button;
				BMManager.SetLastButtonClic(button);
				button.SetTextures(button.m_textureName + "_ON");
				Dictionary<string, string> flurryDict = new Dictionary<string, string>();
				flurryDict.Add("Player level", playerlevel.ToString());
				flurryDict.Add("Next Screen", "Status");
				PluginManager.FlurryEvent("Level Up", flurryDict);
			} 
			else
			{
				Dictionary<string, string> flurryDict = new Dictionary<string, string>();
				flurryDict.Add("Player level", playerlevel.ToString());
				flurryDict.Add("Next Screen", "NONE");
				PluginManager.FlurryEvent("Level Up", flurryDict);
			}
		}
		else
		{
			Dictionary<string, string> eventDictionary = new Dictionary<string, string>();
			
			// OK or YES accepts the event; NO in the five yes/no modes goes straight to the
			// conquest at the end.
			if(returnedButton == LangText.GetText("OK") || returnedButton == LangText.GetText("YES"))
			{
				// Most modes load their own event through HCMap.LoadEvent; SecretCave, Oddlander
				// and Stealed resolve at once here and then conquer the territory.
				if(eventmode != HCMap.EventMode.SecretCave && eventmode != HCMap.EventMode.Oddlander && eventmode != HCMap.EventMode.Stealed)
				{
					HCMap.LoadEvent(territory, eventmode);
				}
				else
				{
					switch(eventmode)
					{
					case HCMap.EventMode.SecretCave:
						
						// SecretCave increments StatList entries 9 and 5, marks the cave found,
						// adds money, gives item 84 at the player's level and saves to slot 0.
						Settings.StatList[9].Value++;
						Settings.SecretCaveDiscovered = true;
						HCHeader.SetPlayerMoney(30000, 20);
						Settings.StatList[5].Value++;
						HCInventoryCharacter.BuyItem(84, Player.GetPlayer(false).Level, true);
						DataBase.SaveGame(0);
						break;
						
					// Oddlander adds money, increments StatList entry 20, turns on
					// HCMap.OddlanderMode and gives item 19.
					case HCMap.EventMode.Oddlander:
						HCHeader.SetPlayerMoney(15000, 0);
						Settings.StatList[20].Value++;
						HCMap.OddlanderMode = true;
						HCInventoryCharacter.BuyItem(19, Player.GetPlayer(false).Level, true);
						break;
						
					case HCMap.EventMode.Stealed:
						
						// Worked example: with 20000 money and a random factor of 0.08, Mathf.Abs
						// gives 1600, the int cast truncates any fraction, and SetPlayerMoney
						// receives -1600.
						HCHeader.SetPlayerMoney((int)Mathf.Abs(Player.GetPlayer(false).Money * UnityEngine.Random.Range(0.1f, 0.05f)) * -1, 0);
						break;
					}
					HCMap.CallConquestTerritory(territory, character);
				}
			}
			else
			{
				// A declined offer still conquers the territory, only without loading the event.
				HCMap.CallConquestTerritory(territory, character);
			}
		}
	}
	
	/// <summary>
	/// Pops an alert and runs the action of the pressed button.
	/// </summary>
	/// <returns>The alert.</returns>
	/// <param name="type"> Popup.AlertType.</param>
	/// <param name="mainText"> Main text of the alert.</param>
	/// <param name="id"> To show the id of an item, if the switch uses this option.</param>
	/// <param name="header"> A custom header of the popup.</param>
	/// <param name="imagepath"> Dependency with Type; in case Type requires a special image, pass paht here.</param>
	public static IEnumerator Alert(AlertType type, string mainText, int id = 0, string header = "", string imagepath = "", string territoryname = "", bool share = false)
	{
		while(waiting || s_showAchievement)
			yield return null;
		
		returnedButton = null;
		BMManager.s_active = false;
		s_showingPopup = true;
		
		Popup popup = GetPopupManager();
		
		Hashtable popUpLayout = new Hashtable();
		
		LangText.scrollPosition = Vector2.zero;
		
		// The icon falls back to the generic alert image, is replaced by imagepath when one is
		// given, and can be replaced again by the type switch regardless of imagepath.
		Texture2D leftImage = Resources.Load("ProjectAssets/Textures/GUI/HUD/Oddland/Event/Icon/Alert", typeof(Texture2D)) as Texture2D;
		if(!string.IsNullOrEmpty(imagepath))
			leftImage = Resources.Load(imagepath, typeof(Texture2D)) as Texture2D;
		
		String[] buttons	= new String[]{LangText.GetText("OK")};
		
		switch(type)
		{
		case AlertType.Simple:
			buttons = new String[]{LangText.GetText("OK")};
			break;
			
		case AlertType.GetCoins:
			buttons 	= new String[]{LangText.GetText("NO_THANKS"), LangText.GetText("GET_COINS")};
			// A default header is only substituted when the caller passed an empty string; a null
			// header skips this and, further down, is left out of the layout.
			if(header == string.Empty)
				header 		= LangText.GetText("MSG_NO_MONEY");
			
			leftImage	= Resources.Load("ProjectAssets/Textures/GUI/HUD/Oddland/Event/Icon/Wallet", typeof(Texture2D)) as Texture2D;
			break;
			
		case AlertType.GetDiamonds:
			buttons 	= new String[]{LangText.GetText("NO_THANKS"), LangText.GetText("GET_COINS")};
			if(header == string.Empty)
				header 		= LangText.GetText("MSG_NO_MONEY");
			
			leftImage	= Resources.Load("ProjectAssets/Textures/GUI/HUD/Oddland/Event/Icon/Wallet", typeof(Texture2D)) as Texture2D;
			break;
			
		case AlertType.GetSlots:
			buttons 	= new String[]{LangText.GetText("NO_THANKS"), LangText.GetText("GET_ENERG")};
			if(header == string.Empty)
				header 		= LangText.GetText("MSG_NO_ENERG");
			
			leftImage	= Resources.Load("ProjectAssets/Textures/GUI/HUD/Oddland/Event/Icon/Battery", typeof(Texture2D)) as Texture2D;
			break;
			
		case AlertType.Overwrite:
			if(header == string.Empty)
				header 		= LangText.GetText("LA_OVERWRITE");
			buttons 	= new String[]{LangText.GetText("YES"), LangText.GetText("CANCEL")};
			break;
			
		case AlertType.LoadGame:
			if(header == string.Empty)
				header 		= LangText.GetText("LA_LOAD");
			buttons 	= new String[]{LangText.GetText("YES"), LangText.GetText("CANCEL")};
			break;
			
		case AlertType.Exit:
			if(header == string.Empty)
				header 		= LangText.GetText("QUIT");
			buttons 	= new String[]{LangText.GetText("YES"), LangText.GetText("NO")};
			break;
			
		case AlertType.Delete:
			if(header == string.Empty)
				header 		= LangText.GetText("LA_DELETE");
			buttons 	= new String[]{LangText.GetText("YES"), LangText.GetText("NO")};
			break;
			
		case AlertType.Sell:
			if(header == string.Empty)
				header 		= LangText.GetText("SELL");
			buttons 	= new String[]{LangText.GetText("YES"), LangText.GetText("NO")};
			break;
			
		case AlertType.Upgrade:
			if(header == string.Empty)
				header 		= LangText.GetText("UPGRADE");
			buttons 	= new String[]{LangText.GetText("YES"), LangText.GetText("NO")};
			break;
			
		case AlertType.FactionDefeated:
			buttons 	= new String[]{LangText.GetText("OK")};
			
			// Defeating a faction also starts the GoodEnding music on the main camera.
			AudioManager.SetAudioPlay(Camera.mainCamera.gameObject, Resources.Load("Audio/Music/Resume/GoodEnding") as AudioClip, 1f, false, 1, false, false);
			break;
		
		case AlertType.LevelNeeded:
			buttons 	= new String[]{LangText.GetText("FIGHT"), LangText.GetText("CANCEL")};
			leftImage	= Resources.Load("ProjectAssets/Textures/GUI/Bill/Billl_Preocupado", typeof(Texture2D)) as Texture2D;
			break;
			
		case AlertType.NoInternet:
			buttons 	= new String[]{LangText.GetText("OK")};
			if(header == string.Empty)
				header	= LangText.GetText("LA_NO_INTERNET");
			break;
			
		case AlertType.CreatePlayer:
			buttons 	= new String[]{LangText.GetText("YES"), LangText.GetText("NO")};
			if(header == string.Empty)
				header 	= LangText.GetText("CREATE_CHARACTER");
			break;
			
		case AlertType.PlayOnline:
			// With the online tutorial pending the alert explains it with an OK button; otherwise
			// it shows no button at all and starts loading online play at once, while this
			// coroutine keeps polling returnedButton.
			if(Settings.ShowOnlineTutorial == true)
			{
				buttons 	= new String[]{LangText.GetText("OK")};
			}
			else
			{
				buttons = new String[]{};
				HCHeader.StartLoadOnline();	
			}
			if(header == string.Empty)
				header 		= LangText.GetText("ONLINE");
			break;
			
		case AlertType.Buy:
			buttons 	= new String[]{LangText.GetText("OK")};
			if(header == string.Empty)
				header 		= LangText.GetText("BUY");
			break;
			
		case AlertType.SureBuy:
			buttons 	= new String[]{LangText.GetText("YES"), LangText.GetText("NO")};
			if(header == string.Empty)
				header 		= LangText.GetText("BUY");
			break;
			
		case AlertType.Premium:
			buttons 	= new String[]{LangText.GetText("YES"), LangText.GetText("NO")};
			break;
			
		case AlertType.Retry:
			buttons 	= new String[]{LangText.GetText("YES"), LangText.GetText("NO")};
			if(header == string.Empty)
				header 		= LangText.GetText("ONLINE");
			break;
			
		case AlertType.PlayerDisconnected:
			buttons 	= new String[]{LangText.GetText("OK")};
			if(header == string.Empty)
				header 		= LangText.GetText("ONLINE");
			break;
			
		case AlertType.OnlineBuySupport:
			buttons 	= new String[]{LangText.GetText("YES"), LangText.GetText("NO")};
			if(header == string.Empty)
				header 		= LangText.GetText("BUY");
			break;
			
		case AlertType.OnlineBuySecondary:
			buttons 	= new String[]{LangText.GetText("YES"), LangText.GetText("NO")};
			if(header == string.Empty)
				header 		= LangText.GetText("BUY");
			break;
			
		case AlertType.OnlineBuyEnerG:
			buttons 	= new String[]{LangText.GetText("YES"), LangText.GetText("NO")};
			if(header == string.Empty)
				header 		= LangText.GetText("BUY");
			break;
			
		case AlertType.OnlineNoEnerG:
			buttons 	= new String[]{LangText.GetText("OK")};
			if(header == string.Empty)
				header 		= LangText.GetText("ON_ONLINE_SLOTS");
			break;
			
		case AlertType.OnlineNotEnoughDiamonds:
			buttons 	= new String[]{LangText.GetText("OK")};
			if(header == string.Empty)
				header 		= LangText.GetText("LA_NO_DIAMONDS");
			break;
		}
		
		Vector4 startSize 	= new Vector4(49, 51, 51, 49);
		Vector4 finalSize 	= popup.m_alertFinalSize;
		
		// The header key is only added when not null, so a null header reaches NewBox as a missing
		// key.
		if(header != null)
			popUpLayout.Add("header", 			header);
		popUpLayout.Add("mainText", 		mainText);
		popUpLayout.Add("startSize", 		startSize);
		popUpLayout.Add("finalSize", 		finalSize);
		popUpLayout.Add("buttons", 			buttons);
		popUpLayout.Add("areaStyle", 		UniversalGUI.FindStyle("SuperOpaco"));
		popUpLayout.Add("leftImage", 		leftImage);
		popUpLayout.Add("GUIskin", 			UniversalGUI.GetSkin());
		popUpLayout.Add("headerLabelStyle",	UniversalGUI.FindStyle("Title"));
		popUpLayout.Add("textLabelStyle", 	UniversalGUI.FindStyle("PopupText"));
		popUpLayout.Add("imageLabelStyle",	UniversalGUI.FindStyle("PopupImages"));
		popUpLayout.Add("shadowedBackground",null);
		
		// The share key is only added when sharing was requested and the premium shopping tutorial
		// is no longer pending.
		if(share && !Settings.ShowPremiumShoppingTutorial)
			popUpLayout.Add("share", null);
		
		popup.StartCoroutine(NewBox(popUpLayout));
		AudioManager.SetAudioPlay(popup.gameObject, Resources.Load("Audio/SFX/Menu FX/Buttons/ChangePanel") as AudioClip, 1f, false, 1, false, true);
		
		while(returnedButton == null)
			yield return null;
		
		BMManager.s_active = true;
		s_showingPopup = false;	
		
		// A click sound marks the close of every alert, whatever was pressed.
		AudioManager.SetAudioPlay(null, Resources.Load("Audio/SFX/Menu FX/Buttons/Click") as AudioClip, 0.5f, false, 1, false, true);
		
		// Assigned only by the online cases below.
		HCOnlineBattle onlineBattleController;
		
		switch(type)
		{
		case AlertType.LevelNeeded:
			if(returnedButton == LangText.GetText("FIGHT"))
			{
				// Accepting the fight loads HCMap.s_currentEvent on the territory named by
				// territoryname, so callers of this type must pass that name.
				HCMap.LoadEvent(Territory.GetTerritory(territoryname), HCMap.s_currentEvent);
			}
			break;
			
		case AlertType.GetCoins:
			if(returnedButton == LangText.GetText("GET_COINS"))
			{
				HCManager.ChangeMode(HCManager.ModeState.OnlineCharacter);
				HCOnlineCharacter.CallShowMoneyPremium();
			}
			// Declining coins needs no action.
			if(returnedButton == LangText.GetText("NO_THANKS"))
			{}
			break;
			
		case AlertType.GetDiamonds:
			if(returnedButton == LangText.GetText("GET_COINS"))
			{
				HCManager.ChangeMode(HCManager.ModeState.OnlineCharacter);
				HCOnlineCharacter.CallShowDiamondPremium();
			}
			if(returnedButton == LangText.GetText("NO_THANKS"))
			{}
			break;
			
		case AlertType.GetSlots:
			if(returnedButton == LangText.GetText("GET_ENERG"))
			{
				HCManager.ChangeMode(HCManager.ModeState.OnlineCharacter);
				HCOnlineCharacter.CallShowFavoritePremium();
			}
			break;
			
		// First-time online flow: OK clears the tutorial flag, then opens one of three follow-up
		// alerts; a repeated PlayOnline alert now takes the no-button branch that starts loading
		// online play.
		case AlertType.PlayOnline:
			if(returnedButton == LangText.GetText("OK") && Settings.ShowOnlineTutorial == true)
			{
				Settings.ShowOnlineTutorial = false;
				HCHeader headerController = HCHeader.GetHeader();
				if(headerController.CanPlayOnline())
				{
					popup.StartCoroutine(Alert(AlertType.PlayOnline, LangText.GetText("ON_WAITING_PLAYERS"), 0, LangText.GetText("Online")));
				}
				else if(!UniversalGUI.HasInternet())
				{
					popup.StartCoroutine(Alert(AlertType.Simple, LangText.GetText("ON_NOINTERNET"), 0));
				}
				else
				{
					popup.StartCoroutine(Alert(AlertType.GetSlots, LangText.GetText("MSG_DONT_HAVE_MORE_GAMES"), 0));
				}
			}
			break;
			
		case AlertType.Overwrite:
			if(returnedButton == LangText.GetText("YES"))
			{
				// A failed save shows nothing; only a successful one refreshes the file list and
				// confirms.
				if(DataBase.SaveGame(id))
				{
					HCDataFile.GetDataFile().ControllerUpdate();
					popup.StartCoroutine(Alert(AlertType.Simple, LangText.GetText("MSG_SUCCESS")));
				}
			}
			break;
			
		case AlertType.LoadGame:
			if(returnedButton == LangText.GetText("YES"))
			{
				HCDataFile.GetDataFile().LaunchLoadFile(id);
			}
			break;
			
		// OK starts HCMap.DefeatBoss for the territory named by territoryname.
		case AlertType.FactionDefeated:
			if (returnedButton == LangText.GetText("OK"))
			{
				popup.StartCoroutine(HCMap.DefeatBoss(territoryname));
			}
			break;
			
		// Leaving resets the button layer and menu mode, clears the map and swaps to the splash
		// music before loading MainMenu; this object survives that load through DontDestroyOnLoad.
		case AlertType.Exit:
			if(returnedButton == LangText.GetText("YES"))
			{
				BMManager.s_actualLayer = ButtonMesh.ButtonLayer.BASE;
				HCManager.s_currentMenuMode = HCManager.ModeState.None;
				
				HCMap.ClearMap();
				
				AudioManager.StopAudioPlay();
				AudioManager.SetAudioPlay(Camera.mainCamera.gameObject, Resources.Load("Audio/Music/GameModes/Main/Splash") as AudioClip, 1f, true, 1, false, false);
				
				Application.LoadLevel("MainMenu");
			}
			break;
			
		case AlertType.Delete:
			
			if(returnedButton == LangText.GetText("YES"))
			{
				// The game count and file list are refreshed only when the delete succeeded.
				if(DataBase.DeleteGame(id))
				{
					DataBase.CountGames();
					HCDataFile.GetDataFile().ControllerUpdate();
				}
			}
			break;
			
		case AlertType.Upgrade:
			if(returnedButton == LangText.GetText("YES"))
			{
				// For Upgrade, id carries the cost: with 500 money and a cost of 600, 500 - 600 =
				// -100 is below zero, so DontUpgradeItem runs instead of UpgradeItem.
				int costUpgradeItem = id;
				if(Player.GetPlayer(false).Money - costUpgradeItem >= 0)
					HCInventoryCharacter.UpgradeItem();
				else
					HCInventoryCharacter.DontUpgradeItem();
			}
			break;
			
		case AlertType.Sell:
			if(returnedButton == LangText.GetText("YES"))
			{
				HCInventoryCharacter.SellItem();
				AudioManager.SetAudioPlay(null, Resources.Load("Audio/SFX/Menu FX/Buttons/Sell") as AudioClip, 0.5f, false, 1, false, false);
			}
			break;
			
		case AlertType.NoInternet:
			if(returnedButton == LangText.GetText("OK"))
			{
				Menu.LaunchSetUp();
			}
			break;
			
		case AlertType.CreatePlayer:
			if(returnedButton == LangText.GetText("YES"))
			{
				HCManager manager = FindSceneObjectsOfType(typeof(HCManager))[0] as HCManager;
				manager.m_HCCreateCharacter.LaunchCreatePlayer();
			}
			break;
			
		case AlertType.Buy:
			// The item id is stored before the answer is checked. Any label other than OK is
			// passed to PluginManager.Share as the share target, then the same Buy alert is
			// reopened with share enabled; game completion is updated either way.
			s_itemID = id;
			if(returnedButton == LangText.GetText("OK"))
			{
				
			}
			else
			{
				PluginManager.Share(returnedButton, PluginManager.ShareType.Item);
				popup.StartCoroutine(Alert(AlertType.Buy, LangText.GetText("SHOP_BUY_TEXT").Replace("_ITEMNAME_",LangText.GetText("ITEM_NAME_" + s_itemID)), id, LangText.GetText("SHOP_BUY_HEADER"), string.Empty, string.Empty, true));
			}
			Settings.SetPercentGameComplete();
			break;
			
		case AlertType.SureBuy:
			if(returnedButton == LangText.GetText("YES"))
			{
				HCInventoryCharacter.DoBuy();
				AudioManager.SetAudioPlay(null, Resources.Load("Audio/SFX/Menu FX/Buttons/Buy") as AudioClip, 0.5f, false, 1, false, false);
			}
			
			break;
			
		case AlertType.Premium:
			if(returnedButton == LangText.GetText("YES"))
			{
				HCOnlineCharacter.LaunchBuyPremium(id);
			}
			break;
			
		// Both answers are reported to the duel manager, so the retry question is always answered
		// when YES or NO is pressed.
		case AlertType.Retry:
			if(returnedButton == LangText.GetText("YES"))
			{
				OnlineManager.GetOnlineDuelManager().RetryResponse(true);
			}
			if(returnedButton == LangText.GetText("NO"))
			{
				OnlineManager.GetOnlineDuelManager().RetryResponse(false);
			}
			break;
			
		case AlertType.PlayerDisconnected:
			if(returnedButton == LangText.GetText("OK"))
			{
				OnlineManager onlineManager = OnlineManager.GetOnlineDuelManager();
				onlineManager.StartCoroutine(onlineManager.ReturnToWorld(false));
			}
			break;
			
		// In the three online purchase alerts anything but YES just closes the quick store.
		case AlertType.OnlineBuySupport:
			onlineBattleController = HCOnlineBattle.GetOnlineBattle();
			if(returnedButton == LangText.GetText("YES"))
			{
				onlineBattleController.BuySupport();
			}
			else
			{
				onlineBattleController.m_quickStore = false;
			}
			break;
			
		case AlertType.OnlineBuySecondary:
			onlineBattleController = HCOnlineBattle.GetOnlineBattle();
			if(returnedButton == LangText.GetText("YES"))
			{
				onlineBattleController.BuySecondary();
			}
			else
			{
				onlineBattleController.m_quickStore = false;
			}
			break;
			
		case AlertType.OnlineBuyEnerG:
			onlineBattleController = HCOnlineBattle.GetOnlineBattle();
			if(returnedButton == LangText.GetText("YES"))
			{
				onlineBattleController.BuyEnerG();
			}
			else
			{
				onlineBattleController.m_quickStore = false;
			}
			break;
			
		// On OK both the tap-to-retry and quick-store states of the battle are cleared.
		case AlertType.OnlineNoEnerG:
			if(returnedButton == LangText.GetText("OK"))
			{
				onlineBattleController = HCOnlineBattle.GetOnlineBattle();
				onlineBattleController.m_tapToRetry = false;
				onlineBattleController.m_quickStore = false;
			}
			break;
			
		case AlertType.OnlineNotEnoughDiamonds:
			if(returnedButton == LangText.GetText("OK"))
			{
				onlineBattleController = HCOnlineBattle.GetOnlineBattle();
				onlineBattleController.m_quickStore = false;
			}
			break;
			
		default:
			break;
		}
	}
	
	/// <summary>
	/// With auto true the one-shot tutorial flags decide whether the box appears and are consumed;
	/// with auto false the mode's text is shown as requested and flickering is stopped.
	/// </summary>
	public static IEnumerator Tutorial(bool auto = true)
	{
		while(waiting || s_showAchievement)
			yield return null;
		
		returnedButton = null;
		BMManager.s_active = false;
		s_showingPopup = true;
		
		Popup popup = GetPopupManager();
		
		Hashtable popUpLayout = new Hashtable();
		
		LangText.scrollPosition = Vector2.zero;
		
		String text 	= string.Empty;
		// The header defaults to the current mode name; the platform and premium shop cases
		// replace it.
		String header 	= HCHeader.s_modeName;
		Texture2D leftImage = Resources.Load("ProjectAssets/Textures/GUI/Bill/Billl_Sonriendo") as Texture2D;
		// Set false when an automatic tutorial has already been seen; the dialog is then skipped
		// and only input is restored.
		bool show = true;
		
		// The platform tutorial takes precedence over the menu mode.
		if(HCHeader.GetShowPlatform())
		{
			header = LangText.GetText("PLATFORM");
			text = LangText.GetText("TUT_PLATFORM");
			if(auto)
			{
				// The platform flag is cleared the first time, so later automatic calls skip the
				// box.
				if(Settings.ShowPlatformTutorial)
					Settings.ShowPlatformTutorial = false;
				else
					show = false;
			}
		}
		else
		{
			switch(HCManager.s_currentMenuMode)
			{
			case HCManager.ModeState.CreateCharacter:
				text = LangText.GetText("TUT_CHARACTER_CREATOR");
				break;
				
			case HCManager.ModeState.InventoryCharacter:
				text = LangText.GetText("TUT_INVENTORY");
				break;
				
			case HCManager.ModeState.OnlineCharacter:
				// Automatic opening only shows the premium tutorial while its flag is pending; it
				// then logs the event, stops flickering and clears the premium and first-play
				// flags. When auto is false the text stays empty.
				if(auto)
				{
					if(Settings.ShowPremiumShoppingTutorial)
					{
						text = LangText.GetText("TUT_PREMIUM");
						PluginManager.FlurryEvent("Tutorial shopping 2. End");
						FlickeringBright.SetFlickering(null, 0, 1);
						Settings.ShowPremiumShoppingTutorial = false;
						Settings.s_firstPlay = false;
						// The MONEY_PREM stat is incremented only while the COINS achievement is
						// not done.
						if(!Settings.AchivementList[(int)global::Achievement.Names.COINS].m_isDone)
							Settings.StatList[(int)Statistic.Names.MONEY_PREM].Value ++;
					}
					else
						show = false;
				}
				break;
				
			case HCManager.ModeState.Options:
				text = LangText.GetText("TUT_OPTIONS");
				break;
				
			case HCManager.ModeState.StatsCharacter:
				text = LangText.GetText("TUT_STATISTICS");
				break;
				
			case HCManager.ModeState.StatusCharacter:
				text = LangText.GetText("TUT_STATUS");
				break;
				
			case HCManager.ModeState.StoreCharacter:
				// Automatic store tutorial in two stages: while ShowShoppingTutorial is set, stage
				// one flickers Center_Button; once it is cleared, stage two points at the premium
				// shop, disables every store button and re-enables the premium shop button. Opened
				// manually, the plain store text is shown.
				if(auto)
				{
					if(Settings.ShowShoppingTutorial)
					{
						text = LangText.GetText("TUT_FIRTSHOOPING_1");
						FlickeringBright.SetFlickering(GameObject.Find("Center_Button").transform, -0.05f);
					}
					else
					{
						text = LangText.GetText("TUT_FIRTSHOOPING_2");
						PluginManager.FlurryEvent("Tutorial shopping 1");
						header = LangText.GetText("LA_PREMIUMSHOP");
						FlickeringBright.SetFlickering(GameObject.Find("PremiumShop_Button").transform, -0.05f);
						HCInventoryCharacter hcinventory = HCInventoryCharacter.GetStoreManager();
						foreach (ButtonMesh button in hcinventory.m_buttonMeshList)			// Now disable all buttons except store
						{
							if(button != null)
								button.collider.enabled = false;
						}
						HCHeader.GetHeader().PremiumShop_Button.SetActive(true, "_Disable", true);
					}
				}
				else
					text = LangText.GetText("TUT_STORE");
				break;
				
			case HCManager.ModeState.SaveGameData:
				text = LangText.GetText("TUT_SAVE_LOAD");
				break;
				
			case HCManager.ModeState.LoadGameData:
				text = LangText.GetText("TUT_SAVE_LOAD");
				break;
				
			case HCManager.ModeState.DeleteGameData:
				text = LangText.GetText("TUT_SAVE_LOAD");
				break;
				
			case HCManager.ModeState.Map:
				// The world map tutorial is likewise shown automatically only once, as
				// ShowMapTutorial is cleared on first use.
				text = LangText.GetText("TUT_WORLDMAP");
				if(auto)
				{
					if(Settings.ShowMapTutorial)
						Settings.ShowMapTutorial = false;
					else
						show = false;
				}
				break;
			}
		}
		
		Vector4 startSize 	= new Vector4(49, 51, 51, 49);
		Vector4 finalSize 	= popup.m_tutorialFinalSize;
		String[] buttons	= new String[]{};
		
		// Every menu tutorial offers a single OK.
		buttons = new String[]{LangText.GetText("OK")};
		
		popUpLayout.Add("mainText", 		text);
		popUpLayout.Add("startSize", 		startSize);
		popUpLayout.Add("finalSize", 		finalSize);
		popUpLayout.Add("buttons", 			buttons);
		popUpLayout.Add("header", 			header);
		popUpLayout.Add("areaStyle", 		UniversalGUI.FindStyle("SuperOpaco"));
		popUpLayout.Add("leftImage", 		leftImage);
		popUpLayout.Add("headerLabelStyle",	UniversalGUI.FindStyle("Title"));
		popUpLayout.Add("textLabelStyle", 	UniversalGUI.FindStyle("PopupText"));
		popUpLayout.Add("imageLabelStyle",	UniversalGUI.FindStyle("PopupImages"));
		popUpLayout.Add("shadowedBackground",null);
		
		// A manually opened tutorial stops any flickering started by the automatic shopping flow.
		if(!auto)
			FlickeringBright.SetFlickering(null, 0, 1);
		
		if(show)
		{
			popup.StartCoroutine(NewBox(popUpLayout));
			UnityEngine.Object[] list = Resources.LoadAll("Audio/SFX/Menu FX/Popups");
			AudioManager.SetAudioPlay(popup.gameObject, list[UnityEngine.Random.Range(0, list.Length-1)] as AudioClip, 1f, false, 1, false, true);
			
			while(returnedButton == null)
				yield return null;
			
			AudioManager.SetAudioPlay(null, Resources.Load("Audio/SFX/Menu FX/Buttons/Click") as AudioClip, 0.5f, false, 1, false, true);
			
			BMManager.s_active = true;
			
			if(returnedButton == LangText.GetText("OK"))
			{
				// Scripted store demo after stage one: input is blocked again, the top list
				// scrolls and its selected category opens, then the item list scrolls and its
				// selected item's info is shown, each step waiting for the scroll flags and
				// pausing half a second.
				if(HCManager.s_currentMenuMode == HCManager.ModeState.StoreCharacter && Settings.ShowShoppingTutorial && auto)
				{
					BMManager.s_active = false;
					HCHeader.SetBlock(false);
					HCInventoryCharacter hcinventory = HCInventoryCharacter.GetStoreManager();
					ScrollList tops = hcinventory.Top_Scroll;
					ScrollList items = hcinventory.Item_Scroll;
					
					tops.StartCoroutine(tops.AutoScrollThroughList(5, 100f, 0f));
					
					while(tops.m_autoscrolling)
						yield return null;
					
					yield return new WaitForSeconds(0.5f);
					ButtonMesh supports = tops.GetSelectedElement();
					
					hcinventory.ChangeMode(supports);
					supports.SetTextures(supports.m_textureName + "_ON");
					
					while(!items.m_active)
						yield return null;
					
					yield return new WaitForSeconds(0.5f);
					
					items.StartCoroutine(items.AutoScrollThroughList(2, 0f, 50f));
					
					while(items.m_autoscrolling)
						yield return null;
					
					yield return new WaitForSeconds(0.5f);
					
					hcinventory.ShowItemInfo(items.GetSelectedElement());
					
					// Finally every store button is disabled and only Center_Button is re-enabled,
					// leaving that the single way forward.
					foreach (ButtonMesh button in hcinventory.m_buttonMeshList)			// Now disable all buttons except store
					{
						if(button != null)
							button.collider.enabled = false;
					}
					hcinventory.Center_Button.collider.enabled = true;
				}
				// Input and the busy flag are restored once the OK answer has been handled.
				BMManager.s_active = true;
				s_showingPopup = false;	
			}
		}
		else
		{
			BMManager.s_active = true;
			s_showingPopup = false;	
		}
	}
	
	/// <summary>
	/// Shows the battle tutorial step selected by HCBattleTutorial.s_tutorialIndex and either
	/// skips, advances or starts the first battle.
	/// </summary>
	public static IEnumerator BattleTutorial()
	{
		while(waiting || s_showAchievement)
			yield return null;
		
		returnedButton = null;
		BMManager.s_active = false;
		s_showingPopup = true;
		
		Popup popup = GetPopupManager();
		
		Hashtable popUpLayout = new Hashtable();
		
		LangText.scrollPosition = Vector2.zero;
		
		// The index builds the text and header keys, for example index 2 gives TUT_GAME_EXP_2 and
		// TUT_GAME_HEADER_2.
		string i = HCBattleTutorial.s_tutorialIndex.ToString();
		String text 	= LangText.GetText("TUT_GAME_EXP_" + i);
		String header 	= LangText.GetText("TUT_GAME_HEADER_" + i);
		Vector4 startSize = new Vector4(49, 51, 51, 49);
		Vector4 finalSize 	= popup.m_tutorialFinalSize;
		Texture2D leftImage = Resources.Load("ProjectAssets/Textures/GUI/Bill/Billl_Sonriendo") as Texture2D;
		
		String[] buttons	= new String[]{LangText.GetText("QUIT_TUTORIAL"), LangText.GetText("OK")};
		
		// Step 3 replaces QUIT_TUTORIAL and OK with a single FIGHT button and the worried image.
		if(HCBattleTutorial.s_tutorialIndex == 3) 
		{
			buttons 	= new String[]{LangText.GetText("FIGHT")};
			leftImage = Resources.Load("ProjectAssets/Textures/GUI/Bill/Billl_Preocupado") as Texture2D;
		}
		
		popUpLayout.Add("mainText", 		text);
		popUpLayout.Add("startSize", 		startSize);
		popUpLayout.Add("finalSize", 		finalSize);
		popUpLayout.Add("buttons", 			buttons);
		popUpLayout.Add("header", 			header);
		popUpLayout.Add("areaStyle", 		UniversalGUI.FindStyle("SuperOpaco"));
		popUpLayout.Add("leftImage", 		leftImage);
		popUpLayout.Add("headerLabelStyle",	UniversalGUI.FindStyle("Title"));
		popUpLayout.Add("textLabelStyle", 	UniversalGUI.FindStyle("PopupText"));
		popUpLayout.Add("imageLabelStyle",	UniversalGUI.FindStyle("PopupImages"));
		popUpLayout.Add("shadowedBackground",null);
		
		popup.StartCoroutine(NewBox(popUpLayout));
		UnityEngine.Object[] list = Resources.LoadAll("Audio/SFX/Menu FX/Popups");
		// The integer Random.Range excludes its upper bound, so here every clip index from 0 to
		// Length - 1 can be picked.
		AudioManager.SetAudioPlay(Camera.mainCamera.gameObject, list[UnityEngine.Random.Range(0, list.Length)] as AudioClip, 1f, false, 1, false, true);
		
		while(returnedButton == null)
			yield return null;
		
		BMManager.s_active = true;
		s_showingPopup = false;	
		AudioManager.SetAudioPlay(null, Resources.Load("Audio/SFX/Menu FX/Buttons/Click") as AudioClip, 0.5f, false, 1, false, true);
		
		if(returnedButton == LangText.GetText("QUIT_TUTORIAL"))
		{
			HCBattleTutorial.Skip();
			PluginManager.FlurryEvent("Tutorial Skipped");
		}
		
		// OK advances the index before NextStep runs, so the next call of this method reads the
		// following step's texts.
		if(returnedButton == LangText.GetText("OK"))
		{
			HCBattleTutorial.s_tutorialIndex++;
			popup.StartCoroutine(HCBattleTutorial.NextStep());
		}
		
		if(returnedButton == LangText.GetText("FIGHT"))
		{
			popup.StartCoroutine(HCBattleTutorial.StartFirstBattle());
			PluginManager.FlurryEvent("Tutorial FIGHT");
		}
	}
	
	/// <summary>
	/// Freezes the player, shows a first-battle hint while slowing time, then runs the matching
	/// HCFirstBattle action and gives control back.
	/// </summary>
	public static IEnumerator FirstBattle(FirstBattleType firstBattleType)
	{
		while(waiting || s_showAchievement)
			yield return null;
		
		returnedButton = null;
		BMManager.s_active = false;
		s_showingPopup = true;
		
		Popup popup = GetPopupManager();
		
		// The joystick handle is centred before movement is locked.
		Player.GetPlayer(false).m_playercontroller.Arrows_Joystick.m_dragObject.transform.localPosition = Vector3.zero;
		
		// WaitForSeconds follows Time.timeScale, so this 0.8 second delay is game time.
		yield return new WaitForSeconds(0.8f);
		
		Player.GetPlayer(false).CanReload = false;
			
		Player.GetPlayer(false).CanMove = false;
		
		Hashtable popUpLayout = new Hashtable();
		
		LangText.scrollPosition = Vector2.zero;
		
		string text 	= string.Empty;
		string header 	= string.Empty;
		Texture2D leftImage = null;
		Vector4 startSize 	= new Vector4(49, 51, 51, 49);
		Vector4 finalSize 	= popup.m_tutorialFinalSize;
		
		// Every first-battle hint has a single OK button; all three types use the smiling image.
		String[] buttons	= new String[]{LangText.GetText("OK")};
		
		switch(firstBattleType)
		{
		case FirstBattleType.Disarm:
			text = LangText.GetText("TUT_FIRST_BATTLE_DISARM");
			header = LangText.GetText("TUT_FIRST_BATTLE_HEADER_DISARM");
			leftImage	= Resources.Load("ProjectAssets/Textures/GUI/Bill/Billl_Sonriendo") as Texture2D;
			break;
			
		case FirstBattleType.HealPack:
			text = LangText.GetText("TUT_FIRST_BATTLE_HEAL_PACK");
			header = LangText.GetText("TUT_FIRST_BATTLE_HEADER_HEAL_PACK");
			leftImage	= Resources.Load("ProjectAssets/Textures/GUI/Bill/Billl_Sonriendo") as Texture2D;
			break;
			
		case FirstBattleType.Reload:
			text = LangText.GetText("TUT_FIRST_BATTLE_RELOAD");
			header = LangText.GetText("TUT_FIRST_BATTLE_HEADER_RELOAD");
			leftImage	= Resources.Load("ProjectAssets/Textures/GUI/Bill/Billl_Sonriendo") as Texture2D;
			break;
		}
		
		popUpLayout.Add("mainText", 		text);
		popUpLayout.Add("startSize", 		startSize);
		popUpLayout.Add("finalSize", 		finalSize);
		popUpLayout.Add("buttons", 			buttons);
		popUpLayout.Add("header", 			header);
		popUpLayout.Add("areaStyle", 		UniversalGUI.FindStyle("SuperOpaco"));
		popUpLayout.Add("leftImage", 		leftImage);
		popUpLayout.Add("headerLabelStyle",	UniversalGUI.FindStyle("Title"));
		popUpLayout.Add("textLabelStyle", 	UniversalGUI.FindStyle("PopupText"));
		popUpLayout.Add("imageLabelStyle",	UniversalGUI.FindStyle("PopupImages"));
		popUpLayout.Add("shadowedBackground",null);
		
		popup.StartCoroutine(NewBox(popUpLayout));
		UnityEngine.Object[] list = Resources.LoadAll("Audio/SFX/Menu FX/Popups");
		AudioManager.SetAudioPlay(Camera.mainCamera.gameObject, list[UnityEngine.Random.Range(0, list.Length)] as AudioClip, 1f, false, 1, false, true);
		
		// Slow-motion ramp while waiting: t grows by Time.deltaTime * 5, and since deltaTime
		// shrinks with timeScale the ramp slows as it goes. At 60 fps the first frame sets
		// timeScale to 1, the next about Lerp(1, 0.01, 0.083) = 0.92. The last value set is the
		// one for the last t below 1, so it stays a little above 0.01.
		float t = 0;
		while(returnedButton == null)
		{
			if(t < 1)
			{
				Time.timeScale = Mathf.Lerp(1, 0.01f, t);
				t += Time.deltaTime * 5;
			}
			yield return null;
		}
		
		AudioManager.SetAudioPlay(null, Resources.Load("Audio/SFX/Menu FX/Buttons/Click") as AudioClip, 0.5f, false, 1, false, true);
		
		BMManager.s_active = true;
		
		if(returnedButton == LangText.GetText("OK"))
		{
			switch(firstBattleType)
			{
			case FirstBattleType.Disarm:
				HCFirstBattle.LaunchAceptEnemyDisarm();
				break;
			case FirstBattleType.HealPack:
				HCFirstBattle.LaunchAceptUseHealPack();
				break;
			case FirstBattleType.Reload:
				HCFirstBattle.LaunchAceptUseReload();
				break;
			}
		}
		
		// Reload is only given back when HCFirstBattle reports reload use; movement is always
		// given back and normal time restored.
		if(HCFirstBattle.GetUseReload())
			Player.GetPlayer(false).CanReload = true;
			
		Player.GetPlayer(false).CanMove = true;
		
		Time.timeScale = 1;
		s_showingPopup = false;	
	}
	
	/// <summary>
	/// Shows the Odd23 rules once, then starts the first Odd23 play and clears the Odd23 tutorial
	/// flag.
	/// </summary>
	public static IEnumerator Odd23Rules()
	{
		while(waiting || s_showAchievement)
			yield return null;
		
		returnedButton = null;
		BMManager.s_active = false;
		
		Popup popup = GetPopupManager();
		
		Hashtable popUpLayout = new Hashtable();
		
		LangText.scrollPosition = Vector2.zero;
		
		Vector4 startSize 	= new Vector4(49, 51, 51, 49);
		Vector4 finalSize 	= popup.m_tutorialFinalSize;
		String[] buttons	= new String[]{LangText.GetText("OK")};
		
		popUpLayout.Add("mainText", 		LangText.GetText("TUT_ODD23"));
		popUpLayout.Add("startSize", 		startSize);
		popUpLayout.Add("finalSize", 		finalSize);
		popUpLayout.Add("buttons", 			buttons);
		// The header is a fixed text here, not a localized key.
		popUpLayout.Add("header", 			"ODD 23");
		popUpLayout.Add("areaStyle", 		UniversalGUI.FindStyle("SuperOpaco"));
		popUpLayout.Add("leftImage", 		Resources.Load("ProjectAssets/Textures/GUI/Bill/Billl_Sonriendo", typeof(Texture2D)) as Texture2D);
		popUpLayout.Add("headerLabelStyle",	UniversalGUI.FindStyle("Title"));
		popUpLayout.Add("textLabelStyle", 	UniversalGUI.FindStyle("PopupText"));
		popUpLayout.Add("imageLabelStyle",	UniversalGUI.FindStyle("PopupImages"));
		popUpLayout.Add("shadowedBackground",null);
		
		popup.StartCoroutine(NewBox(popUpLayout));
		
		while(returnedButton == null)
			yield return null;
		
		BMManager.s_active = true;
		s_showingPopup = false;	
		AudioManager.SetAudioPlay(null, Resources.Load("Audio/SFX/Menu FX/Buttons/Click") as AudioClip, 0.5f, false, 1, false, true);
		
		HCOdd23.LaunchFirstPlay();
		Settings.ShowOdd23Tutorial = false;
	}
	
	/// <summary>
	/// Shows an achievement.
	/// </summary>
	/// <param name="achievement"> The achievement to show.</param>
	public static void Achievement(Achievement achievement)
	{
		Popup popup = GetPopupManager();
		popup.StartCoroutine(popup.LaunchShowAchievement(achievement));
	}
	
	public static Achievement GetActualAchievementPopUp()
	{
		return s_achievement;
	}
	
	public static int GetItemID()
	{
		return s_itemID;
	}
	
	private IEnumerator LaunchShowAchievement(Achievement achievement)
	{
		// Coroutines run one after another within a frame, so the first waiting banner that sees
		// both flags clear claims the slot by setting s_showAchievement before yielding, and the
		// others keep waiting.
		while(s_showAchievement || waiting)
			yield return null;
		
		s_showAchievement = true;
		s_achievement = achievement;
		
		SetupAchievement(achievement);
		SetPositionAchievement();
		
		StartCoroutine(ShowAchievement());
	}
	
	/// <summary>
	/// Subscribes the share handler for the banner's lifetime, rebuilds the banner if it was lost,
	/// and fills the icon, background and texts from the achievement name: name + "_ON" for the
	/// icon, name and name + "_DESC" as text keys.
	/// </summary>
	private void SetupAchievement(Achievement achievement)
	{
		BMManager.ReturnButton += BMManager_ReturnButton;
		if(AchievementPopUp == null)
		{
			CreateAchievementPrefab();
		}
		
		
		AtlasLabel icon = AchievementPopUp.transform.FindChild("Icon").GetComponent<AtlasLabel>();
		AtlasLabel background = AchievementPopUp.transform.GetComponent<AtlasLabel>();
		TextMesh tittle = AchievementPopUp.transform.FindChild("Tittle_Label").GetComponent<TextMesh>();
		TextMesh description = AchievementPopUp.transform.FindChild("Description_Label").GetComponent<TextMesh>();
		icon.SetTexture(achievement.m_name + "_ON");
		background.SetTexture("Box_Item_OFF");
		tittle.text = LangText.GetText(achievement.m_name);
		description.text = LangText.GetText(achievement.m_name + "_DESC");
	}
	
	/// <summary>
	/// Detaches the banner so its scale is not inherited, then places it at the bottom centre of
	/// the screen just beyond the near clip plane and half its collider height lower, before
	/// parenting it to the camera so it moves with the view.
	/// </summary>
	private void SetPositionAchievement()
	{
		Camera camera = Camera.mainCamera;
		Vector3 localScale = new Vector3(ACHIEVEMENT_BATTLE_LOCALSCALE_X, ACHIEVEMENT_BATTLE_LOCALSCALE_Y, 1);
		if(DuelManager.GetDuelManager() == null)
		{
			localScale.x = ACHIEVEMENT_WORLD_LOCALSCALE_X;
			localScale.y = ACHIEVEMENT_WORLD_LOCALSCALE_Y;
		}
		
		AchievementPopUp.transform.parent = null;
		AchievementPopUp.transform.localScale = localScale;
		Vector3 position = camera.ScreenToWorldPoint(new Vector3(Screen.width * 0.5f, 0.0f, camera.nearClipPlane + 0.2f));
		position.y -= AchievementPopUp.collider.bounds.size.y / 2.0f;
		AchievementPopUp.transform.position = position;
		AchievementPopUp.transform.parent = camera.transform;
		AchievementPopUp.transform.localRotation = new Quaternion(0,180,0,0);
	}
	
	/// <summary>
	/// Strips "_Button" from the pressed button's name, so "Twitter_Button" becomes "Twitter"; only
	/// Facebook and Twitter trigger an achievement share.
	/// </summary>
	private void BMManager_ReturnButton (ButtonMesh button)
	{
		if(button == null)
			return;
		string buttonName = button.name.Replace("_Button", string.Empty);
		if(buttonName == "Facebook" || buttonName == "Twitter")
			PluginManager.Share(buttonName, PluginManager.ShareType.Achievement);
	}
	
	/// <summary>
	/// Shows the banner, slides it up over about one second, holds for ACHIEVEMENT_WAITING_TIME,
	/// slides it back and hides it. Each step adds DELTA_TIME_GUI and waits that long, so with a
	/// value of 0.05 each slide takes 20 steps.
	/// </summary>
	private IEnumerator ShowAchievement()
	{
		if(AchievementPopUp != null)
			HUDController.SetActiveRendererRecursively(AchievementPopUp.transform, true);
		AudioManager.SetAudioPlay(gameObject, Resources.Load("Audio/SFX/Menu FX/Alarms/Achievements") as AudioClip, 1f, false, 1, false, false);
		Vector3 actualPosition = AchievementPopUp != null ? AchievementPopUp.transform.localPosition : Vector3.zero;
		float startPositionY = AchievementPopUp != null ? AchievementPopUp.transform.localPosition.y : 0;
		// The banner rises 0.017 in a duel and 0.075 elsewhere; the duel manager is tested through
		// UnityEngine.Object's implicit bool conversion.
		float endPositionY = (AchievementPopUp != null ? AchievementPopUp.transform.localPosition.y : 0) + (DuelManager.GetDuelManager() ? 0.017f : 0.075f);
		float deltaTime = DELTA_TIME_GUI;
		float seconds = 0;
		
		while(seconds < 1.0f)
		{
			if(AchievementPopUp != null)
			{
				actualPosition.y = Mathf.Lerp(startPositionY, endPositionY, seconds);
				AchievementPopUp.transform.localPosition = actualPosition;
			}
			seconds += deltaTime;
			yield return new WaitForSeconds(deltaTime);
		}
		
		yield return new WaitForSeconds(ACHIEVEMENT_WAITING_TIME);
		
		// The slide back runs the same interpolation from 1 down toward 0; the first negative step
		// ends the loop and Mathf.Lerp clamps, so the banner never goes below its start height.
		seconds = 1.0f;
		while(seconds > 0)
		{
			if(AchievementPopUp != null)
			{
				actualPosition.y = Mathf.Lerp(startPositionY, endPositionY, seconds);
				AchievementPopUp.transform.localPosition = actualPosition;
			}
			seconds -= deltaTime;
			yield return new WaitForSeconds(deltaTime);
		}
		if(AchievementPopUp != null)
		{
			AchievementPopUp.transform.parent = null;
			HUDController.SetActiveRendererRecursively(AchievementPopUp.transform, false);
		}
		
		// Unsubscribing and clearing the flag here lets waiting dialogs and queued banners
		// proceed.
		BMManager.ReturnButton -= BMManager_ReturnButton;
		s_showAchievement = false;
	}
	
	/// <summary>
	/// Shows a random tip box at once, without waiting for other popups, touching returnedButton or
	/// disabling input, and without buttons or a startSize key.
	/// </summary>
	public static void Tip()
	{
		Popup popup = GetPopupManager();
		Hashtable popUpLayout = new Hashtable();
		
		LangText.scrollPosition = Vector2.zero;
		
		string scene = Application.loadedLevelName;
		// The integer Random.Range excludes its upper bound, so the Online scene picks from 1 to 5
		// and every other scene from 1 to 13; for example Online with index 3 reads
		// TUT_L_GENERIC_ONLINE_3.
		int textCount = string.Equals(scene, "Online") ? 6 : 14;
		int index = UnityEngine.Random.Range(1, textCount);
		string indexT = "TUT_L_GENERIC_" + scene.ToUpper() + "_" + index;
		object[] loadArray = Resources.LoadAll("ProjectAssets/Textures/GUI/Bill", typeof(Texture2D));
		Texture2D character = loadArray[UnityEngine.Random.Range(0, loadArray.Length-1)] as Texture2D;
		
		popUpLayout.Add("mainText",		LangText.GetText(indexT));
		popUpLayout.Add("finalSize",	new Vector4(2,4,98,30));
		popUpLayout.Add("header", 		LangText.GetText("TUT_L_HEADER"));
		popUpLayout.Add("areaStyle", 		UniversalGUI.FindStyle("SuperOpaco"));
		popUpLayout.Add("leftImage", 		character);
		popUpLayout.Add("GUIskin", 			UniversalGUI.GetSkin());
		popUpLayout.Add("headerLabelStyle",	UniversalGUI.FindStyle("Title"));
		popUpLayout.Add("textLabelStyle", 	UniversalGUI.FindStyle("PopupText"));
		popUpLayout.Add("imageLabelStyle",	UniversalGUI.FindStyle("PopupImages"));
		
		popup.StartCoroutine(NewBox(popUpLayout));
	}
}
