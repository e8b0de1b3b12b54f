/*
 * Scripts the first battle. The player starts at 10 health, immortal and unable to reload, facing
 * a disarmed enemy at 100 health. Update watches for the first empty magazine, for health below
 * 10, and for the enemy being disarmed, and opens each one's popup once, guarded by a flag. The
 * static Launch methods let popup code reach the scene's instance. Once the disarm flag is set,
 * the reload popup has opened and the player heals, the enemy and the cover become mortal.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class HCFirstBattle : HUDController
{
    public DuelManager m_manager;
    bool m_useHealPack;
    bool m_isPlayerHealing;
    bool m_useReload;
    /// <summary>
    /// True while no disarm is being watched for. AceptUseHealPack clears it, and LaunchEnemyDisarm
    /// sets it again.
    /// </summary>
    bool m_enemyDisarm = true;
    /// <summary>
    /// Enemy health as of the previous frame, so Update can tell when it changed.
    /// </summary>
    int m_actualHealthEnemy;
    NonPlayer m_enemy;
    Obstacle m_cover;

    public override void Start()
    {
        base.Start();
        LoadAllStuff();
    }
    public override void ControllerUpdate()
    {
        base.ControllerUpdate();
    }
    /// <summary>
    /// Sets up the first enemy: 45 field of view, disarmed, headshot flag off, 100 health. It takes
    /// the first Obstacle as cover if there is one, then starts WaitForHeal.
    /// </summary>
    public override void ControllerStart()
    {
        base.ControllerStart();
        m_enemy = m_manager.GetEnemyList()[0];
        m_enemy.m_fieldOfViewRange = 45;
        m_enemy.m_isDisarmed = true;
        m_enemy.IsHeadshoted = false;
        m_enemy.CurrentHealth = 100;
        Obstacle[] _obstacles = FindSceneObjectsOfType(typeof(Obstacle)) as Obstacle[];
        if(_obstacles.Length > 0) m_cover = _obstacles[0];
        StartCoroutine(WaitForHeal(3f));
        SetActive(true, true);
    }
    public override void SetActive(bool active, bool doTransition = true)
    {
        base.SetActive(active, doTransition);
       
    }
    public static HCFirstBattle GetFirstBattle()
    {
        return (HCFirstBattle)FindSceneObjectsOfType(typeof(HCFirstBattle))[0];
    }
    public void Update()
    {
        if (m_active)
        {
            // While a disarm is awaited, any frame where the enemy's health changed and the player
            // is shooting starts a Disarmed incapacitation with 8f.
            if (!m_enemyDisarm)
            {
                if (m_enemy != null && m_enemy.m_isDisarmed) { LaunchEnemyDisarm(); }
                if (m_enemy.CurrentHealth != m_actualHealthEnemy && m_player.shooting) { StartCoroutine(m_enemy.Incapacitation(8f, Character.IncapacitationType.Disarmed)); }
            }
            if (m_enemy != null)
            {
                m_actualHealthEnemy = m_enemy.CurrentHealth;
            }
            if (!m_useReload && m_player.CurrentWeapon.GetCurrentAmmo() == 0) { LaunchUseReload(); }
            if (!m_useHealPack && m_player.CurrentHealth < 10) { LaunchUseHealPack(); }
            if (!m_isPlayerHealing && m_enemyDisarm && m_useReload && m_player.isHeal) { PlayerIsHealing(); }
        }
    }
    public static void LaunchAceptUseHealPack() { GetFirstBattle().AceptUseHealPack(); }
    public static void LaunchAceptEnemyDisarm() { GetFirstBattle().AceptEnemyDisarm(); }
    public static void LaunchAceptUseReload() { GetFirstBattle().AceptUseReload(); }
    public static bool GetUseReload() { return GetFirstBattle().m_useReload; }
    /// <summary>
    /// Rearms the enemy and reopens disarm tracking. It enables the support button with the health
    /// texture and sets m_useSupport to 0. Support_Icon is made to flicker, on the HUD layer at
    /// double scale.
    /// </summary>
    void AceptUseHealPack()
    {
        m_enemy.m_isDisarmed = false;
        m_enemyDisarm = false;
        m_player.m_playercontroller.Support_Button.SetActive(true, "_Disable", true);
        m_player.m_playercontroller.Support_Button.m_chainButton.SetTextures("Support_Health_Big");
        m_player.m_playercontroller.m_useSupport = 0;

        FlickeringBright.SetFlickering(GameObject.Find("Support_Icon").transform, -0.001f, 1f, true);
        FlickeringBright.GetFlickeringBright().gameObject.layer = LayerMask.NameToLayer("HUD");
        FlickeringBright.GetFlickeringBright().transform.localScale *= 2;
    }

    /// <summary>
    /// This and AceptUseReload do the same thing: reset the primary weapon button to OFF with its
    /// own texture.
    /// </summary>
    void AceptEnemyDisarm()
    {
        m_player.m_playercontroller.PrimaryWeapon_Button.SetButtonState(ButtonMesh.ButtonState.OFF);
        m_player.m_playercontroller.PrimaryWeapon_Button.SetTextures(m_player.m_playercontroller.PrimaryWeapon_Button.m_textureName);
    }
    void AceptUseReload()
    {
        m_player.m_playercontroller.PrimaryWeapon_Button.SetButtonState(ButtonMesh.ButtonState.OFF);
        m_player.m_playercontroller.PrimaryWeapon_Button.SetTextures(m_player.m_playercontroller.PrimaryWeapon_Button.m_textureName);
    }

    void LaunchUseHealPack()
    {
        m_useHealPack = true;
        StopAimMode();
        StartCoroutine(Popup.FirstBattle(Popup.FirstBattleType.HealPack));
    }
    void LaunchEnemyDisarm()
    {
        m_enemyDisarm = true;
        m_enemy.IsHeadshoted = true;
        StopAimMode();
        StartCoroutine(Popup.FirstBattle(Popup.FirstBattleType.Disarm));
    }
    void LaunchUseReload()
    {
        m_useReload = true;
        StopAimMode();
        StartCoroutine(Popup.FirstBattle(Popup.FirstBattleType.Reload));
    }

    /// <summary>
    /// Ends aim mode: stops the SlowAimMode coroutine, restores time scale to 1 and scales the
    /// physics step to match (0.02 at scale 1).
    /// </summary>
    void StopAimMode()
    {
        m_player.aiming = false;
        m_player.m_playercontroller.StopCoroutine("SlowAimMode");
        Time.timeScale = 1.0f;
        Time.fixedDeltaTime = Time.timeScale * 0.02f;
        m_manager.m_battlecontroller.SetVisibleAimMode(false);
    }

    void PlayerIsHealing()
    {
        m_isPlayerHealing = true;
        m_enemy.m_inmortal = false;
        m_cover.Inmortal = false;
    }
    
    /// <summary>
    /// Waits up to waitingTime, or less if the heal-pack popup has already opened. Then the enemy
    /// shoots at the player, and damage equal to the player's whole current health is dealt.
    /// </summary>
    private IEnumerator WaitForHeal(float waitingTime = 3f)
    {
        float time = 0;
        while (time < waitingTime && !m_useHealPack) { yield return new WaitForSeconds(Time.deltaTime); time += Time.deltaTime; }
        StartCoroutine(m_enemy.CurrentWeapon.Shoot(m_enemy, m_player, new Ray(m_enemy.transform.position, m_player.transform.position - m_enemy.transform.position)));
        m_player.DealDamage(m_player.CurrentHealth, new Vector2(0.5f, 0.8f), Weapon.WeaponPenetracion.High);
    }

    /// <summary>
    /// With health set to 10, the below-10 check in Update fires only after the player has taken
    /// damage.
    /// </summary>
    private void LoadAllStuff()
    {
        m_manager = DuelManager.GetDuelManager();
        m_player.CurrentHealth = 10;
        m_player.m_inmortal = true;
        m_player.CanReload = false;
    }
}
