/*
 * Runs the online duel's heads-up display and post-duel summary screen on top of HCBattle. After a
 * duel, SetResume plays the win or loss sequence, updates the online stats in
 * Settings.StatOnlineList, highlights the stats that changed, then shows the quick-store buttons.
 * It sends a buffered Photon RPC and waits for the countdown signal before starting a timed retry
 * window. While the summary is up, ControllerUpdate refreshes the EnerG bars and button prices
 * each update. Buttons reach the Launch* methods through SetButtonAction, and the Buy* methods
 * spend diamonds through LerpPlayerMoney, with m_quickStore keeping one purchase popup at a time.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

public class HCOnlineBattle : HCBattle
{
    /// <summary>
    /// Cached instance filled lazily by GetOnlineBattle and cleared in OnDestroy, so a reloaded
    /// scene looks up its own instance instead of a destroyed one.
    /// </summary>
    new private static HCOnlineBattle s_HCOnlineBattle = null;
    
    #region CONSTANTS
    /// <summary>
    /// Local z offset applied by SetOnlinePlayer after parenting this HUD to the player's head.
    /// </summary>
    private const float Z_POS = 0.0531f;
    /// <summary>
    /// Length of the retry window in seconds, passed to Countdown when the summary finishes.
    /// </summary>
    public const int COUNTDOWN_TIME = 30;
    /// <summary>
    /// Serves as the diamond price of an EnerG purchase, the EnerG amount that purchase adds, and
    /// the per-pool threshold in CanPlayOnline. One purchase of 15 diamonds therefore adds exactly
    /// enough premium EnerG to pass that check.
    /// </summary>
    public const int ENERG_DIAMOND_COST = 15;
    #endregion
    
    #region PUBLIC_VARIABLES
    //public variables
    public Transform m_resumeTransform;
    /// <summary>
    /// Faded in with its tap animation at the end of SetResume, and faded out once a retry is
    /// accepted in LaunchRetryBattle.
    /// </summary>
    public Transform TapToRetryBox;
    #endregion
    
    #region INSPECTOR_LABELS
    //Resume Labels
    public TextMesh HeadShotsOnline_Label;
    /// <summary>
    /// Name and value label pairs follow the indices ShowStatsOnline reads from
    /// Settings.StatOnlineList: victory 0, defeat 1, perfect 2, win at 20% health 3, headshots 4,
    /// round shots 5.
    /// </summary>
    public TextMesh HeadShotsValueOnline_Label;
    public TextMesh VictoryOnline_Label;
    public TextMesh VictoryValueOnline_Label;    
    public TextMesh DefeatOnline_Label;
    public TextMesh DefeatValueOnline_Label;    
    public TextMesh PerfectOnline_Label;
    public TextMesh PerfectValueOnline_Label;    
    public TextMesh Win20PercentHealtOnline_Label;
    public TextMesh Win20PercentHealtValueOnline_Label;    
    public TextMesh RoundShotOnline_Label;
    public TextMesh RoundShotValueOnline_Label;
    
    /// <summary>
    /// Given localized quick-store text at the start of each summary in SetResume.
    /// </summary>
    public TextMesh QuickStore_Label;
    public TextMesh Countdown_Label;
    #endregion

    #region INSPECTOR_OBJECTS
    //Resume
    public MeshRenderer Disarmed;
    #endregion
    
    #region INSPECTOR_BUTTONS
    //Ressume Menu
    public ButtonMesh TapToRetry_Button;
    /// <summary>
    /// These buttons are hidden in LoadAllStuff and shown near the end of SetResume.
    /// SetButtonAction dispatches on their GameObject names, so renaming an object in the scene
    /// silently disconnects its handler.
    /// </summary>
    public ButtonMesh Secondary_Button;
    public ButtonMesh Support_Button;
    public ButtonMesh EnerG_Button;
    public ButtonMesh G4M3_Button;
    #endregion
    
    #region UI_ENERG_SUPPORT_VARIABLES_AND_OBJECTS
    //UI energ
    public MeshRenderer GameLeftBoxColorBackGround;
    /// <summary>
    /// Filled by SetGameLeft from standard EnerG, and drawn with the blue one-pixel texture from
    /// SetPixelColor.
    /// </summary>
    public MeshRenderer EnerGBar;
    
    //UI Online energ
    public MeshRenderer GameLeftOnlineBoxColorBackGround;
    /// <summary>
    /// Filled by SetGameLeft from premium EnerG, or shown full while a day or weekend pass is
    /// active; drawn with the yellow texture.
    /// </summary>
    public MeshRenderer PremiumEnerGBar;
    #endregion
    
    #region TEXTURE_PIXEL_COLOR
    //pixel 
    private Texture2D m_pixelFull;
    /// <summary>
    /// One-pixel textures created in SetPixelColor during Awake and assigned as the two bars' main
    /// textures.
    /// </summary>
    private Texture2D m_pixelFullGold;
    #endregion
    
    #region LABELS_STATS_RESUME
    /// <summary>
    /// Set during the win branch of SetResume and consumed by UpdateAchiviementsOnline and the
    /// highlight sequence; ResetResume clears them.
    /// </summary>
    private bool m_doPerfect;
    private bool m_doWin20PercentHealt;    
    /// <summary>
    /// Gates the per-update refresh in ControllerUpdate; it becomes true only after every summary
    /// animation has been scheduled.
    /// </summary>
    private bool m_showingResume;
    /// <summary>
    /// Released either when the opponent disconnects during the summary or when the flag is set
    /// from outside; SetResume waits on it before starting Countdown.
    /// </summary>
    public bool m_startCountdown;
    /// <summary>
    /// While true, Countdown owns the retry button text, and ControllerUpdate stops writing the
    /// plain prompt.
    /// </summary>
    private bool m_countdownRunning;
    /// <summary>
    /// Snapshot taken in LoadAllStuff before the duel; SetResume compares the stored stat against
    /// it to decide whether to animate the headshot row.
    /// </summary>
    private int m_headShots;
    private int m_roundShots;
    #endregion
    
    #region TAP_TO_RETRY
    //retry to play
    public bool m_tapToRetry;
    #endregion
    
    /// <summary>
    /// Latch that blocks opening another quick-store popup. Each Launch* method sets it, each Buy*
    /// method and SetResume clear it, and LoadAllStuff and ResetResume set it so purchases are
    /// blocked outside the summary.
    /// </summary>
    public bool m_quickStore;
    /// <summary>
    /// When true, a retry tap answers the pending request with RetryResponse(true, true), while
    /// leaving to the world declines it with RetryResponse(false, false); SetResume clears it.
    /// </summary>
    public bool m_retryAsked;
    
    #region LABEL_UI_BOTTOM
    /// <summary>
    /// Its renderers are switched off once loading ends and faded back in during the summary.
    /// </summary>
    public GameObject GameLeft;
    public GameObject Buttons;
    public GameObject Labels;
    public GameObject Money ;
    #endregion
    
    #region GETER_BATTLE
    /// <summary>
    /// Returns the cached instance or the first HCOnlineBattle found in the scene, and null when
    /// none exists. The search can run up to three times on a miss, since the result is not kept
    /// between the checks.
    /// </summary>
    public static HCOnlineBattle GetOnlineBattle()
    {
        if (s_HCOnlineBattle == null)
        {            
            if (FindSceneObjectsOfType(typeof(HCOnlineBattle)) == null || FindSceneObjectsOfType(typeof(HCOnlineBattle)).Length == 0)
            {
                return null;
            }
            else
            {
                s_HCOnlineBattle = FindSceneObjectsOfType(typeof(HCOnlineBattle))[0] as HCOnlineBattle;
            }
        }
        return s_HCOnlineBattle;
    }
    #endregion
    
    #region BATTLE_UNITY_METHODS
    /// <summary>
    /// Fills the stat labels and builds the bar textures before Start, so the labels hold stored
    /// values before any summary is shown.
    /// </summary>
    public override void Awake()
    {
        base.Awake();
        
        ShowStatsOnline();
        SetPixelColor();
    }

    public override void Start ()
    {
        base.Start();
    }
    
    /// <summary>
    /// Records the headshot and round-shot totals before the duel, so SetResume can tell which of
    /// them changed. It hides the quick-store buttons before the base loading, then hides the EnerG
    /// panel afterwards.
    /// </summary>
    protected override IEnumerator LoadAllStuff()
    {
        m_headShots = (int)Settings.StatOnlineList[4].Value;
        m_roundShots = (int)Settings.StatOnlineList[5].Value;
        m_quickStore = true;
        
        TapToRetry_Button.SetVisible(false, true,true);
        Secondary_Button.SetVisible(false, true,true);        
        Support_Button.SetVisible(false, true,true);
        EnerG_Button.SetVisible(false, true,true);

        yield return base.LoadAllStuff();
        
        HUDController.SetActiveRendererRecursively(GameLeft.transform, false);
    }
    #endregion

    #region BUTTON_FUNCTIONS
    /// <summary>
    /// The base class handles the button first. The online actions run only if the button belongs
    /// to m_buttonMeshList and the platform screen is not showing, so while m_showPlatform is true
    /// none of these names, including G4M3_Button, are handled here.
    /// </summary>
    public override void SetButtonAction (ButtonMesh button)
    {        
        base.SetButtonAction(button);
        
        foreach (ButtonMesh buttonMesh in m_buttonMeshList)
        {
            if(button == buttonMesh)
            {
                if(!m_showPlatform)
                {
                    switch(button.name)
                    {
                        case "TapToRetry_Button":
                            LaunchRetryBattle();
                            break;
                        case "Secondary_Button":
                            LaunchBuySecondary();
                            break;
                        case "Support_Button":
                            LaunchBuySupport();
                            break;                   
                        case "EnerG_Button":
                            LaunchBuyEnerG();
                            break;
                        case "G4M3_Button":
                            ShowPlatform();
                            break;
                    }
                }
            }
        }        
    }

    #endregion
    
    #region BATTLE_CONTROLLER_UPDATE
    /// <summary>
    /// While the summary is showing, it rewrites the retry prompt only when no countdown is
    /// running, so the countdown's timer text is not overwritten. It then refreshes the EnerG bars,
    /// stat labels and every buy button so prices and enabled states follow purchases.
    /// </summary>
    public override void ControllerUpdate ()
    {
        base.ControllerUpdate();
        if(m_showingResume)
        {
            if(!m_countdownRunning)
            {
                TapToRetry_Button.SetTextArray(new string[]{LangText.GetText("TAP_TO_RETRY")});
            }
			
            SetGameLeft();
            ShowStatsOnline();
            SetSecondaryButton();
		    SetSupportButton();
		    SetEnerGButton();
        }
    }
    #endregion
    
    #region BATTLE_SET_METHODS
    /// <summary>
    /// Must run before any summary or disarm code, because every later method reads m_player; the
    /// HUD is attached to the head so it follows the player's camera.
    /// </summary>
    public void SetOnlinePlayer(OnlinePlayer onlinePlayer)
    {
        transform.parent = onlinePlayer.m_head;
        transform.localPosition = new Vector3(0,0,Z_POS);
        m_player = onlinePlayer;
    }
    
    /// <summary>
    /// Leaves the summary and restarts the battle setup. StopCoroutine by name works only because
    /// Countdown was started with the string overload in SetResume. Start runs again at the end,
    /// after every flag has been cleared.
    /// </summary>
    public void ResetResume()
    {       
        DuelManager.s_showResume = false;
        m_tapToContinue = true;
        m_quickStore = true;
        
        m_showingResume = false;
        m_doPerfect = false;
        m_doWin20PercentHealt = false;
        m_player.m_playercontroller.ResetCamera();
        
        HUDController.SetActiveRendererRecursively(m_resumeTransform.transform, false);
        StopCoroutine("Countdown");
        m_countdownRunning = false;
        
        Debug.Log("Reset Resume!");        
        StartCoroutine(manager.LoadSound());
        Start();
    }

    /// <summary>
    /// Fades in the disarmed mark, waits until the player is disarmed, lowers the weapon 1.5 units,
    /// waits until the player is armed again, then plays the draw cue and raises the weapon back.
    /// </summary>
    public IEnumerator SetVisibleDisarmed()
    {
        //show mark
        if(Disarmed != null)
        {
            StartCoroutine(Fade (Disarmed.transform,HUDController.m_FadingType.IN,true,1,1f,1,0f,1f,"_TintColor"));
        }

        while(!m_player.m_isDisarmed)
        {
            yield return null;
        }
        
        // Both targets come from the weapon's position when disarming begins, so the raise at the
        // end returns it to where it started.
        Vector3 hidePosition = m_player.CurrentWeapon.transform.localPosition - new Vector3(0,1.5f);
        Vector3 normalPosition = m_player.CurrentWeapon.transform.localPosition;
        float time = 0;
        float timeToHide = 1f;

        while (time < timeToHide)
        {            
            //weapon
            m_player.CurrentWeapon.transform.localPosition = Vector3.Lerp(m_player.CurrentWeapon.transform.localPosition , hidePosition , time / timeToHide);

            // Time is divided by timeScale, and the loop is cut short once half of timeToHide has
            // passed. Each step lerps from the current position, so the motion eases out and may
            // stop short. At a 0.1 s frame the factors are 0, 0.1, 0.2, 0.3 and 0.4, leaving
            // 0.9×0.8×0.7×0.6 ≈ 30% of the distance untravelled.
            time+= Time.deltaTime / Time.timeScale;
            yield return new WaitForSeconds(Time.deltaTime);
            
            if (time >= timeToHide * 0.5f)
            {
                time = timeToHide;
            }
        }

        while(m_player.m_isDisarmed)
        {
            yield return null;
        }
       
        SetVisibleDraw();
        AudioManager.SetAudioPlay(Camera.mainCamera.gameObject, Resources.Load("Audio/Dialogues/Events/Draw") as AudioClip);
        
        //show weapon
        time = 0;
        while (time < timeToHide)
        {            
            // Same cut-short easing as the lowering loop, now moving toward the position saved
            // before disarming.
            m_player.CurrentWeapon.transform.localPosition = Vector3.Lerp(m_player.CurrentWeapon.transform.localPosition , normalPosition , time / timeToHide);

            time+= Time.deltaTime / Time.timeScale;
            yield return new WaitForSeconds(Time.deltaTime);
            
            if (time >= timeToHide * 0.5f)
            {
                time = timeToHide;
            }
        }
    }
    #endregion
    
    /// <summary>
    /// If the opponent asked for a rematch, declines it before leaving so the other side is not
    /// left waiting.
    /// </summary>
    protected override void LaunchReturnToWorld()   
    {
        if(m_retryAsked)
        {
            OnlineManager.GetOnlineDuelManager().RetryResponse(false, false);
        }        
        base.LaunchReturnToWorld();        
    }
    
    #region SET_RESUME
    /// <summary>
    /// Plays the end-of-duel sequence and then opens the retry window. A loss counts the defeat
    /// stat here, while a win counts its stats through UpdateAchiviementsOnline after perfect and
    /// low-health are decided. Each highlighted row adds a one-second wait, so the screen builds up
    /// row by row.
    /// </summary>
    public override IEnumerator SetResume(bool Win,int moneyWin = 0)
    {
        manager = DuelManager.GetDuelManager();
        DuelManager.s_showResume = true;
        
        // Resets the per-summary flags. Clearing m_quickStore is what enables the purchase popups
        // for this summary.
        m_tapToRetry = false;
        m_startCountdown = false;
        m_countdownRunning = false;
        m_retryAsked = false;
		m_tapToContinue = false;        
        m_quickStore = false;
        
        //attualize coins
        MoneyValue_Label.text = m_player.Money.ToString() + "  { ";
        DiamondValue_Label.text = Settings.s_diamonds.ToString() + " [ ";
        QuickStore_Label.text = LangText.GetText("ON_QUICK_STORE");
        
        AudioManager.StopTrackPlay();
        StopTimer();
        
        //You Dead
        if(!Win)
        {
            Settings.StatOnlineList[1].Value++;
            
            Camera.mainCamera.animation["Dead"].wrapMode = WrapMode.Once;
            Camera.mainCamera.animation.Play("Dead");
            
            AudioManager.SetAudioPlay(Camera.mainCamera.gameObject, Resources.Load("Audio/Music/Resume/BadEnding") as AudioClip);            
            // Continues at 90% of the death animation, so the black overlay lands just before the
            // animation ends.
            yield return new WaitForSeconds(Camera.mainCamera.animation["Dead"].length * 0.9f);
            
            SetVisibleBlack(true);
            
            StartCoroutine(Fade (YoureDead,HUDController.m_FadingType.IN,true,0,1f,1,0f,1f,"_TintColor"));
            AudioManager.SetAudioPlay(Camera.mainCamera.gameObject, Resources.Load("Audio/Dialogues/Events/YoureDead") as AudioClip);
            AudioManager.SetAudioPlay(Camera.mainCamera.gameObject, Resources.Load("Audio/SFX/Battle FX/Impacts/Headshot/HeadShot_03") as AudioClip);

            yield return new WaitForSeconds(1f);
            
            StartCoroutine(Fade (YoureDead,HUDController.m_FadingType.OUT,true,0,1f,1,0f,1f,"_TintColor"));            
        }
        else
        {            
            //You Win
            AudioManager.SetAudioPlay(Camera.mainCamera.gameObject, Resources.Load("Audio/Music/Resume/GoodEnding") as AudioClip);
            yield return new WaitForSeconds(0.5f);
            AudioManager.SetAudioPlay(Camera.mainCamera.gameObject, Resources.Load("Audio/Dialogues/Events/YouWin") as AudioClip);

            StartCoroutine(Fade (YouWin,HUDController.m_FadingType.IN,true,0,1f,1,0f,1f,"_TintColor"));
            YouWin.GetComponent<Sprite>().SetUp();
            YouWin.GetComponent<Sprite>().Play("YouWin",false,false,0);

            yield return new WaitForSeconds(1f);
            
            //perfect?
            if(m_player.CurrentHealth == m_player.Health && m_player.m_playercontroller.m_useSupport <= 0)
            {
                m_doPerfect= true;
                SetVisiblePerfect();
                AudioManager.SetAudioPlay(Camera.mainCamera.gameObject, Resources.Load("Audio/Dialogues/Events/Perfect") as AudioClip);
            }

            // Uses the maximum health as its base: with Health 100 it holds for CurrentHealth of
            // 20 or less. It cannot hold together with the perfect condition unless Health is 0 or
            // less.
            if(m_player.CurrentHealth <= m_player.Health * .2f)
            {
                m_doWin20PercentHealt = true;
            }

            StartCoroutine(Fade (YouWin,HUDController.m_FadingType.OUT,true,0,1f,1,0f,1f,"_TintColor"));
            
            // Must come after the two flags above are set, because it reads them to decide which
            // stats to increment.
            UpdateAchiviementsOnline();
        }
        
        yield return new WaitForSeconds(1f);

        SetVisibleResume();
        
        yield return new WaitForSeconds(1f);

        //stats resume
        StartCoroutine(Fade (GameLeft.transform, HUDController.m_FadingType.IN, true, 0, 1f, 1, 0f, 1f, "_TintColor"));

        SetGameLeft();
        
        if(Win)
        {
            StartCoroutine(LerpColor(new TextMesh[]{VictoryOnline_Label,VictoryValueOnline_Label},0));
        }
        else
        {
            StartCoroutine(LerpColor(new TextMesh[]{DefeatOnline_Label,DefeatValueOnline_Label},1));
        }
        
        yield return new WaitForSeconds(1f);

        if (m_doPerfect)
        {
            StartCoroutine(LerpColor(new TextMesh[]{PerfectOnline_Label,PerfectValueOnline_Label},2));
            yield return new WaitForSeconds(1f);
        }

        if (m_doWin20PercentHealt)
        {
            StartCoroutine(LerpColor(new TextMesh[]{Win20PercentHealtOnline_Label,Win20PercentHealtValueOnline_Label},3));
            yield return new WaitForSeconds(1f);   
        }

        // These rows are animated only if their totals changed since the snapshot in LoadAllStuff.
        if (m_headShots != Settings.StatOnlineList[4].Value)
        {
            StartCoroutine(LerpColor(new TextMesh[]{HeadShotsOnline_Label,HeadShotsValueOnline_Label},4));
            yield return new WaitForSeconds(1f);               
        }

        if (m_roundShots != Settings.StatOnlineList[5].Value)
        {
            StartCoroutine(LerpColor(new TextMesh[]{RoundShotOnline_Label,RoundShotValueOnline_Label},5));
            yield return new WaitForSeconds(1f);                       
        }
                
        StartCoroutine(Fade (Buttons.transform, HUDController.m_FadingType.IN, true, 0, 1f, 1, 0f, 1f, "_TintColor"));
        
        // The social buttons are shown only after a win; the quick-store buttons are shown in both
        // cases.
        Facebook_Button.SetVisible(Win,true,true);
        Twitter_Button.SetVisible(Win,true,true);
        Secondary_Button.SetVisible(true,true,true);        
        Support_Button.SetVisible(true,true,true);
        EnerG_Button.SetVisible(true,true,true);

        // Turns on the per-update refresh and runs it once at once, so prices and bars are correct
        // when the buttons appear. The buffered RPC then tells the other clients.
        m_showingResume = true;
        ControllerUpdate();
        m_player.photonView.RPC("startCountdown",PhotonTargets.OthersBuffered);
        
        // Waits for the countdown signal, or skips the wait entirely in a bot match.
        while(!m_startCountdown && !OnlineManager.s_hasBot)
        {
            yield return null;
        }
        
        // Started by name so that ResetResume can stop it with StopCoroutine("Countdown").
        StartCoroutine("Countdown",COUNTDOWN_TIME);
        
        BMManager.s_active = true;
        StartCoroutine(Fade (TapToContinueBox, HUDController.m_FadingType.IN, true, 0, 1f, 1, 0f, 1f, "_TintColor"));
        TapToContinueBox.animation.Play("TapContinueAnim");
        
        StartCoroutine(Fade (TapToRetryBox, HUDController.m_FadingType.IN, true, 0, 1f, 1, 0f, 1f, "_TintColor"));
        TapToRetryBox.animation.Play("TapContinueAnim");
    }

    /// <summary>
    /// Fades both labels from white to green over about one second. For headshots (4) and round
    /// shots (5), it also counts the value label up from the pre-duel snapshot: going from 10 to
    /// 14, it shows "12" at the halfway point. Once time passes 1, the exact stored value is
    /// written for every statId.
    /// </summary>
    private IEnumerator LerpColor(TextMesh[] Labels,int statId)
    {
        float time = 0;
        Color color;
        
        while(time < 1)
        {
            color = Color.Lerp(Color.white,Color.green,time);
            Labels[0].renderer.material.SetColor("_TintColor", color);
            Labels[1].renderer.material.SetColor("_TintColor", color);

            if(statId == 4)
            {
                Labels[1].text = Mathf.FloorToInt(Mathf.Lerp((int)m_headShots,Settings.StatOnlineList[statId].Value,time)).ToString();
            }
            else if(statId == 5)
            {
                Labels[1].text = Mathf.FloorToInt(Mathf.Lerp((int)m_roundShots,Settings.StatOnlineList[statId].Value,time)).ToString();
            }

            time+= Time.deltaTime;

            yield return new WaitForSeconds(Time.deltaTime);
            if(time > 1)
            {
                Labels[0].renderer.material.SetColor("_TintColor", color);
                Labels[1].renderer.material.SetColor("_TintColor", color);

                Labels[1].text = Settings.StatOnlineList[statId].Value.ToString();
            } 
        }
    }
    #endregion
    
    #region TAP_TO_RETRY

    /// <summary>
    /// Runs once per summary because of m_tapToRetry. Without enough EnerG it shows the no-EnerG
    /// popup instead. With EnerG, it answers a pending request, retries directly when facing a bot
    /// or when the room is not full, or otherwise asks the opponent through a buffered RPC and
    /// shows a waiting popup.
    /// </summary>
    private void LaunchRetryBattle()
    {
        if(!m_tapToRetry)
        {
            TapToRetryBox.animation.Play("TapContinueHitAnim");
            m_tapToRetry = true;
            
            if(CanPlayOnline())
            {
                StartCoroutine(Fade (TapToRetryBox, HUDController.m_FadingType.OUT, true, 0, 1f, 1, 0f, 1f, "_TintColor"));
                
                if(m_retryAsked)
                {
                    OnlineManager.GetOnlineDuelManager().RetryResponse(true, true);
                }
                else if(OnlineManager.s_hasBot || OnlineManager.s_onlinePlayerList.Count < PhotonNetwork.room.maxPlayers)
                {
                    OnlineManager.GetOnlineDuelManager().RetryMatch(true);
                }
                else
                {
                    string msg = LangText.GetText("ON_WAITING_PLAYERS");
                    StartCoroutine(Popup.Alert(Popup.AlertType.Simple,msg));
                    Player.GetPlayer().photonView.RPC("askRetry",PhotonTargets.OthersBuffered);
                }
            }
            else
            {
                string msg = LangText.GetText("ON_NOT_ENOUGH_ENERG");
                StartCoroutine(Popup.Alert(Popup.AlertType.OnlineNoEnerG,msg));
            }
            
            AudioManager.SetAudioPlay(null,Resources.Load("Audio/SFX/Menu FX/Buttons/Click") as AudioClip,.5f);
        }
    }
    
    /// <summary>
    /// Decrements by frame time at each end of frame and shows the rounded-up seconds, so 29.4 s
    /// left reads "(30)". After a tap, the text switches to the waiting message. When the window
    /// expires while the summary is still showing, it calls RetryMatch(false).
    /// </summary>
    private IEnumerator Countdown(float time = COUNTDOWN_TIME)
    {
        m_countdownRunning = true;
        float timeLeft = time;
        string tapToRetryText = LangText.GetText("TAP_TO_RETRY");
        
        while(timeLeft > 0)
        {
            timeLeft -= Time.deltaTime;
            yield return new WaitForEndOfFrame();
            
            if(m_tapToRetry)
            {
                tapToRetryText = LangText.GetText("ON_WAITING");
            }
            
            TapToRetry_Button.SetTextArray(new string[]{ tapToRetryText + " (" + Mathf.CeilToInt(timeLeft).ToString() + ")" });
        }
        
        TapToRetry_Button.SetTextArray(new string[]{ tapToRetryText });
        
        if(DuelManager.s_showResume)
        {
            OnlineManager.GetOnlineDuelManager().RetryMatch(false);
        }
    }
    #endregion
    
    #region BUTTONS_BUY_STUFF_BET
    /// <summary>
    /// Enabled only while m_useSecondary is above 0, with the price shown as the item value divided
    /// by Item.PREMIUM_CURRENCY_MULTIPLIER and rounded up; otherwise the button shows "-" and is
    /// disabled.
    /// </summary>
    private void SetSecondaryButton()
    {
        int val =  m_player.m_playercontroller.m_useSecondary;
        bool can = val > 0 ?  true:false;
        int priceSecondary = Mathf.CeilToInt(m_player.CurrentSecondary.Value / Item.PREMIUM_CURRENCY_MULTIPLIER);
        string str = can ? priceSecondary.ToString() + "  [ ":"-";
                
        Secondary_Button.SetTextArray(new string[]{str});
        Secondary_Button.SetActive(can,"_Disable",true);
    }
    
    /// <summary>
    /// Same rule as the secondary button, applied to the support item and m_useSupport.
    /// </summary>
    private void SetSupportButton()
    {
        int val =  m_player.m_playercontroller.m_useSupport;
        bool can = val > 0 ?  true:false;
        int priceSupport = Mathf.CeilToInt(m_player.CurrentSupport.Value / Item.PREMIUM_CURRENCY_MULTIPLIER);
        string str = can ? priceSupport.ToString() + "  [ ":"-";
                
        Support_Button.SetTextArray(new string[]{str});
        Support_Button.SetActive(can,"_Disable",true);
    }

    /// <summary>
    /// Enabled only when CanPlayOnline is false, so EnerG can be bought only when there is too
    /// little to play.
    /// </summary>
    private void SetEnerGButton()
    {
        bool can = CanPlayOnline()? false:true;
        
        string str = can ? ENERG_DIAMOND_COST.ToString() + "  [ ":"-";
                
        EnerG_Button.SetTextArray(new string[]{str});
        EnerG_Button.SetActive(can,"_Disable",true);
    }
    
    /// <summary>
    /// Zeroes the usage counter, which disables the button on its next refresh. It spends the
    /// diamonds through LerpPlayerMoney, which clamps at 0 and saves, and frees the popup latch. It
    /// does not check the balance itself; LaunchBuySecondary does that before opening the popup.
    /// </summary>
    public void BuySecondary()
    {
        m_player.m_playercontroller.m_useSecondary = 0;
        int priceSecondary = Mathf.CeilToInt(m_player.CurrentSecondary.Value / Item.PREMIUM_CURRENCY_MULTIPLIER);

        StartCoroutine(LerpPlayerMoney(0,-priceSecondary));
        SetSecondaryButton();
        m_quickStore = false;
    }

    /// <summary>
    /// Same steps as BuySecondary, applied to the support item.
    /// </summary>
    public void BuySupport()
    {
        m_player.m_playercontroller.m_useSupport = 0;
        int priceSupport = Mathf.CeilToInt(m_player.CurrentSupport.Value / Item.PREMIUM_CURRENCY_MULTIPLIER);
        
        StartCoroutine(LerpPlayerMoney(0,-priceSupport));
        SetSupportButton();
        m_quickStore = false;
    }

    /// <summary>
    /// Adds 15 premium EnerG for 15 diamonds and redraws the bars right away, so CanPlayOnline and
    /// the EnerG button update immediately.
    /// </summary>
    public void BuyEnerG()
    {
        Settings.s_EnerGPremiumLeft+= ENERG_DIAMOND_COST;

        StartCoroutine(LerpPlayerMoney(0,-ENERG_DIAMOND_COST));
        SetGameLeft();
        SetEnerGButton();
        m_quickStore = false;
    }

    /// <summary>
    /// Opens the confirm popup only when the item can be bought and the player has enough diamonds,
    /// and the not-enough popup when diamonds are short. If diamonds suffice but the counter is 0,
    /// no popup opens and the latch stays set.
    /// </summary>
    private void LaunchBuySecondary()
    {
        if(!m_quickStore)
        {
            m_quickStore = true;

            Item secondary = m_player.CurrentSecondary;
            int val =  m_player.m_playercontroller.m_useSecondary;
            int priceSecondary = Mathf.CeilToInt(secondary.Value / Item.PREMIUM_CURRENCY_MULTIPLIER);
            
            if(val > 0 && Settings.s_diamonds >= priceSecondary)
            {
                string msg = LangText.GetText("ON_QUICK_STORE_BUY");
                string itemName = LangText.GetText("ITEM_NAME_" + secondary.ID);
                msg = msg.Replace("_ITEMNAME_",itemName).Replace("_VALUE_",priceSecondary.ToString()).Replace("_CURRENCY_"," [ ");

                StartCoroutine(Popup.Alert(Popup.AlertType.OnlineBuySecondary,msg));  
            }
            else if(Settings.s_diamonds < priceSecondary)
            {
                string msg = LangText.GetText("ON_NOT_ENOUGH_CURRENCY");
                msg = msg.Replace("_CURRENCY_"," [ ");
                StartCoroutine(Popup.Alert(Popup.AlertType.OnlineNotEnoughDiamonds,msg));
            }
        }
    }

     /// <summary>
     /// Same flow as LaunchBuySecondary, applied to the support item and its counter.
     /// </summary>
     private void LaunchBuySupport()
    {
        if(!m_quickStore)
        {
            m_quickStore = true;
            Item support = m_player.CurrentSupport;
            int val =  m_player.m_playercontroller.m_useSupport;
            int priceSupport = Mathf.CeilToInt(support.Value / Item.PREMIUM_CURRENCY_MULTIPLIER);
            
            if(val > 0 && Settings.s_diamonds >= priceSupport)
            {
                string msg = LangText.GetText("ON_QUICK_STORE_BUY");
                string itemName = LangText.GetText("ITEM_NAME_" + support.ID);
                msg = msg.Replace("_ITEMNAME_",itemName).Replace("_VALUE_",priceSupport.ToString()).Replace("_CURRENCY_"," [ ");

                StartCoroutine(Popup.Alert(Popup.AlertType.OnlineBuySupport,msg));  
            }
            else if(Settings.s_diamonds < priceSupport)
            {
                string msg = LangText.GetText("ON_NOT_ENOUGH_CURRENCY");
                msg = msg.Replace("_CURRENCY_"," [ ");
                StartCoroutine(Popup.Alert(Popup.AlertType.OnlineNotEnoughDiamonds,msg));
            }
        }
    }

    /// <summary>
    /// Offers EnerG only while the player cannot play and holds at least 15 diamonds. Short of
    /// diamonds, it shows the not-enough popup instead.
    /// </summary>
    private void LaunchBuyEnerG()
    {
        if(!m_quickStore)
        {
            m_quickStore = true;

            if(!CanPlayOnline() && Settings.s_diamonds >= ENERG_DIAMOND_COST)
            {
                string msg = LangText.GetText("ON_QUICK_STORE_BUY");
                string itemName = LangText.GetText("ON_ENERG");
                msg = msg.Replace("_ITEMNAME_",itemName).Replace("_VALUE_",ENERG_DIAMOND_COST.ToString()).Replace("_CURRENCY_"," [ ");

                StartCoroutine(Popup.Alert(Popup.AlertType.OnlineBuyEnerG,msg));  
            }
            else if(Settings.s_diamonds < ENERG_DIAMOND_COST)
            {
                string msg = LangText.GetText("ON_NOT_ENOUGH_CURRENCY");
                msg = msg.Replace("_CURRENCY_" ," [ ");

                StartCoroutine(Popup.Alert(Popup.AlertType.OnlineNotEnoughDiamonds,msg));
            }
        }
    }
    
    /// <summary>
    /// Checks each EnerG pool against 15 on its own, never their sum: 10 standard plus 5 premium,
    /// with no pass, returns false.
    /// </summary>
    private bool CanPlayOnline()
    {
        if(Settings.s_EnerGLeft >= ENERG_DIAMOND_COST || Settings.s_EnerGPremiumLeft >= ENERG_DIAMOND_COST || Settings.s_DayPass || Settings.s_WeekendPass)
        {
            return true;   
        }
        return false;
    }   
    #endregion
    
    #region PLAYER_MONEY
    /// <summary>
    /// Clamps the new totals to [0, HCHeader.MAX_ODDS] and [0, HCHeader.MAX_DIAMONDS], adds the
    /// real change to the earned counters, and stores the totals before animating. For example,
    /// with 10 diamonds and a -15 charge, the result is 0 and the earned count drops by 10.
    /// Settings are saved only when diamonds change, and the labels then count over about one
    /// second.
    /// </summary>
    private IEnumerator LerpPlayerMoney(int moneyToAdd = 0,int diamondToAdd = 0)
    {
        float t = 0;        
        if(moneyToAdd != 0 || diamondToAdd != 0)
        {
            int finalMoney = Mathf.Clamp(m_player.Money + moneyToAdd,0,HCHeader.MAX_ODDS);
            int intimoney = m_player.Money;
            
            int finalDiamontes = Mathf.Clamp(Settings.s_diamonds + diamondToAdd,0,HCHeader.MAX_DIAMONDS);
            int initDiamontes = Settings.s_diamonds;
            
            m_earnedMoney += finalMoney - intimoney;
            m_earnedDiamond += finalDiamontes - initDiamontes;
            
            m_player.Money = finalMoney;
            Settings.s_diamonds = finalDiamontes;
            
            if(diamondToAdd != 0)
            {
                Settings.SaveSettings();
            }
            
            while (t < 1)
            {
                UpdatePlayerMoney((int)Mathf.Lerp(intimoney,finalMoney,t),(int)Mathf.Lerp(initDiamontes,finalDiamontes,t));
                t += Time.deltaTime;
                
                yield return new WaitForSeconds(Time.deltaTime);
                
                //If the user touch the screen just ajust the final value
                if(Input.GetMouseButtonDown(0))
                {
                    // A screen tap pushes t past 1, so the next check writes the final values and
                    // ends the count.
                    t = 1.1f;
                }
                
                if(t > 1)
                {
                    UpdatePlayerMoney(finalMoney,finalDiamontes);
                    break;
                }
            }
        }
        else
        {
            UpdatePlayerMoney(m_player.Money,Settings.s_diamonds);
        }
    }
    
    /// <summary>
    /// Writes both balances with the same glyph suffixes that SetResume uses, so the labels look
    /// the same either way.
    /// </summary>
    private void UpdatePlayerMoney(int Money,int Diamonds)
    {
        MoneyValue_Label.text = Money.ToString() + "  { ";
        DiamondValue_Label.text = Diamonds.ToString() + " [ ";
    }
    #endregion
    
    #region PLATFORM
    /// <summary>
    /// Toggles the platform screen, opening its main screen only when switching it on. While it is
    /// on, SetButtonAction ignores the online buttons.
    /// </summary>
    private void ShowPlatform()
    {
        m_showPlatform = m_showPlatform? false:true;
        if(m_showPlatform)
        {
            Platform.GetPlatform().LaunchMainScreen();
        }
        Platform.GetPlatform().SetShowPlatform(m_showPlatform);
    }
    #endregion
    
    #region ACHIVIEMENTS_STATS_LABELS_SET_UPDATE
    /// <summary>
    /// Stat names are localized through LangText, and values are written raw from the same six
    /// indices the label pairs are bound to.
    /// </summary>
    private void ShowStatsOnline()
    {
        VictoryOnline_Label.text = LangText.GetText(Settings.StatOnlineList[0].Name);
        VictoryValueOnline_Label.text = Settings.StatOnlineList[0].Value.ToString();
        
        DefeatOnline_Label.text = LangText.GetText(Settings.StatOnlineList[1].Name);
        DefeatValueOnline_Label.text = Settings.StatOnlineList[1].Value.ToString();
        
        PerfectOnline_Label.text = LangText.GetText(Settings.StatOnlineList[2].Name);
        PerfectValueOnline_Label.text = Settings.StatOnlineList[2].Value.ToString();
        
        Win20PercentHealtOnline_Label.text = LangText.GetText(Settings.StatOnlineList[3].Name);
        Win20PercentHealtValueOnline_Label.text = Settings.StatOnlineList[3].Value.ToString();
        
        HeadShotsOnline_Label.text = LangText.GetText(Settings.StatOnlineList[4].Name);
        HeadShotsValueOnline_Label.text = Settings.StatOnlineList[4].Value.ToString();
        
        RoundShotOnline_Label.text = LangText.GetText(Settings.StatOnlineList[5].Name);
        RoundShotValueOnline_Label.text = Settings.StatOnlineList[5].Value.ToString();    
    }
    
    /// <summary>
    /// Victory is counted on every win, while perfect and low-health wins depend on the flags set
    /// earlier in SetResume; defeats are counted in SetResume itself.
    /// </summary>
    private void UpdateAchiviementsOnline()
    {
        Settings.StatOnlineList[0].Value ++;
        if(m_doPerfect)
        {
            Settings.StatOnlineList[2].Value ++;
        }
        
        if(m_doWin20PercentHealt)
        {
            Settings.StatOnlineList[3].Value ++;
        }
    }
    #endregion
    
    #region ON_DESTROY
    /// <summary>
    /// Clears the static cache so GetOnlineBattle never returns a destroyed object.
    /// </summary>
    public void OnDestroy()
    {
        s_HCOnlineBattle = null;
    }
    #endregion

    #region PUN_EVENTS_METHODS
    /// <summary>
    /// Public entry point for refreshing the EnerG bars, since SetGameLeft is private.
    /// </summary>
    public void LaunchSetGameLeft()
    {        
        SetGameLeft();
    }
    /// <summary>
    /// Photon callback. If the opponent leaves during the summary, it releases SetResume's wait so
    /// the countdown can start.
    /// </summary>
    private void OnPhotonPlayerDisconnected(PhotonPlayer player)
    {
        if(DuelManager.s_showResume)
        {
            m_startCountdown = true;
        }
    }
    #endregion    
    
    #region UI_ENERG_SUPPORT_UPDATE
    /// <summary>
    /// Builds one-pixel blue and yellow textures and assigns them to the standard and premium bars.
    /// </summary>
    private void SetPixelColor()
    {   
        //Standard 
        m_pixelFull = new Texture2D(1,1);
        m_pixelFull.SetPixel(0,0, Color.blue);       
        m_pixelFull.Apply();
        
        //Online
        m_pixelFullGold = new Texture2D(1,1);
        m_pixelFullGold.SetPixel(0,0, Color.yellow);
        m_pixelFullGold.Apply();
        
        EnerGBar.material.mainTexture = m_pixelFull;
        PremiumEnerGBar.material.mainTexture = m_pixelFullGold;
    }
    
    /// <summary>
    /// Mathf.Lerp(0,1,x) clamps each fill into 0..1 before it reaches HUDController.ProgressBar.
    /// The premium bar is forced full during a day or weekend pass, whatever premium EnerG is left.
    /// </summary>
    private void SetGameLeft()
    {
        float tmpProgressEnerg = HCOptions.getPercentCurrent(0,Settings.s_maxEnerG,Settings.s_EnerGLeft);
        tmpProgressEnerg = Mathf.Lerp(0f,1f,tmpProgressEnerg);
        
        HUDController.ProgressBar(EnerGBar.transform,tmpProgressEnerg);
        
        float tmpProgressEnerGPremium = 0;
        
        if(Settings.s_DayPass || Settings.s_WeekendPass)
        {
            tmpProgressEnerGPremium = 1;
        }
        else
        {
            tmpProgressEnerGPremium = HCOptions.getPercentCurrent(0,Settings.s_maxEnerGPremium,Settings.s_EnerGPremiumLeft);        
            tmpProgressEnerGPremium = Mathf.Lerp(0f,1f,tmpProgressEnerGPremium);
        }        
        HUDController.ProgressBar(PremiumEnerGBar.transform,tmpProgressEnerGPremium);
    }    
    #endregion    
}
