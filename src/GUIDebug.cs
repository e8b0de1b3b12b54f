/*
 * An on-screen console: while enabled, it captures every distinct log message through
 * Application.RegisterLogCallback, and OnGUI lists them in a scroll view. A +/- button toggles
 * between a collapsed strip along the bottom 5% of the screen and a full-screen panel. The bottom
 * row also shows the processor type, the DebugVersion text, the current language and an FPS
 * reading that Update refreshes every updateInterval seconds. In the Battle scene, the expanded
 * panel offers WIN and LOSE buttons that end the duel through DuelManager.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class GUIDebug : MonoBehaviour
{
	private string proccesor;
	private string DebugVersion = "(v843 24/10/2012)";
	private List<string> debugtext = new List<string>();
	/// <summary>
	/// This is the initial collapsed rect; it is rebuilt in OnGUI from the current Screen size each
	/// time the panel is toggled.
	/// </summary>
	private Rect area = new Rect(0, Screen.height * 0.95f, Screen.width, Screen.height * 0.05f);
	private Vector2 scroll = Vector2.zero;
	private bool Hide = true;
	public static bool active = true;
	public static bool event_active = false;
	private float Alpha = 1;
	private Player player;
	private Achievement achive;
	private Character selectedBoss;
	private string Language;
	
	public  float updateInterval = 0.5f;
	private float accum = 0; // FPS accumulated over the interval
	private int frames = 0; // Frames drawn over the interval
    private float timeleft; // Left time for current interval
	private string FPS;

	void OnEnable()
	{
		Application.RegisterLogCallback(HandleLog);
		proccesor = SystemInfo.processorType;
	}
	
	void OnDisable()
	{
		Application.RegisterLogCallback(null);
	}
	
	void HandleLog(string logString, string stackTrace, LogType type)
	{
		// Duplicates are skipped by exact text, so a message logged every frame shows once; the
		// stack trace and log type are not kept.
		if(!debugtext.Contains(logString))
		debugtext.Add (logString);
	}
	
	void OnGUI ()
	{
		if(active)
		{
			GUILayout.BeginArea(area, string.Empty, "box"); // Not visible background of the scrollview
			GUILayout.BeginVertical();
			
			if(!Hide)
			{
			GUILayout.BeginHorizontal();
			GUILayout.FlexibleSpace();
			GUILayout.Label("Console");
			GUILayout.FlexibleSpace();
			GUILayout.EndHorizontal();
			
			if (!Hide && Application.loadedLevelName == "Battle")
			{
				if(GUILayout.Button("WIN", GUILayout.MaxWidth(Screen.width * 0.1f))) 
				{
					DuelManager.GetDuelManager().GameOver(true, DuelManager.s_earnedMoney);
				}
				if(GUILayout.Button("LOSE", GUILayout.MaxWidth(Screen.width * 0.1f))) 
				{
					DuelManager.GetDuelManager().GameOver(false, DuelManager.s_earnedMoney);
				}
			}
			
			scroll = GUILayout.BeginScrollView(scroll);
			
			foreach(string text in debugtext)
			{
			GUILayout.BeginHorizontal();
			GUILayout.FlexibleSpace();
			GUILayout.Label(text);
			GUILayout.FlexibleSpace();
			GUILayout.EndHorizontal();
			}
			
			GUILayout.EndScrollView();
			}
		
			GUILayout.FlexibleSpace();
			GUILayout.BeginHorizontal();
			if(GUILayout.Button((Hide == true)?"+":"-", GUILayout.MaxWidth(Screen.width * 0.1f))) 
			{
				if(Hide)
				{
					Hide = false;
					area = new Rect(0, Screen.height * 0f, Screen.width, Screen.height * 1f);
				}
				else
				{
					Hide = true;
					area = new Rect(0, Screen.height * 0.95f, Screen.width, Screen.height * 0.05f);
				}			
			}
			
			GUILayout.FlexibleSpace();
			GUILayout.Label(proccesor + " " + DebugVersion + " (" + Settings.currentLanguage + ") (" + FPS + ")");
			GUILayout.FlexibleSpace();
			
			if(GUILayout.Button("Clear", GUILayout.MaxWidth(Screen.width * 0.1f))) 
			{
				debugtext.Clear();
			}
			GUILayout.EndHorizontal();
			GUILayout.EndVertical();
			GUILayout.EndArea(); 
		}
	}
	
	
	private int ach_index = 1;
	void Update()
	{
		timeleft -= Time.deltaTime;
        // Sums the instantaneous FPS scaled by timeScale, and dividing by frames at the end of the
        // interval gives the average. For example, frames of 0.0166 s at timeScale 1 average about
        // 60 FPS. timeleft starts at 0, so the very first Update already posts a reading.
        accum += Time.timeScale / Time.deltaTime;
        ++frames;
		// Interval ended - update GUI text and start new interval
        if( timeleft <= 0.0 )
        {
            // display two fractional digits (f2 format)
            float fps = accum/frames;
            FPS = System.String.Format("{0:F2} FPS",fps);
            timeleft = updateInterval;
            accum = 0.0f;
            frames = 0;
        }
	}
}
