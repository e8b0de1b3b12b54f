/*
 * Runs the local player's first-person battle HUD. It places the joystick, buttons, sight, weapon
 * and aim bar in front of the main camera and wires button events to shooting, throwing a
 * secondary, supports and bullet time. LateUpdate moves the player from accelerometer tilt or the
 * horizontal axis, starts reloads on a shake or the "r" key, handles hiding, and raycasts from
 * screen centre to choose Target and set drag. FixedUpdate turns joystick offset, breathing sway
 * and recoil into camera pitch and yaw, with friction and clamps. m_player is only assigned in
 * SetUp, SetActive does nothing without it, and both update methods wait for SetActive to set
 * m_active.
 */
using UnityEngine;
using System.Collections;

public class HCPlayer : HUDController{
	
	//Constantes
	private const float BULLET_TIME_INCREMENT_PERCENT = 0.03f;
	/// <summary>
	/// Half-range of the joystick knob in local units. SetArrowsJoystick limits the knob to this
	/// distance around the collider centre, and FixedUpdate divides the knob position by it, so
	/// full deflection reads as 1.
	/// </summary>
	private const float OFFSET_LOCAL_X_JOYSTICK = 0.43f;
	/// <summary>
	/// Same value as X, so FixedUpdate's division of the Y offset by the X constant gives the same
	/// result.
	/// </summary>
	private const float OFFSET_LOCAL_Y_JOYSTICK = OFFSET_LOCAL_X_JOYSTICK;
	/// <summary>
	/// Camera pitch limits in degrees. MAXIMUM_Y also sets how fast LateUpdate lowers and raises
	/// the player when hiding, in units per second.
	/// </summary>
	private const float MINIMUM_Y = -20f;
	private const float MAXIMUM_Y = 20f;
	
	/// <summary>
	/// Fraction of rotation speed removed in each FixedUpdate, multiplied by drag. The same value
	/// is also the slowed time scale in SlowAimMode, an end of the recoil lerps in SetAim, and a
	/// fade argument in SetVisibleDamage.
	/// </summary>
	private const float FRICTION_FACTOR = 0.1f;
	
	/// <summary>
	/// Turns the clamped tilt (at most 0.2) into a 0..1 factor: 0.2 * 5 = 1.
	/// </summary>
	private const float ACC_FACTOR_X = 5f;
	private const float ACC_FACTOR_Y = 2f;
	
	/// <summary>
	/// Caps on camera angular speed, in degrees per second.
	/// </summary>
	private const float MAX_ROTATION_SPEED_X = 35f;
	private const float MAX_ROTATION_SPEED_Y = 25f;
	
	/// <summary>
	/// LateUpdate clamps the player to x in ±14 and y in -7..5 after every move.
	/// </summary>
	public const float MAX_MOVEMENT = 14;
	public const float MAX_HEIGHT = 5;
	public const float MIN_HEIGHT = -7;
	
	//Variables exportables
	public ButtonMesh BulletTime_Button;
	public ButtonMesh Support_Button;
	public ButtonMesh PrimaryWeapon_Button;
	public ButtonMesh SecondaryWeapon_Button;
	public ButtonMesh Arrows_Joystick;
	
	public ButtonMesh Win_Button;
	public ButtonMesh Lose_Button;
	public TextMesh Ammunition_Label;
	
	/// <summary>
	/// SetButtons positions these objects in front of the camera, so each needs a collider for its
	/// bounds.
	/// </summary>
	public GameObject Sight;
	public GameObject Buttons;
	public GameObject Joystick;
	
	/// <summary>
	/// Overlays faded in and out through the base Fade coroutine on their "_TintColor" property.
	/// </summary>
	public MeshRenderer m_HealScreen;
	public MeshRenderer m_DamageScreen;
	public MeshRenderer m_flashScreen;
	public Transform m_WeaponRenderer;
	
	public MeshRenderer AimModeBar;
	/// <summary>
	/// SetBulletTimeClusters divides BulletTimeMax by this array's length, so the array must not be
	/// empty.
	/// </summary>
	public MeshRenderer[] AimModeClusters;
	
	public Camera m_HUDcamera;
	
	//Variables de camara
	public float m_targetDistance; //Distancia del target
	/// <summary>
	/// SetAim overwrites this from Settings.Sensitivity on every fixed step, so a value set in the
	/// inspector does not last.
	/// </summary>
	public float joySensitivity; //Sensitibidad del joystick
	/// <summary>
	/// Dead zone for tilt: readings inside ±accSensitivity do not move the player, and the zone is
	/// subtracted from readings outside it.
	/// </summary>
	public float accSensitivity; //Sensitivity of the accelerometer
	/// <summary>
	/// Multiplies FRICTION_FACTOR. Point sets it between 1 and 3, so the camera slows while the
	/// crosshair is near the centre of a target.
	/// </summary>
	public float drag = 1f; //El rtoce o resistencia al movimiento de la camara
	public float m_rotationY; //Rotacion en Y de la camara
	public float m_rotationX; //Rotacion en X de la camara
	public float m_rotationSpeedY; //Velocidad de movimiento de la camara en Y
	public float m_rotationSpeedX; //Velocidad de movimiento de la camara en X
	/// <summary>
	/// When false, SlowAimMode zooms without changing the time scale and keeps aim mode until
	/// aiming is cleared.
	/// </summary>
	public bool m_slowmo = true; //Activación del slowmo
	/// <summary>
	/// While true, LateUpdate sinks the player toward y -6; while false, it raises the player back
	/// toward 0.
	/// </summary>
	public bool m_isHidden;
	public bool m_isMoving;
	public bool m_isShaking;
	private float m_minimumX = -25f; //X mínimo al que puede acceder la camara
	private float m_maximumX = 25f; //X máximo al que puede acceder la camara
	/// <summary>
	/// LaunchHealPack only acts while this is 0, and SetVisible disables the support button for any
	/// other value.
	/// </summary>
	public int m_useSupport; //-1: no hay soporte, 0: disponible, otro: ID del soporte usado
	public int m_useSecondary; //-1: no hay secundaria, 0: disponible, otro: ID de la secundaria usada

	//Variables de temporizacion
	public float t;
	public float t_recoil;
	/// <summary>
	/// Clock for SetRecoil; it drives the decay factor and resets every 0.5 s.
	/// </summary>
	public float m_recoil_t;
	
	//Variables de Recoil
	public Vector2 currentRecoil;
	/// <summary>
	/// Random sway in degrees per second, added to both rotations in FixedUpdate.
	/// </summary>
	public Vector2 currentBreathing;
	
	/// <summary>
	/// Character under the screen centre, chosen by Point, which also keeps that character's
	/// IsPointed flag in step.
	/// </summary>
	public Character Target;
	protected DuelManager m_manager;
	
	private Vector3 currentRotation;
	private AudioSource heartBeatAudioSource;
	
	public HCPlayer()
	{
	}
	
	public static bool InvertedY = false;
	
	public override void Awake()
	{
		base.Awake();
	}
	
	// Use this for initialization
	public override  void Start()
	{
		base.Start();
		// Aim mode and the reload prompt reach the battle controller through this manager.
		m_manager = DuelManager.GetDuelManager();
	}
	
	public override void SetUp()
	{
		// The player must be fetched first, because SetButtons and ControllerUpdate read it.
		// FillListsRecursively fills the button list that SetButtonAction checks.
		m_player = Player.GetPlayer(true);
		SetButtons();
		FillListsRecursively(base.transform);
		ControllerUpdate();
	}

	/// <summary>
	/// Zeroes angles, speeds and recoil, then ends any joystick drag so a held knob cannot keep
	/// turning the camera.
	/// </summary>
	public void ResetCamera() {
		m_rotationY = 0f;
		m_rotationX = 0f;
		m_rotationSpeedY = 0f;
		m_rotationSpeedX = 0f;
		m_recoil_t = 0f;
		currentRecoil = Vector2.zero;
		currentBreathing = Vector2.zero;

		Arrows_Joystick.ButtonExitDrag ();
	}

	/// <summary>
	/// Sets the textures.
	/// </summary>
	/// <returns>The textures.</returns>
	public override IEnumerator SetTextures()
	{
		// The base texture coroutine is started on its own and not waited for.
		this.StartCoroutine(base.SetTextures());
		
		//Weapon
		string weaponPath = "Weapon_" + m_player.CurrentWeapon.Class.ToString();
		PrimaryWeapon_Button.m_chainButton.SetTextures(weaponPath);
		//Secundaria
		if(m_player.CurrentSecondary != null && m_player.CurrentSecondary.ID != 0){
			string secondaryPath = "Secondary_" + ((int)m_player.CurrentSecondary.CurrentType == 0?"Axe":m_player.CurrentSecondary.CurrentEffect.ToString());
			SecondaryWeapon_Button.m_chainButton.SetTextures(secondaryPath);
		}
		else{
			SecondaryWeapon_Button.m_chainButton.SetTextures("Void");
			// -1 makes SetVisible keep the secondary button disabled.
			m_useSecondary = -1;
		}
		
		//Soporte
		if(m_player.CurrentSupport != null && m_player.CurrentSupport.ID != 0){
			// Builds a name of the form "Support_<Type>_<Class>" from the Support component.
			string supportPath = "Support_" + 
				m_player.CurrentSupport.GetComponent<Support>().CurrentType.ToString() + "_" +
				m_player.CurrentSupport.GetComponent<Support>().CurrentClass.ToString();
			
			Support_Button.m_chainButton.SetTextures(supportPath);
			
		}
		else{
			Support_Button.m_chainButton.SetTextures("Void");
			// -1 makes SetVisible and LaunchHealPack treat the support as unavailable.
			m_useSupport = -1;
		}

		yield return null;
	}
	
	public virtual void OnDestroy()
	{
		// Removes the handlers added in SetButtons and SetArrowsJoystick, so the buttons no longer
		// call into this destroyed HUD.
		PrimaryWeapon_Button.EnterHandler -= LaunchPrimaryWeaponHandler;
		SecondaryWeapon_Button.EnterHandler -= LaunchSecundaryWeaponHandler;
		SecondaryWeapon_Button.EndDragHandler -= LaunchSecundaryWeaponHandler;
		
		Arrows_Joystick.FirstDragHandler -= LaunchAimingHandler;
		Arrows_Joystick.EnterHandler -= SetAimingButton;
	}
	
	/// <summary>
	/// Sets the functionality of each button.
	/// </summary>
	/// <param name="button">The button that use this method.</param>
	public override void SetButtonAction(ButtonMesh button)
	{
		base.SetButtonAction(button);
		
		// Acts only if the pressed button belongs to this HUD's list and the HUD is active; the
		// break after the switch stops at the first match.
		foreach(ButtonMesh btm_o in m_buttonMeshList)
            if(button == btm_o && m_active)
			{
				switch(button.name)
				{
				case "BulletTime_Button": LaunchBulletTime(); break;
						
				case "Support_Button": LaunchHealPack(); break;
						
				// Firing is driven by EnterHandler through LaunchPrimaryWeaponHandler, so nothing
				// happens here.
				case "PrimaryWeapon_Button": break;
				
				case "SecondaryWeapon_Button": LaunchSecondaryWeapon(); break;
						
				case "Joystick_Directions": StartCoroutine(LaunchAiming()); break;
						
				case "Lose_Button":
					((DuelManager)FindSceneObjectsOfType(typeof(DuelManager))[0]).GameOver(false, DuelManager.s_earnedMoney);
					break;

				case "Win_Button":
					((DuelManager)FindSceneObjectsOfType(typeof(DuelManager))[0]).GameOver(true, DuelManager.s_earnedMoney);
					break;
				}

				break;
			}
		
		// Runs whether or not a button matched, to refresh the ammo label.
		ControllerUpdate();
	}
	
	public override void ControllerUpdate()
	{
		// Refreshes only the ammo label, and only once a player and weapon exist.
		if (m_player != null && m_player.CurrentWeapon != null)
		{
			Ammunition_Label.text = this.m_player.CurrentWeapon.GetCurrentAmmo().ToString();
		}
	}
	
	public override void SetActive(bool _value, bool doTransition = false)
	{
        // Does nothing until SetUp has found a player.
        if ((bool)m_player)
        {
            m_active = _value;

            if (_value)
            {
                if (m_player.CanAimMode)
                {
                    // The bullet-time pool grows with Aim: Aim 50 gives Lerp(3, 10, 0.5) = 6.5
                    // seconds. Lerp clamps, so any Aim of 100 or more gives 10. The pool is then
                    // refilled.
                    m_player.BulletTimeMax = Mathf.Lerp(3f, 10f, (float)(m_player.Aim / 100f));
                    m_player.BulletTime = m_player.BulletTimeMax;
                }

                if (DuelManager.s_eventMode == HCMap.EventMode.ShotBottles)
                {
                    // The bottle-shooting event widens the yaw range from ±25 to ±40 degrees.
                    m_minimumX = -40f;
                    m_maximumX = 40f;
                }
                SetVisible(true);
                UpdateLists(base.transform);

                ControllerUpdate();
                BMManager.s_active = true;
            }
            else
            {
                // Turning the HUD off drops aim mode and stops the coroutines running on the
                // player object.
                m_player.aiming = false;
                m_player.StopAllCoroutines();
            }

            if (m_HUDcamera != null)
            {
                m_HUDcamera.enabled = _value;
            }
        }
	}
	
	/// <summary>
	/// Sets the visible.
	/// </summary>
	/// <param name="_value">_value.</param>
	public virtual void SetVisible(bool _value)
	{
		// Turns the HUD renderers and HUD camera on or off, then applies per-mode button rules.
		SetActiveRendererRecursively(this.transform, _value);
		m_HUDcamera.enabled = _value;

		// The secondary button is disabled if a secondary was used or is missing, in the first
		// battle, in bottle shooting, and in the tutorial except at step 3. A disabled button gets
		// "_Inactive" added to its current texture name; the first battle shows "Void" instead.
		if (m_useSecondary != 0 || DuelManager.s_eventMode == HCMap.EventMode.FirstBattle || (DuelManager.s_eventMode == HCMap.EventMode.ShotBottles) || (DuelManager.s_eventMode == HCMap.EventMode.Tutorial && HCBattleTutorial.s_tutorialIndex != 3))
		{
			SecondaryWeapon_Button.SetActive(false, "_Disable", true);
			SecondaryWeapon_Button.m_chainButton.SetTextures(SecondaryWeapon_Button.m_chainButton.m_textureName + "_Inactive");
			
			if(DuelManager.s_eventMode == HCMap.EventMode.FirstBattle)
				SecondaryWeapon_Button.m_chainButton.SetTextures("Void");
		}
		else if (DuelManager.s_eventMode == HCMap.EventMode.Tutorial)
		{
			// Tutorial step 3 shows the damage secondary as available.
			SecondaryWeapon_Button.m_chainButton.SetTextures("Secondary_Damage");
		}
		
		// Support follows the same rule as the secondary, without a tutorial exception.
		if (this.m_useSupport != 0 || DuelManager.s_eventMode == HCMap.EventMode.FirstBattle || (DuelManager.s_eventMode == HCMap.EventMode.ShotBottles))
		{
			Support_Button.SetActive(false, "_Disable", true);
			Support_Button.m_chainButton.SetTextures(Support_Button.m_chainButton.m_textureName + "_Inactive");
			
			if(DuelManager.s_eventMode == HCMap.EventMode.FirstBattle)
				Support_Button.m_chainButton.SetTextures("Void");
		}
		
		// In the tutorial and in bottle shooting, bullet time is disabled except when the tutorial
		// index is 2.
		if ((DuelManager.s_eventMode == HCMap.EventMode.Tutorial || DuelManager.s_eventMode == HCMap.EventMode.ShotBottles) && HCBattleTutorial.s_tutorialIndex != 2){
			BulletTime_Button.SetActive(false, "_Disable", true);
		}
		
		if (DuelManager.s_eventMode == HCMap.EventMode.FirstBattle)
			this.m_player.CurrentWeapon.SetMaxAmmo(3);
		
		// Debug win and lose buttons appear only while cheats are on.
		if(Settings.s_cheatsActived){
			Lose_Button.SetVisible(_value, true, true);
			Win_Button.SetVisible(_value, true, true);
		}
		else{
			Lose_Button.SetVisible(false, true, true);
			Win_Button.SetVisible(false, true, true);
		}
	}
	
	public virtual void LateUpdate()
	{
		if (m_active)
		{
			if (SystemInfo.supportsAccelerometer)
			{
				// Counts as a shake when X acceleration goes past 0.15 toward the side set by the
				// landscape orientation. A shake reloads only if the player is armed, not firing,
				// not reloading and not at full ammo. Reload sets reloading before its first
				// yield, so once a reload starts this check stops further ones.
				if ((Screen.orientation == ScreenOrientation.LandscapeLeft && Input.acceleration.x > .15f) ||
				    (Screen.orientation == ScreenOrientation.LandscapeRight && Input.acceleration.x < -.15f))
				{
					m_isShaking = true;
				}
				else
				{
					m_isShaking = false;
					
				}
				
				if (m_isShaking && !this.m_player.m_isDisarmed && !this.m_player.shooting && !this.m_player.reloading && this.m_player.CurrentWeapon.GetCurrentAmmo() != this.m_player.CurrentWeapon.GetMaxAmmo())
				{
					StartCoroutine(Reload());
				}
				
				//Ejecución del accelerómetro, para lo cual usaremos el eje vertical
				if (m_player.CanMove)
				{
					// The sign is flipped in LandscapeRight so that a tilt toward the same side of
					// the player moves the same way.
					float _valAcc = Input.acceleration.y *
						(Screen.orientation == ScreenOrientation.LandscapeRight ? -1 : 1);
					
					// Example: dead zone 0.1 and tilt 0.25 give 0.15 after the zone is removed,
					// and a factor of 0.15 * 5 = 0.75. With Speed 100 the base is 0.75, so the
					// step is Lerp(0, 1.0, 0.75) = 0.75. The step is per frame, not scaled by
					// time, and is subtracted from x.
					if (_valAcc > this.accSensitivity || _valAcc < -1 * this.accSensitivity)
					{
						float speed = Mathf.Lerp(0f, 0.75f , m_player.Speed / 100f);
						_valAcc = (_valAcc > 0)?_valAcc - this.accSensitivity:_valAcc + this.accSensitivity;
						_valAcc = Mathf.Clamp(_valAcc, -0.2f,0.2f);
						float factorAccel = Mathf.Lerp(0, 1f, Mathf.Abs(_valAcc) * ACC_FACTOR_X);
						speed = Mathf.Lerp(0,speed + 0.25f, factorAccel);
						speed = (_valAcc > 0)?speed:speed * -1;
						m_player.transform.position -= new Vector3(speed,0);
						m_isMoving = true;
						if (!m_player.LegsSkin.IsPlaying())
						{
							m_player.LegsSkin.Play("Walk");
						}
						
						// Weapon bobbing and one random footstep clip (suffix 1 to 3, chosen by
						// territory) start only when bobbing is not already playing.
						if (!this.m_player.reloading && !this.m_player.m_isDisarmed && !this.m_player.CurrentWeapon.gameObject.animation.IsPlaying("Bobbling"))
						{
							this.m_player.CurrentWeapon.gameObject.animation.Play("Bobbling");
							AudioManager.SetAudioPlay(this.gameObject,(AudioClip)Resources.Load("Audio/SFX/Battle FX/Movement/MOV_" + DuelManager.GetCurrentTerritoryType().ToString().ToUpper() + "_0" + Random.Range(1,4)), 0.5f);
						}
					}
					else
					{
						m_isMoving = false;
						
						// Without movement, the legs go back to Idle and any weapon animation
						// stops.
						m_player.LegsSkin.Play("Idle");
						if (this.m_player.CurrentWeapon.gameObject.animation.isPlaying)
							this.m_player.CurrentWeapon.gameObject.animation.Stop();
					}
				}
			}
			else
			{
				if (m_player.CanMove)
				{
					if (Input.GetAxis("Horizontal") != 0)
					{
						// Fallback without an accelerometer: Speed is clamped to 20..100, times
						// 0.8, in units per second from the Horizontal axis.
						m_player.transform.position += Vector3.right * Input.GetAxis("Horizontal") * (float)Mathf.Clamp(m_player.Speed, 20, 100) * 0.8f * Time.deltaTime;
						
						if (!m_isMoving)
						{
							m_isMoving = true;
						}
						
						if (!m_player.LegsSkin.IsPlaying())
						{
							m_player.LegsSkin.Play("Walk");
						}
						
						if (!this.m_player.reloading && !this.m_player.m_isDisarmed && !this.m_player.CurrentWeapon.gameObject.animation.IsPlaying("Bobbling"))
						{
							this.m_player.CurrentWeapon.gameObject.animation.Play("Bobbling");
							AudioManager.SetAudioPlay(this.gameObject,(AudioClip)Resources.Load("Audio/SFX/Battle FX/Movement/MOV_" + DuelManager.GetCurrentTerritoryType().ToString().ToUpper() + "_0" + Random.Range(1,4)), 0.5f);
						}
					}
					else
					{
						if (m_isMoving)
						{
							m_isMoving = false;
						}
						
						m_player.LegsSkin.Play("Idle");
						if (this.m_player.CurrentWeapon.gameObject.animation.isPlaying)
							this.m_player.CurrentWeapon.gameObject.animation.Stop();
					}
				}
				
				// Keyboard reload, with the same conditions as the shake reload.
				if (Input.GetKey("r") && !this.m_player.shooting && !this.m_player.m_isDisarmed && !this.m_player.reloading && this.m_player.CurrentWeapon.GetCurrentAmmo() != this.m_player.CurrentWeapon.GetMaxAmmo())
				{
					StartCoroutine(Reload());
				}
			}
			
			if (m_isHidden)
			{
				// Hiding sinks the player at 20 units per second until y reaches -6; unhiding
				// raises the player until y reaches 0.
				if (m_player.transform.position.y > -6)
					m_player.transform.position -= new Vector3(0, MAXIMUM_Y * Time.deltaTime, 0);
			}
			else
			{
				if (m_player.transform.position.y < 0)
					m_player.transform.position += new Vector3(0, MAXIMUM_Y * Time.deltaTime, 0);
			}
			
			// This clamp catches any overshoot from tilt, keys or hiding.
			m_player.transform.position = new Vector3(Mathf.Clamp(m_player.transform.position.x, -MAX_MOVEMENT, MAX_MOVEMENT), Mathf.Clamp(m_player.transform.position.y, MIN_HEIGHT, MAX_HEIGHT), m_player.transform.position.z);
			
			// Runs after movement so the centre raycast uses this frame's position.
			Point();
		}
	}
	
	public virtual void FixedUpdate()
	{
		if (m_active)
		{
			// SetAim refreshes sensitivity and breathing, and SetRecoil decays the recoil before
			// the recoil is read.
			SetAim();
			SetRecoil();
			// Ejecución del movimiento de la camara
			float rotationSpeedX = this.Arrows_Joystick.m_dragObject.transform.localPosition.x / OFFSET_LOCAL_X_JOYSTICK * this.joySensitivity * 5;
			// Dividing by timeScale keeps turning at normal speed while bullet time slows the
			// game.
			m_rotationSpeedX += -rotationSpeedX * Time.deltaTime * (1 / Time.timeScale);
			// Friction removes 10% of the speed per step at drag 1 and 30% at drag 3, which is why
			// aiming feels heavier over a target.
			m_rotationSpeedX -= m_rotationSpeedX * FRICTION_FACTOR * this.drag;
			m_rotationSpeedX = Mathf.Clamp(m_rotationSpeedX, -MAX_ROTATION_SPEED_X, MAX_ROTATION_SPEED_X);
			m_rotationX += (m_rotationSpeedX * (1 / Time.timeScale) + currentBreathing.x) * Time.deltaTime;
			m_rotationX = Mathf.Clamp(m_rotationX, m_minimumX, m_maximumX);
			
			// Positive recoil adds to the knob's upward offset, which pushes the pitch toward
			// negative Euler X, tilting the camera up.
			float rotationSpeedY = (this.Arrows_Joystick.m_dragObject.transform.localPosition.y + currentRecoil.y) / OFFSET_LOCAL_X_JOYSTICK * this.joySensitivity * 2;
			m_rotationSpeedY += -rotationSpeedY * Time.deltaTime * (1 / Time.timeScale);
			m_rotationSpeedY -= m_rotationSpeedY * FRICTION_FACTOR * this.drag;
			m_rotationSpeedY = Mathf.Clamp(m_rotationSpeedY, -MAX_ROTATION_SPEED_Y, MAX_ROTATION_SPEED_Y);
			m_rotationY += (m_rotationSpeedY * (1 / Time.timeScale) + currentBreathing.y) * Time.deltaTime;
			m_rotationY = Mathf.Clamp(m_rotationY, MINIMUM_Y, MAXIMUM_Y);
			
			// Euler order is (pitch, yaw, 0), applied as the main camera's local rotation.
			Camera.mainCamera.transform.localRotation = Quaternion.Euler(m_rotationY, m_rotationX, 0);
		}
	}
	
	
	
	/// <summary>
	/// Slides the aim bar 0.04 down (true) or up over about half a second; t * 2 takes the lerp
	/// toward 1.
	/// </summary>
	public IEnumerator SetAimModeBarOffSet(bool setOffSet)
	{
		Vector3 actualPosition = AimModeBar.transform.localPosition;
		float startPositionY = actualPosition.y;
		float endPositionY = startPositionY + (setOffSet?-.04f:.04f);
		
		float t = 0f;
		while (t < 0.5f)
		{
			actualPosition.y = Mathf.Lerp(startPositionY, endPositionY, t*2);
			AimModeBar.transform.localPosition = actualPosition;
			t += Time.deltaTime;
            yield return new WaitForSeconds(Time.deltaTime);
		}
		
	}
	
	/// <summary>
	/// Aim mode: zoom in, optionally slow time, hold while aiming and bullet time last, then zoom
	/// out and restore time. It does nothing while reloading or already aiming.
	/// </summary>
	public IEnumerator SlowAimMode()
	{
		if (!this.m_player.reloading && !this.m_player.aiming)
		{
			// Fixed step of 0.0375 s; t rises by 0.1875 each step, so each zoom phase takes six
			// steps. WaitForSeconds runs on scaled time, so steps take longer in real time as time
			// slows.
			float deltaTime = 0.0375f;
			
			if (m_player.BulletTime > 0f || m_player.CurrentWeapon.Class == Weapon.WeaponClass.Sniper || !m_slowmo)
				m_manager.m_battlecontroller.SetVisibleAimMode(true);
			
			
			m_player.aiming = true;
			AudioManager.SetAudioPlay(Camera.mainCamera.gameObject,(AudioClip)Resources.Load("Audio/SFX/Battle FX/PowerUps/BulletTime"));
			
			
			// Target FOV goes from 60 toward the class maximum by weapon range: a sniper (30) with
			// range 50 gives 45. Each step lerps from the current FOV, so the zoom eases in.
			float zoom = Mathf.Lerp(60f, this.GetMaxZoom(), (float)m_player.CurrentWeapon.Range / 100f);
			float t = 0f;
			while (t < 1)
			{
				Camera.mainCamera.fieldOfView = Mathf.Lerp(Camera.mainCamera.fieldOfView, zoom, t);
				if (m_slowmo && m_player.BulletTime > 0f)
				{
					// Time scale goes from 1 to 0.1. fixedDeltaTime scales with it (0.02 * 0.1 =
					// 0.002), so physics keeps the same number of steps per game second.
					Time.timeScale = Mathf.Lerp(1, FRICTION_FACTOR, t);
					Time.fixedDeltaTime = Time.timeScale * 0.02f;
				}
				t += deltaTime * 5;
				yield return new WaitForSeconds(deltaTime);
			}
			
			// Three holds: without slow motion, or with an empty pool (only a sniper can get here
			// then), wait until aiming is cleared.
			if(!m_slowmo)
			{
				while (m_player.aiming)
				{
					yield return null;
				}
				
				if (m_player.CurrentWeapon.Class != Weapon.WeaponClass.Sniper)
				{
					m_manager.m_battlecontroller.SetVisibleAimMode(false);
				}
			}
			else if (m_player.BulletTime == 0f)
			{
				while (m_player.aiming)
				{
					yield return null;
				}
			}
			else
			{
				// Otherwise the pool drains by 0.1125 per 0.01875 s wait, floored at 0, until it
				// is empty or aiming stops. A pool of 6.5 lasts about 58 ticks.
				while (m_player.BulletTime > 0f && m_player.aiming)
				{
					m_player.BulletTime -= deltaTime * 3;
					m_player.BulletTime = (m_player.BulletTime < 0f)? 0f: m_player.BulletTime;
					
					SetBulletTimeClusters();
					
					yield return new WaitForSeconds(deltaTime / 2f);
				}
				
				if (m_player.CurrentWeapon.Class != Weapon.WeaponClass.Sniper)
				{
					m_manager.m_battlecontroller.SetVisibleAimMode(false);
				}
			}
			
			// Zoom out. The time scale eases back only once aiming has stopped; the lines after
			// the loop force time scale 1 and clear aiming in every case.
			t = 0;
			while (t < 1)
			{
				Camera.mainCamera.fieldOfView = Mathf.Lerp(zoom, 60f, t);
				if (m_slowmo && !m_player.aiming)
				{
					Time.timeScale = Mathf.Lerp(FRICTION_FACTOR, 1, t);
					Time.fixedDeltaTime = Time.timeScale * 0.02f;
				}
				t += deltaTime * 5;
				yield return new WaitForSeconds(deltaTime);
			}
			
			// A sniper keeps the aim overlay through the zoom-out; other classes hide it before
			// the zoom-out.
			if (m_player.CurrentWeapon.Class == Weapon.WeaponClass.Sniper)
			{
				m_manager.m_battlecontroller.SetVisibleAimMode(false);
			}
			
			Time.timeScale = 1;
			Time.fixedDeltaTime = Time.timeScale * 0.02f;
			m_player.aiming = false;
		}
	}
	
	/// <summary>
	/// Adds 3% of the maximum times multiplier, capped at the maximum. With max 10 and multiplier
	/// 2, 9.8 becomes 10 rather than 10.4.
	/// </summary>
	public void SetBulletTime(float multiplier = 1f)
	{
		if(m_player.BulletTime + BULLET_TIME_INCREMENT_PERCENT * m_player.BulletTimeMax * multiplier > m_player.BulletTimeMax)
		{	
			m_player.BulletTime = m_player.BulletTimeMax;
		}
		else
		{
			m_player.BulletTime += BULLET_TIME_INCREMENT_PERCENT * m_player.BulletTimeMax * multiplier;
		}
		
		SetBulletTimeClusters();
	}
	
	/// <summary>
	/// Consumed time is BulletTimeMax minus BulletTime, and each cluster holds max/N. Example: max
	/// 10, 5 clusters of 2, current 6.5. Consumed is 3.5, so index 1 is partly used with remainder
	/// 1.5, cluster 0 gets alpha 0, and clusters 2 to 4 get alpha 1. Clusters empty from index 0
	/// upward.
	/// </summary>
	private void SetBulletTimeClusters()
	{
		int clusterConsumed = 0;
		float MaxClusterValue = m_player.BulletTimeMax / this.AimModeClusters.Length;
		float remainder = (m_player.BulletTimeMax - m_player.BulletTime) % MaxClusterValue;
		clusterConsumed = (int)((m_player.BulletTimeMax - m_player.BulletTime) / MaxClusterValue);
		// Clamped so an empty pool still points at the last cluster instead of past the end of the
		// array.
		clusterConsumed = (clusterConsumed > this.AimModeClusters.Length - 1)? this.AimModeClusters.Length - 1: clusterConsumed;
		
		// The helper's result, subtracted from 1, is used as the alpha of the partly used cluster.
		float percentRemainder = HCOptions.getPercentCurrent(0f, MaxClusterValue, remainder);
		float percentLife = 1f - percentRemainder;
		
		HUDController.SetAlphaChildRecursively(this.AimModeClusters[clusterConsumed].transform, percentLife);
		for(int i = clusterConsumed+1; i < this.AimModeClusters.Length; i++)
		{
			HUDController.SetAlphaChildRecursively(this.AimModeClusters[i].transform, 1f);
		}
		for(clusterConsumed--; clusterConsumed>=0; clusterConsumed--)
		{
			HUDController.SetAlphaChildRecursively(this.AimModeClusters[clusterConsumed].transform, 0f);
		}
	}
	
	public virtual IEnumerator Reload(Player player = null)
	{
		// Defaults to the local player, so the same routine can reload another player.
		player = (player == null)?m_player:player;
		
		if (player.CanReload)
		{
			if(player.aiming)
				LaunchBulletTime();
			
			float time = 0f;
			player.reloading = true;
			
			float MaxTimeReload = 2f;
			// The average of weapon ReloadSpeed and player Reload, clamped to 1..100, sets the
			// time. ReloadSpeed 60 and Reload 80 give 70, so (100 - 70) / 100 * 2 = 0.6 s. The
			// result is clamped to 0.2..2 s.
			float reloadingTime = Mathf.Clamp((100 -
			                                   Mathf.Clamp((player.CurrentWeapon.ReloadSpeed + player.Reload) / 2, 1, 100))
			                                  / 100f * MaxTimeReload, 0.2f ,MaxTimeReload);
			
			Vector3 hidePosition = player.CurrentWeapon.transform.localPosition - new Vector3(0, 1.5f);
			Vector3 NormalPosition = player.CurrentWeapon.transform.localPosition;
			
			while (time < reloadingTime)
			{
				player.BodySkin.Play("Reload");
				player.CurrentWeapon.transform.localPosition = Vector3.Lerp(player.CurrentWeapon.transform.localPosition, hidePosition, time/reloadingTime);
				// Time is divided by timeScale so reloading runs at real speed during bullet time.
				// Once half of reloadingTime has passed, the loop jumps to the end, so each phase
				// lasts about half the computed time.
				time += Time.deltaTime/Time.timeScale;
				yield return new WaitForSeconds(Time.deltaTime);
				if(time >= reloadingTime*0.5f)
				{
					time = reloadingTime;
				}
			}
			
			// Ammo refills while the weapon is lowered, between the lower and raise phases.
			player.CurrentWeapon.Reload();
			
			time = 0f;
			while (time < reloadingTime)
			{
				player.CurrentWeapon.transform.localPosition = Vector3.Lerp(player.CurrentWeapon.transform.localPosition, NormalPosition, time/reloadingTime);
				time += Time.deltaTime/Time.timeScale;
				yield return new WaitForSeconds(Time.deltaTime);
				if(time >= reloadingTime*0.5f)
				{
					time = reloadingTime;
				}
			}
			
			player.reloading = false;
			player.BodySkin.Play("Idle");
		}
		
		// Runs even when reloading was not allowed, so the label is always current.
		ControllerUpdate();
	}
	
	/// <summary>
	/// Detecta lo que le da.
	/// </summary>
	public void Point()
	{
		//Lanzo rayo en función de punto de la pantalla.
		Ray ray = Camera.main.ScreenPointToRay(new Vector2(Screen.width/2, Screen.height/2));
		RaycastHit hit;
		// A hit on another object clears the old target's flag. A Character hit becomes the new
		// target and records the hit point; a miss clears the target.
		if (Physics.Raycast(ray, out hit))
		{
			if (Target != null && Target != hit.collider.GetComponent<Character>())
			{
				Target.IsPointed = false;
				Target = null;
			}
			if (hit.collider.GetComponent<Character>())
			{
				m_player.m_collidePointerPosition = hit.point;
				Target = hit.collider.GetComponent<Character>();
				Target.IsPointed = true;
			}
		}
		else if (Target != null)
		{
			Target.IsPointed = false;
			Target = null;
		}
		
		if (Target)
		{
			// The first value is half the length of the target's bounds size. Size (1,2,1) gives
			// about 1.22; a hit 0.61 from the centre gives a ratio of 0.5 and drag 2. At the
			// centre drag is 3, and Lerp clamps anything farther than the half-size to 1.
			float totalTargetDistance = Vector3.Distance(Target.transform.position , Target.transform.position + Target.collider.bounds.size * 0.5f);
			float currentDistance = Vector3.Distance(Target.transform.position, m_player.m_collidePointerPosition);
			this.drag = Mathf.Lerp(1f, 3f, (totalTargetDistance - currentDistance) / totalTargetDistance);
		}
		else
		{
			this.drag = 1f;
		}
	}
	
	/// <summary>
	/// The 0.5 s wait, on scaled time, lets the button's press animation play before it is
	/// disabled.
	/// </summary>
	IEnumerator SetActiveSecondary(bool active)
	{
		//so they can see the animation of the button
		yield return new WaitForSeconds(.5f);
		
		SecondaryWeapon_Button.SetActive(active, "_Disable", true);
		SecondaryWeapon_Button.m_chainButton.SetTextures(SecondaryWeapon_Button.m_chainButton.m_textureName + "_Inactive");
	}
	
	/// <summary>
	/// Turns the bullet-time chain button on or off with the "_Inactive" suffix, and plays its
	/// click coroutine when turning it on.
	/// </summary>
	private void SetActiveBulletTime(bool active)
	{
		BulletTime_Button.m_chainButton.SetActive(active, "_Inactive", true);
		
		if (active)
			StartCoroutine(BulletTime_Button.m_chainButton.OnClic());
	}
	
	/// <summary>
	/// Same delayed disable as SetActiveSecondary, for the support button.
	/// </summary>
	IEnumerator SetActiveSupport(bool active)
	{
		//so they can see the animation of the button
		yield return new WaitForSeconds(.5f);
		Support_Button.SetActive(active, "_Disable", true);
		Support_Button.m_chainButton.SetTextures(Support_Button.m_chainButton.m_textureName + "_Inactive");
	}
	
	/// <summary>
	/// Visibles the AimMode bar.
	/// </summary>
	/// <param name="_value">_value.</param>
	private void VisibleAimModeBar(bool _value)
	{
		// Only the bar and its direct children are toggled. Hiding resets alpha to 1, so the
		// clusters show full the next time the bar is shown.
		AimModeBar.renderer.enabled = _value;
		for (int k = 0; k < this.AimModeBar.transform.childCount; k++)
		{
			AimModeBar.transform.GetChild(k).renderer.enabled = _value;
		}
		
		if(!_value)
			HUDController.SetAlphaChildRecursively(AimModeBar.transform, 1f);
	}
	
	protected void SetButtons()
	{
		if (m_player != null)
		{
			// Starts hidden; SetActive(true) shows the HUD later.
			SetVisible(false);
			m_WeaponRenderer = m_player.CurrentWeapon.transform.parent;
			
			Camera cam = Camera.mainCamera;
			
			//Desactivo la asociación temporalmente.
			this.Joystick.transform.parent = null;
			this.Buttons.transform.parent = null;
			this.Sight.transform.parent = null;
			m_WeaponRenderer.parent = null;
			this.AimModeBar.transform.parent = null;
			
			// Placed just beyond the near clip plane and shifted by half the collider bounds, so
			// an element's corner, not its centre, sits on the screen point. Joystick at
			// bottom-left (2%, 3%), buttons at bottom-right (98%, 4%), sight at centre, weapon at
			// the bottom-right corner, aim bar at top-left (5%, 95%).
			Vector3 joystickPosition = Camera.mainCamera.ScreenToWorldPoint(new Vector3(Screen.width * 0.02f, Screen.height * 0.03f, cam.nearClipPlane + .01f));
			joystickPosition.x += (Joystick.collider.bounds.size.x / 2f);
			joystickPosition.y += (Joystick.collider.bounds.size.y / 2f);
			Joystick.transform.position = joystickPosition;
			
			Vector3 buttonsPosition = Camera.mainCamera.ScreenToWorldPoint(new Vector3(Screen.width * 0.98f, Screen.height * 0.04f, cam.nearClipPlane + .01f));
			buttonsPosition.x -= (Buttons.collider.bounds.size.x / 2f);
			buttonsPosition.y += (Buttons.collider.bounds.size.y / 2f);
			Buttons.transform.position = buttonsPosition;
			
			Sight.transform.position = Camera.mainCamera.ScreenToWorldPoint(new Vector3(Screen.width * 0.5f, Screen.height * 0.5f, cam.nearClipPlane + .01f));
			
			Vector3 weaponPosition = Camera.mainCamera.ScreenToWorldPoint(new Vector3(Screen.width, 0, cam.nearClipPlane + .05f));
			weaponPosition.x -= (m_WeaponRenderer.collider.bounds.size.x / 2f);
			weaponPosition.y += (m_WeaponRenderer.collider.bounds.size.y / 2f);
			m_WeaponRenderer.transform.position = weaponPosition;
			
			Vector3 aimModePosition = Camera.mainCamera.ScreenToWorldPoint(new Vector3(Screen.width*0.05f, Screen.height*0.95f, cam.nearClipPlane + .01f));
			aimModePosition.x += (AimModeBar.collider.bounds.size.x / 2f);
			aimModePosition.y -= (AimModeBar.collider.bounds.size.y / 2f);
			AimModeBar.transform.position = aimModePosition;
			
			//Activo la asociación de nuevo
			this.Joystick.transform.parent = this.transform;
			this.Buttons.transform.parent = this.transform;
			this.Sight.transform.parent = this.transform;
			// The weapon goes under the camera, and the HUD root too, so everything follows camera
			// rotation.
			m_WeaponRenderer.parent = cam.transform;
			this.AimModeBar.transform.parent = this.transform;
			this.transform.parent = cam.transform;
			
			SetArrowsJoystick();
			
			PrimaryWeapon_Button.m_draggable = true;
			// Removing before adding stops repeated SetButtons calls from subscribing twice. The
			// secondary also listens to EndDragHandler, so releasing a drag throws.
			PrimaryWeapon_Button.EnterHandler -= LaunchPrimaryWeaponHandler;
			PrimaryWeapon_Button.EnterHandler += LaunchPrimaryWeaponHandler;
			
			SecondaryWeapon_Button.m_draggable = true;
			SecondaryWeapon_Button.EnterHandler -= LaunchSecundaryWeaponHandler;
			SecondaryWeapon_Button.EndDragHandler -= LaunchSecundaryWeaponHandler;
			SecondaryWeapon_Button.EnterHandler += LaunchSecundaryWeaponHandler;
			SecondaryWeapon_Button.EndDragHandler += LaunchSecundaryWeaponHandler;
		}
	}
	/// <summary>
	/// Sets the Arrows (joystick).
	/// </summary>
	private void SetArrowsJoystick()
	{
		// The knob is limited to ±0.43 around the box collider centre. Touching places it with
		// SetAimingButton; the first drag starts LaunchAiming, which recentres it when the drag
		// ends.
		Vector2 min = new Vector2(-OFFSET_LOCAL_X_JOYSTICK, -OFFSET_LOCAL_Y_JOYSTICK);
		Vector2 max = new Vector2(OFFSET_LOCAL_X_JOYSTICK, OFFSET_LOCAL_Y_JOYSTICK);
		
		Arrows_Joystick.m_dragObjectVelocity = 1f;
		
		Arrows_Joystick.m_dragObjectMinVector.x = min.x + Arrows_Joystick.GetComponent<BoxCollider>().center.x;
		Arrows_Joystick.m_dragObjectMinVector.y = min.y + Arrows_Joystick.GetComponent<BoxCollider>().center.y;
		Arrows_Joystick.m_dragObjectMaxVector.x = max.x + Arrows_Joystick.GetComponent<BoxCollider>().center.x;
		Arrows_Joystick.m_dragObjectMaxVector.y = max.y + Arrows_Joystick.GetComponent<BoxCollider>().center.y;
		
		Arrows_Joystick.m_draggable = true;
		Arrows_Joystick.FirstDragHandler += LaunchAimingHandler;
		Arrows_Joystick.EnterHandler += SetAimingButton;
	}
	
	/// <summary>
	/// Lanzamiento de el bullet
	/// </summary>
	public void LaunchBulletTime()
	{
		// Starting by name lets the routine be referred to by its string. Allowed only when the
		// player can look, can aim, is armed and not already aiming, and has bullet time or a
		// sniper (snipers zoom even with an empty pool). Otherwise a second press while aiming
		// clears aiming, which ends SlowAimMode's holds.
		if(m_player.CanLook && m_player.CanAimMode && !m_player.aiming && !m_player.m_isDisarmed)
		{
			if (m_player.BulletTime > 0 || m_player.CurrentWeapon.Class == Weapon.WeaponClass.Sniper)
			{
				this.StartCoroutine("SlowAimMode");
			}
		}
		else if(m_player.aiming)
		{
			m_player.aiming = false;
		}
	}
	
	/// <summary>
	/// Lanzamiento del healpack.
	/// </summary>
	public virtual void LaunchHealPack(Player player = null)
	{
		// Defaults to the local player, but the HUD state updated below always belongs to this
		// HUD.
		player = (player == null)?m_player:player;
		
		// Works once: storing the support ID makes later calls, and SetVisible, treat it as used.
		if (this.m_useSupport == 0 && player.CurrentSupport && player.CurrentSupport.Level > 0)
		{
			m_useSupport = player.CurrentSupport.ID;
			player.CurrentSupport.UseSupport(player);
			player.isHeal = true;
			SetVisibleSupport(player.CurrentSupport.CurrentType);
			
			if(player.CurrentSupport.CurrentType == Support.Type.Health)
			{
				// Read after UseSupport, so it uses health after the support was applied: 20/100 =
				// 0.2 sets OnRazor to true.
				player.OnRazor = ((float)player.CurrentHealth / player.Health > 0.25f) ? false : true;
			}
			
			// In the tutorial the button stays enabled.
			if(DuelManager.s_eventMode != HCMap.EventMode.Tutorial)
				StartCoroutine(SetActiveSupport(false));
		}
		
		FlickeringBright.SetFlickering(null, 0, 1, true);
	}
	
	private void LaunchPrimaryWeaponHandler(ButtonMesh button)
	{
		if(m_active){
			// An empty magazine shows the reload prompt and voice line instead of firing.
			if (m_player.CurrentWeapon.GetCurrentAmmo() <= 0)
			{
				m_manager.m_battlecontroller.SetVisibleReload();
				AudioManager.SetAudioPlay(Camera.mainCamera.gameObject,(AudioClip)Resources.Load("Audio/Dialogues/Events/Reload"));
			}
			else
			{
				StartCoroutine(LaunchPrimaryWeapon());
			}
		}
	}
	
	/// <summary>
	/// Shoot mode.
	/// </summary>
	private IEnumerator LaunchPrimaryWeapon()
	{
		while (PrimaryWeapon_Button.GetButtonState() == ButtonMesh.ButtonState.STATIONARY)
		{
			if (m_player.CanShoot && !m_player.reloading)
			{
				Shoot();
			}
			yield return new WaitForSeconds(Time.deltaTime);
		}
		m_player.shooting = false;
		Ammunition_Label.text = m_player.CurrentWeapon.GetCurrentAmmo().ToString();
	}
	
	private void LaunchSecundaryWeaponHandler(ButtonMesh button)
	{
		if(m_active && m_player.CanThrow && !m_player.CurrentSecondary.launched)
		{
			// A parabolic secondary needs two presses: the first draws its path, and the next
			// press (or LaunchSecondaryWeapon from SetButtonAction) throws it. Other types throw
			// at once.
			if(m_player.CurrentSecondary.CurrentType == Secondary.ThrowingType.Parabolic && !m_player.CurrentSecondary.parabolicPath.showPath)
			{
				m_player.CurrentSecondary.StartCoroutine(m_player.CurrentSecondary.DrawSecondary());
			}
			else
			{
				ThrowSecondary();
			}
		}
	}
	
	/// <summary>
	/// Trow Secondary.
	/// </summary>
	private void LaunchSecondaryWeapon()
	{
		if(m_player.CurrentSecondary.CurrentType == Secondary.ThrowingType.Parabolic && m_player.CurrentSecondary.parabolicPath.showPath)
			ThrowSecondary();
	}
	
	private void LaunchAimingHandler(ButtonMesh button){
		StartCoroutine(LaunchAiming());
	}
	
	/// <summary>
	/// Waits until the drag ends, then recentres the knob so FixedUpdate stops adding turn speed.
	/// </summary>
	private IEnumerator LaunchAiming()
	{
		while(this.Arrows_Joystick.getDrag())
		{
		    yield return null;
		}
		
		Arrows_Joystick.m_dragObject.transform.localPosition = new Vector3(0,0,0);
	}
	
	private void SetAimingButton(ButtonMesh button)
	{
		// Set rotation using Joystick (needed the information of touch position with the button is colliding.
		float localPosition_min = Arrows_Joystick.transform.position.x - Arrows_Joystick.collider.bounds.size.x/2f;
		float localPosition_max = Arrows_Joystick.transform.position.x + Arrows_Joystick.collider.bounds.size.x/2f;
		// The hit point, shifted by the scaled collider centre, is placed inside the joystick's
		// world-space span, and Lerp maps that to ±0.43. Lerp clamps its factor, so the knob never
		// leaves its range.
		float offset_hitPoint = HCOptions.getPercentCurrent(localPosition_min, localPosition_max, Arrows_Joystick.m_hitPoint.x + Arrows_Joystick.GetComponent<BoxCollider>().center.x * Arrows_Joystick.transform.localScale.x);
		
		float localPosition_Yin = Arrows_Joystick.transform.position.y - Arrows_Joystick.collider.bounds.size.y/2f;
		float localPosition_Yax = Arrows_Joystick.transform.position.y + Arrows_Joystick.collider.bounds.size.y/2f;
		float offset_hitPointY = HCOptions.getPercentCurrent(localPosition_Yin, localPosition_Yax, Arrows_Joystick.m_hitPoint.y + Arrows_Joystick.GetComponent<BoxCollider>().center.y * Arrows_Joystick.transform.localScale.y);
		
		float newPosX = Mathf.Lerp(-HCPlayer.OFFSET_LOCAL_X_JOYSTICK, HCPlayer.OFFSET_LOCAL_X_JOYSTICK, offset_hitPoint);
		float newPosY = Mathf.Lerp(-HCPlayer.OFFSET_LOCAL_Y_JOYSTICK, HCPlayer.OFFSET_LOCAL_Y_JOYSTICK, offset_hitPointY);
		
		// X is mirrored around the collider centre and Y is not; FixedUpdate's signs depend on
		// this.
		Arrows_Joystick.m_dragObject.transform.localPosition = new Vector3(Arrows_Joystick.GetComponent<BoxCollider>().center.x - newPosX, Arrows_Joystick.GetComponent<BoxCollider>().center.y + newPosY, 0);
	}
	
	/// <summary>
	/// Shoot with the primary weapon
	/// </summary>
	public virtual void Shoot(Player player = null)
	{
		// Defaults to the local player, so other players can fire through the same code.
		player = (player == null)?m_player:player;
		
		if (player.CurrentWeapon.GetCurrentAmmo() > 0 && !player.CurrentWeapon.Shooting && player.CurrentWeapon.Ready)
		{
			if(!player.CurrentWeapon.sprite.IsPlaying())
				player.CurrentWeapon.sprite.Play("Shoot");
			
			player.BodySkin.Play("Shoot");
			
			Vector3 position = Camera.mainCamera.ScreenPointToRay(new Vector2(Screen.width / 3.5f, Screen.height / 0.5f)).origin;
			Vector3 destination = Camera.mainCamera.transform.forward + new Vector3(0f,0f,1000f);
			Ray ray = new Ray(position,destination - position);
			
			if (player.aiming)
				player.CurrentWeapon.SetDamagePlus(Random.Range(0.1f, 0.2f));
			
			// Fired along the ray through the screen centre, aimed at the current Target.
			player.CurrentWeapon.StartCoroutine(player.CurrentWeapon.Shoot(player, this.Target, Camera.mainCamera.ScreenPointToRay(new Vector2(Screen.width/2f, Screen.height/2f))));
		}
		
		// Set even when no shot went off. LaunchPrimaryWeapon clears it on release, and both
		// reload checks in LateUpdate wait for that.
		player.shooting = true;
		ControllerUpdate();
	}
	
	/// <summary>
	/// Throw the secondary weapon
	/// </summary>
	public virtual void ThrowSecondary(Player player = null)
	{
		player = (player == null)?m_player:player;
		
		// The launched flag stops a secondary from being thrown twice.
		if (!player.CurrentSecondary.launched)
		{
			player.CurrentSecondary.launched = true;
			
			//if current player is m_player then activate m_useSecondary
			if(player == m_player && DuelManager.s_eventMode != HCMap.EventMode.Tutorial)
				this.m_useSecondary = player.CurrentSecondary.ID;

            player.CurrentSecondary.Throw();

			if(player == m_player && DuelManager.s_eventMode != HCMap.EventMode.Tutorial)
				StartCoroutine(SetActiveSecondary(false));
		}
	}
	
	private void SetAim()
	{
		// Returns the weapon sprite to Idle once any other animation has finished.
		if(!m_player.CurrentWeapon.sprite.IsPlaying() && m_player.CurrentWeapon.sprite.Animation.animName != "Idle")
			m_player.CurrentWeapon.sprite.Play("Idle");
		
		// Set the options of sensitivity
        this.joySensitivity = Settings.Sensitivity;
		this.accSensitivity = Settings.Accelerometer;
		
		// Set recoil
		float recoilPowerfull = Mathf.Lerp(2f, FRICTION_FACTOR, (float)m_player.Precision / 100f);
		float recoilTime = Mathf.Lerp(FRICTION_FACTOR, 1f, (float)m_player.Precision / 100f);
		if (this.t > recoilTime)
		{
			this.currentBreathing = new Vector2(Random.Range(recoilPowerfull, -recoilPowerfull), Random.Range(recoilPowerfull, -recoilPowerfull));
			this.t = 0;
		}
		else
		{
			this.t += Time.deltaTime;
		}
	}
	
	protected float GetMaxZoom()
	{
		switch (m_player.CurrentWeapon.Class)
		{
		case Weapon.WeaponClass.Gun: return 45f;
		case Weapon.WeaponClass.Rifle: return 40f;
		case Weapon.WeaponClass.Shotgun: return 45f;
		case Weapon.WeaponClass.Sniper: return 30f;
		case Weapon.WeaponClass.Sub: return 50f;
		}
		
		return 0;
	}
	
	public void SetRecoil()
	{
		// The lerp factor is m_recoil_t * 2, reaching 1 at 0.5 s. The clock runs whether or not
		// recoil is set, so new recoil fades within what is left of the current 0.5 s window.
		this.currentRecoil = Vector2.Lerp(currentRecoil, Vector2.zero,  this.m_recoil_t * 2);
		this.m_recoil_t += Time.deltaTime;
		
		if (this.m_recoil_t > 0.5f)
		{
			this.m_recoil_t = 0f;
			this.currentRecoil = Vector2.zero;
		}
	}
	
	public void SetVisibleDamage(bool restore = false)
	{
		// Damage fraction is 1 minus current/max health: 30/100 gives 0.7. Taking damage fades the
		// overlay in toward twice that (capped at 1); restore fades it out.
		float damagePercent = 1f - ((float)m_player.CurrentHealth/(float)m_player.Health);
		
		if (restore)
		{
			StartCoroutine(Fade(this.m_DamageScreen.transform, m_FadingType.OUT, true, 0, FRICTION_FACTOR, 10f, 0f, damagePercent, "_TintColor"));
		}
		else
		{
			StartCoroutine(Fade(this.m_DamageScreen.transform, m_FadingType.IN, true, 1, 1f, 1f , damagePercent, Mathf.Clamp01(damagePercent * 2f), "_TintColor"));
		}
		
		// Above 0.7 damage (health below 30%) the heartbeat coroutine is restarted by name and the
		// device vibrates.
		if (damagePercent > 0.7f)
		{
			StopCoroutine("SetLerpDamage");
			StartCoroutine("SetLerpDamage",heartBeatAudioSource);
			
			Handheld.Vibrate();
		}
	}
	
	public void SetVisibleSupport(Support.Type type)
	{
		//Cambio el tipo de la pantalla en función de los efectos del power up.
		switch (type)
		{
		case Support.Type.Accuracy: m_HealScreen.gameObject.renderer.material.SetColor("_TintColor", Color.blue); break;
		case Support.Type.Health: m_HealScreen.gameObject.renderer.material.SetColor("_TintColor", Color.green); break;
		case Support.Type.Speed: m_HealScreen.gameObject.renderer.material.SetColor("_TintColor", Color.yellow); break;
		}
		AudioManager.SetAudioPlay(Camera.mainCamera.gameObject,(AudioClip)Resources.Load("Audio/SFX/Battle FX/PowerUps/Health"));
		
		StartCoroutine(Fade(this.m_HealScreen.transform, m_FadingType.IN, true, 1, 1f, 1f , 0f, 1f, "_TintColor"));
		
		// Also fades the damage overlay back out. This can restart the heartbeat if health is
		// still low.
		SetVisibleDamage(true);
	}
	
	/// <summary>
	/// Sets the visible flash : This fuction is the incapacitated mode
	/// </summary>
	public virtual IEnumerator SetVisibleFlash(float incapacitationTime)
	{
		
		// Incapacitation: flash in, lower the weapon over about half a second, wait while stunned,
		// then fade out over half of incapacitationTime and raise the weapon.
		StartCoroutine(Fade(this.m_flashScreen.transform, m_FadingType.IN, true, 0, 0.5f, 0.8f , 0f, 1f, "_TintColor"));
		
		Vector3 hidePosition = m_player.CurrentWeapon.transform.localPosition - new Vector3(0, 1.5f);
		Vector3 normalPosition = m_player.CurrentWeapon.transform.localPosition;
		
		float time = 0f;
		float timeToHide = 1f;
		while (time < timeToHide)
		{
			m_player.CurrentWeapon.transform.localPosition = Vector3.Lerp(m_player.CurrentWeapon.transform.localPosition, hidePosition, time/timeToHide);
			time += Time.deltaTime/Time.timeScale;
			yield return new WaitForSeconds(Time.deltaTime);
			if(time >= timeToHide*0.5f)
			{
				time = timeToHide;
			}
		}
		
		while(m_player.m_isStunned){
			yield return null;
		}
		
		StartCoroutine(Fade(this.m_flashScreen.transform, m_FadingType.OUT, true, 0, incapacitationTime/2f, 0.8f , 0f, 1f, "_TintColor"));
		
		time = 0f;
		while (time < timeToHide)
		{
			m_player.CurrentWeapon.transform.localPosition = Vector3.Lerp(m_player.CurrentWeapon.transform.localPosition, normalPosition, time/timeToHide);
			time += Time.deltaTime/Time.timeScale;
			yield return new WaitForSeconds(Time.deltaTime);
			if(time >= timeToHide*0.5f)
			{
				time = timeToHide;
			}
		}
	}
	
	public IEnumerator SetLerpDamage(AudioSource audioSource = null)
	{
		// Plays the heartbeat only when the given source is missing or silent. The last argument
		// grows with damage, from 0.4 at full health to 1.4 at zero health. The coroutine then
		// waits while the clip plays, so SetVisibleDamage can stop and restart it by name.
		float damagePercent = 1f - ((float)m_player.CurrentHealth/(float)m_player.Health);
		damagePercent = Mathf.Clamp01(damagePercent);
		
		if ((audioSource != null && !audioSource.isPlaying) || audioSource == null)
		{
			audioSource = AudioManager.SetAudioPlay(Camera.mainCamera.gameObject,(AudioClip)Resources.Load("Audio/SFX/Battle FX/Alarms/HearthBeat"), 1f, false, 0.4f + damagePercent);
			
			while (audioSource !=null && audioSource.isPlaying)
			{
				yield return null;
			}
		}
	}
	
	public static HCPlayer GetHCPlayer()
	{
		// Returns the first HCPlayer in the scene; indexing an empty result throws
		// IndexOutOfRangeException.
		return (HCPlayer)FindSceneObjectsOfType(typeof(HCPlayer))[0];
	}
}
