/*
 * Runs a bottle-shooting bet: the player picks a stake, then has a timed round with a five-round
 * magazine to break bottles, and the payout depends on how many break. LoadAllStuff gathers the
 * Bottle objects, sets the lowest bet, restricts the player and shows the bet panel. The arrow
 * buttons move the bet over four steps, and Bet starts DoBet. Update then counts shots and hit
 * bottles until FinishGame reports the money change to the DuelManager. Leave ends everything
 * early through GoToWorld.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class HCBottleContest : HUDController
{
    /// <summary>
    /// Base round length; CalculateTimeEvent adds a bet term and a level term to it.
    /// </summary>
    private const float BASE_DURATION_TIME_EVENT = 10f;
    public const int NUM_SHOTS = 5;
    /// <summary>
    /// Bet limits as fractions of the player's current money: 5% and 20%.
    /// </summary>
    private const float MIN_BET = 0.05f;
    private const float MAX_BET = 0.2f;

    private DuelManager m_manager;

    public List<Bottle> m_bottles = new List<Bottle>();
    public ButtonMesh Leave_Button;
    public ButtonMesh Bet_Button;
    public ButtonMesh LeftArrow_Button;
    public ButtonMesh RightArrow_Button;

    public TextMesh BetResult_Label;
    public TextMesh ChooseYourBet_Label;
    public Transform BetBox;

    /// <summary>
    /// m_betIndex runs from 0 to 3. It sets both the stake and, through CalculateTimeEvent, the
    /// round length. m_playerBet is the stake in money.
    /// </summary>
    public int m_betIndex = 0;
    public int m_playerBet = 0;
    public int m_bet = 0;
    public int m_shots = 0;
    public int m_destroyedBottles = 0;
    /// <summary>
    /// Money when the bet panel opens; GoToWorld passes on the difference from it.
    /// </summary>
    public int m_inicMoney;
    /// <summary>
    /// m_started lets Update count shots, and m_finish makes FinishGame run once. m_goToWorld keeps
    /// Leave and Bet from both acting, and m_betPlaced locks the bet panel.
    /// </summary>
    public bool m_started = false;
    bool m_finish = false;
    bool m_goToWorld = false;
    bool m_betPlaced = false;

    public void Start()
    {
        base.Start();
        StartCoroutine(LoadAllStuff());
    }
    public void OnDestroy()
    {
        DuelManager.CountDownfinished -= EndCountDown;
    }
    public override void SetButtonAction(ButtonMesh button)
    {
        base.SetButtonAction(button);

        // Bet-panel buttons only work until the bet is placed.
        if (!m_betPlaced)
        {
            foreach (ButtonMesh btn in m_buttonMeshList)
            {
                if (button == btn)
                {
                    // The click plays for any listed button until the bet is placed. The HUD text
                    // is refreshed after every press, placed bet or not.
                    AudioManager.SetAudioPlay(null, Resources.Load("Audio/SFX/Menu FX/Buttons/Click") as AudioClip, 0.5f, false, 1, false, true);
                    switch (button.name)
                    {
                        case "LeftArrow_Button":
                            SetBet(false);
                            break;
                        case "RightArrow_Button":
                            SetBet(true);
                            break;
                        case "Leave_Button":
                            GoToWorld();
                            break;
                        case "Bet_Button":
                            StartCoroutine(DoBet());
                            break;
                    }
                }
            }
        }
        ControllerUpdate();
    }
    public override void ControllerUpdate()
    {
        base.ControllerUpdate();

        // m_manager stays null until LoadAllStuff finds it, so the battle message is skipped on
        // earlier refreshes. The message shows the stake and the broken bottles out of NUM_SHOTS.
        if (m_manager) { m_manager.m_battlecontroller.SetMessageText(LangText.GetText("LA_YOUR_BET") + m_playerBet.ToString() + "  {\n" + m_destroyedBottles + "/" + NUM_SHOTS); }

        foreach (TextMesh txt in m_textMeshList)
        {
            switch (txt.name)
            {
                case "BetResult_Label":
                    txt.text = m_playerBet.ToString() + "  {";
                    break;
                case "ChooseYourBet_Label":
                    txt.text = LangText.GetText("ODD23_CHOOSE_YOUR_BET") + "\n" + LangText.GetText("ODD23_MINIMUM_BET") + "\n" + LangText.GetText("ODD23_MAXIMUM_BET").Replace("_PERCENT_", (MAX_BET * 100.0f).ToString());
                    break;
            }
        }

        foreach (ButtonMesh btn in m_buttonMeshList)
        {
            switch (btn.name)
            {
                case "Leave_Button":
                    btn.SetTextArray(new string[] { LangText.GetText("ODD23_LEAVE") });
                    break;
                case "Bet_Button":
                    btn.SetTextArray(new string[] { LangText.GetText("ODD23_BET") });
                    break;
            }
        }
    }

    /// <summary>
    /// Acts only after DoBet starts the round and until it ends. While the player is shooting,
    /// shots are the magazine size minus the ammo left, and hits are recounted over every Bottle.
    /// For example, 5 bottles and 0 ammo give 5 shots and end the round, as a win if at least one
    /// bottle is hit.
    /// </summary>
    private void Update()
    {
        if (!m_finish && m_started)
        {
            if (m_player.shooting)
            {
                m_shots = NUM_SHOTS - m_player.CurrentWeapon.GetCurrentAmmo();
                m_destroyedBottles = 0;

                foreach (Bottle btl in m_bottles)
                {
                    if (btl.isHit)
                    {
                        m_destroyedBottles++;
                    }
                }

                if (m_shots == m_bottles.Count)
                {
                    m_finish = true;
                    if (m_destroyedBottles > 0)
                    {
                        FinishGame(true);
                    }
                    else
                    {
                        FinishGame(false);
                    }
                }
            }

            // A timeout or an empty magazine also ends the round; m_finish stops FinishGame from
            // running again, in this frame or later ones.
            if (!m_finish && (DuelManager.s_countDownTimer <= 0.0f || m_player.CurrentWeapon.GetCurrentAmmo() == 0))
            {
                m_manager.m_battlecontroller.Time_Label.text = "0.00";
                m_finish = true;

                if (m_destroyedBottles > 0)
                {
                    FinishGame(true);
                }
                else
                {
                    FinishGame(false);
                }
            }
        }
    }
    /// <summary>
    /// Acts once: it hides the panel, marks the battle as won, and returns to the world with the
    /// money change since the panel opened.
    /// </summary>
    void GoToWorld()
    {
        if (!m_goToWorld)
        {
            m_goToWorld = true;
            ShowBetPanel(false);
            DuelManager.s_battleWin = true;
            m_manager.StartCoroutine((m_manager.ReturnToWorld(false, m_player.Money - m_inicMoney, 0)));
        }
    }
    void UpdateAchievement()
    {
        Settings.StatList[4].Value++;
    }
    /// <summary>
    /// Stops the timer, adds one to stat 4 on a win, and passes the net money change to GameOver.
    /// The payout is stake + (hits - 1) * (stake / 4), using integer division. With a stake of 100,
    /// five hits give 200 (net +100), one hit gives 100 (net 0), and no hits give 75 (net -25).
    /// </summary>
    void FinishGame(bool win)
    {
        m_manager.m_battlecontroller.StopTimer();

        if (win)
        {
            UpdateAchievement();
        }

        int _winMoney = m_playerBet + ((m_destroyedBottles - 1) * (m_playerBet / 4));
        m_manager.GameOver(win, _winMoney - m_playerBet);
    }
    /// <summary>
    /// Bottles are gathered once here; the end-of-shots check compares against their count. After
    /// one second the lowest bet is set and the HUD activates. After another second, reload, aim
    /// mode, throwing and movement are off, the magazine holds NUM_SHOTS, and the starting money is
    /// recorded before the bet panel appears.
    /// </summary>
    private IEnumerator LoadAllStuff()
    {
        m_manager = (DuelManager)FindSceneObjectsOfType(typeof(DuelManager))[0];
        foreach (Bottle b in FindSceneObjectsOfType(typeof(Bottle)))
        {
            m_bottles.Add(b);
        }

        yield return new WaitForSeconds(1f);
        SetBet(false);

        ControllerUpdate();
        SetActive(true, true);

        yield return new WaitForSeconds(1f);
        m_player.CanReload = false;
        m_player.CanAimMode = false;
        m_player.CanThrow = false;
        m_player.CanMove = false;
        m_player.CurrentWeapon.SetMaxAmmo(NUM_SHOTS);
        m_inicMoney = m_player.Money;
        ShowBetPanel(true);
        DuelManager.CountDownfinished += EndCountDown;
    }
    void EndCountDown(bool _value)
    { }
    /// <summary>
    /// Slides BetBox to the screen center just past the near clip plane, or 2.5 screen heights up
    /// to hide it. The panel sound plays either way.
    /// </summary>
    void ShowBetPanel(bool _value)
    {
        if (_value)
        {
            StartCoroutine(TransformToPosition(BetBox, Camera.mainCamera.ScreenToWorldPoint(new Vector3(
                Screen.width * 0.5f,
                Screen.height * 0.5f,
                Camera.mainCamera.nearClipPlane + 0.01f)), 1f));
        }
        else
        {
            StartCoroutine(TransformToPosition(BetBox, Camera.mainCamera.ScreenToWorldPoint(new Vector3(
                Screen.width * 0.5f,
                Screen.height * 2.5f,
                0)), 1f));
        }

        AudioManager.SetAudioPlay(null, Resources.Load("Audio/SFX/Menu FX/Buttons/ChangePanel") as AudioClip, 0.5f, false, 1, false, true);
    }
    void ShowLabels(bool show)
    {
        m_manager.m_battlecontroller.SetVisibleMessage(show);
    }

    /// <summary>
    /// Steps m_betIndex within 0 to 3, then sets the stake by lerping between the floored 5% and
    /// 20% of current money. With 1000 money the four stakes are 50, 100, 150 and 200. The call
    /// with false at load keeps index 0, the minimum.
    /// </summary>
    void SetBet(bool plus)
    {
        int _maxIndex = 3;

        int _minBet = Mathf.FloorToInt(m_player.Money * MIN_BET);
        int _currentBet = _minBet;
        int _maxBet = Mathf.FloorToInt(m_player.Money * MAX_BET);

        if (plus)
        {
            if (m_betIndex < _maxIndex)
            {
                m_betIndex++;
            }
        }
        else
        {
            if (m_betIndex > 0)
            {
                m_betIndex--;
            }
        }

        m_playerBet = Mathf.FloorToInt(Mathf.Lerp(_currentBet, _maxBet, (float)m_betIndex / (float)_maxIndex));
    }
    /// <summary>
    /// Does nothing after Leave. Otherwise it locks the bet, hides the panel, and plays Get Ready
    /// (2 s wait) and Draw (1.5 s wait). It then enables multitouch, the player controller and
    /// movement, starts the countdown, and sets m_started so Update begins counting.
    /// </summary>
    IEnumerator DoBet()
    {
        if (!m_goToWorld)
        {
            m_betPlaced = true;
            ShowBetPanel(false);
            m_manager.m_battlecontroller.SetVisibleGetReady();
            AudioManager.SetAudioPlay(Camera.mainCamera.gameObject, Resources.Load("Audio/Dialogues/Events/GetReady") as AudioClip, 1, false, 1, false, false);
            yield return new WaitForSeconds(2f);
            m_manager.m_battlecontroller.SetVisibleDraw();
            AudioManager.SetAudioPlay(Camera.mainCamera.gameObject, Resources.Load("Audio/Dialogues/Events/Draw") as AudioClip, 1, false, 1, false, false);
            yield return new WaitForSeconds(1.5f);
            ShowLabels(true);
            BMManager.AllowMultitouch(true, true);
            m_player.m_playercontroller.SetActive(true, true);
            m_player.CanMove = true;
            StartCoroutine(DuelManager.CountDown(CalculateTimeEvent()));
            m_started = true;
        }
    }
    /// <summary>
    /// The round length is 10, plus a bet term of 10, 5, 0 or -5 for index 0 to 3, plus (50 -
    /// level) / 50 * 10. A level 25 player gets 25 at index 0 and 10 at index 3. Above level 50 the
    /// level term turns negative.
    /// </summary>
    float CalculateTimeEvent()
    {
        float _offset = 0f;
        float _offsetPlayerLevel = ((50f - (float)m_player.Level) / (50f)) * BASE_DURATION_TIME_EVENT;

        switch (m_betIndex)
        {
            case 0:
                _offset = BASE_DURATION_TIME_EVENT;
                break;
            case 1:
                _offset = BASE_DURATION_TIME_EVENT - 5f;
                break;
            case 2:
                _offset = BASE_DURATION_TIME_EVENT - 10f;
                break;
            case 3:
                _offset = BASE_DURATION_TIME_EVENT - 15f;
                break;
        }

        return BASE_DURATION_TIME_EVENT + _offset + _offsetPlayerLevel;
    }

    /// <summary>
    /// Animates Money toward Money plus the amount. It steps t by the frame time, refreshing the
    /// HUD each step, and snaps to the final value once t passes 0.8. A negative amount also plays
    /// the Sell sound; zero does nothing.
    /// </summary>
    IEnumerator SetMoney(int money)
    {
        float t = 0;

        if (money != 0)
        {
            if (money < 0) { AudioManager.SetAudioPlay(m_player.gameObject, Resources.Load("Audio/SFX/Menu FX/Buttons/Sell") as AudioClip, 1, false, 1, false, true); }

            int finalMoney = m_player.Money + money;
            int initMoney = m_player.Money;


            while (t < 1.0f)
            {
                m_player.Money = (int)Mathf.Lerp(initMoney, finalMoney, t);
                t += Time.deltaTime;
                yield return new WaitForSeconds(Time.deltaTime);

                if (t > 0.8f)
                {
                    t = 1.0f;
                    m_player.Money = finalMoney;
                    break;
                }
               
                ControllerUpdate();
            }
        }
    }
}
