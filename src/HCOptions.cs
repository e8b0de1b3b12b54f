/*
 * Binds four horizontal sliders, plus save, graphics and tutorial buttons, to Settings values.
 * Each slider is a ButtonMesh whose child "ManagerSlider" is the knob; the knob's local x, within
 * ±OFFSET_LOCAL_X_SLIDER of the collider center, maps linearly onto the setting's range. Taps and
 * drags move the knob and write working fields, and volume changes reach AudioManager at once, but
 * Settings only receives the values in SaveOptions. The *Start fields hold the values from the
 * last load or save, and DiscardOptions writes them back. Start wires the drag handlers, and
 * OnDestroy removes them.
 */
using UnityEngine;

public class HCOptions : HUDController
{
    /// <summary>
    /// Half the knob's travel in local units, so knob x runs from center.x - 0.62 to center.x +
    /// 0.62.
    /// </summary>
    private const float OFFSET_LOCAL_X_SLIDER = 0.62f;

    // OPTIONS BUTTONS
    public ButtonMesh Save_Button;
    public ButtonMesh Low_Button;

    public ButtonMesh Calibrate_Slider;
    public ButtonMesh FX_Slider;
    public ButtonMesh Music_Slider;
    public ButtonMesh Sensitivity_Slider;



    /// <summary>
    /// Working values edited by the sliders, copied into Settings only on save.
    /// </summary>
    private float m_sFXVolume = 0;
    private float m_musicVolume = 0;
    private float m_sensitivity = 0;
    private float m_accelerometer = 0;

    /// <summary>
    /// Snapshot taken by SetOptionsValue and restored by DiscardOptions.
    /// </summary>
    private float m_sFXVolumeStart = 0;
    private float m_musicVolumeStart = 0;
    private float m_sensitivityStart = 0;
    private float m_accelerometerStart = 0;

    #region UNITY INTERFACE

    public override void Start()
    {
        base.Start(); // Calls the method of the Ancestor Class
        SetSliders();
    }

    /// <summary>
    /// Removes the handlers that setDragGameObject added, so the sliders stop calling into this
    /// panel once it is destroyed.
    /// </summary>
    public void OnDestroy()
    {
        Calibrate_Slider.EnterHandler -= setSlider;
        Calibrate_Slider.EndDragHandler -= EndDragSlider;
        FX_Slider.EnterHandler -= setSlider;
        FX_Slider.EndDragHandler -= EndDragSlider;
        Music_Slider.EnterHandler -= setSlider;
        Music_Slider.EndDragHandler -= EndDragSlider;
        Sensitivity_Slider.EnterHandler -= setSlider;
        Sensitivity_Slider.EndDragHandler -= EndDragSlider;
    }

    /// <summary>
    /// Buttons are dispatched by GameObject name after base handling, and ControllerUpdate then
    /// refreshes the labels, for example after the graphics toggle.
    /// </summary>
    public override void SetButtonAction(ButtonMesh button)
    {
        base.SetButtonAction(button); // Calls the method of the Ancestor Class

        foreach (ButtonMesh item in m_buttonMeshList)
        {
            if (button == item)
            {
                switch (button.name)
                {
                    case "Save_Button":
                        SaveOptions();
                        break;
                    case "Low_Button":
                        // Writes Settings.s_hiGraphics directly rather than through a working
                        // field.
                        Settings.s_hiGraphics = !Settings.s_hiGraphics;
                        break;
                    case "PlayBattleTutorial_Button":
                        PlayBattleTutorial();
                        break;

                    case "Calibrate_Slider":
                        setSlider(Calibrate_Slider);
                        break;
                    case "FX_Slider":
                        setSlider(FX_Slider);
                        break;
                    case "Music_Slider":
                        setSlider(Music_Slider);
                        break;
                    case "Sensitivity_Slider":
                        setSlider(Sensitivity_Slider);
                        break;
                }break;
            }
        }

        ControllerUpdate();
    }

    public override void ControllerUpdate()
    {
        Save_Button.SetTextArray( new string[] { LangText.GetText( "SAVE" ) } );
        Low_Button.SetTextArray(new string[] { LangText.GetText("LA_GRAPHICS") + " " + ( Settings.s_hiGraphics ? LangText.GetText( "ON" ) : LangText.GetText( "OFF" ) ) });
    }

    #endregion

    /// <summary>
    /// Returns where current lies along min..max as a fraction, without clamping, and swapping min
    /// and max reverses it. For example, min 0, max 2 and current 0.5 give 0.25.
    /// </summary>
    public static float getPercentCurrent(float min, float max, float current)
    {
        return (current - min)/(max - min);
    }

    /// <summary>
    /// Moves the knobs to the current Settings and takes a fresh snapshot.
    /// </summary>
    public void SetStartOptions()
    {
        SetPositionSliders();
        SetOptionsValue();
    }

    /// <summary>
    /// Writes the snapshot back into Settings and then calls LoadSettings.
    /// </summary>
    public void DiscardOptions()
    {
        Settings.SFXVolume = m_sFXVolumeStart;
        Settings.MusicVolume = m_musicVolumeStart;
        Settings.Sensitivity = m_sensitivityStart;
        Settings.Accelerometer = m_accelerometerStart;

        Settings.LoadSettings();
    }

    private void SetOptionsValue()
	{
        m_sFXVolume = Settings.SFXVolume;
        m_musicVolume = Settings.MusicVolume;
        m_sensitivity = Settings.Sensitivity;
        m_accelerometer = Settings.Accelerometer;

        m_sFXVolumeStart = Settings.SFXVolume;
        m_musicVolumeStart = Settings.MusicVolume;
        m_sensitivityStart = Settings.Sensitivity;
        m_accelerometerStart = Settings.Accelerometer;
    }

    /// <summary>
    /// Writes the working values, saves, re-snapshots so a later discard returns to the saved
    /// values, shows the success popup and reloads.
    /// </summary>
    private void SaveOptions()
	{
        Settings.SFXVolume = m_sFXVolume;
		Settings.MusicVolume = m_musicVolume;
        Settings.Sensitivity = m_sensitivity;
        Settings.Accelerometer = m_accelerometer;

        Settings.SaveSettings();
        SetOptionsValue();

        StartCoroutine( Popup.Alert( Popup.AlertType.Simple, LangText.GetText( "MSG_SUCCESS" ) ) );

        Settings.LoadSettings();
	}

    private void PlayBattleTutorial()
    {
        HCMap.LoadEvent(m_player.CurrentTerritory, HCMap.EventMode.Tutorial);
    }

    #region Methods for Sliders

    /// <summary>
    /// Reads the knob's local x back into a setting. Max and min are passed swapped because the
    /// knob sits at center - objectPosition, so a larger local x means a lower value. With center
    /// 0, a knob at -0.62 gives (-0.62-0.62)/(-1.24) = 1, the maximum.
    /// </summary>
    private void UpdateSettings(ButtonMesh button)
	{
        float max = OFFSET_LOCAL_X_SLIDER + button.GetComponent<BoxCollider>().center.x;
        float min = -OFFSET_LOCAL_X_SLIDER + button.GetComponent<BoxCollider>().center.x;

        float sliderPosition = getPercentCurrent(max, min,
            button.transform.FindChild("ManagerSlider").localPosition.x);

        switch (button.name)
        {
            case "Calibrate_Slider":
                // Mathf.Lerp clamps t to 0..1, so any knob overshoot still yields a value inside
                // the range.
                m_accelerometer = Mathf.Lerp(Settings.MIN_ACC_SENSITIVITY, Settings.MAX_ACC_SENSITIVITY, sliderPosition);
                break;

            case "FX_Slider":
                m_sFXVolume = Mathf.Lerp(0, 1, sliderPosition);
                AudioManager.SetFXVolume(m_sFXVolume);
                break;

            case "Music_Slider":
                m_musicVolume = Mathf.Lerp(0, 1, sliderPosition);
                AudioManager.SetMusicVolume(m_musicVolume);
                break;

            case "Sensitivity_Slider":
                m_sensitivity = Mathf.Lerp(Settings.MIN_JOY_SENSITIVITY, Settings.MAX_JOY_SENSITIVITY, sliderPosition);
                break;

            default:
                Debug.LogError("No encuentra Slider");
                break;
        }
    }
    /// <summary>
    /// Turns the world-space hit point into a fraction across the collider's world width, mirrors
    /// it into the knob's local x, then updates the setting. A hit at the left edge gives 0 and
    /// objectPosition -0.62, so the knob sits at center + 0.62, which UpdateSettings reads as the
    /// minimum.
    /// </summary>
    private void setSlider(ButtonMesh button)
    {
        float leftEdgeX = button.transform.position.x - button.collider.bounds.size.x / 2;
        float rightEdgeX = button.transform.position.x + button.collider.bounds.size.x / 2;

        float sliderPosition = getPercentCurrent(leftEdgeX, rightEdgeX,
            button.m_hitPoint.x + button.GetComponent<BoxCollider>().center.x*button.transform.localScale.x);

        float objectPosition = Mathf.Lerp(- OFFSET_LOCAL_X_SLIDER, OFFSET_LOCAL_X_SLIDER, sliderPosition);

        button.transform.FindChild("ManagerSlider").localPosition = new Vector3(
            button.GetComponent<BoxCollider>().center.x - objectPosition, 0, 0);

        UpdateSettings(button);
    }
    /// <summary>
    /// When a drag ends, the knob's final position is read into the setting.
    /// </summary>
    private void EndDragSlider(ButtonMesh button)
    {
        UpdateSettings(button);
    }

    /// <summary>
    /// Positions the knobs first, then makes each slider draggable with velocity 0.1 and x limits
    /// of ±0.62 around its collider center.
    /// </summary>
    private void SetSliders()
    {
        SetPositionSliders();

        Vector2 m_rangeMinSlider = new Vector2(-OFFSET_LOCAL_X_SLIDER, 0);
        Vector2 m_rangeMaxSlider = new Vector2(+OFFSET_LOCAL_X_SLIDER, 0);

        setDragGameObject(Calibrate_Slider, 0.1f, m_rangeMinSlider, m_rangeMaxSlider);
        setDragGameObject(FX_Slider, 0.1f, m_rangeMinSlider, m_rangeMaxSlider);
        setDragGameObject(Music_Slider, 0.1f, m_rangeMinSlider, m_rangeMaxSlider);
        setDragGameObject(Sensitivity_Slider, 0.1f, m_rangeMinSlider, m_rangeMaxSlider);
    }

    private void SetPositionSliders()
    {
		setLocalPositionManagerSlider(Calibrate_Slider, Settings.Accelerometer, Settings.MIN_ACC_SENSITIVITY, Settings.MAX_ACC_SENSITIVITY);
		setLocalPositionManagerSlider(FX_Slider, Settings.SFXVolume, 0, 1);
		setLocalPositionManagerSlider(Music_Slider, Settings.MusicVolume, 0, 1);
		setLocalPositionManagerSlider(Sensitivity_Slider, Settings.Sensitivity, Settings.MIN_JOY_SENSITIVITY, Settings.MAX_JOY_SENSITIVITY);
	}

    /// <summary>
    /// Does the reverse of UpdateSettings, turning a value into a fraction and then a local offset
    /// subtracted from center.x. For example, an FX volume of 0.25 gives Lerp(-0.62, 0.62, 0.25) =
    /// -0.31, so the knob sits at center + 0.31.
    /// </summary>
    private void setLocalPositionManagerSlider(ButtonMesh button, float settingValue, float settingValueMin, float settingValueMax)
    {  
        float sliderPosition = getPercentCurrent(settingValueMin, settingValueMax, settingValue);

        float objectPosition = Mathf.Lerp(-OFFSET_LOCAL_X_SLIDER, OFFSET_LOCAL_X_SLIDER, sliderPosition);

        button.transform.FindChild("ManagerSlider").localPosition = new Vector3(
            button.GetComponent<BoxCollider>().center.x-objectPosition, 0, 0);
    }

    /// <summary>
    /// Makes ManagerSlider the drag object, offsets its x limits by the collider center and starts
    /// the tracked mouse position at the knob's world position. It then subscribes setSlider and
    /// EndDragSlider, which OnDestroy removes.
    /// </summary>
    private void setDragGameObject(ButtonMesh button, float velocity, Vector2 MinVectorPosition, Vector2 MaxVectorPosition){
        button.m_dragObject = button.transform.FindChild("ManagerSlider").gameObject;
        button.m_dragObjectVelocity = velocity;
        button.m_dragObjectMinVector.x = MinVectorPosition.x + button.GetComponent<BoxCollider>().center.x;
        button.m_dragObjectMinVector.y = MinVectorPosition.y;
        button.m_dragObjectMaxVector.x = MaxVectorPosition.x + button.GetComponent<BoxCollider>().center.x;
        button.m_dragObjectMaxVector.y = MaxVectorPosition.y;
        button.m_draggable = true;
        button.m_lastMousePosition = button.transform.Find("ManagerSlider").position;
        button.EnterHandler += setSlider;
        button.EndDragHandler += EndDragSlider;
    }

    #endregion
}
