/*
 * Drives the game's opening menu: Start localises and scales the buttons and queues the splash
 * music, and SetActive(true) starts the blinking tap-to-continue prompt and the company logo fade.
 * Button presses arrive through SetButtonAction, which dispatches on the button's name. The first
 * tap slides the prompt away, moves the game buttons and shared menu into view, fades in the game
 * logo and lists any shop offers in a popup. New game loads the world map asynchronously, while
 * continue hands control to the shared menu. Tapping the game logo five times turns on cheats.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class HCMain : HUDController
{
    /// <summary>
    /// Taps on the game logo while cheats are off; cheats switch on when this reaches 5.
    /// </summary>
    private int m_oddlandTouches;
    /// <summary>
    /// True while the prompt blinks. It is set in SetActive and cleared by the first tap, and while
    /// it is true SetActive starts no second set of fades.
    /// </summary>
    private bool m_fadingTapToContinue;
    /// <summary>
    /// One-shot guard, so the menu reveal runs only on the first tap.
    /// </summary>
    private bool m_launchTapToContinue;
    /// <summary>
    /// Applied to the new-game and continue buttons on mobile only, doubling the height relative to
    /// x.
    /// </summary>
    private Vector3 m_buttonsScaleMobile = new Vector3(3f, 1.5f, 1f);
    public ButtonMesh TapToContinue_Button;
    public ButtonMesh NewGame_Button;
    public ButtonMesh Continue_Button;
    public ButtonMesh OddlandLogo;
    public Transform logo_oddland;
    public Transform logo_company;

    public override void Start()
    {
        base.Start();
        BMManager.AllowMultitouch(false, true);
        SetButtonMesh();
        AudioClip[] tmpMusicList = new AudioClip[]
        {
            Resources.Load("Audio/Music/GameModes/Main/Splash") as AudioClip
        };
 
        bool[] tmpMusicBoolList = new bool[]
        {
            true
        };
        // The flag array is parallel to the clip array, one entry per clip, here a single splash
        // track.
        AudioManager.SetUpTrack(tmpMusicList, tmpMusicBoolList);
    }

    public override void SetButtonAction(ButtonMesh button)
    {
        base.SetButtonAction(button);
		// Dispatch uses the scene object's name, so renaming a button in the scene silently
		// disconnects it.
		switch (button.name)
		{
            case "TapToContinue_Button":
                LaunchTapToContinue();
                break;
            case "NewGame_Button":
		        LaunchNewGame();
		        break;
            case "Continue_Button":
                LaunchContinue();
                break;
            case "OddlandLogo":
                TouchOddland();
                break;
		}
    }

    public override void ControllerUpdate()
    {
    }

    public override void SetActive(bool _value, bool doTransition = true)
    {
        base.SetActive(_value, doTransition);
        if (!m_fadingTapToContinue && _value)
        {
            m_fadingTapToContinue = true;
            StartCoroutine(FadeTapToContinue());
            StartCoroutine(Fade(logo_company, m_FadingType.IN, true, 0, 2, 1f, 0f, 1f));
        }
    }

    /// <summary>
    /// Launch New Game
    /// </summary>
    public void LaunchNewGame()
    {
        // Stops this controller's running fades and moves before the scene change starts.
        StopAllCoroutines();
        StartCoroutine(NewGame());
    }

    #region LOCAL FUNCTIONS
    
    /// <summary>
    /// Set the buttons messages
    /// </summary>
    private void SetButtonMesh()
    {
        TapToContinue_Button.SetTextArray(new string[] {LangText.GetText("TAP_TO_CONTINUE")});
        NewGame_Button.SetTextArray(new string[] { LangText.GetText("NEW_GAME") });
        if (UniversalGUI.GetDeviceType() == UniversalGUI.TypeDevice.MOBILE)
        {
            NewGame_Button.transform.localScale = m_buttonsScaleMobile;
        }
        // The continue button is optional, so it is skipped when unassigned or destroyed.
        if (Continue_Button)
        {
            Continue_Button.SetTextArray(new string[] { LangText.GetText("CONTINUE") });
            if (UniversalGUI.GetDeviceType() == UniversalGUI.TypeDevice.MOBILE)
            {
                Continue_Button.transform.localScale = m_buttonsScaleMobile;
            }
        }
    }

    /// <summary>
    /// Animate the tap to continue button opacity
    /// </summary>
    private IEnumerator FadeTapToContinue()
    {
        StartCoroutine(Fade(TapToContinue_Button.transform, m_FadingType.OUT, loop: -1, time: 1, speed: 1));
        // Keeps this coroutine alive until LaunchTapToContinue clears the flag.
        while (m_fadingTapToContinue)
        {
            yield return null;
        }
    }

    /// <summary>
    /// Do the logo opacity animation and move de buttons to their initial positions to show the menu
    /// </summary>
    private void LaunchTapToContinue()
    {
        if (!m_launchTapToContinue)
        {
            m_launchTapToContinue = true;
            TapToContinue_Button.SetActive(false);
            m_fadingTapToContinue = false;
            // Slides the prompt off to x = -30, keeping its height and depth.
            StartCoroutine(MoveToPosition(TapToContinue_Button.gameObject, new Vector3(-30, TapToContinue_Button.transform.position.y, TapToContinue_Button.transform.position.z), 0.25f));
            if (Continue_Button)
            {
                // The continue button ends up lower on non-PC devices (-1.5) than on PC (-1).
                float tmpPosY = (UniversalGUI.GetDeviceType() == UniversalGUI.TypeDevice.PC ? -1f: -1.5f);
                StartCoroutine(MoveToPosition(Continue_Button.gameObject, new Vector3(Continue_Button.transform.position.x, tmpPosY, Continue_Button.transform.position.z), 0.25f));
            }
            StartCoroutine(MoveToPosition(NewGame_Button.gameObject, new Vector3(NewGame_Button.transform.position.x, 0, NewGame_Button.transform.position.z), 0.25f));
            Vector3 tmpMenuButPos = Menu.GetMenu().transform.position;
            StartCoroutine(MoveToPosition(Menu.GetMenu().gameObject, new Vector3(1.5f, tmpMenuButPos.y, tmpMenuButPos.z), 0.25f));
            StartCoroutine(Fade(logo_oddland, m_FadingType.IN, true, 0, 2, 1f, 0f, 1f));
            if (ItemSelector.OfferItems.Count > 0)
            {
                string auxOffers = string.Empty;
                foreach(KeyValuePair<int,float> offer in ItemSelector.OfferItems) 
                {
                    // For an offer with key 3 and value 0.75, this appends "-", the ITEM_NAME_3
                    // text, " (-25", the SHOP_OFFER text, ")" and a newline.
                    auxOffers += "-" + LangText.GetText("ITEM_NAME_" + offer.Key ) + " (-" +  ((1 - offer.Value) * 100) + LangText.GetText("SHOP_OFFER") + ")" + '\n';
                }
                StartCoroutine(Popup.Alert(Popup.AlertType.Simple, auxOffers, 0, LangText.GetText("SHOP_WELCOME_MAIN"), "ProjectAssets/Textures/GUI/HUD/Oddland/Event/Icon/Shop"));
            }
            AudioManager.SetAudioPlay(null, Resources.Load("Audio/SFX/Menu FX/Buttons/Click") as AudioClip, 0.5f, false);
        }
    }

    /// <summary>
    /// Move an object to a position
    /// </summary>
    /// <param name="go">Object to move</param>
    /// <param name="target">Target position</param>
    /// <param name="speed">Speed to move</param>
    private IEnumerator MoveToPosition(GameObject go, Vector3 target, float speed = 1)
    {
        // The Lerp fraction grows by deltaTime * speed per step and Lerp clamps it at 1. With
        // speed 0.25 it reaches 1 after about 4 seconds, and only then does the position equal the
        // target exactly, which ends the loop.
        if (go.transform.position != target)
        {
            float _time = 0f;
            while (go.transform.position != target)
            {
                go.transform.position = Vector3.Lerp(go.transform.position, target, _time);
                _time += Time.deltaTime * speed;
                yield return new WaitForSeconds(Time.deltaTime);
            }
        }
    }

    private IEnumerator NewGame()
    {
        // Disables button input so no further presses are handled while the scene loads.
        BMManager.s_active = false;
        AudioManager.SetAudioPlay(null, Resources.Load("Audio/SFX/Menu FX/Buttons/Click") as AudioClip, 0.5f, false);
        AudioManager.StopAudioPlay();
        // Keeps this object alive across the load so the coroutine can resume after it. The object
        // is destroyed once the factions coroutine has been started on the new scene's manager.
        DontDestroyOnLoad(this.gameObject);
        AsyncOperation async = Application.LoadLevelAsync("WorldMap");
        yield return async;
        HCManager manager = FindSceneObjectsOfType(typeof(HCManager))[0] as HCManager;
        manager.StartCoroutine(manager.CreateFactions());
        Destroy(this.gameObject);
    }

    private void LaunchContinue()
    {
        // The state must be set before LaunchSetMode, which runs the menu in that state.
        Menu.GetMenu().m_currentState = Menu.States.CONTINUE;
        Menu.LaunchSetMode();
        AudioManager.SetAudioPlay(null, Resources.Load("Audio/SFX/Menu FX/Buttons/Click") as AudioClip, 0.5f, false);
    }

    private void TouchOddland()
    {
        // Once cheats are active, further taps are not counted.
        if (!Settings.s_cheatsActived)
        {
            m_oddlandTouches++;
            if (m_oddlandTouches >= 5)
            {
                Settings.s_cheatsActived = true;
                AudioManager.SetAudioPlay(Camera.mainCamera.gameObject, Resources.Load("Audio/Dialogues/Hints/Minion/Laugh/Laugh02") as AudioClip, 1f, false, 1f,false,false);
            }
        }
    }
    #endregion
}
