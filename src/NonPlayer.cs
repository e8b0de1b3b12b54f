/*
 * Drives an AI opponent through a delegate-based state machine of idle, shoot and reload, run from
 * FixedUpdate together with sideways wandering and a frame counter that paces both. Idle
 * periodically checks whether the target lies inside the field of view; a sighting stores an aim
 * ray and schedules the shoot state. Shooting fires or throws a grenade, then moves to reload if
 * ammo is empty and otherwise back to idle. Reload waits a time derived from weapon and character
 * reload stats. SetActive(true) initialises the state, reload time and anchor position, so it must
 * run before updates drive the machine.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;

public class NonPlayer : Character {

    /// <summary>
    /// Also the period of the frame counter: m_frame cycles through 0 to 30, which is 31
    /// FixedUpdate ticks.
    /// </summary>
    public const int COUNTER_FRAMES_PER_SECOND = 30;

    public int Xlimit = 8;
    public NetworkPlayer netplayer;
    public Player Target;
    public float m_fieldOfViewRange = 60f;
    public float m_reloadingTime;
    public float m_moveFrecuency = 0.4f;
    public float m_seekFrecuency = 1f;
    public bool m_moving = false;
    public bool m_evading = false;
    public bool m_haveGrenade = false;
    public Collider m_secondaryCollider = null;
    private Vector3 m_proximityDealer;

    private float m_counter;
    private int m_frame;
    private float m_currentX;
    private float m_timer;
    private Ray m_rayAim;
    /// <summary>
    /// Current state handler; handlers replace it themselves, so a transition set in one tick runs
    /// on the next tick unless an Enter method calls it directly.
    /// </summary>
    private FState stateMethod;

    public enum State
    {
        Idle,
        Reloading,
        Shooting
    }

    public State m_currentState = State.Idle;

    private delegate void FState();

    /*********************************/
    /********* MONOBEHAVIOUR ********/
    /********************************/
    public override void Start()
    {
        base.Start();
    }
    
    void FixedUpdate()
    {
        // stateMethod is first assigned in SetActive(true), which must have run before this calls
        // it.
        if (Active && CurrentHealth > 0 )
        {
            stateMethod();
            Move();
            FrameCounter();
        }
    }

    public Vector3 GetProximityDealer() { return this.m_proximityDealer; }
    public void SetProximityDealer(Vector3 proximityDealer) { this.m_proximityDealer = proximityDealer; }


    /*********************************/
    /************ IDLE *************/
    /*******************************/
    public virtual void EnterIdle()
    {
        m_currentState = State.Idle;
        stateMethod = new FState(Idle);
        stateMethod();
    }

    public virtual void Idle()
    {
        // m_frame divided by 30 floors to 1 only when m_frame is 30, so with the default frequency
        // of 1 the target is checked once per 31-tick cycle.
        if (Mathf.FloorToInt(m_frame / (m_seekFrecuency * COUNTER_FRAMES_PER_SECOND)) == 1)
            if (Seek())
            {
                stateMethod = new FState(EnterShoot);
                ExitIdle();
            }
    }

    public virtual void ExitIdle()
    {
    }


    /****************************/
    /************ SHOOT ********/
    /**************************/
    public virtual void EnterShoot()
    {
        m_currentState = State.Shooting;
        if (BodySkin && CanShoot)
        {
            BodySkin.Play("Shoot");
        }
        stateMethod = new FState(Shooting);
        stateMethod();
    }

    public virtual void Shooting()
    {
        SelectAttack();
        // An empty magazine leads to reload; otherwise the machine returns to idle and waits for
        // the next seek.
        if (CurrentWeapon.GetCurrentAmmo() == 0)
        {
            stateMethod = new FState(EnterReload);
        }
        else
        {
            stateMethod = new FState(EnterIdle);
        }
        ExitShoot();
    }

    public virtual void ExitShoot()
    {
        // Clears the flag SelectAttack set earlier in the same Shooting call, so the next shoot
        // state can fire again.
        shooting = false;
    }


    /*********************************/
    /************ RELOAD *************/
    /********************************/
    public virtual void EnterReload()
    {
        m_currentState = State.Reloading;
        reloading = true;
        if (BodySkin) BodySkin.Play("Reload");
        if (LegsSkin) LegsSkin.Play("Idle");
        m_counter = Time.time;
        stateMethod = new FState(Reloading);
        stateMethod();
    }

    public virtual void Reloading()
    {
        if (Time.time >= m_counter + m_reloadingTime)
            reloading = false;

        if (reloading == false)
        {
            stateMethod = new FState(EnterIdle);
            // The weapon is refilled only at the end of the wait, in ExitReload.
            ExitReload();
        }
    }

    public virtual void ExitReload()
    {
        CurrentWeapon.Reload();
    }

    /*********************************/
    /************ MOVE BEHAVIOUR *************/
    /********************************/
    public virtual void Move()
    {
        if (CanMove && !reloading)
        {
            // With the default 0.4 the divisor is 12, so m_frame values 12 to 23 pass, 12 of every
            // 31 ticks; the repeated starts are absorbed by the m_moving guard in MoveToPosition.
            if (Mathf.FloorToInt(m_frame / (m_moveFrecuency * COUNTER_FRAMES_PER_SECOND)) == 1)
            {
                StartCoroutine(MoveToPosition());
            }
        }
    }

    public virtual IEnumerator MoveToPosition(bool evade = false)
    {
        if (!m_moving)
        {
            m_evading = evade;
            m_moving = true;
            yield return new WaitForSeconds(Random.Range(0.5f, 2.0f));

            // Targets are relative to m_currentX, the x captured in SetActive, so wandering stays
            // within Xlimit of that anchor; y and z are kept.
            Vector3 newposition = new Vector3((m_currentX + Random.Range((float)-Xlimit, (float)Xlimit)), transform.position.y, transform.position.z);

            float time = 0.0f;
            while (time < 1.0f)
            {
                // Lerping from the current position with a growing t gives an eased approach that
                // lands on the target once t reaches 1.
                transform.position = Vector3.Lerp(transform.position, newposition, time);
                // For Speed 40 and no evasion the rate is 40 / 20 = 2, so t reaches 1 after about
                // half a second of frame time; evading doubles the rate, and the rate never drops
                // below 1.
                time += Time.deltaTime * Mathf.Clamp((float)Speed * ((m_evading) ? 2 : 1) / 20.0f, 1.0f, 100f);
                if (time < 0.2f && LegsSkin && !LegsSkin.IsPlaying() )
                {
                    LegsSkin.Play("Walk");
                }
                yield return new WaitForSeconds(Time.deltaTime);
            }
            m_evading = false;
            m_moving = false;

            // On an even Random.seed the character plays a random voice phrase after moving, taken
            // from a folder chosen by type and name.
            if (Random.seed % 2 == 0)
            {
                if (gameObject.GetComponent<Mutant>())
                {
                    Object[] laughs = Resources.LoadAll("Audio/Dialogues/Hints/NoHuman/Phrase");
                    AudioManager.SetAudioPlay(this.gameObject, laughs[Random.Range(0, laughs.Length)] as AudioClip, 1.0f, false, Random.Range(1.1f, 0.9f), false, false);
                }
                else
                {
                    Object[] laughs = Resources.LoadAll("Audio/Dialogues/Hints/" + ((this.Name == "Rick Von Hunter") ? "RickVonHunter/Phrase" : "Minion/Phrase"));
                    AudioManager.SetAudioPlay(this.gameObject, laughs[Random.Range(0, laughs.Length)] as AudioClip, 1.0f, false, Random.Range(1.1f, 0.9f), false, false);
                }
            }
        }            
    }

    public override void SetActive(bool _value)
    {
        if (_value)
        {
            m_currentX = transform.position.x;
            float reloadMulti = 3f;
            // The average reload stat, clamped to 1..100, shortens a 3 second base: ReloadSpeed 60
            // and Reload 40 give 50, so (100 - 50) / 100 * 3 = 1.5 s, bounded to 0.5..3.
            m_reloadingTime = Mathf.Clamp((100 - Mathf.Clamp((CurrentWeapon.ReloadSpeed + Reload) / 2, 1, 100)) / 100.0f * reloadMulti, 0.5f, reloadMulti);
            m_fieldOfViewRange = (m_imABoss) ? 100 : Random.Range(45, COUNTER_FRAMES_PER_SECOND);
            stateMethod = new FState(EnterIdle);
            IsDie = false;
            // OnRazor starts true when the character is activated at or below a quarter of its
            // health.
            OnRazor = ((float)CurrentHealth / Health > 0.25f) ? false: true;
            if (m_imABoss)
                m_haveGrenade = true;
        }
        // Colliders follow the flag either way, so an inactive character cannot be hit.
        collider.enabled = _value;
        if (m_secondaryCollider != null)
            m_secondaryCollider.enabled = _value;
        base.SetActive(_value);
    }

    public override int DealDamage(int damage, Vector2 texCoor, Weapon.WeaponPenetracion penetration)
    {
        if (IsDie == false)
        {
            int oldCurrentHealth = CurrentHealth;
            int finaldamage = base.DealDamage(damage, texCoor, penetration);
            // Comparing health before and after shows whether base.DealDamage applied the hit, and
            // only then is the number displayed.
            if( oldCurrentHealth != CurrentHealth )
            {
                ParticleTextManager.SetText(transform, finaldamage.ToString(), 1f, true, null);
                // Once health falls to 35% of max, the speech bubble shows a single time because
                // OnRazor then stays true; OnRazor also adds a 0.3 to 0.6 damage bonus in
                // SelectAttack.
                if (CurrentHealth <= Health * 0.35f && OnRazor == false)
                {
                    if (!IsDie)
                    {
                        ParticleTextManager.SetText(transform, string.Empty, 10f, false, Resources.Load("ProjectAssets/textures/GUI/HUD/Battle/Popup/Bocadillo") as Texture2D );    
                        OnRazor = true;
                    }
                }
            }
            return finaldamage;
        }
        return 0;
    }
    
    public virtual bool Seek()
    {
        if (Target)
        {
            if (!BodySkin.IsPlaying())
            {
                BodySkin.Play("Idle");
            }

            Vector3 direction = Target.transform.position - transform.position;
            float angle = Vector3.Angle(direction, transform.forward);
            // The target counts as seen within half the field of view on each side of forward, for
            // example 30 degrees for the default of 60.
            if (angle < (m_fieldOfViewRange * 0.5f))
            {
                m_rayAim = new Ray(transform.position, direction);
                Target.IsPointed = true;
                return true;
            }
            else
            {
                Target.IsPointed = false;
            }
        }
        return false;
    }
    
    public virtual void AnimDeath(bool headshot = false)
    {
        Transform deathpoint = transform.FindChild("DeathPoint");

        // Stopping coroutines ends any running MoveToPosition, so the body no longer glides while
        // the death animation plays.
        StopAllCoroutines();
        if (headshot)
        {
            BodySkin.Play("Headshot");
            LegsSkin.Play("Headshot");
        }
        else
        {
            BodySkin.Play("Death");
            LegsSkin.Play("Death");
        }
    }

    internal void SelectAttack()
    {
        // A boss below half health throws its single grenade instead of shooting; m_haveGrenade is
        // set in SetActive for bosses and cleared by the throw.
        if( m_imABoss && CurrentHealth < Health / 2 && m_haveGrenade )
        {
            LaunchGrenade();
        }
        else if (CanShoot && !shooting && CurrentWeapon != null && CurrentWeapon.GetCurrentAmmo() > 0)
        {
            this.shooting = true;
            if( OnRazor || m_imABoss)
                CurrentWeapon.SetDamagePlus(Random.Range(0.3f, 0.6f));
            CurrentWeapon.StartCoroutine(CurrentWeapon.Shoot(this, Target, m_rayAim));
        }
    }

    internal void LaunchGrenade()
    {
        float starlocalspeed = CurrentSecondary.startSpeed * CurrentSecondary.m_multiplier;
        // Launch speed is randomised between 1x and 1.5x the grenade's base speed.
        starlocalspeed = Mathf.Lerp(starlocalspeed, starlocalspeed * 1.5f, Random.value );
        CurrentSecondary.force = Vector3.zero;
        Vector3 target = Player.GetPlayer(false).transform.position - transform.position;
        // The horizontal part of the launch velocity points at the player, and the vertical part
        // runs along this transform's up.
        CurrentSecondary.force = target.normalized * Secondary.CalculateSpeed(starlocalspeed, CurrentSecondary.angle).x + transform.up * Secondary.CalculateSpeed(starlocalspeed, CurrentSecondary.angle).y;
        CurrentSecondary.Throw();
        m_haveGrenade = false;
    }

    internal void FrameCounter()
    {
        m_frame++;
        if (m_frame > COUNTER_FRAMES_PER_SECOND)
        {
            m_frame = 0;
        }
    }

    internal int RandomDirection()
    {
        int seed = Random.seed;
        if (seed%2 == 0)
            return Xlimit;
        return -Xlimit;
    }
}
