/*
 * Runs a three-step in-battle tutorial, plus two sliders for the sensitivity and accelerometer
 * settings. LoadAllStuff locks every player ability and sets the step to 0. NextStep unlocks the
 * abilities for the current step, shows the message box and plays the Get Ready and Draw cues
 * before handing control back. Update enforces each step's limits every frame and counts aimed
 * hits and grenade throws until LaunchNext hides the box and opens the next popup. The static
 * s_tutorialIndex is read by nearly every method to choose text, limits and unlocks.
 * StartFirstBattle saves the slider settings and loads the Battle scene in FirstBattle event mode.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class HCBattleTutorial : HUDController
{
    public TextMesh ResumeMsg_Label;
    public TextMesh SensitivityMsg_Label;
    public TextMesh AccelerometerMsg_Label;
    public ButtonMesh Next_Button;
    public ButtonMesh Accelerometer_Button;
    public ButtonMesh Sensitivity_Button;
    public Transform m_sliders;
    public DuelManager m_manager;

    /// <summary>
    /// True while a popup is open: LaunchNext and Skip set it, and NextStep clears it. Update
    /// checks it so that reaching zero aims or zero grenades launches the next step only once.
    /// </summary>
    public bool m_showTutorial;
    /// <summary>
    /// Current step. Because it is static, every instance shares it. At 0 no step text is built; 1
    /// to 3 select the text, the unlocks and the per-frame limits.
    /// </summary>
    public static int s_tutorialIndex = 0;
    /// <summary>
    /// Aimed hits still needed in step 2; m_grenades below is the throws still needed in step 3.
    /// Both counts are put into the step text in place of TARGET_TIMES.
    /// </summary>
    private int m_aims = 3;
    private int m_grenades = 2;
    /// <summary>
    /// Latch set while a launched grenade is out, so Update counts each throw once, on the frame
    /// launched turns false again.
    /// </summary>
    public bool m_throwing;
    /// <summary>
    /// Returns the first HCBattleTutorial in the scene. Indexing the empty result throws when none
    /// exists, so every static entry point needs one loaded.
    /// </summary>
    public static HCBattleTutorial GetTutorial()
    {
        return (HCBattleTutorial)FindSceneObjectsOfType(typeof(HCBattleTutorial))[0];
    }
    private const int NUM_CHAR_FOR_LINE = 55;
    /// <summary>
    /// LoadAllStuff runs as a coroutine, so the player is locked at once but the HUD only activates
    /// a second later. The slider drag ranges and handlers are wired immediately.
    /// </summary>
    public override void Start()
    {
        base.Start();
        StartCoroutine(LoadAllStuff());
        SetSlider();
    }
    /// <summary>
    /// Removes the same two handlers that setDragGameObject added to each slider button.
    /// </summary>
    public void OnDestroy()
    {
        Accelerometer_Button.EnterHandler -= new ButtonMesh.ButtonHandler(setSlider);
        Accelerometer_Button.EndDragHandler -= new ButtonMesh.ButtonHandler(EndDragSlider);
        Sensitivity_Button.EnterHandler -= new ButtonMesh.ButtonHandler(setSlider);
        Sensitivity_Button.EndDragHandler -= new ButtonMesh.ButtonHandler(EndDragSlider);
    }
    /// <summary>
    /// Only Next_Button has an action here; the other listed buttons get only the base handling.
    /// </summary>
    public override void SetButtonAction(ButtonMesh button)
    {
        base.SetButtonAction(button);

        foreach (ButtonMesh btn in m_buttonMeshList)
        {
            if (button == btn)
            {
                switch (button.name)
                {
                    case "Next_Button":
                        LaunchNext();
                        break;
                }
                break;
            }
        }
    }
    /// <summary>
    /// Rebuilds the step text from the language key TUT_GAME_TARGET_ plus the step number, and sets
    /// the Next caption and both slider captions. Nothing happens while the step is 0.
    /// </summary>
    public override void ControllerUpdate()
    {
        base.ControllerUpdate();
        if (s_tutorialIndex != 0)
        {
            Next_Button.SetTextArray(new string[] { LangText.GetText("NEXT") });
            string _text = LangText.GetText("TUT_GAME_TARGET_" + s_tutorialIndex.ToString());
            // The placeholder TARGET_TIMES becomes the remaining aims at step 2, the remaining
            // grenades at step 3, and 0 at any other step.
            if (_text.Contains("TARGET_TIMES"))
            {
                int _num = 0;
                switch (s_tutorialIndex)
                {
                    case 2:
                        _num = m_aims;
                        break;
                    case 3:
                        _num = m_grenades;
                        break;
                }
                _text = _text.Replace("TARGET_TIMES", _num.ToString());
            }
            // Wraps long text. At index 55 a break is armed, and the first space from there on
            // becomes a newline, with the space dropped. _offsetIndex counts the characters passed
            // while armed before index 110, so the second break is armed 55 characters after the
            // first. For example, a space at 60 gives an offset of 5, and the next arm happens at
            // index 115.
            if (_text.Length > NUM_CHAR_FOR_LINE)
            {
                bool canAddLineBreak = false;
                string _resultText = string.Empty;
                int _offsetIndex = 0;
                for (int i = 0; i < _text.Length; i++)
                {
                    if ((i == NUM_CHAR_FOR_LINE || i == 110 + _offsetIndex) && !canAddLineBreak)
                    {
                        canAddLineBreak = true;
                    }
                    if (canAddLineBreak)
                    {
                        if (_text[i].ToString() == " ")
                        {
                            canAddLineBreak = false;
                            _resultText += "\n";
                            continue;
                        }
                    }
                    if (i < 110) { if(canAddLineBreak)_offsetIndex++;}
                    _resultText += _text[i];
                }
                _text = _resultText;
            }
            ResumeMsg_Label.text = _text;

            AccelerometerMsg_Label.text = LangText.GetText("LA_ACCELEROMETER");
            SensitivityMsg_Label.text = LangText.GetText("LA_SENSITIVITY");
        }
    }
    /// <summary>
    /// Does not call the base version; it only starts the tutorial popup coroutine.
    /// </summary>
    public override void ControllerStart()
    {
        StartCoroutine(Popup.BattleTutorial());
    }
    /// <summary>
    /// Called with the damage of a hit. At step 2, a hit with positive damage while the player is
    /// aiming counts down m_aims and plays the AddEXP clip. The text is then refreshed so the
    /// remaining count is current.
    /// </summary>
    public static void LaunchControllerUpdate(float damage)
    {
        HCBattleTutorial tutorial = GetTutorial();
        if (s_tutorialIndex == 2 && damage > 0 && tutorial.m_player.aiming) { tutorial.m_aims--; AudioManager.SetAudioPlay(Camera.mainCamera.gameObject, Resources.Load("Audio/SFX/Battle FX/Alarms/AddEXP") as AudioClip, 1, false, 1, false, false); }
        tutorial.ControllerUpdate();
    }
    /// <summary>
    /// Detaches the box before moving it toward a world point computed from the screen. When
    /// showing, the target is 83% of screen height, just past the near clip plane. When hiding, it
    /// is 2.5 screen heights up, above the top edge. Afterwards the box is parented to the player
    /// controller again with its rotation reset.
    /// </summary>
    private void ShowBox(bool _value)
    {
        transform.parent = null;
        if (_value)
        {
            StartCoroutine(TransformToPosition(transform, Camera.mainCamera.ScreenToWorldPoint(new Vector3(
                Screen.width * 0.5f,
                Screen.height * 0.83f,
                Camera.mainCamera.nearClipPlane + 0.01f)), 1f));
            // Step 1 places both slider knobs from the stored settings. Step 2 shifts the whole
            // slider group 10 units down in local space each time the box is shown at that step.
            switch (s_tutorialIndex)
            {
                case 1:
                    // Arguments are (value, min, max), as in HCOptions; accelerometer runs from 0.3
                    // down to 0.01, so a lower setting places the knob further along the slider.
                    SetSliderPosition(Sensitivity_Button, Settings.Sensitivity, Settings.MIN_JOY_SENSITIVITY, Settings.MAX_JOY_SENSITIVITY);
                    SetSliderPosition(Accelerometer_Button, Settings.Accelerometer, Settings.MIN_ACC_SENSITIVITY, Settings.MAX_ACC_SENSITIVITY);
                    break;
                case 2:
                    m_sliders.localPosition = new Vector3(m_sliders.localPosition.x, m_sliders.localPosition.y - 10f, m_sliders.localPosition.z);
                    break;
            }
        }
        else
        {
            StartCoroutine(TransformToPosition(transform, Camera.mainCamera.ScreenToWorldPoint(new Vector3(
                Screen.width * 0.5f,
                Screen.height * 2.5f,
                0)), 1f));
        }
        transform.parent = m_player.m_playercontroller.transform;
        transform.localRotation = Quaternion.identity;
    }
    /// <summary>
    /// Hides the box and turns off the player controller while the next popup is open; NextStep
    /// later turns the controller back on.
    /// </summary>
    void LaunchNext()
    {
        ShowBox(false);
        m_player.m_playercontroller.SetActive(false, true);
        StartCoroutine(Popup.BattleTutorial());
        m_showTutorial = true;
    }
    /// <summary>
    /// Coroutine that begins a step. It clears m_showTutorial, refreshes the text, grants the
    /// step's abilities and logs an analytics event. It then shows the box and plays Get Ready (1.5
    /// s wait) and Draw (1 s wait) before re-enabling the controller.
    /// </summary>
    public static IEnumerator NextStep()
    {
        HCBattleTutorial tutorial = GetTutorial();
        tutorial.m_showTutorial = false;
        tutorial.ControllerUpdate();
        switch (s_tutorialIndex)
        {
            // Step 1 unlocks looking, moving and shooting, and sets bullet time to a new maximum
            // of 8 with the bar full. Step 2 adds reload and aim mode. Step 3 only logs its event.
            case 1:
                tutorial.m_player.CanLook = true;
                tutorial.m_player.CanMove = true;
                tutorial.m_player.CanShoot = true;
                tutorial.m_player.BulletTimeMax = 8f;
                tutorial.m_player.BulletTime = tutorial.m_player.BulletTimeMax;
                tutorial.StartCoroutine(tutorial.m_player.m_playercontroller.SetAimModeBarOffSet(true));
                PluginManager.FlurryEvent("Tutorial step1");
                break;
            case 2:
                tutorial.m_player.CanReload = true;
                tutorial.m_player.CanAimMode = true;
                PluginManager.FlurryEvent("Tutorial step2");
                break;
            case 3:
                PluginManager.FlurryEvent("Tutorial step3");
                break;
        }
        tutorial.ShowBox(true);
        tutorial.m_manager.m_battlecontroller.SetVisibleGetReady();
        AudioManager.SetAudioPlay(Camera.mainCamera.gameObject, Resources.Load("Audio/Dialogues/Events/GetReady") as AudioClip, 1, false, 1, false, false);
        yield return new WaitForSeconds(1.5f);
        tutorial.m_manager.m_battlecontroller.SetVisibleDraw();
        AudioManager.SetAudioPlay(Camera.mainCamera.gameObject, Resources.Load("Audio/Dialogues/Events/Draw") as AudioClip, 1, false, 1, false, false);
        yield return new WaitForSeconds(1f);
        tutorial.m_player.m_playercontroller.SetActive(true, true);


    }
    /// <summary>
    /// Captures the disputed-territory data and sets the event mode to FirstBattle. It then loads
    /// the Battle scene asynchronously, sets up the DuelManager there against DesertWalkers, and
    /// destroys the tutorial object.
    /// </summary>
    public static IEnumerator StartFirstBattle()
    {
        string oldterritoryname = DuelManager.s_oldTerritoryName;
        string territoryname = DuelManager.s_territoryOnDisputeName;
        Territory.Type territorytype = DuelManager.GetCurrentTerritoryType();

        HCBattleTutorial tutorial = GetTutorial();
        // Unity keeps only root objects alive with DontDestroyOnLoad, so the tutorial is
        // unparented first. It survives the load and is destroyed once SetUp has run.
        tutorial.transform.parent = null;
        Settings.SaveSettings();
        AudioManager.StopAudioPlay();
        DuelManager.s_eventMode = HCMap.EventMode.FirstBattle;
        HCMap.s_currentEvent = HCMap.EventMode.FirstBattle;
        DontDestroyOnLoad(tutorial.gameObject);
        yield return new WaitForSeconds(1f);
        AsyncOperation async = Application.LoadLevelAsync("Battle");
        yield return async;
        // This DuelManager is the one in the newly loaded Battle scene, since the previous scene's
        // objects are gone once the load completes.
        DuelManager manager = (DuelManager)FindSceneObjectsOfType(typeof(DuelManager))[0];
        manager.SetUp(HCMap.s_currentEvent, "DesertWalkers", territoryname, oldterritoryname, territorytype, HCManager.s_gameID);
        Destroy(tutorial.gameObject);
        
    }
    /// <summary>
    /// Jumps straight to step 3 and then does what LaunchNext does, so the step is already 3 when
    /// the popup opens.
    /// </summary>
    public static void Skip()
    {
        HCBattleTutorial tutorial = GetTutorial();
        s_tutorialIndex = 3;
        tutorial.ShowBox(false);
        tutorial.m_player.m_playercontroller.SetActive(false, true);
        tutorial.StartCoroutine(Popup.BattleTutorial());        
        tutorial.m_showTutorial = true;
    }
    /// <summary>
    /// Runs only while the HUD is active. It reapplies each step's limits every frame, keeping the
    /// magazine capped at 6 and reload or aim mode locked where the step forbids them.
    /// </summary>
    public void Update()
    {
        if (m_active)
        {
            switch (s_tutorialIndex)
            {
                case 1:
                    m_player.CurrentWeapon.SetMaxAmmo(6);
                    m_player.CanReload = false;
                    break;
                case 2:
                    m_player.CurrentWeapon.SetMaxAmmo(6);
                    // Reaching zero aims ends step 2 once. Time scale is restored to 1 and aiming
                    // is cleared before moving on.
                    if (m_aims == 0 && !m_showTutorial) { LaunchNext(); Time.timeScale = 1f; m_player.aiming = false; }
                    break;
                case 3:
                    m_player.CurrentWeapon.SetMaxAmmo(6);
                    m_player.CanReload = false;
                    m_player.CanAimMode = false;
                    m_player.CanThrow = true;
                    // A throw is counted when launched turns false after being true. The first
                    // frame sets the latch and sets grenade damage to 50. The later frame
                    // decrements m_grenades, refreshes the text and plays the AddEXP clip. Two
                    // counted throws finish step 3.
                    if (m_player.CurrentSecondary.launched && !m_throwing) { m_throwing = true; m_player.CurrentSecondary.damage = 50; }
                    else if (!m_player.CurrentSecondary.launched && m_throwing) { m_grenades--; ControllerUpdate(); AudioManager.SetAudioPlay(Camera.mainCamera.gameObject, Resources.Load("Audio/SFX/Battle FX/Alarms/AddEXP") as AudioClip, 1, false, 1, false, false); m_throwing = false; }
                    if (m_grenades == 0 && !m_showTutorial)
                    {
                        LaunchNext();
                    }
                    break;
            }
        }
    }

    /// <summary>
    /// Finds the DuelManager, locks all abilities, sets m_useSupport to -1, caps the magazine at 6
    /// and resets the step to 0. After one second it activates the HUD.
    /// </summary>
    IEnumerator LoadAllStuff()
    {
        m_manager = (DuelManager)FindSceneObjectsOfType(typeof(DuelManager))[0];
        m_player.CanLook = false;
        m_player.CanMove = false;
        m_player.CanShoot = false;
        m_player.CanReload = false;
        m_player.CanAimMode = false;
        m_player.CanThrow = false;
        m_player.m_playercontroller.m_useSupport = -1;
        m_player.CurrentWeapon.SetMaxAmmo(6);
        s_tutorialIndex = 0;
        yield return new WaitForSeconds(1f);
        SetActive(true, true);
    }
    private const float OFFSET_LOCAL_X_SLIDER = 0.58f;
    /// <summary>
    /// Gives both sliders a drag range on x from 0.58 below to 0.58 above their collider center,
    /// with y held at 0.
    /// </summary>
    void SetSlider()
    {
        Vector2 _localMaxPosition = new Vector2(-OFFSET_LOCAL_X_SLIDER, 0f);
        Vector2 _localMinPosition = new Vector2(OFFSET_LOCAL_X_SLIDER, 0f);

        setDragGameObject(Accelerometer_Button, 1, _localMaxPosition, _localMinPosition);
        setDragGameObject(Sensitivity_Button, 1, _localMaxPosition, _localMinPosition);
    }
    /// <summary>
    /// Makes the child ManagerSlider draggable between two x limits, each offset by the BoxCollider
    /// center. It subscribes setSlider to entry and EndDragSlider to drag end; OnDestroy removes
    /// both.
    /// </summary>
    private void setDragGameObject(ButtonMesh slider, float velocity, Vector2 MinVectorPosition, Vector2 MaxVectorPosition)
    {
        slider.m_dragObject = slider.transform.FindChild("ManagerSlider").gameObject;
        slider.m_dragObjectVelocity = velocity;
        slider.m_dragObjectMinVector.x = MinVectorPosition.x + slider.GetComponent<BoxCollider>().center.x;
        slider.m_dragObjectMinVector.y = MinVectorPosition.y;
        slider.m_dragObjectMaxVector.x = MaxVectorPosition.x + slider.GetComponent<BoxCollider>().center.x;
        slider.m_dragObjectMaxVector.y = MaxVectorPosition.y;

        slider.m_draggable = true;
        slider.m_dragBattle = true;

        slider.EnterHandler += new ButtonMesh.ButtonHandler(setSlider);
        slider.EndDragHandler += new ButtonMesh.ButtonHandler(EndDragSlider);
    }
    /// <summary>
    /// Places the knob from a setting. Its x is the collider center minus Lerp(-0.58, 0.58, p). So
    /// p = 0 puts it at center + 0.58, p = 1 at center - 0.58, and p = 0.5 at the center.
    /// </summary>
    private void SetSliderPosition(ButtonMesh button, float settingValue, float settingValueMin, float settingValueMax)
    {
        float _percentCurrent = HCOptions.getPercentCurrent(settingValueMin, settingValueMax, settingValue);
        float _move = Mathf.Lerp(-OFFSET_LOCAL_X_SLIDER, OFFSET_LOCAL_X_SLIDER, _percentCurrent);
        Transform _slider = button.transform.FindChild("ManagerSlider");
        _slider.localPosition = new Vector3(button.GetComponent<BoxCollider>().center.x - _move,
                                            0,
                                            _slider.localPosition.z);
    }
    /// <summary>
    /// Moves the knob to the touch. The hit x, corrected by the scaled collider center, becomes a
    /// fraction across the collider's world width. That fraction is lerped from +0.58 to -0.58, and
    /// the knob x is the center minus the result. The setting is then written at once.
    /// </summary>
    private void setSlider(ButtonMesh button)
    {
        float _maxpos = button.transform.position.x + (button.collider.bounds.size.x / 2);
        float _minpos = button.transform.position.x - (button.collider.bounds.size.x / 2);
        float _percentCurrent = HCOptions.getPercentCurrent(_maxpos, _minpos, button.m_hitPoint.x + (button.GetComponent<BoxCollider>().center.x * button.transform.localScale.x));
        float _move = Mathf.Lerp(OFFSET_LOCAL_X_SLIDER, -OFFSET_LOCAL_X_SLIDER, _percentCurrent);
        Transform _slider = button.transform.FindChild("ManagerSlider");
        _slider.localPosition = new Vector3(button.GetComponent<BoxCollider>().center.x - _move,
                                            0,
                                            _slider.localPosition.z);
        UpdateSettings(button);
    }
    private void EndDragSlider(ButtonMesh button)
    {
        UpdateSettings(button);
    }
    /// <summary>
    /// Reads the knob back into a setting. Its local x is taken as a fraction between center + 0.58
    /// and center - 0.58, then lerped from the setting's minimum to its maximum. Buttons other than
    /// the two sliders change nothing.
    /// </summary>
    private void UpdateSettings(ButtonMesh button)
    {
        float _max = OFFSET_LOCAL_X_SLIDER + button.GetComponent<BoxCollider>().center.x;
        float _min = -OFFSET_LOCAL_X_SLIDER + button.GetComponent<BoxCollider>().center.x;
        float _percentCurrent = HCOptions.getPercentCurrent(_max,
                                                          _min,
                                                          button.transform.FindChild("ManagerSlider").localPosition.x);
        if (button == Accelerometer_Button) { Settings.Accelerometer = Mathf.Lerp(Settings.MIN_ACC_SENSITIVITY, Settings.MAX_ACC_SENSITIVITY, _percentCurrent); }
        else if (button == Sensitivity_Button) { Settings.Sensitivity = Mathf.Lerp(Settings.MIN_JOY_SENSITIVITY, Settings.MAX_JOY_SENSITIVITY, _percentCurrent); }
    }
}
