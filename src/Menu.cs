/*
 * Runs the main menu scene: it stops audio, shows the screens for the current state, passes
 * return-button events to the active controller, and removes the Continue button when no saved
 * world file exists. It then waits, requests the items XML and polls its status every half second.
 * Once the list is ready the state becomes MAIN. If games are recorded, the rate prompt and menu
 * are shown; otherwise a new game starts directly. SetMode switches which of the two controllers
 * is active.
 */
using UnityEngine;
using System.Collections;
using System.IO;

public class Menu : UniversalManager {
	public HCMain m_HCMain;
	public HCContinue m_HCContinue;

	private HUDController m_currentControler;
	public States m_currentState = States.NONE;
	
	public enum States
	{
		MAIN, CONTINUE, NONE, LOADING
	} 
	
	public override void Start()
	{
		AudioManager.StopAudioPlay();
		AudioManager.StopTrackPlay(false);

		base.Start();

		SetMode();

		BMManager.ReturnButton +=	BMManager_ReturnButton;
		
		// Editor runs look for the save file under the project data folder, while builds use the
		// persistent data path.
		if (Application.platform == RuntimePlatform.WindowsEditor ||
				Application.platform == RuntimePlatform.OSXEditor)
		{
			if (!File.Exists(Application.dataPath+"/Data/world.data")) 
				Destroy( m_HCMain.Continue_Button.gameObject );
		}
		else
		{
			if (!File.Exists(Application.persistentDataPath+"/Data/world.data")) 
				Destroy( m_HCMain.Continue_Button.gameObject );
		}

		StartCoroutine(  SetUp() );
	}
	
	public void OnDestroy(){
		
		// Unsubscribes from the static event so it stops calling into this destroyed menu.
		BMManager.ReturnButton -=	BMManager_ReturnButton;
	}

	public static Menu GetMenu()
	{
		if( FindSceneObjectsOfType(typeof(Menu)).Length > 0 ) return FindSceneObjectsOfType(typeof(Menu))[0] as Menu;
		else return null;			
	}
	
	public static void LaunchSetUp()
	{
		Menu menu = GetMenu ();
		menu.StartCoroutine( menu.SetUp() );
	}
	
	public static void LaunchSetMode()
	{
		Menu menu = GetMenu ();
		menu.SetMode();
	}
	
	void BMManager_ReturnButton (ButtonMesh button)
	{
		if(button != null)
		{
			m_currentControler.SetButtonAction( button );
		}
	}

	IEnumerator SetUp()
	{
		yield return new WaitForSeconds( 0.5f );

		UniversalGUI.DownloadItemsXML();
		StartCoroutine( SetUpItemXML() );
	}

	IEnumerator SetUpItemXML()
	{
		// A value of 1 means the list is ready and 0 shows the no-internet alert. Any other value
		// retries after 0.5 seconds.
		if(UniversalGUI.getHasList() == 1)
		{
			m_currentState = States.MAIN;

			if (DataBase.CountGames() > 0) 
			{
				RateThisApp();
				SetMode();
			}
			else 
			{
				Settings.s_firstPlay = true;
				m_HCMain.LaunchNewGame();
			}
		}
		else if(UniversalGUI.getHasList() == 0)
		{
			StartCoroutine( Popup.Alert( Popup.AlertType.NoInternet, LangText.GetText( "MSG_NOINTERNET"), 0, string.Empty, string.Empty, string.Empty, false ) );
		}
		else
		{
			yield return new WaitForSeconds( 0.5f );
			StartCoroutine( SetUpItemXML() );
		}
	}

	private void RateThisApp()
	{
		string rateTitle = LangText.GetText( "RATE_TITLE" );
		string rateMessage = LangText.GetText( "RATE_MESSAGE" );
		string urlRate = PluginManager.GetUrlRateThisApp();
		
		if( Application.platform == RuntimePlatform.IPhonePlayer )
		{
		}
		else if( Application.platform == RuntimePlatform.Android )
		{
			EtceteraAndroid.askForReviewNow( rateTitle, rateMessage, urlRate, false );
		}
	}
	
	void SetMode()
	{
		m_HCMain.StopAllCoroutines();
		m_HCContinue.StopAllCoroutines();
		
		switch(m_currentState)
		{
			case States.NONE:
				m_currentControler = null;
				
				m_HCMain.SetActive(false, true);
				m_HCContinue.SetActive(false, true);
				break;
			case States.MAIN:
				m_currentControler = m_HCMain;
				
				m_HCMain.SetActive(true, true);
				m_HCContinue.SetActive(false, true);
				break;
			case States.CONTINUE:
				m_currentControler = m_HCContinue;
				
				m_HCMain.SetActive(false, true);
				m_HCContinue.SetActive(true, true);
				break;
			// LOADING only hides the main controller, leaving the current controller and the
			// continue screen as they were.
			case States.LOADING:
				m_HCMain.SetActive(false, true);
				break;
		}
	}
} // END CLASS
