/*
 * Runs the battle HUD: each frame it refreshes the event and timer labels, it fades in short cues
 * during the fight, and it plays the end-of-battle summary. DuelManager's static fields
 * s_eventMode and s_countDownTimer choose textures, label text and reward multipliers. SetResume
 * runs the ending. It plays the win, lose or death scene, then counts money and experience up over
 * about one second. LaunchLevelUp fires once when experience passes the level threshold and starts
 * SetLevelUp's colour blend. Tapping continue then calls LaunchReturnToWorld, which passes the
 * earned values to the manager that SetResume stored.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class HCBattle : HUDController
{
	public Transform ResumePanel;
	public Transform MessagePanel;
	public Transform YouLose;
	public Transform YoureDead;
	public Transform YouWin;
	public Transform TapToContinueBox;
	public Transform LevelUp;
	public Transform XPBoost;
	public Transform Perfect;
	
	public MeshRenderer Draw;
	public MeshRenderer GetReady;
	public MeshRenderer Reload;
	public MeshRenderer WaveCompleted;
	public MeshRenderer Headshot;
	public MeshRenderer Alert;
	public MeshRenderer Black;
	public MeshRenderer NightVision;
	public MeshRenderer SniperSights;
	public MeshRenderer SpeedLines;
	public MeshRenderer Flash;
	
	public TextMesh Message_Label;
	public TextMesh Money_Label;
	public TextMesh Diamond_Label;
	public TextMesh MoneyValue_Label;
	public TextMesh DiamondValue_Label;
	public TextMesh Exp_Label;
	public TextMesh Level_Label;
	public TextMesh Event_Label;
	public TextMesh Time_Label;
	public TextMesh Count_Label;
	public TextMesh YouLose_Label;
	
	public ButtonMesh TapToContinue_Button;
	public ButtonMesh Facebook_Button;
	public ButtonMesh Twitter_Button;

	public MeshRenderer ExperienceColorBackGround;
	public MeshRenderer ExperienceColorBar;

	/// <summary>
	/// Set by LaunchLevelUp; SetResume's count-up loop checks it so that only one level-up can
	/// happen per summary, and it also decides whether the share buttons may appear.
	/// </summary>
	public bool m_levelUp = false;
	
	protected DuelManager manager;

	/// <summary>
	/// Cleared by StopTimer when the summary starts, so Update stops rewriting the labels while the
	/// results are shown.
	/// </summary>
	private bool updateTimer = true;

	/// <summary>
	/// When a level-up during the summary lands on one of these levels, the Facebook and Twitter
	/// buttons are shown.
	/// </summary>
	private int[] SHARE_LEVELS = new int[] {5,10,15,25,35,50};
	/// <summary>
	/// Latches so each coloured font texture is loaded only on the first call of its setter.
	/// </summary>
	private bool ActionTextRed = false, ActionTextGreen = false, ActionTextYellow = false;
	/// <summary>
	/// Set in SetResume on a full-health win with no support used; it makes GetEarnedEXP and
	/// GetEarnedMoney multiply by 1.2.
	/// </summary>
	private bool perfect = false;

	/// <summary>
	/// Filled in by SetResume and handed to DuelManager.ReturnToWorld by LaunchReturnToWorld.
	/// </summary>
	protected int m_earnedMoney = 0;
	protected int m_earnedExp = 0;
	protected int m_earnedDiamond = 0;
	/// <summary>
	/// The level shown in the summary; it starts at the player's level, and LaunchLevelUp raises
	/// it, so later threshold checks in the loop use the new level.
	/// </summary>
	private int m_actualLevel = 0;
	
	/// <summary>
	/// Makes LaunchReturnToWorld act only on the first tap.
	/// </summary>
	protected bool m_tapToContinue = false;

	/// <summary>
	/// While true, SetButtonAction ignores every button press.
	/// </summary>
	protected bool m_showPlatform = false;

	/// <summary>
	/// 1x1 textures used as solid colours: white is the experience bar's normal fill, and the other
	/// is the colour SetLevelUp blends towards.
	/// </summary>
	private Texture2D m_pixelWhite, m_pixelDorado;

	public override void Awake()
	{
		base.Awake();
	}
	
	public override void Start()
	{
		base.Start();

		StartCoroutine(LoadAllStuff());
		m_pixelWhite = new Texture2D(1,1);
		m_pixelWhite.SetPixel(0,0,Color.white);
		m_pixelWhite.Apply();
		
		m_pixelDorado = new Texture2D(1,1);
		m_pixelDorado.SetPixel(0,0,new Color(0.9f,0.62f,0.34f));
		m_pixelDorado.Apply();
		
		if(ExperienceColorBar != null) {
			ExperienceColorBar.material.mainTexture = m_pixelWhite;
		}
	}

	public override void SetButtonAction(ButtonMesh button)
	{
		base.SetButtonAction(button);
		
		// A name other than TapToContinue_Button goes to Share with "_Button" removed, so
		// "Twitter_Button" becomes "Twitter".
		foreach(ButtonMesh btn in m_buttonMeshList)
		{
			if( button == btn)
			{
				if(!m_showPlatform)
				{
					if(button.name == "TapToContinue_Button")
					{
						LaunchReturnToWorld();
					} else {
						PluginManager.Share(button.name.Replace("_Button", string.Empty), PluginManager.ShareType.Battle);
					}
				}
			}
		}
	}

	public override void ControllerUpdate()
	{
		base.ControllerUpdate();

		// In a stealth mission, Count_Label is overwritten with the alert text on every refresh.
		switch(DuelManager.s_eventMode) {
			case HCMap.EventMode.StealthMission: Count_Label.text = LangText.GetText("BATTLE_ALERT");
				break;
		}
		TapToContinue_Button.SetTextArray(new string[]{ LangText.GetText("TAP_TO_CONTINUE")} );
		Event_Label.text = LangText.GetText(DuelManager.s_eventMode.ToString());
		// A zero timer shows nothing; otherwise the text is cut to four characters, so 12.3456
		// shows "12.3" and 5.5 stays "5.5".
		Time_Label.text = DuelManager.s_countDownTimer == 0 ? 
			string.Empty : (DuelManager.s_countDownTimer.ToString().Length > 4 ? DuelManager.s_countDownTimer.ToString().Substring(0,4) : DuelManager.s_countDownTimer.ToString());
	}

	public void Update()
	{
		// Refreshes only while the countdown is not negative and StopTimer has not been called.
		if(DuelManager.s_countDownTimer >= 0.0f && updateTimer)
			ControllerUpdate();
	}

	public void StopTimer()
	{
		updateTimer = false;
	}
	
	/// <summary>
	/// Below level 50 the base exp is the gap between this level's threshold and the previous one,
	/// divided by 0.4 × level. For example, at level 10 with a 500 gap the base is floor(500 / 4) =
	/// 125. Boss modes double it, a perfect win adds 1.2, and with one enemy the result is
	/// floor(125 × 2 × 1.2) = 300. Level 50 and above earn nothing.
	/// </summary>
	public static int GetEarnedEXP(bool isPerfect = false)
	{
		Player player = Player.GetPlayer();
		
		if(player.Level < 50)
		{
			int equilization = 20;
			int expPerBattle = 0;
			if(player.Level == 1) {
				expPerBattle = player.GetEXPtoLevelUp(1);
			} else {
				expPerBattle = Mathf.FloorToInt((float)(player.GetEXPtoLevelUp(player.Level) - player.GetEXPtoLevelUp(player.Level - 1)) / ((player.Level / 50.0f) * equilization));
			}
			return Mathf.FloorToInt(expPerBattle *
				(Settings.s_experienceBoost == 0 ? 1.0f : Settings.s_experienceBoostValue) *
				(DuelManager.s_eventMode == HCMap.EventMode.BossDuel || DuelManager.s_eventMode == HCMap.EventMode.FinalBoss ? 2.0f : 1.0f) *
				(isPerfect ? 1.2f : 1.0f) *
				DuelManager.GetDuelManager().GetEnemyCounter()
			);
		}
		else
		{
			return 0;
		}
	}

	/// <summary>
	/// Mathf.Lerp clamps its factor, so levels above 50 and luck above 100 use the top values. At
	/// level 25 with luck 50 in a boss duel: 2000 × 0.55 = 1100, × 2 = 2200, × 1.45 = 3190, and ×
	/// 1.2 for perfect = 3828. Boss modes use a fixed 2 where other modes use the enemy count.
	/// </summary>
	public static int GetEarnedMoney(bool isPerfect = false)
	{
		Player player = Player.GetPlayer();
		
		int baseMoney = 2000;
		float levelFactor = Mathf.Lerp(0.1f, 1.0f, player.Level / 50.0f);
		float mode = DuelManager.s_eventMode == HCMap.EventMode.BossDuel || (DuelManager.s_eventMode == HCMap.EventMode.FinalBoss) ? 2.0f : DuelManager.GetDuelManager().GetEnemyCounter();
		float luck = Mathf.Lerp(0.8f, 2.1f, player.Luck / 100.0f);
		float perfected = isPerfect ? 1.2f : 1.0f;
		
		return Mathf.CeilToInt(
			(baseMoney * levelFactor) *
			mode *
			luck *
			perfected
		);
	}

	/// <summary>
	/// A nonzero moneyWin replaces GetEarnedMoney as the money base. This also stores the manager
	/// that LaunchReturnToWorld needs.
	/// </summary>
	public virtual IEnumerator SetResume(bool Win, int moneyWin = 0)
	{
		SetVisibleMessage(false);

		yield return new WaitForSeconds(1.0f);

		manager = DuelManager.GetDuelManager();

		DuelManager.s_showResume = true;
		
		AudioManager.StopTrackPlay(true);
		StopTimer();
		// A final boss win skips the summary: after the outro movie it calls LaunchReturnToWorld
		// directly, and no rewards are computed on this path.
		if(DuelManager.s_eventMode == HCMap.EventMode.FinalBoss && Win) {
			Camera.mainCamera.animation["Dead"].wrapMode = WrapMode.Once;
			Camera.mainCamera.animation.Play("Dead");
			
			// Waits only 90% of the Dead clip, so the impact sound lands just before the animation
			// ends.
			yield return new WaitForSeconds(Camera.mainCamera.animation["Dead"].length * 0.9f);
			AudioManager.SetAudioPlay(Camera.mainCamera.gameObject, Resources.Load("Audio/SFX/Battle FX/Impacts/Headshot/" + "HeadShot_03") as AudioClip);
			
			SetVisibleBlack(true);
			
			yield return new WaitForSeconds(1.0f);
			PluginManager.FlurryEvent("Final Boss Defeated!");
			Handheld.PlayFullScreenMovie("Video/Outro.mp4", Color.black, FullScreenMovieControlMode.Full, FullScreenMovieScalingMode.AspectFit);
			PluginManager.FlurryEvent("Video: Outro");
			yield return new WaitForSeconds(2.0f);
			LaunchReturnToWorld();
		} else {
			if(Win) {
				AudioManager.SetAudioPlay(Camera.mainCamera.gameObject, Resources.Load("Audio/Music/Resume/" + "GoodEnding") as AudioClip);
				
				yield return new WaitForSeconds(0.5f);
				
				AudioManager.SetAudioPlay(Camera.mainCamera.gameObject, Resources.Load("Audio/Dialogues/Events/" + "YouWin") as AudioClip);
				StartCoroutine(Fade(YouWin, m_FadingType.IN));
				YouWin.GetComponent<Sprite>().SetUp();
				YouWin.GetComponent<Sprite>().Play("YouWin");
				yield return new WaitForSeconds(1.0f);
				// The same test marks the win as perfect here and, in UpdateAchievements, raises a
				// stat.
				if(m_player.CurrentHealth == m_player.Health && DuelManager.s_eventMode != HCMap.EventMode.ShotBottles && m_player.m_playercontroller.m_useSupport <= 0) {
					perfect = true;
					SetVisiblePerfect();
					AudioManager.SetAudioPlay(Camera.mainCamera.gameObject, Resources.Load("Audio/Dialogues/Events/" + "Perfect") as AudioClip);
				}
				StartCoroutine(TransformToLocalPosition(YouWin, new Vector3(YouWin.localPosition.x + 0.3f, YouWin.localPosition.y + 0.2f, YouWin.localPosition.z), new Vector3(0.1f,0.1f,0.1f), 1.0f));
			} else {
				// A loss raises a stat counter and hides the player model before the fade to
				// black.
				Settings.StatList[18].Value++;
				
				m_player.BodySkin.gameObject.renderer.enabled = false;
				m_player.LegsSkin.gameObject.renderer.enabled = false;
				m_player.CurrentWeapon.renderer.enabled = false;
				
				SetVisibleBlack(true);
				if(m_player.IsDie) {
					Camera.mainCamera.animation["Dead"].wrapMode = WrapMode.Once;
					Camera.mainCamera.animation.Play("Dead");
				}	
				AudioManager.SetAudioPlay(Camera.mainCamera.gameObject, Resources.Load("Audio/Music/Resume/" + "BadEnding") as AudioClip);
				
				// This waits for the Dead clip's length even when the player is alive and the clip
				// was not played.
				yield return new WaitForSeconds(Camera.mainCamera.animation["Dead"].length * 0.9f);
				if(m_player.IsDie) {
					StartCoroutine(Fade(YoureDead, m_FadingType.IN));
					AudioManager.SetAudioPlay(Camera.mainCamera.gameObject, Resources.Load("Audio/Dialogues/Events/" + "YoureDead") as AudioClip);
					AudioManager.SetAudioPlay(Camera.mainCamera.gameObject, Resources.Load("Audio/SFX/Battle FX/Impacts/Headshot/" + "HeadShot_03") as AudioClip);
					yield return new WaitForSeconds(2f);
					StartCoroutine(Fade(YoureDead, m_FadingType.OUT));
				} else {
					AudioManager.SetAudioPlay(Camera.mainCamera.gameObject, Resources.Load("Audio/Dialogues/Events/" + "YouLose") as AudioClip);
					// With hostages still alive the loss is a time-out; otherwise the hostages
					// were not saved. In ShotBottles, m_shots equal to 5 picks the bottle-failed
					// text. Other modes keep the label's current text.
					if(DuelManager.s_eventMode == HCMap.EventMode.SaveHostages) {
						if(((HCSaveHostages)manager.m_controller).GetPeoples().CurrentHealth > 0) {
							YouLose_Label.text = LangText.GetText("YOU_LOSE_TIME_OUT");
						} else {
							YouLose_Label.text = LangText.GetText("YOU_LOSE_DONT_SAVE_HOSTAGES");
						}
					} else if(DuelManager.s_eventMode == HCMap.EventMode.ShotBottles) {
						if(((HCBottleContest)manager.m_controller).m_shots == 5) {
							YouLose_Label.text = LangText.GetText("YOU_LOSE_FAILED_BOTTLE_DESTROYED");
						} else {
							YouLose_Label.text = LangText.GetText("YOU_LOSE_TIME_OUT");
						}
					}
					Debug.Log("You Lose Text: " + YouLose_Label.text);
					StartCoroutine(Fade(YouLose, m_FadingType.IN));
					
					yield return new WaitForSeconds(2.0f);
					YouLose_Label.text = string.Empty;
					StartCoroutine(Fade(YouLose, m_FadingType.OUT));
				}
				
			}
			
			yield return new WaitForSeconds(1.0f);
			// Reads the level after the ending scene, so the bar and thresholds start from the
			// player's stored level.
			m_actualLevel = m_player.Level;
			
			SetVisibleResume();
			SetExperienceBar(m_player.Experience, m_player.GetEXPtoLevelUp(m_actualLevel), m_player.GetEXPtoLevelUp(m_actualLevel - 1));
			
			yield return new WaitForSeconds(1.0f);
			
			// ShotBottles gives no experience at all.
			m_earnedExp = DuelManager.s_eventMode == HCMap.EventMode.ShotBottles ? 0 : GetEarnedEXP(perfect);
			// A loss keeps 40% of the exp.
			m_earnedExp = Mathf.CeilToInt((Win ? 1.0f : 0.4f) * m_earnedExp);
			int _counterexp = m_earnedExp;
			int _initexp = m_player.Experience;
			int _finalexp = 0;
			
			int money = moneyWin != 0 ? moneyWin : GetEarnedMoney(perfect);

			// A loss keeps 20% of the money, rounded up: 3828 becomes ceil(765.6) = 766.
			m_earnedMoney = Mathf.CeilToInt((Win ? 1.0f : 0.2f) * money);
			int _countermoney = m_earnedMoney;
			int _initmoney = m_player.Money;
			int _finalmoney = 0;

			// One boost charge is used per summary, after the exp above was already computed with
			// it.
			if(Settings.s_experienceBoost > 0) {
				Settings.s_experienceBoost--;
			}
			
			float time = 0.0f;
			Level_Label.text = LangText.GetText("LA_LEVEL") + " " + m_actualLevel.ToString();
			Exp_Label.text = LangText.GetText("LA_EXP");
			
			AudioManager.SetAudioPlay(gameObject, Resources.Load("Audio/SFX/Battle FX/Alarms/" + "FillEXPBar") as AudioClip);
			
			// time grows by deltaTime each pass. The totals rise and the "+" counters fall from
			// the earned amounts to zero. Once time passes 1 the values snap to their exact end.
			// Money is clamped to HCHeader.MAX_ODDS, but experience is not.
			while(time < 1.0f) {
				_finalexp = (int)Mathf.Lerp(_initexp, _initexp + m_earnedExp, time);
				_finalmoney = (int)Mathf.Lerp(_initmoney, Mathf.Clamp(_initmoney + m_earnedMoney, 0, HCHeader.MAX_ODDS), time);

				_counterexp = (int)Mathf.Lerp(m_earnedExp, 0, time);
				_countermoney = (int)Mathf.Lerp(m_earnedMoney, 0, time);

				time += Time.deltaTime;
				yield return new WaitForSeconds(Time.deltaTime);
				if(time > 1.0f) {
					_finalexp = _initexp + m_earnedExp;
					_finalmoney = Mathf.Clamp(_initmoney + m_earnedMoney, 0, HCHeader.MAX_ODDS);
					_counterexp = 0;
					_countermoney = 0;
				}
				Money_Label.text = LangText.GetText("LA_MONEY");
				MoneyValue_Label.text = _finalmoney + "  { " + ((_countermoney != 0) ? " + " + _countermoney : string.Empty);
				
				SetExperienceBar(_finalexp, m_player.GetEXPtoLevelUp(m_actualLevel), m_player.GetEXPtoLevelUp(m_actualLevel - 1));
								
				// The threshold is read with m_actualLevel, and the flag stops a second level-up
				// even if the gain crosses two thresholds.
				if(!m_levelUp && _finalexp >= m_player.GetEXPtoLevelUp(m_actualLevel)) {
					LaunchLevelUp();
				}
			}
			if(Win)
				UpdateAchievements();

			// Sharing is offered for a boss duel win, or for a level-up that reaches a
			// SHARE_LEVELS entry, such as going from 9 to 10.
			bool share = false;
			if(DuelManager.s_eventMode == HCMap.EventMode.BossDuel && Win) {
				share = true;
			}
			if(!share && m_levelUp) {
				for(int i = 0; i < SHARE_LEVELS.Length; i++) {
					if(m_actualLevel == SHARE_LEVELS[i]) {
						share = true;
					}
				}
			}
			if(share) {
				Facebook_Button.SetVisible(true);
				Twitter_Button.SetVisible(true);
			}
			Dictionary<string, string> flurryDict = new Dictionary<string, string>();
			// The victory field comes from DuelManager.s_battleWin, not from the Win argument.
			flurryDict.Add("Victory/Defeat", DuelManager.s_battleWin ? "Victory" : "Defeat");
			flurryDict.Add("Level", m_actualLevel.ToString());
			PluginManager.FlurryEvent("Event: " + DuelManager.s_eventMode.ToString(), flurryDict);
			yield return new WaitForSeconds(2.0f);
			
			StartCoroutine(Fade(TapToContinueBox, m_FadingType.IN));
			TapToContinueBox.animation.Play("TapContinueAnim");
		}
	}
	
	/// <summary>
	/// Only raises the displayed level and sets the diamond reward to a fixed amount; the colour
	/// blend runs in parallel with SetResume's loop.
	/// </summary>
	private void LaunchLevelUp() {
		
		AudioManager.SetAudioPlay(Camera.mainCamera.gameObject, Resources.Load("Audio/SFX/Menu FX/Alarms/" + "LevelUp") as AudioClip);
		m_levelUp = true;
		m_actualLevel++;
		
		m_earnedDiamond = Settings.DIAMONDS_WIN_FOR_LEVEL;

		Level_Label.text = LangText.GetText("LA_LEVEL") + " " + m_actualLevel.ToString();
		
		StartCoroutine(Fade(LevelUp, m_FadingType.IN));
		StartCoroutine(SetLevelUp());
	}
	
	private void LaunchXPBoost()
	{
		StartCoroutine(Fade(XPBoost, m_FadingType.IN, true, 1));
	}
	
	/// <summary>
	/// getPercentCurrent places actualExp between the previous and next thresholds, and Lerp(0, 1,
	/// p) clamps that to 0..1 before the bar is scaled.
	/// </summary>
	private void SetExperienceBar(int actualExp, int levelUpExp, int levelExp)
	{
		float percent = HCOptions.getPercentCurrent(levelExp, levelUpExp, actualExp);
		percent = Mathf.Lerp(0.0f, 1.0f, percent);  
		ProgressBar(ExperienceColorBar.transform, percent);
	}
	
	/// <summary>
	/// Over about one second the bar blends from white to the gold pixel, and the level and diamond
	/// labels tint from white to green. Each call creates a new 1x1 texture.
	/// </summary>
	private IEnumerator SetLevelUp()
	{
		Texture2D pixelLerp = new Texture2D(1,1);
		float time = 0.0f;
		int _counterDiamond = m_earnedDiamond;
		while(time < 1.0f) {
			float red = Mathf.Lerp(m_pixelWhite.GetPixel(0,0).r, m_pixelDorado.GetPixel(0,0).r, time);
			float green = Mathf.Lerp(m_pixelWhite.GetPixel(0,0).g, m_pixelDorado.GetPixel(0,0).g, time);
			float blue = Mathf.Lerp(m_pixelWhite.GetPixel(0,0).b, m_pixelDorado.GetPixel(0,0).b, time);
			
			pixelLerp.SetPixel(0,0, new Color(red, green, blue));
			pixelLerp.Apply();
			ExperienceColorBar.material.mainTexture = pixelLerp;
			
			
			red = Mathf.Lerp(m_pixelWhite.GetPixel(0,0).r, Color.green.r, time);
			green = Mathf.Lerp(m_pixelWhite.GetPixel(0,0).g, Color.green.g, time);
			blue = Mathf.Lerp(m_pixelWhite.GetPixel(0,0).b, Color.green.b, time);
			Level_Label.renderer.material.SetColor("_TintColor", new Color(red, green, blue));
			
			_counterDiamond = (int)Mathf.Lerp(m_earnedDiamond, 0, time);
			Diamond_Label.renderer.material.SetColor("_TintColor", new Color(red, green, blue));
			DiamondValue_Label.renderer.material.SetColor("_TintColor", new Color(red, green, blue));
			
			time += Time.deltaTime;
			yield return new WaitForSeconds(Time.deltaTime);
			if(time > 1.0f) {
				ExperienceColorBar.material.mainTexture = m_pixelDorado;
				Level_Label.renderer.material.SetColor("_TintColor", Color.green);
				Diamond_Label.renderer.material.SetColor("_TintColor", Color.green);
				DiamondValue_Label.renderer.material.SetColor("_TintColor", Color.green);
				_counterDiamond = 0;
			}

			// Diamonds are shown only when s_countWinDiamondsForAccount is positive; the shown
			// value climbs to s_diamonds plus the earned diamonds as the counter falls.
			if(Settings.s_countWinDiamondsForAccount > 0) {				
			    Diamond_Label.text = LangText.GetText("LA_DIAMOND");
                DiamondValue_Label.text = (Settings.s_diamonds + m_earnedDiamond - _counterDiamond).ToString() + " [ " + ((_counterDiamond != 0) ? " + " + _counterDiamond : string.Empty);			    
			}
		}
	}

	/// <summary>
	/// The return runs as a coroutine on the manager, not on this controller.
	/// </summary>
	protected virtual void LaunchReturnToWorld()
	{
		if(!m_tapToContinue)
		{
			m_tapToContinue = true;
			TapToContinueBox.animation.Play("TapContinueHitAnim");
			StartCoroutine(Fade(TapToContinueBox, m_FadingType.OUT));
			
			manager.StartCoroutine(manager.ReturnToWorld(false, m_earnedMoney, m_earnedExp));
			EtceteraAndroid.showProgressDialog(string.Empty, string.Empty);
			
			AudioManager.SetAudioPlay(null, Resources.Load("Audio/SFX/Menu FX/Buttons/" + "Click") as AudioClip, 0.5f ,false, 1.0f, false, true);
		}
	}
	
	/// <summary>
	/// Each colour latches separately: calling Red, then Green, then Red leaves the green texture,
	/// because the second Red call is ignored.
	/// </summary>
	public void SetActionTextRed()
	{
		if(!ActionTextRed) {
			ActionTextRed = true;
			Time_Label.GetComponent<MeshRenderer>().material.mainTexture = Resources.Load("ProjectAssets/Textures/Fonts/" + "Action_Text_Red") as Texture2D;
		}
	}
	
	public void SetActionTextGreen()
	{
		if(!ActionTextGreen) {			
			ActionTextGreen = true;
			Time_Label.GetComponent<MeshRenderer>().material.mainTexture = Resources.Load("ProjectAssets/Textures/Fonts/" + "Action_Text_Green") as Texture2D;
		}
	}
	
	public void SetActionTextYellow()
	{
		if(!ActionTextYellow) {
			ActionTextYellow = true;
			Time_Label.GetComponent<MeshRenderer>().material.mainTexture = Resources.Load("ProjectAssets/Textures/Fonts/" + "Action_Text_Yellow") as Texture2D;
		}
	}
	
	public void SetVisibleHeadshot()
	{
		// Skipped while the cue's renderer is already on, so repeat calls do not restart a running
		// fade.
		if(!Headshot.transform.renderer.enabled) {
			StartCoroutine(Fade(Headshot.transform, m_FadingType.IN, true, 1));
		}
	}
	
	public void SetVisibleAlert()
	{
		if(!Alert.transform.renderer.enabled) {
			StartCoroutine(Fade(Alert.transform, m_FadingType.IN, true, 5));
		}
	}
	
	public void SetVisibleGetReady()
	{
		StartCoroutine(Fade(GetReady.transform, m_FadingType.IN, true, 1));
	}
	
	public void SetVisibleDraw()
	{
		StartCoroutine(Fade(Draw.transform, m_FadingType.IN, true, 1));
	}
	
	public void SetVisibleReload()
	{
		if(!Reload.transform.renderer.enabled) {
			StartCoroutine(Fade(Reload.transform, m_FadingType.IN, true, 1, 0.5f));
		}
	}
	
	public void SetVisibleWaveCompleted()
	{
		StartCoroutine(Fade(WaveCompleted.transform, m_FadingType.IN, true, 1));
	}
	
	public void SetVisibleMessage(bool visible)
	{
		StartCoroutine(Fade(MessagePanel, visible ? m_FadingType.IN : m_FadingType.OUT));
	}

	public void SetMessageText(string text)
	{
		Message_Label.text = text;
	}
	
	public void SetVisibleWaveLabel(bool visible, string text)
	{
		Count_Label.text = text;
		StartCoroutine(Fade(Count_Label.transform, m_FadingType.IN, true, 1));
	}
	
	public void SetVisibleBlack(bool visible)
	{
		StartCoroutine(Fade(Black.transform, visible ? m_FadingType.IN : m_FadingType.OUT));
	}
	
	public void SetVisibleNightVision(bool visible)
	{
		StartCoroutine(Fade(NightVision.transform, visible ? m_FadingType.IN : m_FadingType.OUT, true, 0, 2f));
	}
	
	public void SetVisibleAimMode(bool visible)
	{
		// A sniper swaps to the scope overlay and hides the sight and weapon. Other weapons show
		// speed lines only during slow motion, and nothing otherwise.
		if(m_player.CurrentWeapon.Class == Weapon.WeaponClass.Sniper) {
			StartCoroutine(Fade(SniperSights.transform, visible ? m_FadingType.IN : m_FadingType.OUT, visible));
			m_player.m_playercontroller.Sight.renderer.enabled = !visible;
			m_player.CurrentWeapon.renderer.enabled = !visible;
		} else if(m_player.m_playercontroller.m_slowmo) {
			StartCoroutine(Fade(SpeedLines.transform, visible ? m_FadingType.IN : m_FadingType.OUT));
		}
	}

	protected void SetVisibleResume()
	{
		StartCoroutine(Fade(ResumePanel, m_FadingType.IN));
	}

	protected void SetVisiblePerfect()
	{
		StartCoroutine(Fade(Perfect, m_FadingType.IN, true, 1));
	}
	
	/// <summary>
	/// Sets the font textures for the mode, waits one frame, then does the first label refresh. It
	/// hides the continue and share buttons and shows the message panel while a countdown is
	/// running.
	/// </summary>
	protected virtual IEnumerator LoadAllStuff()
	{
		switch(DuelManager.s_eventMode) {
			case HCMap.EventMode.ShotBottles: 
				Time_Label.GetComponent<MeshRenderer>().material.mainTexture = Resources.Load("ProjectAssets/Textures/Fonts/" + "Action_Text_Green") as Texture2D;
				break;
			case HCMap.EventMode.StealthMission:
				Count_Label.GetComponent<MeshRenderer>().material.mainTexture = Resources.Load("ProjectAssets/Textures/Fonts/" + "Action_Text_Red") as Texture2D;
				Time_Label.GetComponent<MeshRenderer>().material.mainTexture = Resources.Load("ProjectAssets/Textures/Fonts/" + "Action_Text_Red") as Texture2D;
				break;
			case HCMap.EventMode.SaveHostages:
				Time_Label.GetComponent<MeshRenderer>().material.mainTexture = Resources.Load("ProjectAssets/Textures/Fonts/" + "Action_Text_Green") as Texture2D;
				break;
		}
		yield return null;
		ControllerUpdate();
		TapToContinue_Button.SetVisible(false);
		Facebook_Button.SetVisible(false);
		Twitter_Button.SetVisible(false);
		
		if(DuelManager.s_countDownTimer > 0.0f)
			HUDController.SetActiveRendererRecursively(MessagePanel, true);
	}

	/// <summary>
	/// Runs only after a win and raises stat counters by index, depending on the mode and the
	/// remaining health.
	/// </summary>
	private void UpdateAchievements()
	{
		if(DuelManager.s_eventMode != HCMap.EventMode.ShotBottles) {
			Settings.StatList[17].Value++;
		}
		
		if(DuelManager.s_eventMode == HCMap.EventMode.SaveHostages) {
			Settings.StatList[8].Value++;
		} else if(DuelManager.s_eventMode == HCMap.EventMode.ShotBottles) {
			Settings.StatList[22].Value++;
		} else if(DuelManager.s_eventMode == HCMap.EventMode.Survival) {
			Settings.StatList[23].Value++;
		}
		
		// At 20% health or less this counts, e.g. 20 of 100.
		if(m_player.CurrentHealth <= m_player.Health * 0.2f) {
			Settings.StatList[12].Value++;
		}
		
		if(m_player.CurrentHealth == m_player.Health && DuelManager.s_eventMode != HCMap.EventMode.ShotBottles && m_player.m_playercontroller.m_useSupport <= 0) {
			Settings.StatList[13].Value++;
		}
	}
}
