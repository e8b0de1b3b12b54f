/*
 * Runs an in-game social panel drawn with Unity's immediate-mode GUI, showing a player's
 * leaderboard rankings, achievements and an editable profile, all fetched through an m_apiBELLAVO
 * component. Awake and Start create the helper components, size the panel and send the first user,
 * leaderboard-name and achievement requests; each coroutine request reports back to a handler
 * method that stores the response and error code in fields. Every OnGUI call runs whatever method
 * currentGUIMethod points to (Hide, MainScreen or UpdateProfile), and those methods read the
 * stored responses to decide what to draw or re-request. Popups are opened through
 * TextBoxPlatform.NewBox, and their coroutines poll m_returnedButton, which the
 * TextBoxPlatform.ReturnButton event fills. Flag pairs such as m_gettedLeaderboards and
 * m_askingForScoreRanking keep a drawing method from sending a request again on every frame.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;
using JsonFx.Json;
using static clientPlatform.Responses;

public class Platform : UniversalGUI
{
	/// <summary>
	/// Longest nick the profile text field accepts; nicks in the header and ranking rows are also
	/// cut to this many characters.
	/// </summary>
	private const int NICK_LENGTH = 12;
	/// <summary>
	/// Page size of the ranking: each request asks for this many entries, and the down-page button
	/// appears only when a page comes back this full.
	/// </summary>
	private const int SIZE_LEADERBOARD_SHOW = 30;
	private const float SPEED_GUI_LAYOUT = 3.0f;
	/// <summary>
	/// Added per unit of (1 - Time.timeScale) in LerpRect, so the panel animation keeps moving when
	/// Time.timeScale is 0 and Time.deltaTime stops.
	/// </summary>
	public const float DELTA_TIME_GUI = 0.0375f;

	private enum MenuOptions
	{
		News,
		Highscores,
		Achievements,
		Challenges,
		Friends,
		Chat,
	};
	
	private enum TypeList
	{
		COUNTRY,
		REGION,
		REGION_BUTTON,
		TIME_LAPSE,
		LEADERBOARD
	}

	public delegate void GUIMethod ();
	/// <summary>
	/// Screen method that OnGUI calls every pass; assigning it switches screens. Awake starts it at
	/// Hide.
	/// </summary>
	public GUIMethod currentGUIMethod;
	/// <summary>
	/// Screen saved before an UPDATE request, so UpdateProfileHandler can restore it when the
	/// server rejects the change.
	/// </summary>
	public GUIMethod lastGUIMethod;

	private MenuOptions m_activeMenu = MenuOptions.Highscores; 
	/// <summary>
	/// m_nick, m_region and m_country hold the values last accepted by the server; the *U fields
	/// below hold the values being edited in the profile screen.
	/// </summary>
	private string m_nick = string.Empty; 
	private string m_region = string.Empty; 
	private string m_country = string.Empty;
	
	private string m_nickU = string.Empty;
	private string m_countryU = string.Empty;
	private string m_regionU = string.Empty;

	private int guiDepth = 2;

	private clientPlatform.apiBELLAVO m_apiBELLAVO;
	
	/// <summary>
	/// Configuration string taken from the game response in GetGameHandler and handed out through
	/// GetItemXmlString; stays null until that response succeeds.
	/// </summary>
	private string m_itemXmlString = null;

	//LOADING
	private LoadingPlatform m_loading = null;
	
	//DEBUG
	private bool m_debug = false;

	//ERRORS
	private bool m_errorNick = false;
	private bool m_errorCountry = false;

	//CONTROL
	private bool m_waitForUpdate = false;
	/// <summary>
	/// Set from the result of the last updateUser call in SelectRegionHandler and
	/// UpdateProfileHandler; cleared by Reset and Initialize.
	/// </summary>
	private bool m_updateAccept = false;

	// GUI STYLE AND KOOKIES
	private GUISkin m_skin = null;

	/// <summary>
	/// True while the panel should be open; MainScreen uses it to choose between growing towards
	/// m_workArea and shrinking towards m_startWorkArea.
	/// </summary>
	private bool m_showPlatform = false;

	/// <summary>
	/// Target rectangle of the open panel in screen pixels, computed once in SetWorkArea.
	/// </summary>
	public Rect m_workArea;
	/// <summary>
	/// Rectangle drawn this frame; LerpRect moves it a step towards m_workArea or m_startWorkArea
	/// on each call, and popups size themselves from it.
	/// </summary>
	private Rect m_actualWorkArea;
	private Rect m_startWorkArea;

	/// <summary>
	/// Popup size in the percentage form produced by GetVector4ForRect (left, top, right, bottom),
	/// used as the final size of message popups.
	/// </summary>
	private Vector4 m_finalSizePopUp;
	/// <summary>
	/// Pixel rectangle that list popups must fit inside; ListBox, SelectCountry and SelectRegion
	/// clamp their list height and top to it.
	/// </summary>
	private Rect m_finalSizePopUpList;
	
	public Texture2D m_avatar = null;
	private Vector2 m_scrollPosition = Vector2.zero;
	
	public Texture2D m_leaderboardsWhiteTexture = null;
	public Texture2D m_leaderboardsBlackTexture = null;
	public Texture2D m_achiviementsWhiteTexture = null;
	public Texture2D m_achiviementsBlackTexture = null;
	public Texture2D m_achievementDoneTexture = null;
	public Texture2D m_achievementToDoTexture = null;

	public Texture2D m_pixelEmpty = null;
	public Texture2D m_pixelFull = null;

	/// <summary>
	/// Rectangles of the placeholder labels, captured during Repaint and reused for GUI.Button
	/// calls on later events.
	/// </summary>
	private Rect m_regionButtonRect;
	private Rect m_timeLapseButtonRect;
	private Rect m_leaderboardButtonRect;
	private Rect m_countryButtonRect;

	/// <summary>
	/// Labels shown on the three leaderboard filter buttons; they are translated texts, and
	/// AskLeaderboard compares them against LangText results to pick the request.
	/// </summary>
	private string m_regionButton;
	private string m_timeLapseButton;
	private string m_leaderboardButton;

	/// <summary>
	/// Filters of the last ranking request; ShowLeaderboards compares them with the current button
	/// labels to detect a changed choice.
	/// </summary>
	private string m_lastRegionButton;
	private string m_lastTimeLapseButton;
	private string m_lastLeaderboardButton;

	private string[] m_countryList;
	private string[] m_regionList;

	private string[] m_regionButtonList;
	private string[] m_timeLapseButtonList;

	/// <summary>
	/// Shared result slot for all popups: every popup coroutine sets it to null, opens a box and
	/// waits until TextBox_ReturnButton stores the pressed label or "popUpCancelled".
	/// </summary>
	private string m_returnedButton = null;

	/// <summary>
	/// Heights measured during Repaint for the scroll view and its content; m_rectHeight sets the
	/// scroll offset after a page change.
	/// </summary>
	private float m_viewHeight = 0f;
	private float m_rectHeight = 0f;

	private clientPlatform.Responses.LeaderboardGetNamesResponseItem[] m_leaderboardResponseList = null;
	private string[] m_leaderboardNameList = null;
	
	/// <summary>
	/// Maps each translated leaderboard name to its server key; AskLeaderboard indexes it with the
	/// chosen name.
	/// </summary>
	private Dictionary<string, string> m_leaderboardDictionary = new Dictionary<string, string>();
	
	private string m_errorLeaderboard;

	private clientPlatform.Responses.AchievementGetAllResponseItem[] m_achievementResponseList = null;
	private clientPlatform.Responses.AchievementGetAllResponse m_achievementResponse = null;

	private string m_errorAchievements;
	
	public clientPlatform.Responses.ScoreGetRankingResponse m_rankingResponse = null;

	private clientPlatform.Responses.UserGetResponse m_userDataResponse = null;

	/// <summary>
	/// Set once a game response has arrived, whether or not it succeeded; exposed through
	/// GetUserData.
	/// </summary>
	private bool m_getUserData = false;
	/// <summary>
	/// Set only when the game response succeeds; while false, most successful handlers call
	/// RetrieveUserData again.
	/// </summary>
	private bool m_getUserDataDone = false;
	private bool m_askingForUserData = false;

	private string m_errorUserData;

	private bool m_hasConnection = false;

	/// <summary>
	/// Guards AskAchievements so only one achievements request is sent until something clears this
	/// flag.
	/// </summary>
	private bool m_gettedAchieves = false;
	public bool m_askAchievements = false;
	/// <summary>
	/// Cleared to make ShowLeaderboards send its requests on its next run; set again as soon as
	/// those requests are sent.
	/// </summary>
	private bool m_gettedLeaderboards = false;
	public bool m_askLeaderboards = false;
	private bool m_askingForScoreRanking = false;
	
	/// <summary>
	/// Zero-based rank of the first entry in the page being requested; copied into
	/// m_leaderboardFirstPositionShown when the response succeeds.
	/// </summary>
	private int m_leaderboardFirstPositionAsked = 0;
	private int m_leaderboardFirstPositionShown = 0;
	/// <summary>
	/// Key of the ranking entry the next page starts from; null asks from the top. With
	/// m_leaderboardReverse true the page is read backwards from that entry.
	/// </summary>
	private string m_leaderboardStartUUID = null;
	private bool m_leaderboardReverse = false;

	private bool m_retrievingNamesLeaderboards = false;

	/// <summary>
	/// True between BeginLoading and EndLoading; OnGUI swallows input events while it is set and
	/// the panel is shown.
	/// </summary>
	private bool m_isLoading = false;

	public void Awake()
	{
		currentGUIMethod = new GUIMethod(Hide);

		ID.SetUp ();

		// Only one TextBoxPlatform is kept in the scene; it draws every popup that this class
		// opens.
		if (FindSceneObjectsOfType(typeof(TextBoxPlatform)).Length == 0) 
		{
			this.gameObject.AddComponent<TextBoxPlatform> ();
		}
		
		// Must run before the LoadingPlatform and API setup below only because later code needs
		// m_workArea and the popup sizes; it reads only the screen size.
		SetWorkArea ();

		// The loading overlay lives on its own GameObject kept across scene loads, so it survives
		// like this component does.
		if (FindSceneObjectsOfType(typeof(LoadingPlatform)).Length == 0) 
		{
			GameObject newGO = new GameObject();
			m_loading = newGO.gameObject.AddComponent<LoadingPlatform>();
			DontDestroyOnLoad(newGO);
			m_loading.init();
			newGO.name = "LoadingPlatform";
		}

		// Only one API component is created. If one already exists, m_apiBELLAVO stays null in this
		// instance.
		if (FindSceneObjectsOfType(typeof(clientPlatform.apiBELLAVO)).Length == 0) 
		{
			m_apiBELLAVO = this.gameObject.AddComponent<clientPlatform.apiBELLAVO> ();
		}

		DontDestroyOnLoad(this);

		// These calls use m_apiBELLAVO, so they must come after the component is added.
		m_countryList = GetCountries ();
		m_regionList = GetRegions ("Spain");
	}

	public void Start()
	{
		base.Start ();

		// Lower GUI.depth values are drawn on top, so this depth decides how the panel stacks
		// against other OnGUI scripts.
		GUI.depth = guiDepth;

		m_skin = Resources.Load("PlatformResources/PlatformGUISkin") as GUISkin;

		// Mobile devices get the mobile fonts, tablets get the normal fonts under 220 dpi and the
		// larger ones from 220 dpi up; any other device type keeps the skin's own fonts.
		switch(UniversalGUI.GetDeviceType())
		{
		case TypeDevice.MOBILE:
			m_skin.FindStyle("LabelHeader").font = Resources.Load("PlatformResources/Textures/GUI/VERDANAB_Mobile") as Font;
			m_skin.FindStyle("LabelPlayer").font = Resources.Load("PlatformResources/Textures/GUI/VERDANAB_Mobile") as Font;
			m_skin.font = Resources.Load("PlatformResources/Textures/GUI/VERDANA_Mobile") as Font;
			break;
		case TypeDevice.TABLET:
			if(Screen.dpi < 220f)
			{
				m_skin.FindStyle("LabelHeader").font = Resources.Load("PlatformResources/Textures/GUI/VERDANAB") as Font;
				m_skin.FindStyle("LabelPlayer").font = Resources.Load("PlatformResources/Textures/GUI/VERDANAB") as Font;
				m_skin.font = Resources.Load("PlatformResources/Textures/GUI/VERDANA") as Font;
			}
			else
			{
				m_skin.FindStyle("LabelHeader").font = Resources.Load("PlatformResources/Textures/GUI/VERDANAB_MaxiTablet") as Font;
				m_skin.FindStyle("LabelPlayer").font = Resources.Load("PlatformResources/Textures/GUI/VERDANAB_MaxiTablet") as Font;
				m_skin.font = Resources.Load("PlatformResources/Textures/GUI/VERDANA_MaxiTablet") as Font;
			}
			break;
		}

		// Popups report the pressed button through this event; the handler writes it into
		// m_returnedButton, which all popup coroutines poll.
		TextBoxPlatform.ReturnButton += this.TextBox_ReturnButton;

		// The three requests are sent at once and finish in any order; each handler checks
		// m_getUserDataDone and asks for user data again if the game response has not yet
		// succeeded.
		RetrieveUserData();
		RetrieveNamesLeaderboardsData ();
		AskAchievements ();
	}

	public void OnGUI()
	{
		GUI.skin = m_skin;

		// While a request is loading with the panel open, input events are consumed before
		// drawing, so no button reacts until EndLoading. Layout and Repaint still run.
		if(m_isLoading && m_showPlatform && Event.current.type != EventType.Layout && Event.current.type != EventType.Repaint)
		{
			Event.current.Use();
		}

		// The full-screen area gives the current screen method a layout origin at the top-left
		// corner of the screen.
		GUILayout.BeginArea(new Rect(0,0, Screen.width, Screen.height));
		currentGUIMethod();
		GUILayout.EndArea();

		// After the panel draws, leftover mouse events are marked used so OnGUI handlers running
		// later in the frame see them as used.
		if(m_showPlatform)
		{
			IgnoreEvents();
		}
	}
	
	// STATIC METHODS

	public static Platform GetPlatform()
	{
		// Returns the first Platform found in the scene; if none exists, indexing the empty array
		// throws IndexOutOfRangeException.
		return FindSceneObjectsOfType(typeof(Platform))[0] as Platform;
	}

	// METHODS //
	
	// SET METHODS //

	public void SetPlatformText(){
		// Sets the filter labels and their popup choices from LangText; these strings must match
		// the ones AskLeaderboard looks up, or no ranking request branch matches.
		m_regionButton = LangText.GetText ("GLOBAL");
		m_timeLapseButton = LangText.GetText ("HISTORICAL"); 
		m_regionButtonList = new string[3]{LangText.GetText ("GLOBAL"), LangText.GetText ("NATIONAL"), LangText.GetText ("LOCAL")};
		m_timeLapseButtonList = new string[2]{LangText.GetText ("HISTORICAL"), LangText.GetText ("WEEKLY")};
	}

	// GET METHODS //

	public bool GetUserData()
	{
		// True once a game response has arrived, successful or not.
		return m_getUserData;
	}

	public bool GetHasConnection()
	{
		return m_hasConnection;
	}

	/// <summary>
	/// Hiding switches to MainScreen rather than Hide, so MainScreen can shrink the panel back to
	/// m_startWorkArea with LerpRect.
	/// </summary>
	public void SetShowPlatform(bool showPlatform)
	{
		m_showPlatform = showPlatform;
		if(!showPlatform)
		{
			currentGUIMethod = MainScreen;
		}
	}

	/// <summary>
	/// Static access to the configuration string of the first Platform in the scene; null until
	/// GetGameHandler has stored a successful response.
	/// </summary>
	public static string GetItemXmlString()
	{
		Platform platform = (FindSceneObjectsOfType(typeof(Platform))[0] as Platform);
		return platform.m_itemXmlString;
	}

	public Rect GetWorkArea()
	{
		return m_workArea;
	}

	// METODOS AUXILIARES //

	private void SetWorkArea()
	{
		// Builds a 4:3 base width from the screen height. Screen.height/3 is integer division: a
		// 1920x1080 screen gives 360*4 = 1440, so x = 960 - 720 + 172.8 = 412.8, width = 1296*0.95
		// = 1231.2, y = 248.4 and height = 756.
		float widthBase = Screen.height/3*4;
		float xGUI = Screen.width/2 - widthBase/2f + widthBase*0.12f;
		float widthPopUp = (widthBase - widthBase*0.1f) * 0.95f;
		float yGUI = Screen.height*0.23f;
		float heightPopUp = Screen.height*0.7f;

		m_workArea = new Rect (xGUI, yGUI, widthPopUp, heightPopUp);

		m_finalSizePopUp = GetVector4ForRect(new Rect(m_workArea.x + m_workArea.width*0.25f, m_workArea.y + m_workArea.height*0.15f, m_workArea.width*0.5f, m_workArea.height*0.7f), m_workArea.width, m_workArea.height);
		m_finalSizePopUpList = new Rect(m_workArea.x + m_workArea.width*0.2f, m_workArea.y + m_workArea.height*0.1f, m_workArea.width*0.6f, m_workArea.height*0.8f);

		// The panel grows out of, and shrinks back to, a zero-sized point left of the panel at 90%
		// of the screen height; at 1080p that point is (-202.8, 972).
		m_startWorkArea =  new Rect(xGUI-widthPopUp*0.5f, Screen.height*0.9f, 0, 0);
		m_actualWorkArea = m_startWorkArea;
	}

	// METODOS PARA EL SERVIDOR //

	private void TextBox_ReturnButton(string returnedButton)
	{
		// Stores the pressed popup button so the waiting popup coroutine leaves its polling loop.
		m_returnedButton = returnedButton;
	}

	private void RetrieveUserData()
	{
		// Cleared in RetrieveUserDataHandler; ShowLeaderboards uses it to avoid sending a second
		// user request while one is pending.
		m_askingForUserData = true;

		StartCoroutine(m_apiBELLAVO.getInfoUser (RetrieveUserDataHandler));
	}
	
	/// <summary>
	/// On success, copies nick, country and region into both the stored and the edit fields and
	/// asks for the game configuration. On failure, clears the response and keeps the first
	/// connection or server failure code for the screens to display.
	/// </summary>
	private void RetrieveUserDataHandler(UserGetResponse response)
	{
		m_askingForUserData = false;
		
		if(response.done())
		{
			m_hasConnection = true;
			
			// Game configuration is requested only after user data succeeds; its handler sets
			// m_getUserDataDone, which ends the retry calls in the other handlers.
			StartCoroutine(m_apiBELLAVO.getGame (GetGameHandler));
			
			m_userDataResponse = response;
			m_errorUserData = null;
			
			// A null nick keeps the previous m_nick, while a null country or region becomes an
			// empty string; the empty values are what ListBox checks before forcing a country
			// choice.
			if (m_userDataResponse.nick != null) 
			{
				m_nick = m_userDataResponse.nick;
			}
			if (m_userDataResponse.country != null) 
			{
				m_country = m_userDataResponse.country;
			}
			if (m_userDataResponse.country == null) 
			{
				m_country = string.Empty;
			}
			if (m_userDataResponse.region != null) 
			{
				m_region = m_userDataResponse.region;
			}
			if (m_userDataResponse.region == null) 
			{
				m_region = string.Empty;
			}
			
			// The edit fields start from the accepted values, so opening the profile screen shows
			// what the server holds.
			m_nickU = m_nick;
			m_countryU = m_country;
			m_regionU = m_region;
		}
		else
		{
			m_userDataResponse = null;

			if(m_debug)
			{
				StartCoroutine(UserError(response.errors));
			}
			
			// Only CONNECTION_FAILED and SERVER_FAILED are stored, the first one found wins, and
			// other codes leave m_errorUserData as it was.
			for(int i = 0; i < response.errors.Length; i++)
			{
				if(response.errors[i].getCode().Equals("CONNECTION_FAILED"))
				{
					m_errorUserData = "CONNECTION_FAILED";
					break;
				}
				else if(response.errors[i].getCode().Equals("SERVER_FAILED"))
				{
					m_errorUserData = "SERVER_FAILED";
					break;
				}
			}
		}
	}

	/// <summary>
	/// m_retrievingNamesLeaderboards stays true until the handler ends, so ShowLeaderboards does
	/// not send this request twice.
	/// </summary>
	private void RetrieveNamesLeaderboardsData()
	{
		m_retrievingNamesLeaderboards = true;
		
		StartCoroutine(m_apiBELLAVO.getNamesLeaderboard (RetrieveNamesLeaderboardsDataHandler));
	}

	/// <summary>
	/// Builds the list of translated leaderboard names and the name-to-key dictionary, and selects
	/// the first name as the current leaderboard. On failure the name list is set to null, so
	/// ShowLeaderboards requests the names again the next time its send step runs.
	/// </summary>
	private void RetrieveNamesLeaderboardsDataHandler(LeaderboardGetNamesResponse response)
	{
		if(response.done())
		{
			m_leaderboardResponseList = response.leaderboards.ToArray();
			m_errorLeaderboard = null;
			m_leaderboardNameList = new string[m_leaderboardResponseList.Length];
			
			// j counts only the leaderboards that have a translation; the array keeps its full
			// length, so entries past j stay null when some names lack a translation.
			int j = 0;
			for(int i = 0; i < m_leaderboardResponseList.Length; i++)
			{
				if(LangText.GetText(m_leaderboardResponseList[i].name) != null)
				{
					m_leaderboardNameList[j] = LangText.GetText(m_leaderboardResponseList[i].name);
					j++;
					m_leaderboardDictionary.Add(LangText.GetText(m_leaderboardResponseList[i].name), m_leaderboardResponseList[i].key);
				}
			}

			// Selects the first translated leaderboard as the default filter, which
			// ShowLeaderboards then compares with m_lastLeaderboardButton to send the first
			// ranking request.
			m_leaderboardButton = m_leaderboardNameList[0];

			if(!m_getUserDataDone)
			{
				RetrieveUserData ();
			}
		}
		else
		{
			Debug.Log ("RetrieveNamesLeaderboardsDataHandler malo");
			// Stays true only when no error is a connection or server failure; only then are the
			// errors shown (debug) or logged. A connection or server code is kept in
			// m_errorLeaderboard instead.
			bool serverFailed = true;
			foreach(clientPlatform.Error err in response.errors){
					Debug.Log (err.ToString());
				if(err.getCode() == "SERVER_FAILED" || err.getCode() == "CONNECTION_FAILED")
				{
					serverFailed = false;
					m_errorLeaderboard = err.getCode();
					break;
				}
			}
			if(serverFailed)
			{
				if(m_debug)
				{
					StartCoroutine(UserError(response.errors));
				}
				else
				{
					Debug.Log("RetrieveNamesLeaderboards failed, errors: "+JsonWriter.Serialize(response.errors));
				}
			}
			m_leaderboardNameList = null;
		}
		m_retrievingNamesLeaderboards = false;
	}

	/// <summary>
	/// Picks one of six ranking calls from the region label (GLOBAL, LOCAL or NATIONAL) and the
	/// time label (HISTORICAL or anything else, which is weekly). The paging fields give the start
	/// entry and direction, and the dictionary gives the leaderboard key.
	/// </summary>
	private void AskLeaderboard(string regionFilter, string timeFilter, string typeFilter)
	{
		BeginLoading();

		m_askingForScoreRanking = true;
		
		if (regionFilter.Equals(LangText.GetText("GLOBAL")))
		{
			if (timeFilter.Equals(LangText.GetText("HISTORICAL")))
			{
				StartCoroutine(m_apiBELLAVO.getGlobalHistoricalRanking(m_leaderboardDictionary[typeFilter], m_leaderboardStartUUID, 
				                                                      SIZE_LEADERBOARD_SHOW, m_leaderboardReverse, AskLeaderboardsHandler));
			} 
			else 
			{
				StartCoroutine(m_apiBELLAVO.getGlobalWeeklyRanking(m_leaderboardDictionary[typeFilter], m_leaderboardStartUUID, 
				                                                  SIZE_LEADERBOARD_SHOW, m_leaderboardReverse, AskLeaderboardsHandler));
			}
		} 
		else if (regionFilter.Equals(LangText.GetText("LOCAL"))) 
		{
			if (timeFilter.Equals(LangText.GetText("HISTORICAL"))) 
			{
				StartCoroutine(m_apiBELLAVO.getLocalHistoricalRanking(m_leaderboardDictionary[typeFilter], m_leaderboardStartUUID, 
				                                                     SIZE_LEADERBOARD_SHOW, m_leaderboardReverse, AskLeaderboardsHandler));
			} 
			else 
			{
				StartCoroutine(m_apiBELLAVO.getLocalWeeklyRanking(m_leaderboardDictionary[typeFilter], m_leaderboardStartUUID, 
				                                                 SIZE_LEADERBOARD_SHOW, m_leaderboardReverse, AskLeaderboardsHandler));
			}
		} 
		else if (regionFilter.Equals(LangText.GetText("NATIONAL"))) 
		{
			if (timeFilter.Equals(LangText.GetText("HISTORICAL"))) 
			{
				StartCoroutine(m_apiBELLAVO.getNationalHistoricalRanking(m_leaderboardDictionary[typeFilter], m_leaderboardStartUUID, 
				                                                        SIZE_LEADERBOARD_SHOW, m_leaderboardReverse, AskLeaderboardsHandler));
			} 
			else 
			{
				StartCoroutine(m_apiBELLAVO.getNationalWeeklyRanking(m_leaderboardDictionary[typeFilter], m_leaderboardStartUUID, 
				                                                    SIZE_LEADERBOARD_SHOW, m_leaderboardReverse, AskLeaderboardsHandler));
			}
		}

		// Recorded even before the response arrives, so ShowLeaderboards sees no change on the
		// next frame and sends no second request for the same filters.
		m_lastRegionButton = regionFilter;
		m_lastTimeLapseButton = timeFilter;
		m_lastLeaderboardButton = typeFilter;
	}
	
	/// <summary>
	/// A success stores the page and makes the asked start position the shown one. A failure resets
	/// paging to the top, clears the ranking and keeps the first connection or server failure code.
	/// </summary>
	private void AskLeaderboardsHandler(ScoreGetRankingResponse response)
	{
		EndLoading();

		m_askingForScoreRanking = false;
		
		if(response.done())
		{
			m_askLeaderboards = true;
			
			m_errorLeaderboard = null;
			
			m_rankingResponse = response;
		
			if(!m_getUserDataDone)
			{
				RetrieveUserData ();
			}
			
			// Paging only moves after a successful response; for example, a down-page request from
			// 30 asked 60, and rows are numbered from 61 only once this line runs.
			m_leaderboardFirstPositionShown = m_leaderboardFirstPositionAsked;
		}
		else
		{
			// Resets paging so the next request after a failure starts again from the top of the
			// ranking.
			m_leaderboardFirstPositionAsked = 0;
			m_leaderboardStartUUID = null;
			m_leaderboardReverse = false;
			
			m_rankingResponse = null;
		
			if(m_debug)
			{
				StartCoroutine(UserError(response.errors));
			}
			else
			{
				Debug.Log("AskLeaderboards failed, errors: "+JsonWriter.Serialize(response.errors));
			}

			for(int i = 0; i < response.errors.Length; i++)
			{
				if(response.errors[i].getCode().Equals("CONNECTION_FAILED"))
				{
					m_errorLeaderboard = "CONNECTION_FAILED";
					break;
				}
				else if(response.errors[i].getCode().Equals("SERVER_FAILED"))
				{
					m_errorLeaderboard = "SERVER_FAILED";
					break;
				}
			}

		}
	}
	
	/// <summary>
	/// Sends a request only when m_gettedAchieves is false, then sets it; ShowAchievements calls
	/// this every frame, so the flag stops repeated requests until SetAchievement, the menu button,
	/// LaunchMainScreen or Reset clears it.
	/// </summary>
	private void AskAchievements()
	{
		if(!m_gettedAchieves)
		{
			m_gettedAchieves = true;

			BeginLoading();

			StartCoroutine(m_apiBELLAVO.getAchievements (AskAchievementsHandler));
		}

	}
	
	/// <summary>
	/// Stores the achievement list and counts the completed ones for the header. A failure stores
	/// an empty response object so ShowAchievements passes its null check and shows the error text
	/// instead.
	/// </summary>
	private void AskAchievementsHandler(AchievementGetAllResponse response)
	{	
		EndLoading();
		if(response.done())
		{
			m_askAchievements = true;

			m_achievementResponse = response;
			
			m_errorAchievements = null;

			// total is the list length and myAchievements counts entries with achieved set; for 5
			// achievements with 2 achieved the header reads 2/5.
			m_achievementResponse.total = m_achievementResponse.achievements.Count;
			m_achievementResponse.myAchievements = 0;

			for(int i = 0; i < m_achievementResponse.achievements.Count; i++)
			{
				if(m_achievementResponse.achievements[i].achieved)
					m_achievementResponse.myAchievements++;
			}
			
			if(!m_getUserDataDone)
			{
				RetrieveUserData ();
			}
		}
		else
		{
			m_askAchievements = false;

			// m_gettedAchieves stays true after a failure, so no new request is sent until one of
			// the flag-clearing paths runs.
			m_achievementResponse = new AchievementGetAllResponse();

			if(m_debug)
			{
				StartCoroutine(UserError(response.errors));
			}
			else
			{
				Debug.Log("AskAchievements failed, errors: "+JsonWriter.Serialize(response.errors));
			}

			for(int i = 0; i < response.errors.Length; i++)
			{
				if(response.errors[i].getCode().Equals("CONNECTION_FAILED"))
				{
					m_errorAchievements = "CONNECTION_FAILED";
					break;
				}
				else if(response.errors[i].getCode().Equals("SERVER_FAILED"))
				{
					m_errorAchievements = "SERVER_FAILED";
					break;
				}
			}
		}
	}

	/// <summary>
	/// Finishes the user-data chain: a success marks the data as complete and stores the
	/// configuration string. m_getUserData is set in both cases.
	/// </summary>
	private void GetGameHandler(GameGetResponse response)
	{
		if(response.done())
		{
			m_getUserDataDone = true;

			m_itemXmlString = response.configuration;
		}
		else
		{
			if(m_debug)
			{
				StartCoroutine(UserError(response.errors));
			}
			else
			{
				Debug.Log("GetGame failed, errors: "+JsonWriter.Serialize(response.errors));
			}
		}
		m_getUserData = true;
	}
	
	/// <summary>
	/// Copies the server's country list into m_countryList and returns that same array, which Awake
	/// then assigns to m_countryList again.
	/// </summary>
	private string[] GetCountries()
	{
		string[] countries = m_apiBELLAVO.getCountries();
		m_countryList = new string[countries.Length];
		
		for (int i = 0; i < countries.Length; i++)
		{
			m_countryList[i] = countries[i];
		}
		
		return m_countryList;
	}
	
	private string[] GetRegions(string country)
	{
		return m_apiBELLAVO.getRegions(country);
	}
	
	/// <summary>
	/// Sends an achievement for the given goal key; a successful response refreshes the achievement
	/// list.
	/// </summary>
	public void SetAchievement(string goalKey)
	{
		m_gettedAchieves = false;
		
		StartCoroutine(m_apiBELLAVO.setAchievements (goalKey, SetAchievementHandler));
	}

	/// <summary>
	/// Sends a score and clears m_gettedLeaderboards, so the ranking is requested again the next
	/// time the leaderboard view is drawn.
	/// </summary>
	public void SetScore(string leaderboardKey, long punt)
	{
		m_gettedLeaderboards = false;
		
		StartCoroutine(m_apiBELLAVO.setScore (leaderboardKey, punt, SetScoreHandler));
	}
	
	private void SetAchievementHandler(AchievementCreateResponse response)
	{
		if(response.done())
		{
			if(!m_getUserDataDone)
			{
				RetrieveUserData ();
			}
			
			// Clears the guard again right before AskAchievements so the refreshed list is always
			// requested after a new achievement.
			m_gettedAchieves = false;
			AskAchievements();
		}
		else
		{
			// Stores the current screen as the one to return to; the failure itself is only shown
			// (debug) or logged.
			lastGUIMethod = currentGUIMethod;
			
			if(m_debug)
			{
				StartCoroutine(UserError(response.errors));
			}
			else
			{
				Debug.Log("setAchievement failed, errors: "+JsonWriter.Serialize(response.errors));
			}
		}
	}

	private void SetScoreHandler(ScoreCreateResponse response)
	{
		if(response.done())
		{
			if(!m_getUserDataDone)
			{
				RetrieveUserData ();
			}
		}
		else
		{
			lastGUIMethod = currentGUIMethod;
			
			if(m_debug)
			{
				StartCoroutine(UserError(response.errors));
			}
			else
			{
				Debug.Log("setScore failed, errors: "+JsonWriter.Serialize(response.errors));
			}
		}
	}

	// CORRUTINAS Y GUI METHODS //

	// MOVIMIENTO DE PANEL //

	private Rect LerpRect(Rect fromRect, Rect toRect)
	{
		// The step is the fraction of the remaining distance covered per call. At 60 fps with
		// timeScale 1, (0.0167 + 0) * 3 is about 0.05, so each frame moves 5% of the way; with
		// timeScale 0, deltaTime is 0 and the step is 0.0375 * 3 = 0.1125.
		float lerpSpeed = (Time.deltaTime + DELTA_TIME_GUI*(1-Time.timeScale)) * SPEED_GUI_LAYOUT;

		return new Rect
			(
				Mathf.Lerp(fromRect.x, toRect.x, lerpSpeed), Mathf.Lerp(fromRect.y, toRect.y, lerpSpeed),
				Mathf.Lerp(fromRect.width, toRect.width, lerpSpeed), Mathf.Lerp(fromRect.height, toRect.height, lerpSpeed)
				);
	}

	private Vector4 GetVector4ForRect(Rect rect, float width, float height)
	{
		// Converts a pixel rectangle to percentages of the given size as (left, top, right,
		// bottom); a rect at (25, 15) of size 50x70 inside 100x100 gives (25, 15, 75, 85).
		return new Vector4(rect.x/width*100f, rect.y*100f/height, (rect.x+rect.width)*100f/width, (rect.y+rect.height)*100f/height);
	}
	
	private string LimitLengthString(string input, int numChar)
	{
		// Cuts the string to at most numChar characters; "12.345678" with 5 becomes "12.34".
		if (input.Length > numChar) 
		{
			return input.Substring(0,numChar);
		}
		return input;
	}
	
	// OTROS METODOS //

	private void Reset() 
	{
		// reset necessary variables
		m_nickU = string.Empty;
		// Clears the edit fields, the error flags and the achievement guard; Initialize refills
		// the edit fields before the profile screen is opened again.
		m_countryU = string.Empty;
		m_regionU = string.Empty;
		m_updateAccept = false;
		m_gettedAchieves = false;
		m_errorNick = false;
		m_errorCountry = false;
	}

	/// <summary>
	/// Copies the accepted nick, country and region into the edit fields, so a cancelled edit never
	/// shows half-typed values.
	/// </summary>
	private void Initialize() 
	{
		// initialize
		m_nickU = m_nick;
		m_countryU = m_country;
		m_regionU = m_region;
		m_updateAccept = false;
	}

	/// <summary>
	/// Returns to the main panel and clears both request guards, so the next frames fetch fresh
	/// rankings and achievements.
	/// </summary>
	public void LaunchMainScreen()
	{
		currentGUIMethod = MainScreen;
		m_gettedLeaderboards = false;
		m_gettedAchieves = false;
		
		m_askAchievements = true;
		m_askLeaderboards = true;
	}

	private void UpdateProfileScreen()
	{
		currentGUIMethod = UpdateProfile;
	}

	// CORRUTINAS

	private IEnumerator ListBox (Rect rect, string startValue, TypeList typeList, string countryVar = "")
	{
		// Keeps the starting value so the country list popup can mark the previous choice.
		string previousReturnButton = startValue;

		m_returnedButton = null;

		Hashtable popUpLayout = new Hashtable();
		string[] listBox = new string[0];

		switch(typeList)
		{
		case TypeList.COUNTRY:
			listBox = m_countryList;
			break;
		case TypeList.REGION:
			listBox = GetRegions(countryVar);
			break;
		case TypeList.REGION_BUTTON:
			listBox = m_regionButtonList;
			break;
		case TypeList.TIME_LAPSE:
			listBox = m_timeLapseButtonList;
			break;
		case TypeList.LEADERBOARD:
			listBox = m_leaderboardNameList;
			break;
		default:
			break;
		}

		// Clamp gives an int, so the /2 is integer division. With a list area 400 high, a button
		// 40 high and 5 items, the list starts at 200 - 20*2 = 160 and is 40*5 + 1 = 201 high; it
		// is never placed above the list area top or made taller than the list area.
		float startHeightList = m_finalSizePopUpList.height/2f - rect.height/2f*(Mathf.Clamp(listBox.Length,1,10)/2);
		if(startHeightList < m_finalSizePopUpList.y)
			startHeightList = m_finalSizePopUpList.y;
		float heightList = (rect.height * Mathf.Clamp(listBox.Length,1,10) + 1);
		if(heightList > m_finalSizePopUpList.height)
			heightList = m_finalSizePopUpList.height;

		// The popup grows from a 1-pixel strip under the pressed button to its final list
		// rectangle, both in percent of the current panel size.
		Rect startRect = new Rect(rect.x, rect.y + rect.height, rect.width, 1);
		Rect endRect = new Rect(m_finalSizePopUpList.x, startHeightList, m_finalSizePopUpList.width, heightList);
		Vector4 startSize = GetVector4ForRect(startRect, m_actualWorkArea.width, m_actualWorkArea.height);
		Vector4 finalSize = GetVector4ForRect(endRect, m_actualWorkArea.width, m_actualWorkArea.height);

		popUpLayout.Add("GUIskin", m_skin);
		popUpLayout.Add("startSize", startSize);
		popUpLayout.Add("finalSize", finalSize);
		popUpLayout.Add("listBox", listBox);
		popUpLayout.Add("listBoxStart", startValue);
		
		// Only the country list receives the previous choice as a separate entry.
		if(typeList == TypeList.COUNTRY)
		{
			popUpLayout.Add("previousButtonName", previousReturnButton);
		}
		
		StartCoroutine(TextBoxPlatform.NewBox(popUpLayout));
		
		// Waits one frame at a time until TextBox_ReturnButton fills m_returnedButton.
		while(m_returnedButton == null)
		{
			yield return null;
		}
		
		// "popUpCancelled" is the value that reports a closed popup; in that case none of the
		// selected values change.
		if(m_returnedButton != "popUpCancelled")
		{
			switch(typeList)
			{
				case TypeList.COUNTRY:
					// Choosing a country also selects the first region of that country, so country
					// and region always match in the edit fields.
					m_regionU = m_apiBELLAVO.getRegions(m_returnedButton)[0];
					m_countryU = m_returnedButton;
				break;
				case TypeList.REGION:
					m_regionU = m_returnedButton;
				break;
				case TypeList.REGION_BUTTON:
					m_regionButton = m_returnedButton;
					// Choosing National or Local with no stored country and region first forces
					// country and region selection. Leaderboard requests are paused through
					// m_waitForUpdate until SelectRegionHandler answers or a popup is cancelled.
					if(m_regionButton.Equals(LangText.GetText("NATIONAL")) || m_regionButton.Equals(LangText.GetText("LOCAL")))
				{
					if (m_country == string.Empty && m_region == string.Empty)
					{
						m_waitForUpdate = true;
						StartCoroutine(SelectCountry());
					}
				}
				break;
				case TypeList.TIME_LAPSE:
					m_timeLapseButton = m_returnedButton;
				break;
				case TypeList.LEADERBOARD:
					m_leaderboardButton = m_returnedButton;
				break;
			default:
				break;
			}
		}
	}

	/// <summary>
	/// First step of the forced location choice: opens the country list and, on a choice, sets the
	/// first region and opens SelectRegion. Cancelling clears m_waitForUpdate so leaderboard
	/// requests resume.
	/// </summary>
	private IEnumerator SelectCountry () 
	{
		m_returnedButton = null;

		Hashtable popUpLayout = new Hashtable();
		string header = LangText.GetText("SELECT_COUNTRY");

		// Same placement rule as in ListBox, with rows one tenth of the panel height tall.
		float startHeightList = m_finalSizePopUpList.height/2f - m_actualWorkArea.height*0.1f/2f*(Mathf.Clamp(m_countryList.Length,1,10)/2);
		if(startHeightList < m_finalSizePopUpList.y)
			startHeightList = m_finalSizePopUpList.y;
		float heightList = (m_actualWorkArea.height*0.1f * Mathf.Clamp(m_countryList.Length,1,10) + 1);
		if(heightList > m_finalSizePopUpList.height)
			heightList = m_finalSizePopUpList.height;

		Rect endRect = new Rect(m_finalSizePopUpList.x, startHeightList, m_finalSizePopUpList.width, heightList);
		// Start size in GetVector4ForRect's percentage form, a box of almost no size at the middle
		// of the panel.
		Vector4 startSize = new Vector4(49f, 51f, 51f, 49f);
		Vector4 finalSize = GetVector4ForRect(endRect, m_actualWorkArea.width, m_actualWorkArea.height);
		
		popUpLayout.Add("GUIskin", m_skin);
		popUpLayout.Add("startSize", startSize);
		popUpLayout.Add("finalSize", finalSize);
		popUpLayout.Add("header", header);
		popUpLayout.Add("listBox", m_countryList);
		// Passed to TextBoxPlatform with the country and region lists; ListBox does not pass it.
		popUpLayout.Add("ignoreOutPulsations", true);
		
		StartCoroutine(TextBoxPlatform.NewBox(popUpLayout));
		
		while(m_returnedButton == null)
		{
			yield return null;
		}
		
		if(m_returnedButton != "popUpCancelled")
		{
			// The first region of the chosen country becomes the edit value before SelectRegion
			// offers the full list.
			m_regionU = m_apiBELLAVO.getRegions(m_returnedButton)[0];;
			m_countryU = m_returnedButton;
			
			StartCoroutine(SelectRegion());
		}
		else
		{
			m_waitForUpdate = false;
		}
	}

	private IEnumerator SelectRegion ()
	{
		m_returnedButton = null;

		// Loads the regions of the country chosen in the edit fields; the popup list below uses
		// this array.
		m_regionList = GetRegions (m_countryU);

		Hashtable popUpLayout = new Hashtable();
		string header = LangText.GetText("SELECT_REGION");
		
		float startHeightList = m_finalSizePopUpList.height/2f - m_actualWorkArea.height*0.1f/2f*(Mathf.Clamp(m_regionList.Length,1,10)/2);
		if(startHeightList < m_finalSizePopUpList.y)
			startHeightList = m_finalSizePopUpList.y;
		float heightList = (m_actualWorkArea.height*0.1f * Mathf.Clamp(m_regionList.Length,1,10) + 1);
		if(heightList > m_finalSizePopUpList.height)
			heightList = m_finalSizePopUpList.height;
		
		Rect endRect = new Rect(m_finalSizePopUpList.x, startHeightList, m_finalSizePopUpList.width, heightList);
		Vector4 startSize = new Vector4(49f, 51f, 51f, 49f);
		Vector4 finalSize = GetVector4ForRect(endRect, m_actualWorkArea.width, m_actualWorkArea.height);
		
		popUpLayout.Add("GUIskin", m_skin);
		popUpLayout.Add("startSize", startSize);
		popUpLayout.Add("finalSize", finalSize);
		popUpLayout.Add("header", header);
		popUpLayout.Add("listBox", m_regionList);
		popUpLayout.Add("ignoreOutPulsations", true);
		
		StartCoroutine(TextBoxPlatform.NewBox(popUpLayout));
		
		while(m_returnedButton == null)
		{
			yield return null;
		}
		
		if(m_returnedButton != "popUpCancelled")
		{
			// In the profile screen the region is only stored for the UPDATE button; from the
			// leaderboard filter it is sent at once with the current nick.
			if (currentGUIMethod == UpdateProfile)
			{
				m_regionU = m_returnedButton;
			}
			else
			{
				m_regionU = m_returnedButton;
				StartCoroutine(m_apiBELLAVO.updateUser (m_nick, m_countryU, m_regionU, SelectRegionHandler));
			}
		}
		else
		{
			m_waitForUpdate = false;
		}
	}

	/// <summary>
	/// Commits the chosen country and region only when the server accepts them, and clears
	/// m_waitForUpdate in both cases so ranking requests resume.
	/// </summary>
	public void SelectRegionHandler(UserUpdateResponse response)
	{
		m_updateAccept = response.done();
		
		if(m_updateAccept)
		{
			m_country = m_countryU;
			m_region = m_regionU;
			
			if(!m_getUserDataDone)
			{
				RetrieveUserData ();
			}

			m_waitForUpdate = false;
		}
		else
		{
			if(m_debug)
			{
				StartCoroutine(UserError(response.errors));
			}
			else
			{
				Debug.Log("SelectRegion failed, errors: "+JsonWriter.Serialize(response.errors));
			}
			m_waitForUpdate = false;
		}
	}
	
	/// <summary>
	/// Draws the message for a stored error code: CONNECTION_FAILED has its own text, every other
	/// code shows the generic connection error text.
	/// </summary>
	private void ConexionError(string error)
	{
		if(error.Equals("CONNECTION_FAILED"))
		{
			GUILayout.Label(LangText.GetText("CONNECTION_FAILED"), GUI.skin.FindStyle("LabelLight"));
		}
		else
		{
			GUILayout.Label(LangText.GetText("CONNEXION_ERROR"), GUI.skin.FindStyle("LabelLight"));
		}
		GUILayout.FlexibleSpace();
	}

	/// <summary>
	/// m_isLoading is always set, but the overlay is shown only while the panel is visible and not
	/// on the Hide screen.
	/// </summary>
	private void BeginLoading()
	{
		m_isLoading = true;
		if(currentGUIMethod != Hide && m_showPlatform)
		{
			m_loading.setLoading (true);
		}
	}

	/// <summary>
	/// Clears both the flag and the overlay, whatever turned them on.
	/// </summary>
	private void EndLoading()
	{
		m_isLoading = false;
		m_loading.setLoading (false);
	}

	/// <summary>
	/// Marks mouse down, up and drag events as used; other event types pass through.
	/// </summary>
	private void IgnoreEvents()
	{
		switch(Event.current.type)
		{
			case EventType.MouseDown:
			case EventType.MouseUp:
			case EventType.MouseDrag:
				Event.current.Use();
				break;
		}
	}

	// GUI METHODS

	private void Hide()
	{
		
	}
	
	/// <summary>
	/// When shown, grows the panel and draws the sidebar, the content area, the bottom bar and the
	/// header. When hidden, it keeps shrinking the panel towards m_startWorkArea and draws nothing.
	/// </summary>
	private void MainScreen()
	{
		if(m_showPlatform)
		{
			m_actualWorkArea = LerpRect (m_actualWorkArea, m_workArea);

			// The sidebar takes a quarter of the panel width and the content the rest; the content
			// is split into a 90% tall menu area and a 10% bottom bar.
			float sidebarWidth = m_actualWorkArea.width*0.25f;
			float contentWidth = m_actualWorkArea.width*0.75f;
			
			GUILayout.BeginArea(new Rect(m_actualWorkArea.x, m_actualWorkArea.y, sidebarWidth, m_actualWorkArea.height), GUI.skin.box);
			GUILayout.BeginVertical();
			GUILayout.BeginHorizontal();
			
			GUILayout.Label(m_avatar, GUILayout.Height(sidebarWidth*0.5f), GUILayout.Width(sidebarWidth*0.5f));
			GUILayout.BeginVertical();
			
			if(GUILayout.Button("", GUI.skin.FindStyle("SettingsButton"), GUILayout.Width(sidebarWidth*0.5f), GUILayout.Height(sidebarWidth*0.5f)))
			{
				// Initialize runs first so the profile screen opens with the accepted values.
				Initialize();
				UpdateProfileScreen();
			}
			
			GUILayout.EndVertical();
			GUILayout.EndHorizontal();
			
			if(GUILayout.Button(m_activeMenu.Equals(MenuOptions.Highscores) ? m_leaderboardsWhiteTexture : m_leaderboardsBlackTexture, 
			                    m_activeMenu.Equals(MenuOptions.Highscores) ? GUI.skin.FindStyle("ActiveLabel") : GUI.skin.FindStyle("InactiveLabel"), 
			                    GUILayout.Width(sidebarWidth), GUILayout.Height(m_actualWorkArea.height*0.15f)))
			{	
				// Reopening the leaderboard tab resets the scroll position and clears
				// m_gettedLeaderboards, so ShowLeaderboards sends its requests again.
				m_askLeaderboards = true;
				m_scrollPosition = Vector2.zero;
				m_viewHeight = 0f;
				m_rectHeight = 0f;
				m_gettedLeaderboards = false;
				
				m_activeMenu = MenuOptions.Highscores;
			}
			if(GUILayout.Button(m_activeMenu.Equals(MenuOptions.Achievements) ? m_achiviementsWhiteTexture : m_achiviementsBlackTexture, 
			                    m_activeMenu.Equals(MenuOptions.Achievements) ? GUI.skin.FindStyle("ActiveLabel") : GUI.skin.FindStyle("InactiveLabel"), 
			                    GUILayout.Width(sidebarWidth), GUILayout.Height(m_actualWorkArea.height*0.15f)))
			{	
				m_askAchievements = true;
				m_gettedAchieves = false;
				m_scrollPosition = Vector2.zero;
				m_viewHeight = 0f;
				m_rectHeight = 0f;
				
				m_activeMenu = MenuOptions.Achievements;
			}
			
			GUILayout.EndVertical();
			GUILayout.EndArea();
			
			GUILayout.BeginArea(new Rect(m_actualWorkArea.x + sidebarWidth, m_actualWorkArea.y, contentWidth, m_actualWorkArea.height*0.9f), GUI.skin.FindStyle("GreyBox"));
			ShowMenu();
			GUILayout.EndArea();
			
			GUILayout.BeginArea(new Rect(m_actualWorkArea.x + sidebarWidth, m_actualWorkArea.y + m_actualWorkArea.height*0.9f, contentWidth, m_actualWorkArea.height*0.1f));
			if(GUILayout.Button(LangText.GetText("MORE_GAMES"), GUI.skin.FindStyle("BottomBar"), GUILayout.Width(contentWidth), GUILayout.Height(m_actualWorkArea.height*0.1f)))
			{
				// Opens one of two external pages depending on whether the player runs on iPhone.
				if(Application.platform == RuntimePlatform.IPhonePlayer)
				{
					Application.OpenURL("http://itunes.apple.com/es/artist/example-studios/id000000000"); 
				}
				else
				{
					Application.OpenURL("https://play.google.com/store/apps/developer?id=Example+Studios"); 
				}
			}
			
			IgnoreEvents();
			
			GUILayout.EndArea();
			// The header sits just above the panel, at 10% of its height.
			GUILayout.BeginArea(new Rect(m_actualWorkArea.x, m_actualWorkArea.y - m_actualWorkArea.height*0.1f, m_actualWorkArea.width, m_actualWorkArea.height*0.1f), GUI.skin.FindStyle("Header"));
			
			GUILayout.BeginVertical();
			GUILayout.FlexibleSpace();
			// Names of NICK_LENGTH characters or more are cut to the first NICK_LENGTH characters.
			GUILayout.Label(m_nick.Length < NICK_LENGTH? m_nick : m_nick.Substring(0,NICK_LENGTH), GUI.skin.FindStyle("LabelHeader"));
			GUILayout.FlexibleSpace();
			GUILayout.EndVertical();
			GUILayout.EndArea();
		}
		else
		{
			m_actualWorkArea = LerpRect (m_actualWorkArea, m_startWorkArea);
		}
	}

	private void ShowMenu()
	{
		GUILayout.BeginHorizontal();
		GUILayout.Space(m_actualWorkArea.width*0.01f);
		GUILayout.BeginVertical();
		GUILayout.Space(m_actualWorkArea.height*0.01f);
			
		// StartCoroutine runs the iterator up to its first yield at once, so these coroutines draw
		// inside the current layout group during this OnGUI call.
		switch(m_activeMenu)
		{
			case MenuOptions.Highscores:
				StartCoroutine(ShowLeaderboards());
				break;
			case MenuOptions.Achievements:
				StartCoroutine(ShowAchievements());
				break;
		}
		
		GUILayout.EndVertical();
		GUILayout.EndHorizontal();
	}
	
	/// <summary>
	/// Runs once per OnGUI pass. It first sends any missing requests, then draws a blank space, an
	/// error or the ranking page with the filter buttons, the paging buttons and the player's
	/// top-percent bar.
	/// </summary>
	private IEnumerator ShowLeaderboards()
	{
		// Names and user data are requested if missing and not already pending; the ranking is
		// requested only when both are present, so the first ranking waits for a later pass.
		if(!m_gettedLeaderboards)
		{
			if(m_leaderboardNameList == null && !m_retrievingNamesLeaderboards)
			{
				BeginLoading();
				RetrieveNamesLeaderboardsData();
			}
			
			if(m_userDataResponse == null && !m_askingForUserData)
			{
				BeginLoading();
				RetrieveUserData();
			}

			if(m_leaderboardNameList != null && m_userDataResponse != null)
			{
				BeginLoading();
				AskLeaderboard(m_regionButton, m_timeLapseButton, m_leaderboardButton);
			}
			m_gettedLeaderboards = true;
		}
		
		// While any request is pending and no ranking is stored yet, a blank block keeps the
		// layout height and drawing stops.
		if(m_retrievingNamesLeaderboards || m_askingForUserData || m_askingForScoreRanking)
		{
			if(m_rankingResponse == null)
			{
				GUILayout.BeginVertical();
				GUILayout.Space(m_actualWorkArea.height*0.89f);
				GUILayout.EndVertical();

				yield break;
			}
		}
		else
		{
			// With no request pending the overlay is cleared, and stored errors are shown in place
			// of the ranking.
			EndLoading();
			if(m_errorLeaderboard != null)
			{
				ConexionError(m_errorLeaderboard);

				yield break;
			}
			
			if(m_errorUserData != null)
			{
				ConexionError(m_errorUserData);
				
				yield break;
			}
			
			if(m_errorLeaderboard != null)
			{
				ConexionError(m_errorLeaderboard);
				
				yield break;
			}
		}

		// Reached when nothing is pending but no ranking was received.
		if(m_rankingResponse == null)
		{
			GUILayout.BeginVertical();
			GUILayout.Space(m_actualWorkArea.height*0.89f);
			GUILayout.EndVertical();

			yield break;
		}

		m_scrollPosition = GUILayout.BeginScrollView(m_scrollPosition, GUI.skin.label, GUILayout.Height(m_actualWorkArea.height*0.82f),GUILayout.Width(m_actualWorkArea.width*0.74f));
		if(!TextBoxPlatform.createBox)
		{
			// Drag scrolling is applied only while no popup is open, so dragging inside a popup
			// does not move the list.
			m_scrollPosition = LangText.DragFunction(m_scrollPosition, new Rect(m_actualWorkArea.x + 0.25f * m_actualWorkArea.width, m_actualWorkArea.y, 0.75f * m_actualWorkArea.width, m_actualWorkArea.height), 1);
		}
		
		GUILayout.BeginVertical();
		GUILayout.BeginHorizontal ();

		GUILayout.Space(0.007f*m_actualWorkArea.width);
		
		// An empty label reserves layout space; its rect is read during Repaint and then used by
		// GUI.Button, so the button is placed from the previous Repaint's layout.
		GUILayout.Label("", GUILayout.Width (0.22f*m_actualWorkArea.width), GUILayout.Height (0.1f*m_actualWorkArea.height));
		if(Event.current.type == EventType.repaint )
		{
			m_regionButtonRect =  GUILayoutUtility.GetLastRect();
		}
		if(GUI.Button(m_regionButtonRect, m_regionButton))
		{
			StartCoroutine(ListBox(m_regionButtonRect, m_regionButton, TypeList.REGION_BUTTON));
		}

		GUILayout.Space(0.02f*m_actualWorkArea.width);
		GUILayout.Label("", GUILayout.Width (0.22f*m_actualWorkArea.width), GUILayout.Height (0.1f*m_actualWorkArea.height));
		if(Event.current.type == EventType.repaint )
		{
			m_timeLapseButtonRect =  GUILayoutUtility.GetLastRect();
		}
		if(GUI.Button(m_timeLapseButtonRect, m_timeLapseButton))
		{
			StartCoroutine(ListBox(m_timeLapseButtonRect, m_timeLapseButton, TypeList.TIME_LAPSE));
		}

		GUILayout.Space(0.02f*m_actualWorkArea.width);
		GUILayout.Label("", GUILayout.Width (0.22f*m_actualWorkArea.width), GUILayout.Height (0.1f*m_actualWorkArea.height));
		if(Event.current.type == EventType.repaint )
		{
			m_leaderboardButtonRect =  GUILayoutUtility.GetLastRect();
		}
		// The leaderboard list opens only when the server returned more than one leaderboard.
		if(GUI.Button(m_leaderboardButtonRect, m_leaderboardButton) && m_leaderboardResponseList.Length > 1)
		{
			StartCoroutine(ListBox(m_leaderboardButtonRect, m_leaderboardButton, TypeList.LEADERBOARD));
		}
		GUILayout.Space(0.01f*m_actualWorkArea.width);

		GUILayout.EndHorizontal();
		
		// A changed region or time filter sends a new request with the current paging; while
		// m_waitForUpdate is set the request waits until the forced location choice ends.
		if(!m_regionButton.Equals(m_lastRegionButton) || !m_timeLapseButton.Equals(m_lastTimeLapseButton))
		{
			if(!m_waitForUpdate)
			{
				AskLeaderboard(m_regionButton, m_timeLapseButton, m_leaderboardButton);
			}
		}
		
		// A changed leaderboard also resets paging to the top before requesting.
		if(!m_leaderboardButton.Equals(m_lastLeaderboardButton) && !m_waitForUpdate)
		{
			m_leaderboardFirstPositionAsked = 0;
			m_leaderboardStartUUID = null;
			m_leaderboardReverse = false;
			
			AskLeaderboard(m_regionButton, m_timeLapseButton, m_leaderboardButton);
		}
		
		// The up-page button appears only after the first page has moved down.
		if(m_leaderboardFirstPositionShown > 0 && m_rankingResponse != null && m_userDataResponse != null)
		{
			GUILayout.BeginHorizontal();
			GUILayout.FlexibleSpace();
			if(GUILayout.Button("", GUI.skin.FindStyle("UpButton"), GUILayout.Width(m_actualWorkArea.width * 0.07f), GUILayout.Height(m_actualWorkArea.width * 0.035f)))
			{
				// Pages backwards from the first shown entry. From shown 60, the asked position
				// becomes 30; from shown 30 it becomes 0, and the code below then asks plainly
				// from the top.
				m_leaderboardStartUUID = m_rankingResponse.rankingSlice[0].key;
				m_leaderboardReverse = true;
				m_leaderboardFirstPositionAsked = m_leaderboardFirstPositionShown - SIZE_LEADERBOARD_SHOW;
				
				if(m_leaderboardFirstPositionAsked == 0)
				{
					m_leaderboardStartUUID = null;
					m_leaderboardReverse = false;
				}
				
				// The scroll view is placed near the bottom of the new page, continuing upward
				// from where the player left.
				m_scrollPosition = new Vector2(0, m_rectHeight * 0.9f);
				
				m_gettedLeaderboards = false;
			}
			GUILayout.FlexibleSpace();
			GUILayout.EndHorizontal();
		}
		
		if(m_rankingResponse.rankingSlice.Count == 0)
		{
			string style = "LabelLight";
				
			GUILayout.BeginHorizontal();
			GUILayout.FlexibleSpace();
			GUILayout.Label("No Scores", GUI.skin.FindStyle(style));
			GUILayout.FlexibleSpace();
			GUILayout.EndHorizontal();
		}

		// Entries are drawn with a divider between rows; the player's own entry uses the
		// LabelPlayer style.
		for(int i = 0; i < m_rankingResponse.rankingSlice.Count; i++)
		{
			if(i != 0)
				GUILayout.Label("", GUI.skin.FindStyle("Divider"));
			
			string style = "LabelLight";
			
			if(m_userDataResponse != null && m_rankingResponse.rankingSlice[i].userKey.Equals(m_userDataResponse.key))
			{
				style = "LabelPlayer";
			}
				
			GUILayout.BeginHorizontal();
			// Rank numbers continue across pages: with 30 shown before, the first row reads 31.
			GUILayout.Label(""+(m_leaderboardFirstPositionShown + i + 1) + "  ", GUI.skin.FindStyle(style));
			GUILayout.FlexibleSpace();
			GUILayout.Label(m_rankingResponse.rankingSlice[i].userNick.Length < NICK_LENGTH? m_rankingResponse.rankingSlice[i].userNick : m_rankingResponse.rankingSlice[i].userNick.Substring(0,NICK_LENGTH),
			                GUI.skin.FindStyle(style));
			GUILayout.FlexibleSpace();
			GUILayout.Label(" " + m_rankingResponse.rankingSlice[i].value, GUI.skin.FindStyle(style));
			GUILayout.EndHorizontal();
		}
		
		GUILayout.BeginHorizontal();
		GUILayout.FlexibleSpace();
		// The down-page button appears only when this page is full, since a shorter page ends the
		// ranking.
		if(m_rankingResponse.rankingSlice.Count == SIZE_LEADERBOARD_SHOW && GUILayout.Button("", GUI.skin.FindStyle("DownButton"), GUILayout.Width(m_actualWorkArea.width * 0.07f), GUILayout.Height(m_actualWorkArea.width * 0.035f)))
		{
			// The next page starts from the last shown entry's key and its first rank is 30
			// further on.
			m_leaderboardStartUUID = m_rankingResponse.rankingSlice[m_rankingResponse.rankingSlice.Count - 1].key;
			m_leaderboardFirstPositionAsked = m_leaderboardFirstPositionShown + SIZE_LEADERBOARD_SHOW;
			m_leaderboardReverse = false;

			m_scrollPosition = new Vector2(0, m_rectHeight * 0.1f);

			m_gettedLeaderboards = false;
		}

		GUILayout.FlexibleSpace();
		GUILayout.EndHorizontal();

		GUILayout.EndVertical();

		// Heights are read only during Repaint, when layout rects are final.
		if(Event.current.type == EventType.repaint )
		{
			if(GUILayoutUtility.GetLastRect().height != m_rectHeight)
				m_rectHeight = GUILayoutUtility.GetLastRect().height;
		}
		
		GUILayout.EndScrollView();
		
		if(Event.current.type == EventType.repaint)
		{
			if(GUILayoutUtility.GetLastRect().height != m_viewHeight)
				m_viewHeight = GUILayoutUtility.GetLastRect().height;
		}
	
		GUILayout.BeginVertical();
		GUILayout.BeginHorizontal();
		GUILayout.Label("", GUILayout.Width(m_actualWorkArea.width*0.73f), GUILayout.Height(m_actualWorkArea.height*0.07f));
		Rect rect = GUILayoutUtility.GetLastRect();
		GUILayout.EndHorizontal();

		// Background of the top-percent bar; the filled part is drawn on top of it from the right.
		GUI.DrawTexture (new Rect (rect.x, rect.y, rect.width, rect.height), m_pixelEmpty);

		if(m_rankingResponse.playerScoreKey == null || m_rankingResponse.playerScoreKey.Equals(string.Empty))
		{
			GUI.Label (rect, LangText.GetText("YOU_HAVENT_SCORE"), GUI.skin.FindStyle("LabelHeader"));
		}
		else
		{
			// The filled width is playerRelativePosition percent of the bar, drawn from the right
			// edge with a 1-pixel inset; at 25 on a 400-wide bar it is 98 pixels wide.
			GUI.DrawTexture (new Rect (rect.x + rect.width - ((float)m_rankingResponse.playerRelativePosition/100f * rect.width) + 1, rect.y + 1, ((float)m_rankingResponse.playerRelativePosition/100f * rect.width) - 2, rect.height - 2), m_pixelFull);
			// The percentage text is cut to 5 characters, so 12.345678 shows as 12.34 %.
			GUI.Label (rect, LangText.GetText("YOU_ARE_TOP")+" "+LimitLengthString((m_rankingResponse.playerRelativePosition * 100d / 100d).ToString(), 5)+" %", GUI.skin.FindStyle("LabelHeader"));
		}

		GUILayout.EndVertical();
		GUILayout.Space (m_actualWorkArea.height*0.01f);

		yield return true;
	}
	
	/// <summary>
	/// Runs once per OnGUI pass: asks for achievements if not yet asked, then draws an error,
	/// nothing, or the completed count and the list.
	/// </summary>
	private IEnumerator ShowAchievements()
	{
		AskAchievements();

		// Reads achievements every frame. An empty list is used until a response with achievements
		// has arrived.
		m_achievementResponseList = (m_achievementResponse != null && m_achievementResponse.achievements != null) ? m_achievementResponse.achievements.ToArray() : new AchievementGetAllResponseItem[0];
		
		// An error code takes priority over any stored list.
		if(m_errorAchievements != null)
		{
			ConexionError(m_errorAchievements);
			
			yield break;
		}

		// Nothing is drawn until the first response or the empty failure object is stored.
		if(m_achievementResponse == null)
		{
			yield break;
		}

		GUILayout.BeginHorizontal(GUI.skin.box, GUILayout.Width(m_actualWorkArea.width*0.73f), GUILayout.Height(m_actualWorkArea.height*0.05f));
		GUILayout.FlexibleSpace();
		GUILayout.Label(LangText.GetText("COMPLETED")+": "+m_achievementResponse.myAchievements+"/"+m_achievementResponse.total);
		GUILayout.FlexibleSpace();
		GUILayout.EndHorizontal();

		GUILayout.Space(0.01f*m_actualWorkArea.height);

		m_scrollPosition = GUILayout.BeginScrollView(m_scrollPosition, GUI.skin.label, GUILayout.Height(m_actualWorkArea.height*0.84f));
		if(!TextBoxPlatform.createBox)
		{
			m_scrollPosition = LangText.DragFunction(m_scrollPosition, new Rect(m_actualWorkArea.x + 0.25f * m_actualWorkArea.width, m_actualWorkArea.y, 0.75f * m_actualWorkArea.width, m_actualWorkArea.height), 1);
		}
		
		GUILayout.BeginVertical();
		for(int i = 0; i < m_achievementResponseList.Length; i++)
		{	
			GUILayout.BeginHorizontal(GUI.skin.box, GUILayout.Width(m_actualWorkArea.width*0.71f), GUILayout.Height(m_actualWorkArea.height*0.12f));
			
			GUILayout.BeginVertical();

			GUILayout.Space(m_actualWorkArea.height*0.02f);

			GUILayout.BeginHorizontal();

			GUILayout.Label("", GUILayout.Width(0.1f*m_actualWorkArea.height), GUILayout.Height(0.1f*m_actualWorkArea.height));
			// The done or to-do icon is drawn only during Repaint, over the space reserved by the
			// empty label.
			if(Event.current.type == EventType.repaint )
			{
				GUI.Label (GUILayoutUtility.GetLastRect(), m_achievementResponseList[i].achieved ? m_achievementDoneTexture : m_achievementToDoTexture);
			}

			GUILayout.Space(m_actualWorkArea.width*0.05f);
			GUILayout.BeginVertical();
			
			GUILayout.Label(LangText.GetText(m_achievementResponseList[i].goalName));
			GUILayout.Space(m_actualWorkArea.height*0.01f);
			GUILayout.Label(LangText.GetText(m_achievementResponseList[i].goalDescription));
			
			GUILayout.EndVertical();
			GUILayout.EndHorizontal();

			GUILayout.Space(m_actualWorkArea.height*0.02f);

			GUILayout.EndVertical();
			GUILayout.EndHorizontal();
			
			GUILayout.Space(0.01f*m_actualWorkArea.height);
		}
		GUILayout.EndVertical();
		
		GUILayout.EndScrollView();

		yield return true;
	}

	/// <summary>
	/// Draws the profile editor: avatar, title bar, nick field, country and region pickers, and
	/// Cancel and Update buttons. Edits go to the *U fields and are sent only by the Update button.
	/// </summary>
	private void UpdateProfile()
	{
		float labelWidth = m_actualWorkArea.width*0.3f;
		float nickFieldWidth = m_actualWorkArea.width*0.4f;
		float pickerWidth = m_actualWorkArea.width*0.4f;
		float leftMargin = m_actualWorkArea.width*0.15f;
		float labelGap = m_actualWorkArea.width*0.1f;
		
		float rowHeight = m_actualWorkArea.height*0.1f;
		float rowSpacing = m_actualWorkArea.height*0.05f;

		// The panel keeps growing towards m_workArea here too, so the editor animates in the same
		// way as the main screen.
		m_actualWorkArea = LerpRect (m_actualWorkArea, m_workArea);

		//------------ AVATAR ------------
		
		GUILayout.BeginArea(new Rect(m_actualWorkArea.x, m_actualWorkArea.y, m_actualWorkArea.width, m_actualWorkArea.height*0.4f), GUI.skin.box);
		GUILayout.BeginVertical();

		GUILayout.FlexibleSpace();
		GUILayout.BeginHorizontal();

		GUILayout.FlexibleSpace();
		GUILayout.Label(m_avatar, GUILayout.Height(m_actualWorkArea.height*0.3f), GUILayout.Width(m_actualWorkArea.height*0.3f));
		GUILayout.FlexibleSpace();

		GUILayout.EndHorizontal();
		GUILayout.FlexibleSpace();

		GUILayout.EndVertical();

		GUILayout.EndArea();
		
		//------------ BARRA TITULO ------------
		
		GUILayout.BeginArea(new Rect(m_actualWorkArea.x, m_actualWorkArea.y - m_actualWorkArea.height*0.1f, m_actualWorkArea.width, m_actualWorkArea.height*0.1f), GUI.skin.FindStyle("Header"));

		GUILayout.BeginVertical();
		GUILayout.FlexibleSpace();

		GUILayout.BeginHorizontal();
		GUILayout.FlexibleSpace();
		GUILayout.Label(LangText.GetText("EDIT"), GUI.skin.FindStyle("LabelHeader"));
		GUILayout.FlexibleSpace();
		GUILayout.EndHorizontal();

		GUILayout.FlexibleSpace();
		GUILayout.EndVertical();

		GUILayout.EndArea();

		//------------ INPUTS ------------
		
		GUILayout.BeginArea(new Rect(m_actualWorkArea.x, m_actualWorkArea.y + m_actualWorkArea.height*0.4f, m_actualWorkArea.width, m_actualWorkArea.height*0.5f), GUI.skin.box);
		
		GUILayout.BeginVertical();
		GUILayout.Space(rowSpacing);
		
		// ------------ CODENAME ------------
		
		GUILayout.BeginHorizontal();
		GUILayout.Space(leftMargin);
		
		GUILayout.Label(LangText.GetText("NICK"), m_errorNick?GUI.skin.FindStyle("LabelDarkError"):GUI.skin.FindStyle("LabelDark"), 
		                GUILayout.Width(labelWidth), GUILayout.Height(rowHeight));
		GUILayout.Space(labelGap);
		
		// The text field takes at most NICK_LENGTH characters.
		m_nickU = GUILayout.TextField(m_nickU, NICK_LENGTH, GUILayout.Width(nickFieldWidth), GUILayout.Height(rowHeight));
		// Removes everything but ASCII letters, digits, underscore and space; typing "Ana-Ñ_1"
		// leaves "Ana_1".
		m_nickU = Regex.Replace(m_nickU, @"[^a-zA-Z0-9_ ]", string.Empty);
		
		GUILayout.FlexibleSpace();
		GUILayout.EndHorizontal();

		GUILayout.Space(rowSpacing);
		
		// ------------ COUNTRY ------------
		
		GUILayout.BeginHorizontal();
		GUILayout.Space(leftMargin);
		
		GUILayout.Label(LangText.GetText("COUNTRY"), m_errorCountry?GUI.skin.FindStyle("LabelButtonError"):GUI.skin.FindStyle("LabelButton"), 
		                GUILayout.Width(labelWidth), GUILayout.Height(rowHeight));
		GUILayout.Space(labelGap);
		
		GUILayout.Label("", GUI.skin.button,
		                GUILayout.Width(pickerWidth), GUILayout.Height(rowHeight));
		if(Event.current.type == EventType.repaint )
		{
			m_countryButtonRect =  GUILayoutUtility.GetLastRect();
		}
		// Opens the country list; a choice also sets the first region of that country.
		if(GUI.Button(m_countryButtonRect, m_countryU))
		{
			StartCoroutine(ListBox(m_countryButtonRect, m_countryU, TypeList.COUNTRY));
		}
		
		GUILayout.EndHorizontal();

		GUILayout.Space(rowSpacing);
		
		// ------------ REGION ------------
		
		GUILayout.BeginHorizontal();
		GUILayout.Space(leftMargin);
		
		GUILayout.Label(LangText.GetText("REGION"), m_errorCountry?GUI.skin.FindStyle("LabelButtonError"):GUI.skin.FindStyle("LabelButton"), 
		                GUILayout.Width(labelWidth), GUILayout.Height(rowHeight));
		GUILayout.Space(labelGap);
		
		GUILayout.Label("", GUI.skin.button,
		                GUILayout.Width(pickerWidth), GUILayout.Height(rowHeight));
		if(Event.current.type == EventType.repaint )
		{
			m_regionButtonRect =  GUILayoutUtility.GetLastRect();
		}
		if(GUI.Button(m_regionButtonRect, m_regionU))
		{
			// With no country chosen yet, the region button starts the country then region
			// selection instead.
			if(m_countryU != string.Empty)
			{
				StartCoroutine(ListBox(m_regionButtonRect, m_regionU, TypeList.REGION, m_countryU));
			}
			else
			{
				StartCoroutine(SelectCountry());
			}
		}
		
		GUILayout.EndHorizontal();

		GUILayout.Space(rowSpacing);

		GUILayout.EndVertical();

		GUILayout.EndArea();
		
		//------------ BUTTONS ------------

		GUILayout.BeginArea(new Rect(m_actualWorkArea.x, m_actualWorkArea.y + m_actualWorkArea.height*0.9f, m_actualWorkArea.width, m_actualWorkArea.height*0.1f), GUI.skin.FindStyle("GreyBox"));
		GUILayout.BeginHorizontal();
		// Cancel drops the edits through Reset and returns to the main screen.
		if(GUILayout.Button(LangText.GetText("CANCEL"), GUILayout.Width(m_actualWorkArea.width*0.499f), GUILayout.Height(m_actualWorkArea.height*0.1f)))
		{
			Reset ();
			LaunchMainScreen();
		}
		GUILayout.Space(m_actualWorkArea.width*0.002f);
		if(GUILayout.Button(LangText.GetText("UPDATE"), GUILayout.Width(m_actualWorkArea.width*0.499f), GUILayout.Height(m_actualWorkArea.height*0.1f)))
		{
			// The current screen is saved so a rejected update can restore it.
			lastGUIMethod = currentGUIMethod;

			BeginLoading();
			StartCoroutine( m_apiBELLAVO.updateUser( m_nickU, m_countryU, m_regionU, UpdateProfileHandler) );
		}
		GUILayout.EndHorizontal();

		IgnoreEvents();

		GUILayout.EndArea();
	}

	/// <summary>
	/// On success, reloads the user data, shows the confirmation popup and clears the edit state.
	/// On failure, restores the previous screen, marks the nick or location labels in the error
	/// styles, and always shows the errors in a popup.
	/// </summary>
	public void UpdateProfileHandler(UserUpdateResponse response)
	{
		EndLoading();

		m_updateAccept = response.done();
		
		if(m_updateAccept)
		{
			RetrieveUserData();
			StartCoroutine(CompleteProfileDone());
			Reset ();
		}
		else
		{
			currentGUIMethod = lastGUIMethod;

			for(int i = 0; i < response.errors.Length; i++)
			{
				// A required or repeated nick flags the nick label; an invalid country or region
				// flags both the country and region labels, which share m_errorCountry.
				switch(response.errors[i].getCode())
				{
					case "USER_NICK_REQUIRED":
						m_errorNick = true;
						break;
					case "USER_NICK_REPEATED":
						m_errorNick = true;
						break;
					case "USER_COUNTRY_INVALID":
						m_errorCountry = true;
						break;
					case "USER_REGION_INVALID":
						m_errorCountry = true;
						break;
					default:
						break;
				}
			}
			
			StartCoroutine(UserError(response.errors));
		}
	}
	
	/// <summary>
	/// Shows the profile-updated message and waits for it to close; accepting or cancelling both
	/// return to the main screen with the panel shown.
	/// </summary>
	private IEnumerator CompleteProfileDone()
	{
		m_returnedButton = null;
		
		Hashtable popUpLayout = new Hashtable();
		string text = LangText.GetText("PROFILE_UPDATED");
		string[] buttonArray = new string[]{LangText.GetText("ACCEPT")};
		string header = LangText.GetText("PROFILE_UPDATED");
		
		Vector4 startSize = new Vector4(49f, 51f, 51f, 49f);
		Vector4 finalSize = m_finalSizePopUp;

		popUpLayout.Add("GUIskin", m_skin);
		popUpLayout.Add("startSize", startSize);
		popUpLayout.Add("finalSize", finalSize);
		popUpLayout.Add("buttons", buttonArray);
		popUpLayout.Add("header", header);
		popUpLayout.Add("mainText", text);

		StartCoroutine(TextBoxPlatform.NewBox(popUpLayout));
		// Requests the user data again while the popup is open, so the panel shows the new values
		// when it returns.
		RetrieveUserData();
		
		while(m_returnedButton == null)
		{
			yield return null;
		}
		
		if(m_returnedButton == LangText.GetText("ACCEPT") || m_returnedButton == "popUpCancelled")
		{
			LaunchMainScreen();
			
			m_showPlatform = true;
		}
	}

	private IEnumerator UserError(clientPlatform.Error[] errors)
	{	
		string text = string.Empty;

		m_returnedButton = null;
		
		Hashtable popUpLayout = new Hashtable();
		
		// Builds the message as the YOU_NEED text followed by each translated error code, with a
		// blank line between parts; two errors A and B give "YOU_NEED\n\nA\n\nB".
		text = LangText.GetText("YOU_NEED") + "\n\n";
		
		for(int i = 0; i < errors.Length; i++)
		{
			if(i != 0)
				text += "\n\n";
			text += LangText.GetText(errors[i].getCode());
		}
		
		Debug.Log ("TextError: " + text);
		
		string[] buttonArray = new string[]{LangText.GetText("ACCEPT")};
		string header = LangText.GetText("WARNING");
		
		Vector4 startSize = new Vector4(49f, 51f, 51f, 49f);
		Vector4 finalSize = m_finalSizePopUp;
		
		popUpLayout.Add("GUIskin", m_skin);
		popUpLayout.Add("startSize", startSize);
		popUpLayout.Add("finalSize", finalSize);
		popUpLayout.Add("buttons", buttonArray);
		popUpLayout.Add("header", header);
		popUpLayout.Add("mainText", text);
		StartCoroutine(TextBoxPlatform.NewBox(popUpLayout));
		
		// The coroutine ends once any button closes the popup; the pressed value is left in
		// m_returnedButton.
		while(m_returnedButton == null)
		{
			yield return null;
		}
	}
}
