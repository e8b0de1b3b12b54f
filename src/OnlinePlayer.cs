/*
 * Drives one side of a networked duel over Photon, where each player exists as a locally owned
 * copy and a mirrored copy on the other client. Start branches on ownership: remote copies are
 * turned 180 degrees and placed at the remote start point, and the local copy registers with the
 * battle. Several setup coroutines poll once per frame until a manager exists. CreateEquipment
 * reads the owner's Stats, Equip, HairColor and Money properties and hands them to SendStats,
 * which sets m_isLoaded. The RPC methods replay the other client's actions on the mirrored copy,
 * and OnPhotonSerializeView streams only the x position, which LateUpdate mirrors. After
 * ActivateBot, FixedUpdate runs an Idle, Shoot and Reload state machine through the stateMethod
 * delegate.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
public class OnlinePlayer : Player {

    public bool IsMoving;
    public bool movingState;
    public bool shootingState;
    public bool reloadingState;

	public bool m_isLoaded;
	public bool m_isRemoteCreated;
	bool m_isChecking;

	/// <summary>
	/// Stays at zero until GetRemotePosition finds the duel manager. LateUpdate mirrors the
	/// received x position around this point's x.
	/// </summary>
	Vector3 m_remoteStartPoint = Vector3.zero;

	/// <summary>
	/// Last x position received in OnPhotonSerializeView. It is only written on the reading side.
	/// </summary>
	float m_remotePlayerPos;

    public Camera m_OnlineHUDcamera;
    public Transform m_head;
    public Camera m_mainCamera;
    public BloomAndLensFlares m_cameraBloom;
    public AudioListener m_cameraListener;

    public bool isBot;
    public Player Target;
	
	/// <summary>
	/// Half-width of the bot's random move range around m_currentX. With 8, targets fall between
	/// m_currentX - 8 and m_currentX + 8.
	/// </summary>
	public int Xlimit = 8;
	
	/// <summary>
	/// Full view cone in degrees. Seek accepts targets within half of it, and ActivateBot
	/// overwrites it.
	/// </summary>
	public float m_fieldOfViewRange = 60 ;
	public float m_reloadingTime;

    /// <summary>
    /// Seconds between bot move attempts, converted to frames through COUNTER_FRAMES_PER_SECOND.
    /// 0.4 gives 12 frames, so (int)(m_frame / 12) == 1 holds while m_frame is 12 to 23.
    /// </summary>
    public float m_moveFrecuency = 0.4f;
    /// <summary>
    /// 1 second gives 30 frames, so Idle seeks only when m_frame is exactly 30, once per wrap of
    /// the counter.
    /// </summary>
    public float m_seekFrecuency = 1f;
    /// <summary>
    /// Guards MoveToPosition so a new move coroutine does nothing while one is still running.
    /// </summary>
    public bool m_moving;
    public bool m_evading;
	public OnlinePlayer.State m_currentState = State.Idle;

    /// <summary>
    /// The state step that FixedUpdate calls each physics step. Each Enter method swaps it and runs
    /// the new state immediately.
    /// </summary>
    delegate void FState();

    public enum State
    {
        Idle,
        Reloading,
        Shooting
    }
	/// <summary>
	/// Time.time recorded at the start of a bot reload, compared against m_reloadingTime.
	/// </summary>
	float m_counter; 
	/// <summary>
	/// Frame counter for the bot; FrameCounter keeps it between 0 and 30.
	/// </summary>
	int m_frame;
    FState stateMethod;
	/// <summary>
	/// Anchor x captured when the bot is activated. Every random move is measured from it, not from
	/// the current position.
	/// </summary>
	float m_currentX;
	float m_timer;
    public const int COUNTER_FRAMES_PER_SECOND = 30;


    /// <summary>
    /// Aim ray set by Seek and passed to the weapon's Shoot.
    /// </summary>
    Ray m_rayAim;
	float CurrentX;

    /// <summary>
    /// Copies not owned by this client face backwards and take m_remoteStartPoint, which may still
    /// be zero here. GetOnlinePlayerController places them again once the controller is found. The
    /// controller lookup runs for both kinds of copy.
    /// </summary>
    public override void Start()
    {
		if(photonView.owner != PhotonNetwork.player)
		{
			
			transform.eulerAngles = new Vector3(0,180,0);

			transform.position = m_remoteStartPoint;
			StartCoroutine(GetRemotePosition());
		}
		else
		{	
			
			StartCoroutine(SetOnlinePlayer());
		}
		StartCoroutine(GetOnlinePlayerController());
    }

    public override void ResetCharacter()
    {
		// Ownership is captured before base.ResetCharacter runs and written back to IsThird
		// afterwards. The value left after the reset always comes from ownership.
		bool isThird = photonView.owner != PhotonNetwork.player;
		
		base.ResetCharacter();
		
	
        IsMoving = false;
        movingState = false;
        shootingState = false;
        reloadingState = false;

        CanReload = true;
        CanShoot = true;
        CanThrow = true;
        CanShoot = true;
        CanLook = true;
        CanAimMode = true;
		m_isChecking = false;
		

        CurrentHealth = Health;

		IsThird = isThird;
		
        // Start points come from OnlineManager's static transforms, chosen by ownership.
        transform.position = isThird ? OnlineManager.s_remoteStartPoint.position : OnlineManager.s_localStartPoint.position;
        if (IsThird)
        {
            LegsSkin.Play("Idle");
            BodySkin.Play("Idle");
            // The mirrored copy returns to Idle on both skins and fades back in through the
            // controller.
            m_playercontroller.StartCoroutine(m_playercontroller.Fade(transform, HUDController.m_FadingType.IN, true, 0, 1, 1, 0, 1));
        }

		// Clears the secondary's launched flag so the next round starts with it unthrown.
		if(CurrentSecondary != null)
		{
			CurrentSecondary.launched = false;
		}
    }


	/// <summary>
	/// Retries once per frame by starting a fresh copy of itself until the duel manager exists,
	/// then stores the remote start point.
	/// </summary>
	IEnumerator GetRemotePosition()
	{
		if(OnlineManager.GetOnlineDuelManager() == null)
		{
			yield return new WaitForEndOfFrame();
			StartCoroutine(GetRemotePosition());
		}
		else
		{
			m_remoteStartPoint = OnlineManager.s_remoteStartPoint.position;
		}
	}
	
	IEnumerator GetOnlinePlayerController()
	{
		if(HCOnlinePlayer.GetOnlinePlayerController() == null)
		{
			yield return new WaitForEndOfFrame();
			StartCoroutine(GetOnlinePlayerController());
		}
		else
		{
			// Once the controller exists, the remote copy is moved to the now-known remote start
			// point.
			m_playercontroller = HCOnlinePlayer.GetOnlinePlayerController();
			if(photonView.owner != PhotonNetwork.player)
				transform.position = m_remoteStartPoint;
		}
	}
	
	/// <summary>
	/// Uses the same per-frame retry until the battle exists, then registers this player with it.
	/// </summary>
	IEnumerator SetOnlinePlayer()
	{
		if(HCOnlineBattle.GetOnlineBattle() == null)
		{
			yield return new WaitForEndOfFrame();
			StartCoroutine(SetOnlinePlayer());
		}
		else
		{
			HCOnlineBattle.GetOnlineBattle().SetOnlinePlayer(this);

		}
	}
	
	/// <summary>
	/// Waits a frame at a time until the view has an owner, and does nothing more if the player is
	/// already loaded. Otherwise it polls the owner's Stats and Equip properties every half second
	/// until each has entries, then reads hair color and money. It waits for SendStats to finish.
	/// </summary>
	public IEnumerator CreateEquipment()
	{
		while(photonView.owner == null)
			yield return true;
		
		PhotonPlayer owner = photonView.owner;

		Debug.Log(owner.ID + " is loaded: " + m_isLoaded);
		if (!m_isLoaded)
		{
			Dictionary<string, int> statsDict = (Dictionary<string, int>)owner.customProperties["Stats"];
			
			while (statsDict.Count == 0)
			{
				yield return new WaitForSeconds(0.5f);
				
				statsDict = (Dictionary<string, int>)owner.customProperties["Stats"];
			}
			
			Dictionary<int, int> itemDict = (Dictionary<int, int>)owner.customProperties["Equip"];
			
			while (itemDict.Count == 0)
			{
				yield return new WaitForSeconds(0.5f);
				
				itemDict = (Dictionary<int, int>)owner.customProperties["Equip"];
			}
			
			// Recibemos el color de pelo para saber cuál es el material que debe cargar. 
			Character.HairColor color = (Character.HairColor)(int)owner.customProperties["HairColor"];
			
			Debug.Log(owner.name + " " + color);
			
			int money = (int)owner.customProperties["Money"];
			
			Debug.Log(owner.name + " " + money);
			
			yield return StartCoroutine(SendStats(owner.name, statsDict, itemDict, color, money));
		}

	}
	
	/// <summary>
	/// Applies the received name, money, hair color and stats, and fills the inventory. It waits
	/// for ItemSelector to load the equipment before CurrentWeapon is set up. It then registers
	/// with OnlineManager and finally sets m_isLoaded, which stops CreateEquipment from running
	/// again.
	/// </summary>
	public IEnumerator SendStats(string name, Dictionary<string, int> stats, Dictionary<int, int> items, Character.HairColor hairColor, int money)
	{
		Debug.LogWarning("Sending stats");
		
		Name = name;

        Money = money;
		
		currentHairColor = hairColor;
		SetStats(stats);
		
		Debug.Log(Name + " Stats set");
		
		foreach(KeyValuePair<int, int> kvp in items)
		{
			// Each equip entry becomes a three-element record: key, value, then 1.
			Inventory.Add(new int[] {kvp.Key, kvp.Value, 1});
		}
		
		Debug.Log(Name + "Inventory set");
		
		yield return StartCoroutine(ItemSelector.LoadPlayerEquip(this));
		
		Debug.LogWarning(Name + " Sending stats done!");
		
		
		CurrentWeapon.SetUpWeapon(1f);
		Debug.LogWarning(Name + " Weapon set!");

        if (photonView.owner != PhotonNetwork.player)
        {
            // Only the copy owned by the other client gets its textures blended, at size 512.
            StartCoroutine(TBMaticTM.BlendTextures(this, this, true, true, 512));
            Debug.Log(Name + " Remote player");
        }
        OnlineManager.AddPlayer(this);
		m_isLoaded = true;
	}
	
	/// <summary>
	/// Método que se llama para activar y desactivar al jugador. 
	/// </summary>
	/// <param name="_value">Si value es true, activas al player.</param>
	/// <remarks>El override se está cambiando el control de cámaras del slowmotion.</remarks>
	public override void SetActive(bool _value)
	{
        // The controller is fetched if it is still missing. The online HUD camera and slow motion
        // off are set before the base activation runs.
        if (m_playercontroller == null)
		    m_playercontroller = HCOnlinePlayer.GetOnlinePlayerController();
        m_playercontroller.m_HUDcamera = m_OnlineHUDcamera;
        m_playercontroller.m_slowmo = false;

		base.SetActive(_value);
	}

    /// <summary>
    /// Dead players take no damage and return 0. Otherwise the base result is used for the popup,
    /// the low-health check and the return value.
    /// </summary>
    public override int DealDamage(int damage, Vector2 texCoor, Weapon.WeaponPenetracion penetration)
    {
        if (!IsDie)
        {
            damage = base.DealDamage(damage, texCoor, penetration);

            if (damage > 0)
            {
                ParticleTextManager.SetText(this.transform, damage.ToString(), 1f, true);

                // Triggers once per life, because OnRazor is set here. With Health 100, it fires
                // at CurrentHealth 35 or below. OnRazor also gives a bot extra damage in Shooting.
                if (CurrentHealth <= Health * 0.35f && !OnRazor && !IsDie)
                {
                    ParticleTextManager.SetText(this.transform, (string.Empty), 10f, false, Resources.Load("ProjectAssets/textures/GUI/HUD/Battle/Popup/Bocadillo") as Texture2D);
                    OnRazor = true;
                }
            }

            // On death, a non-bot broadcasts returnDeath buffered, so late joiners also get it.
            // The first OnlineManager found in the scene then updates the duel status.
            if (CurrentHealth <= 0)
            {
                IsDie = true;
                if (!isBot)
                    photonView.RPC("returnDeath", PhotonTargets.AllBuffered, IsDie);
                DuelManager duelManager = FindSceneObjectsOfType(typeof(OnlineManager))[0] as OnlineManager;
                duelManager.UpdateStatus(this);
            }

            // When a copy owned by the other client takes the hit, the new health is sent to all
            // so the owner's copy can catch up through returnHealth.
            if (!isBot && (!photonView.isMine))
            {
                photonView.RPC("returnHealth", PhotonTargets.All, CurrentHealth);
            }

            return damage;
        }
        else
        {
            return 0;
        }
    }

    /// <summary>
    /// Screen damage effects play only for the player seen from first person.
    /// </summary>
    public override void DealDamageEffect()
    {
        if (!IsThird)
        {
            base.DealDamageEffect();
        }
    }

    /// <summary>
    /// A positive value plays a random player impact sound and the damage effect. Zero or less
    /// plays a ricochet sound instead.
    /// </summary>
    public void DealDamageSound(int damage)
    {
        // Play the sound effect
        if (damage > 0)
        {
            Object[] damageSounds = Resources.LoadAll("Audio/SFX/Battle FX/Impacts/Player");
            AudioManager.SetAudioPlay(gameObject, damageSounds[Random.Range(0, damageSounds.Length)] as AudioClip, 1f);
            // Activate GUI efects when player has been shooted.
            DealDamageEffect();
        }
        else
        {
            Object[] damageSounds = Resources.LoadAll("Audio/SFX/Battle FX/Ricochet");
            AudioManager.SetAudioPlay(gameObject, damageSounds[Random.Range(0, damageSounds.Length)] as AudioClip, 1f);
        }
    }
    /// <summary>
    /// A headshot plays Headshot on both skins; any other death plays Death.
    /// </summary>
    public virtual void AnimDeath(bool headshot = false)
    {
        Debug.Log(Name + " is dead");
        Transform deathPoint = transform.FindChild("DeathPoint");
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

    /// <summary>
    /// For an active non-bot copy owned by the other client, the received x is mirrored around the
    /// start point's x. With start x 5 and received x 3, the target is 7. The copy eases toward the
    /// target at deltaTime * 5 while the gap exceeds 0.1, playing Walk. Otherwise it plays Idle if
    /// alive.
    /// </summary>
    public void LateUpdate()
	{
        if (!isBot && Active)
        {
            float result = 2f * (m_remoteStartPoint.x) - m_remotePlayerPos;

            if (!photonView.isMine)
            {
                if (Mathf.Abs(result - transform.position.x) > 0.1f)
                {
                    if (!LegsSkin.IsPlaying())
                    {
                        LegsSkin.Play("Walk");
                    }
                    transform.position = Vector3.Lerp(transform.position, new Vector3(result, transform.position.y, transform.position.z), Time.deltaTime * 5f);
                }
                else if (!IsDie)
                {
                    LegsSkin.Play("Idle");
                }
            }
        }
	}

    #region REMOTE CALLS

    /// <summary>
    /// A non-bot copy owned by the other client forwards the incapacitation, with the type sent as
    /// a string. The owner's copy is already isMine, so it does not send it again. The base effect
    /// runs as its own coroutine. A first-person Disarmed result also shows the battle's disarmed
    /// indicator.
    /// </summary>
    public override IEnumerator Incapacitation(float time, Character.IncapacitationType _type)
    {
		if(!isBot && !photonView.isMine)
		{
			photonView.RPC("returnIncapacitation", PhotonTargets.AllBuffered, time, _type.ToString());
		}
        StartCoroutine(base.Incapacitation(time, _type));

        if (!IsThird)
        {
            switch (_type)
            { 
                case IncapacitationType.Disarmed:
                    StartCoroutine(HCOnlineBattle.GetOnlineBattle().SetVisibleDisarmed());
                    break;
                default:
                    break;
            }
        }
        yield return 0;

    }

	/// <summary>
	/// Only raises the battle's countdown flag; the battle decides what happens next.
	/// </summary>
	[RPC]
    public void startCountdown()
	{
		Debug.Log("Starting Countdown");
		HCOnlineBattle.GetOnlineBattle().m_startCountdown = true ;
		
	}

    /// <summary>
    /// Scene-owned views are skipped. Otherwise it records the retry request and shows the
    /// localized retry popup.
    /// </summary>
    [RPC]
    public void askRetry()
    {
        if (!photonView.isSceneView)
        {
            Debug.Log("Retry asked");
            HCOnlineBattle.GetOnlineBattle().m_retryAsked = true;
            StartCoroutine(Popup.Alert(Popup.AlertType.Retry, LangText.GetText("ON_RETRY"), 0, string.Empty, string.Empty, string.Empty, false));
        }
    }

    /// <summary>
    /// Passes the other player's answer to the duel manager's RetryMatch.
    /// </summary>
    [RPC]
    public void doRetry(bool retryAccepted)
    {
        if (!photonView.isSceneView)
        {
            Debug.Log("Duel accepted!");
			OnlineManager.GetOnlineDuelManager().RetryMatch(retryAccepted);
        }
    }

	/// <summary>
	/// Marks the remote player as loaded on the duel manager, whichever copy receives it.
	/// </summary>
	[RPC]
    public void returnLoaded(bool isLoaded)
    {
        Debug.Log(Name + " is Loaded via RPC!");
		OnlineManager.GetOnlineDuelManager().m_remotePlayerLoaded = isLoaded;
    }
	
	/// <summary>
	/// Only the mirrored copy takes the readiness value, as its m_isLoaded.
	/// </summary>
	[RPC]
	public void returnReady(bool isReady)
	{
		if (!photonView.isSceneView)
		{
			if(IsThird)
			{
				Debug.Log(Name + " is Ready via RPC!");
				m_isLoaded = isReady;
			}
		}
	}

    [RPC]
	public void returnCreated(bool isCreated)
	{
		if (!photonView.isSceneView)
		{
			if(IsThird)
			{
				Debug.Log(Name + " is Created via RPC!");
                m_isRemoteCreated = isCreated;
			}
		}
	}

	/// <summary>
	/// Acts only on the owned first-person copy. It parses the type name back into the enum and
	/// reapplies the effect locally.
	/// </summary>
	[RPC]
	public void returnIncapacitation(float time, string incapacitationString)
	{
		if(photonView.isMine && !IsThird)
		{
			Debug.Log(Name + " is Incapacitated via RPC!");
			IncapacitationType type =  (IncapacitationType) System.Enum.Parse( typeof(IncapacitationType), incapacitationString );
			StartCoroutine(Incapacitation(time, type));
		}
	}

	/// <summary>
	/// The damage for the sound is the old health minus the new health, taken before the overwrite.
	/// 80 to 65 gives 15 and an impact sound; an unchanged 80 gives 0 and a ricochet sound. The
	/// death handling matches DealDamage.
	/// </summary>
	[RPC]
	public void returnHealth(int health)
	{
		Debug.LogWarning(health + " " + Name);
		if(!IsThird) DealDamageSound(CurrentHealth - health);
		CurrentHealth = health;
		
		if(CurrentHealth<= 0 )
		{
			IsDie = true;
			if(!isBot)
				photonView.RPC("returnDeath", PhotonTargets.AllBuffered, IsDie);
			DuelManager duelManager = FindSceneObjectsOfType(typeof(OnlineManager))[0] as OnlineManager;
			duelManager.UpdateStatus(this);
		}
	}
	
	/// <summary>
	/// Acts only when the copy is both owned here and in third-person view. It plays a random death
	/// sound and updates the duel status.
	/// </summary>
	[RPC]
	public void returnDeath(bool isDead)
	{
		if(photonView.isMine && IsThird)
		{
			Debug.LogWarning(Name + " is Dead via RPC");
			IsDie = isDead;
			
			if(IsDie)
			{
                Object[] deadSounds = Resources.LoadAll("Audio/SFX/Battle FX/Impacts/NonPlayer/Death");
                AudioManager.SetAudioPlay(gameObject, deadSounds[Random.Range(0, deadSounds.Length)] as AudioClip, 1f);
			}
			OnlineManager duelManager = FindSceneObjectsOfType(typeof(OnlineManager))[0] as OnlineManager;
			duelManager.UpdateStatus(this);
		}
	}
	
	/// <summary>
	/// The mirrored copy only stores the flags; remoteShoot and remoteReload perform the actions.
	/// </summary>
	[RPC]
	public void returnState(bool isShooting, bool isReloading)
	{
		if (!photonView.isSceneView)
		{
			if(IsThird)
			{
				shooting = isShooting;
				reloading = isReloading;
			}
		}
	}
	
	[RPC]
	public void returnLegsState(bool isMoving)
	{
		if (!photonView.isSceneView)
		{
			if(IsThird)
			{
				IsMoving = isMoving;
			}
		}
	}
	
	/// <summary>
	/// Applies the sender's weapon rotation and negates the x euler angle for the backwards-facing
	/// copy. It fires through the controller and then clears shooting.
	/// </summary>
	[RPC]
	public void remoteShoot(Quaternion rotation)
	{
		if (!photonView.isSceneView)
		{
			if(IsThird)
			{
				Debug.Log(Name + " " + this.name + " " + photonView + " is remote shooting!");
				
				CurrentWeapon.transform.rotation = rotation;
				CurrentWeapon.transform.eulerAngles = new Vector3(-CurrentWeapon.transform.eulerAngles.x, CurrentWeapon.transform.eulerAngles.y, CurrentWeapon.transform.eulerAngles.z);
				m_playercontroller.Shoot(this);
				shooting = false;
			}
		}
	}
	
	[RPC]
	public void remoteHealing()
	{
		if (!photonView.isSceneView)
		{
			if(IsThird)
			{
				Debug.Log(Name + " " + this.name + " " + photonView + " is remote healing!");
				m_playercontroller.LaunchHealPack(this);
			}
		}
	}
	
	/// <summary>
	/// x and z are negated because the copy is turned 180 degrees around y, which maps (x, y, z) to
	/// (-x, y, -z).
	/// </summary>
	[RPC]
	public void remoteSecondary(Vector3 throwForce)
	{
		if (!photonView.isSceneView)
		{
			if(IsThird)
			{
				CurrentSecondary.force = new Vector3(-throwForce.x, throwForce.y, -throwForce.z);
				m_playercontroller.ThrowSecondary(this);
			}
		}
	}
	
	[RPC]
	public void remoteReload()
	{
		if (!photonView.isSceneView)
		{
			if(IsThird)
			{
				m_playercontroller.StartCoroutine(m_playercontroller.Reload(this));
			}
		}
	}

    /// <summary>
    /// A living mirrored copy becomes a bot when its owner activates bot mode.
    /// </summary>
    [RPC]
    public void setBot()
    {
        if (!photonView.isSceneView)
        {
            if (IsThird)
            {
                if (!IsDie)
					ActivateBot();
            }
        }
    }
	
	#endregion

    /// <summary>
    /// The owner writes only transform.position.x; other clients read it into m_remotePlayerPos for
    /// LateUpdate.
    /// </summary>
    void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
	{
		if (stream.isWriting)
		{
			stream.SendNext(transform.position.x);
		} 
		else {
			m_remotePlayerPos = (float)stream.ReceiveNext();
		}
	}

    /// <summary>
    /// An owner that is not yet a bot tells all clients to run setBot. That call acts only on
    /// mirrored copies, so it does not loop back here. Target ends up as the last other player in
    /// the online list.
    /// </summary>
    public void ActivateBot(bool _value = true)
    {
        if (photonView.isMine)
        {
            if (!isBot)
            {
                photonView.RPC("setBot", PhotonTargets.All);
            }
        }
        isBot = _value;
        CanMove = _value;
        CurrentWeapon.m_liveAmmo = _value;

        if (CurrentSecondary != null)
        {
            CurrentSecondary.m_liveAmmo = _value;
        }
        foreach (OnlinePlayer player in OnlineManager.s_onlinePlayerList)
        {
            if (player != this)
            {
                Target = player;
            }
        }

		if (_value)
		{
			m_currentX = transform.position.x;

			float reloadMaxTime = 3;
			// The reload time comes from the average of weapon and player reload stats. With 60
			// and 40, the average is 50, giving (100 - 50) / 100 * 3 = 1.5 seconds. An average of
			// 100 gives 0 and is raised to the 0.5 floor.
			m_reloadingTime = Mathf.Clamp((100 - Mathf.Clamp((CurrentWeapon.ReloadSpeed + Reload)/2, 1, 100))/100f * reloadMaxTime, 0.5f, reloadMaxTime);
			
			m_fieldOfViewRange = Random.Range(45, COUNTER_FRAMES_PER_SECOND);
			stateMethod = EnterIdle;
			
	        IsDie = false;

            // A bot starts enraged when health is at or below a quarter.
            OnRazor = ((float)CurrentHealth / Health > 0.25f) ? false : true;
		}
        // Calls base.SetActive directly, so the camera changes in this class's override are not
        // applied.
        base.SetActive(_value);
    }

    /// <summary>
    /// Runs the bot only while it is active and alive. Each physics step runs the state, then a
    /// move check, then the frame tick.
    /// </summary>
    public void FixedUpdate()
    {
        if (isBot && Active && CurrentHealth > 0)
		{
			stateMethod();

            Move();

			FrameCounter();
		}
    }

    public virtual void EnterIdle()
    {
        m_currentState = State.Idle;
        stateMethod = Idle;
        stateMethod();
    }

    /// <summary>
    /// With the default frequency, this seeks once per counter wrap. A successful Seek moves the
    /// bot to shooting on the next step.
    /// </summary>
    public virtual void Idle()
    {
		if((int)(m_frame / (m_seekFrecuency * COUNTER_FRAMES_PER_SECOND)) == 1)
		{
	        if (Seek())
	        {
	            stateMethod = EnterShoot;
	            ExitIdle();
	        }
		}
    }

    public virtual void ExitIdle()
    {
    }

    public virtual void EnterShoot()
    {

        m_currentState = State.Shooting;

        if (BodySkin && CanShoot)
        {
            BodySkin.Play("Shoot", false, false, 0);
        }

        stateMethod = Shooting;
        stateMethod();
    }

    /// <summary>
    /// Fires at most one shot per entry, adding a random 0.3 to 0.5 damage bonus when enraged. An
    /// empty magazine leads to reload; otherwise the bot goes back to idle. ExitShoot clears
    /// shooting so the next shot is not blocked.
    /// </summary>
    public virtual void Shooting()
    {
		if(CanShoot && !shooting && CurrentWeapon != null && CurrentWeapon.GetCurrentAmmo() > 0)
        {
			shooting = true;

            if (OnRazor)
            {
                CurrentWeapon.SetDamagePlus(Random.Range(0.3f, 0.5f));
            }
            CurrentWeapon.StartCoroutine(CurrentWeapon.Shoot(this, Target, m_rayAim));
        }

        if (CurrentWeapon.GetCurrentAmmo() == 0)
        {
            stateMethod = EnterReload;
        }

        else
        {
            stateMethod = EnterIdle;
        }

        ExitShoot();
    }


	

    public virtual void ExitShoot()
    {
		shooting = false;
    }

    public virtual void EnterReload()
    {
        m_currentState = State.Reloading;
        reloading = true;

        if (BodySkin)
        {
            BodySkin.Play("Reload", false, false, 0);
        }

        if (LegsSkin)
        {
            LegsSkin.Play("Idle");
        }
        m_counter = Time.time;

        stateMethod = Reloading;
        stateMethod();
    }

    /// <summary>
    /// Once m_reloadingTime has passed since EnterReload, the bot returns to idle and the weapon
    /// reloads in ExitReload.
    /// </summary>
    public virtual void Reloading()
    {
        if (Time.time >= m_counter + m_reloadingTime)
        {
            reloading = false;
        }

        if (!reloading)
        {
            stateMethod = EnterIdle;
            ExitReload();
        }
    }

    public virtual void ExitReload()
    {
		CurrentWeapon.Reload();
    }

    /// <summary>
    /// Reloading blocks movement. The frame window can match on several steps in a row, but
    /// m_moving stops them from overlapping.
    /// </summary>
    public virtual void Move()
    {
		if(CanMove && !reloading)
		{
	        if ((int)(m_frame / (m_moveFrecuency * COUNTER_FRAMES_PER_SECOND)) == 1)
	        {
	            StartCoroutine(MoveToPosition());
	        }
		}
    }

    /// <summary>
    /// After a random 0.5 to 2 second pause, a target x is picked within Xlimit of the anchor and
    /// approached by lerping from the current position. Progress per step is deltaTime times Speed
    /// / 20, clamped to 1 to 100 and doubled when evading, so Speed 40 advances at twice deltaTime.
    /// An even Random.seed then plays a voice line chosen by Name.
    /// </summary>
    public virtual IEnumerator MoveToPosition(bool evade = false)
    {
        if (!m_moving)
        {
            m_evading = evade;

            m_moving = true;
            yield return new WaitForSeconds(Random.Range(0.5f, 2f));
            Vector3 newposition = new Vector3(m_currentX + Random.Range(-Xlimit, (float)Xlimit), transform.position.y, transform.position.z);

            float time = 0f;

            while (time < 1f)
            {
                transform.position = Vector3.Lerp(transform.position, newposition, time);

                time += Time.deltaTime * Mathf.Clamp(((float)Speed * ((m_evading) ? 2 : 1)/ 20f), 1f, 100f);

				if(time < 0.2f && LegsSkin && !LegsSkin.IsPlaying())
				{
					LegsSkin.Play("Walk");
				}

                yield return new WaitForSeconds(Time.deltaTime);
            }
            m_evading = false;
            m_moving = false;

			if(Random.seed%2 == 0)
			{
                Object[] laughs = Resources.LoadAll("Audio/Dialogues/Hints/" + ((Name == "Rick Von Hunter") ? "RickVonHunter/Phrase" : "Minion/Phrase"));
				AudioManager.SetAudioPlay(gameObject, laughs[Random.Range(0, laughs.Length)] as AudioClip, 1f, false, Random.Range(1.1f, 0.9f), false, false);
			}
        }
    }

    /// <summary>
    /// The target counts as seen when the angle between forward and the direction to it is under
    /// half the view cone. With 60, that means under 30 degrees. On success it stores the aim ray
    /// and marks the target as pointed at.
    /// </summary>
    public virtual bool Seek()
    {
   
		
        if (Target)
        {
            if (!BodySkin.IsPlaying())
            {
                BodySkin.Play("Idle", false, false, 0);
            }

			
            Vector3 targetDirection = Target.transform.position - transform.position;
			
            float angle = Vector3.Angle(targetDirection, transform.forward);
			
            if (angle < m_fieldOfViewRange / 2)
            {
                m_rayAim = new Ray(transform.position, targetDirection);				
				Target.IsPointed = true;
				
                return true;
            }
			
			Target.IsPointed = false;
        }

        return false;
    }

    /// <summary>
    /// The counter counts 0 to 30 and then wraps to 0, so one cycle spans 31 steps.
    /// </summary>
    internal void FrameCounter()
    {
        m_frame++;
        if (m_frame > COUNTER_FRAMES_PER_SECOND)
		{
            m_frame = 0;
		}
    }

    /// <summary>
    /// The parity of Random.seed picks Xlimit or -Xlimit.
    /// </summary>
    internal int RandomDirection()
    {

        int seed = Random.seed;
        if (seed % 2 == 0)
        {
            return Xlimit;
        }
        else
        {
            return -Xlimit;
        }
    }
}
