/*
 * Draws the online menu with immediate-mode GUI on each OnGUI call and picks the view from
 * CurrentState. Buttons on the main view change that state or return to the MainMenu scene.
 */
using UnityEngine;


public class Online : UniversalGUI 
{
#region Fields
	public States CurrentState;
	
	public enum States
	{
		MAIN,
		WIFI,
		PLATFORM
	}
	
#endregion
	
	public override void OnGUI () 
	{
		base.OnGUI();

		switch(CurrentState)
		{
			case States.MAIN:
				MainView();
				break;
			case States.WIFI:
				Wifi3GView();
				break;
			case States.PLATFORM:
				PlatformView();
				break;
		}
	}
	
	public void MainView()
	{
		// The area starts at 13% of screen width and 45% of height and spans 75% by 50%. On a
		// 1000x800 screen that is x 130, y 360, 750 wide by 400 high.
		GUILayout.BeginArea( new Rect( Screen.width * 0.5f - Screen.width * 0.37f, Screen.height * 0.7f - Screen.height * 0.25f, Screen.width * 0.75f, Screen.height * 0.5f ), string.Empty, "box" );
		GUILayout.BeginVertical();
		
		if(GUILayout.Button(LangText.GetText("WIFI"), GUILayout.Height( Screen.height * 0.08f ) ) )
		{
			CurrentState = States.WIFI;
		}
		
		if(GUILayout.Button(LangText.GetText("PLATFORM"), GUILayout.Height( Screen.height * 0.08f ) ) )
		{
			CurrentState = States.PLATFORM;
		}

		GUILayout.FlexibleSpace();
		
		if(GUILayout.Button( LangText.GetText("BACK"), GUILayout.Height( Screen.height * 0.08f ) ) )
		{
			Application.LoadLevel( "MainMenu" );
		}

		GUILayout.EndVertical();
		GUILayout.EndArea();
	}
	
	public void Wifi3GView()
	{
		GUILayout.BeginArea( new Rect( 0, 0, Screen.width, Screen.height ), string.Empty, "box" );
		// Flexible spaces above and below centre the empty horizontal group vertically.
		GUILayout.FlexibleSpace();
		GUILayout.BeginHorizontal( GUILayout.Width( Screen.width * 0.9f ), GUILayout.Height( Screen.width * 0.7f ) );
		GUILayout.EndHorizontal();
		GUILayout.FlexibleSpace();
		GUILayout.EndArea();
	}
	
	public void PlatformView()
	{
	
	}
} // END CLASS
