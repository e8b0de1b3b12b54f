/*
 * A HUD panel with three tabs (offline achievements, offline statistics and online statistics),
 * chosen by m_currentStatsMode. Tab buttons route through SetButtonAction to a Show method that
 * sets the mode, plays a click and calls ControllerUpdate. ControllerUpdate relabels and
 * highlights the buttons, then calls LoadStats, which clears all labels and fills the chosen tab.
 * Achievements go to Stats_Scroll as one Hashtable per entry, while statistics are written as
 * newline-joined text. Update keeps the game-time label ticking while the offline statistics tab
 * is active.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class HCStatsCharacter : HUDController
{	
	public enum StatsMode
	{
		ACHIEVEMENT_OFFLINE,
		STATISTICS_OFFLINE,
		STATISTICS_ONLINE
	}
	
	public ButtonMesh	AchiviementsOff_Button,
						StatisticsOff_Button,
						StatisticsOn_Button;
	
	public TextMesh		Statistics_Label,
						StatisticsValue_Label,
						Game_Label,
						GameValue_Label,
						StatisticsOnline_Label,
						StatisticsOnlineValue_Label;
	
	public GameObject	StatisticsOff_Content,
						StatisticsOn_Content;

	public ScrollList Stats_Scroll;
	/// <summary>
	/// A one-pixel red texture built in Start and handed to every achievement row as its progress
	/// bar fill.
	/// </summary>
	private Texture2D m_pixelFull;
	
	public List<Hashtable >m_StatsHashtable = new List<Hashtable >();

	private StatsMode m_currentStatsMode = StatsMode.STATISTICS_OFFLINE;
	
	public void Start()
	{
		m_pixelFull = new Texture2D(1, 1); 
		m_pixelFull.SetPixel(0,0, Color.red);
		m_pixelFull.Apply();
	}
	
	public void Update()
	{
		if (m_currentStatsMode == StatsMode.STATISTICS_OFFLINE && m_active) 
		{
			// The value of StatList[0] is split as seconds into hours, minutes and seconds and
			// shown as hh:mm.ss. For example, 3725 gives 01:02.05, and hours above 99 print in
			// full.
			float value = Settings.StatList[0].Value;
			int hr 	= (int)(value / (60 * 60));
			int min = (int)((value / 60) % 60);
			int sec = (int)(value % 60);
			
			string timerString = hr.ToString("00") + ":" + min.ToString("00") + "." + sec.ToString("00");
			
			GameValue_Label.text = timerString;
		}
	}

	public override void SetButtonAction(ButtonMesh button)
	{
		base.SetButtonAction(button);
		
		// Only buttons registered in m_buttonMeshList are handled, matched by GameObject name;
		// achievement slots share one name and are told apart by m_ID.
		foreach( ButtonMesh b in m_buttonMeshList )
		{
			if (button == b)
			{
				switch (button.name)
				{
				case "AchiviementsOff_Button":
					ShowAchievementsOff();
					break;
				case "StatisticsOff_Button":
					ShowStatisticsOff();
					break;
				case "StatisticsOn_Button":
					ShowStatisticsOn();
					break;
				case "AchiviementOffSlot_Button":
					GetAchievement(button.m_ID);
					break;
				default:
					break;
				}
				break;
			}
		}
	}

	public override void ControllerUpdate ()
	{
		AchiviementsOff_Button.SetTextArray(new string[]{LangText.GetText("ACH_OFF")});
		StatisticsOff_Button.SetTextArray(new string[]{LangText.GetText("ST_OFF")});
		StatisticsOn_Button.SetTextArray(new string[]{LangText.GetText("ST_ON")});
		
		// Removes "_ON" from all three tab texture names first, then appends it to the current
		// tab's name only, so exactly one tab gets the _ON texture.
		AchiviementsOff_Button.SetTextures(AchiviementsOff_Button.m_textureName.Replace("_ON", string.Empty));
		StatisticsOff_Button.SetTextures(StatisticsOff_Button.m_textureName.Replace("_ON", string.Empty));
		StatisticsOn_Button.SetTextures(StatisticsOn_Button.m_textureName.Replace("_ON", string.Empty));
		switch (m_currentStatsMode)
		{
			case StatsMode.ACHIEVEMENT_OFFLINE:
				AchiviementsOff_Button.SetTextures(AchiviementsOff_Button.m_textureName + "_ON" );
				UpdateLists(transform);
				break;
			case StatsMode.STATISTICS_OFFLINE:
				StatisticsOff_Button.SetTextures(StatisticsOff_Button.m_textureName + "_ON" );
				break;
			case StatsMode.STATISTICS_ONLINE:
				StatisticsOn_Button.SetTextures(StatisticsOn_Button.m_textureName + "_ON" );
				break;
			default:
				break;
		}
				
		// Called before LoadStats reads the statistics lists.
		Settings.SetPercentGameComplete();
		
		LoadStats();
	}

	public override void SetActive (bool _value, bool doTransition = true)
	{	
		float m_fadeSpeed = 0.5f;
		// Hiding fades out right away. Showing either starts WaitForFade with half the fade speed
		// or, when doTransition is false, activates the panel, refreshes the lists, fades in and
		// reloads content at once.
		if(m_active && !_value)
		{
			StartCoroutine( Fade(m_FadingType.OUT, 0, m_fadeSpeed, 1, 0, 1, "_TintColor") );
			m_active = false;
		}
		else 
		if(!m_active && _value)
		{
			if (doTransition)
				StartCoroutine(WaitForFade(m_fadeSpeed / 2));
			else
			{
				m_active = true;
				UpdateLists(transform);
				StartCoroutine( Fade(m_FadingType.IN, 0, m_fadeSpeed, 1, 0, 1, "_TintColor") );
				ControllerUpdate();
			}
		}
	}

	private void GetAchievement(int buttonID)
	{
		if(Settings.s_cheatsActived)
		{
			// This runs only when Settings.s_cheatsActived is set. The slot's m_ID, counted from 0
			// in LoadAchievementsOff, is looked up at m_ID + 1 in AchivementList, and that
			// achievement's required stat is set to its required value before the tab is rebuilt.
			Achievement ach = Settings.AchivementList[buttonID + 1];
			Settings.StatList[ach.m_requiredStatID].Value = ach.m_requiredStatValue;
			
			ShowAchievementsOff();
			AudioManager.SetAudioPlay(null, Resources.Load("Audio/SFX/Menu FX/Buttons/Click") as AudioClip, 0.5f);
		}
	}

	private void ShowAchievementsOff()
	{
		m_currentStatsMode = StatsMode.ACHIEVEMENT_OFFLINE;
		// Update visual assetss
		ControllerUpdate();
		
		AudioManager.SetAudioPlay(null, Resources.Load("Audio/SFX/Menu FX/Buttons/Click") as AudioClip, 0.5f);
	}
	
	private void ShowStatisticsOff()
	{
		m_currentStatsMode = StatsMode.STATISTICS_OFFLINE;
		// Update visual assets
		ControllerUpdate();
		
		AudioManager.SetAudioPlay(null, Resources.Load("Audio/SFX/Menu FX/Buttons/Click") as AudioClip, 0.5f);
	}
	
	private void ShowStatisticsOn()
	{
		m_currentStatsMode = StatsMode.STATISTICS_ONLINE;
		// Update visual assets
		ControllerUpdate();
		
		AudioManager.SetAudioPlay(null, Resources.Load("Audio/SFX/Menu FX/Buttons/Click") as AudioClip, 0.5f);
	}

	private void LoadStats()
	{
		// Scroll renderers are hidden for every tab, and only LoadAchievementsOff turns them back
		// on.
		SetActiveRendererRecursively(Stats_Scroll.transform, false);
		
		m_StatsHashtable.Clear();
		
		Statistics_Label.text		= string.Empty;
		StatisticsValue_Label.text	= string.Empty;
		StatisticsOnline_Label.text		= string.Empty;
		StatisticsOnlineValue_Label.text		= string.Empty;
		Game_Label.text			= string.Empty;
		GameValue_Label.text		= string.Empty;
		
		switch (m_currentStatsMode)
		{
			case StatsMode.ACHIEVEMENT_OFFLINE:
				LoadAchievementsOff();
			break;
			case StatsMode.STATISTICS_OFFLINE:
				LoadStatisticsOff();
			break;
			case StatsMode.STATISTICS_ONLINE:
				LoadStatisticsOn();
			break;
			default:
				break;	
		}
	}
	
	private void LoadAchievementsOff()
	{
		SetActiveRendererRecursively(Stats_Scroll.transform, true);
		
		int achievementID = 0;
		
		foreach (Achievement ach in Settings.AchivementList.Values)
		{
			// Progress below 100 gives the disabled box, the _OFF badge and a percent text such as
			// 45%; at 100 or above, the text is the COMPLETED string.
			string boxTexture	= ach.m_progression < 100f ? "Box_Item_Disable_ON" : "Box_Item_ON";
			string badgeTexture = ach.m_name + (ach.m_progression < 100f ? "_OFF" : "_ON");
			string progress 	= ach.m_progression < 100f ? ach.m_progression + "%": LangText.GetText("COMPLETED");
			string[] Texts =
			{
				LangText.GetText(ach.m_name + "_DESC"),
				progress,
				LangText.GetText(ach.m_name)
			};
			
			KeyValuePair<float, Texture2D> 	progressBar = new KeyValuePair<float , Texture2D>(ach.m_progression, m_pixelFull);
			
			Hashtable table = new Hashtable();
			table.Add("TextureName", 		boxTexture);
			table.Add("AtlasType", 			AtlasResources.AtlasType.Generic);
			table.Add("Strings", 			Texts);
			// ButtonID counts rows from 0 in the enumeration order of AchivementList.
			table.Add("ButtonID", 			achievementID);
			table.Add("ChildTextureName", 	badgeTexture);
			table.Add("ChildAtlasType", 	AtlasResources.AtlasType.Achievements);
			table.Add("ProgressBar", 		progressBar);
			m_StatsHashtable.Add(table);
			
			achievementID ++;
		}
		
		Stats_Scroll.SetUp(m_StatsHashtable, ScrollList.Direction.DEFAULT, ScrollList.Alignment.DEFAULT, 0);
		UpdateLists(transform);
	}
	
	private void LoadStatisticsOff()
	{
		foreach(Statistic stat in Settings.StatList.Values)
		{
			if (!stat.Hidden)
			{
				// ST_GAME_TIME only sets its caption here, and Update fills in its value each
				// frame. ST_GAME_PERCENT gets a % sign, while other visible stats print their raw
				// value, one per line, so both labels stay aligned row by row.
				if (stat.Name == "ST_GAME_TIME")
				{
					Game_Label.text = LangText.GetText(stat.Name);
				}
				else 
				if (stat.Name == "ST_GAME_PERCENT")
				{
					Statistics_Label.text 		+= LangText.GetText(stat.Name) + "\n";
					StatisticsValue_Label.text 	+= stat.Value.ToString() + "%\n";
				}
				else
				{
					Statistics_Label.text		+= LangText.GetText(stat.Name) + "\n";
					StatisticsValue_Label.text 	+= stat.Value.ToString() + "\n";
				}
			}
		}

	}
	
	private void LoadStatisticsOn()
	{
		// The online list uses the same newline-joined layout, without special cases.
		foreach(Statistic stat in Settings.StatOnlineList.Values)
		{
			if (!stat.Hidden)
			{
				StatisticsOnline_Label.text		+= LangText.GetText(stat.Name) + "\n";
				StatisticsOnlineValue_Label.text 	+= stat.Value.ToString() + "\n";
			}
		}
	}
}
