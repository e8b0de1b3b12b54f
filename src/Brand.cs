/*
 * Drives the startup scene: it plays an intro movie, starts the items XML download, and waits for
 * user data while a connection exists. It then opens MainMenu if saved games exist, or else loads
 * WorldMap and has that scene's HCManager create factions.
 */
using UnityEngine;
using System.Collections;

public class Brand : UniversalManager
{
	public void Start()
	{
		base.Start();
		// Check other managers and let's go!
		StartCoroutine(WaitLoadScene());
		Screen.sleepTimeout = SleepTimeout.NeverSleep;
	}
	
	IEnumerator WaitLoadScene()
	{
		Handheld.PlayFullScreenMovie("Video/CalvoTia.mp4", Color.black, FullScreenMovieControlMode.CancelOnInput, FullScreenMovieScalingMode.AspectFit);
		yield return new WaitForSeconds(1.5f);
		UniversalGUI.DownloadItemsXML();
		
		StartCoroutine(SetUpItemXML());
		
		// Wait for download user data
		while (!Platform.GetPlatform().GetUserData() && Platform.GetPlatform().GetHasConnection()) {
			yield return null;
		}
		
		if (DataBase.CountGames() > 0)
			Application.LoadLevel("MainMenu");
		else {	
			// Keeps this object alive through the async load so the coroutine can resume in the
			// new scene, find the HCManager, and only then destroy itself.
			DontDestroyOnLoad(gameObject);
			// Creating while loading
			AsyncOperation async = Application.LoadLevelAsync("WorldMap");
			yield return async;
			HCManager manager = FindSceneObjectsOfType(typeof(HCManager))[0] as HCManager;
			manager.StartCoroutine(manager.CreateFactions());
			Destroy(gameObject);
		}
	}
	
	IEnumerator SetUpItemXML()
	{
		while(UniversalGUI.getHasList() == -1)
		{
			yield return null;
		}
		if(UniversalGUI.getHasList() == 0){
			StartCoroutine(Popup.Alert(Popup.AlertType.NoInternet, LangText.GetText("MSG_NOINTERNET")));
		}
	}
}
