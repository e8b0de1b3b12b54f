/*
 * Holds three mission HUD controllers. Each one runs the base setup in Start, fades itself in and
 * enables aiming and reloading. HCSaveHostages and HCStealthMission add a handler to the static
 * DuelManager.CountDownfinished event in Start and remove it in OnDestroy; removal works because a
 * new delegate on the same instance and method compares equal. HCSaveHostages loses when the
 * hostage obstacle dies or the timer runs out. HCStealthMission starts the battle when the
 * countdown ends or the player fires, and HCSurvival heals the player between waves and wins once
 * EndWave runs with four waves counted.
 */
using System.Collections;
using UnityEngine;
public class HCSaveHostages : HUDController {
    private const float TIME_FOR_SAVE_HOSTAGES = 30f;
    private DuelManager m_manager;
    private bool m_startHostages;
    private Obstacle m_peoples;
    private void Start() {
        base.Start();
        m_manager = DuelManager.GetDuelManager();
        ControllerUpdate();
        SetActive(true, true);
        m_player.CanAimMode = true;
        m_player.CanReload = true;
        DuelManager.CountDownfinished += new DuelManager.CountDownHandler(EndCountDown);
    }
    public void OnDestroy()
    {
        DuelManager.CountDownfinished -= new DuelManager.CountDownHandler(EndCountDown);
    }
    public void Update() {
        // Nothing is checked until ControllerStart sets m_startHostages and finds the obstacle.
        // The flag is cleared before LaunchLose, so GameOver runs only once.
        if (m_startHostages && m_active)
        {
            if (m_peoples.CurrentHealth <= 0 || DuelManager.s_countDownTimer <= 0)
            {
                m_startHostages = false;
                LaunchLose();
            }
        }
    }
    public Obstacle GetPeoples() {
        return m_peoples;
    }
    private void EndCountDown(bool _value)
    {
    }
    private void LaunchLose() {
        m_manager.GameOver(false);
    }
    public override void ControllerStart() {
        DuelManager.s_countDownTimer = TIME_FOR_SAVE_HOSTAGES;
        StartCoroutine(DuelManager.CountDown(TIME_FOR_SAVE_HOSTAGES));
        m_startHostages = true;
        // The hostages are found by the scene object name Senores, and that object must carry an
        // Obstacle.
        m_peoples = GameObject.Find("Senores").GetComponent<Obstacle>();
    }
}
public class HCStealthMission : HUDController {
    private const float TIME_STEALTHMISSION = 15f;
    private DuelManager m_manager;
    private bool isStealthMission = true;
    private void Start() {
        base.Start();
        m_manager = FindSceneObjectsOfType(typeof(DuelManager))[0] as DuelManager;
        ControllerUpdate();
        SetActive(true, true);
        m_player.CanAimMode = true;
        m_player.CanReload = true;
        DuelManager.CountDownfinished += new DuelManager.CountDownHandler(EndCountDown);
    }
    public void OnDestroy()
    {
        DuelManager.CountDownfinished -= new DuelManager.CountDownHandler(EndCountDown);
    }
    public void Update() {
        if (isStealthMission)
        {
            // Firing or a launched secondary ends stealth at once, so EndCountDown no longer
            // starts the battle. The battle begins after the 2 s alert.
            if (m_player.shooting || m_player.CurrentSecondary.launched)
            {
                isStealthMission = false;
                StartCoroutine(ActiveAlert());
            }
        }
    }
    public override void ControllerStart() {
        if (isStealthMission) StartStealthMission();
    }
    public void StartBattle() {
        m_manager.StartBattleStealthMission();
        ShowLabels(false);
    }
    private void StartStealthMission() {
        m_manager.m_battlecontroller.SetVisibleNightVision(true);
        StartCoroutine(DuelManager.CountDown(TIME_STEALTHMISSION));
    }
    private void EndStealthMission() {
        isStealthMission = false;
        StartBattle();
    }
    private IEnumerator ActiveAlert() {
        yield return new WaitForSeconds(2);
        m_manager.m_battlecontroller.SetVisibleAlert();
        StartBattle();
    }
    /// <summary>
    /// Because the event is static, this runs whenever the countdown event is raised.
    /// isStealthMission keeps the battle from being started twice.
    /// </summary>
    private void EndCountDown(bool _value) {
        if (isStealthMission)
        {
            EndStealthMission();
        }
    }
    private void ShowLabels(bool show)
    {
        m_manager.m_battlecontroller.SetVisibleMessage(show);
    }
}
public class HCSurvival : HUDController {
    private const int NUM_WAVES = 4;
    private const float PERCENT_HEALTH_WAVE = 0.25f;
    private DuelManager m_manager;
    private int m_survivalWaveIndex = 0;
    private void Start()
    {
        base.Start();
        m_manager = DuelManager.GetDuelManager();
        ControllerUpdate();
        SetActive(true, true);
        m_player.CanAimMode = true;
        m_player.CanReload = true;
    }
    public int GetWave()
    {
        return m_survivalWaveIndex;
    }
    /// <summary>
    /// Waves are counted from 0. Calls with index 0 to 3 start another wave and increment the
    /// index, and the call with index 4 ends the game as a win.
    /// </summary>
    public void EndWave()
    {
        if (m_survivalWaveIndex < NUM_WAVES)
        {
            LaunchWave(m_survivalWaveIndex);
        }
        else
        {
            m_manager.GameOver(true);
        }
    }
    private void LaunchWave(int index)
    {
        m_player.m_playercontroller.SetActive(false);
        m_manager.m_battlecontroller.SetVisibleWaveCompleted();
        if (index > -1)
        {
            // Heals a quarter of max Health, capped at max: with Health 100, CurrentHealth 80
            // becomes 100 and 50 becomes 75.
            if (m_player.CurrentHealth + m_player.Health * PERCENT_HEALTH_WAVE > m_player.Health)
            {
                m_player.CurrentHealth = m_player.Health;
            }
            else
            {
                m_player.CurrentHealth += (int)(m_player.Health * PERCENT_HEALTH_WAVE);
            }
            m_player.DealDamageEffect();
        }
        m_survivalWaveIndex++;
        StartCoroutine(LaunchCountDown());
    }
    private IEnumerator LaunchCountDown()
    {
        m_manager.LaunchWave();
        yield return new WaitForSeconds(3);
        StartWave();
    }
    private void StartWave()
    {
        m_manager.StartWave();
    }
}
