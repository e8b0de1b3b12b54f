using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Clase madre para todos los eventos que puede llevar a cabo el protagonista contra algun enemigo.
/// </summary>
public class DuelManager : UniversalManager {
	#region Constantes
	private const int ENEMY_THRESHOLD = 10;
	private const int COVERS_THRESHOLD = 10;
	
	///Tiempo antes de que se libere la instancia del objeto -> Tras muerte del enemigo.
	protected const float DEATH_TIME = 2f;
	private const float OFF_SET_PNJ_POSITION = 75.0f;
	#endregion Constantes


	#region Variables static

	public static event CountDownHandler CountDownfinished;
	public delegate void CountDownHandler(bool _value);
	
	public static Faction EnemyFaction; // Valor que guarda el nombre de facción que ha dibujado.
	/// Control de tiempo de intervalos en los eventos que lo requieran.
	public static float s_countDownTimer;
	/// Identificador para salvar los datos de la partida serializados. Carga, es 0, -1 || Sobreescribir [1, 2, 3]
	public static int s_gameID;

	/// Variable para guardar y cargar el dinero ganado en el combate.
	public static int s_earnedMoney;
	/// Variable para saber en que territorio estamos combatiendo.
	public static string s_territoryOnDisputeName;
	/// Nombre del territorio antiguo antes de disputarlo.
	public static string s_oldTerritoryName;
	/// Variable para guardar si la partida ha sido ganada o perdida.
	public static bool s_battleWin;
	/// Variable que marcará si se esta combatiendo en el modo Survival.
	public static bool SurvivalModeActive;
	/// Variable que determina si se debe ir a la pantalla de Resume de batalla o no.
	public static bool s_showResume;
	#endregion Variables static
	
	#region Events
	public static HCMap.EventMode s_eventMode;
	#endregion Events

	public enum DayTime : int {
		noon = 0, // Amanecer.
		day, // Dia.
		night, // Noche.
	}
	public Player player;
	public HCBattle m_battlecontroller; //Global battle HUD Status Controller
	public HUDController m_controller; //Individual battle HUD Status Controller

	protected DayTime daytime = DayTime.day;

	protected Territory.Type m_territoryOnDisputeType;
	
	protected bool m_allLoaded = false;
	protected bool m_gameOver = false;
	
	protected int m_enemiesCount = 0;
	protected List<NonPlayer> EnemiesList= new List<NonPlayer>();

	protected bool m_playerLoaded = false;
	protected bool m_setupLoaded = false;
	protected bool m_enemyLoaded = false;
	protected bool m_sceneLoaded = false;
	protected bool m_eventLoaded = false;
	
	private List<NonPlayer> m_maniquiPool = new List<NonPlayer>();
	private Vector4 ENEMY_RANGE = new Vector4(-14f, 14f, 40f, 80f);
	private Vector4 LONG_ENEMY_RANGE = new Vector4(-14f, 14f, 80f, 100f);
	private Vector4 COVERS_RANGE = new Vector4(-14f, 14f, 8f, 12f);

	protected bool m_onActiveEventActiveEnemies = true;
	protected bool m_onActiveEventActivePlayer = true;
	protected bool m_onActiveEventShowStartMsg = true;

	private bool m_randomDayTime = true;
	protected bool m_isScenarioLoad = false;
	protected bool m_isDayTimeGenerate = false;
	
	protected static DuelManager s_DuelManager = null;
	internal Loading loading;
	
	/////////////////////////
	/// GETTERS\SETTERS
	/////////////////////////
	public static DuelManager GetDuelManager()
	{
		// Caches the first DuelManager found in the scene. OnDestroy clears the cache, so the next
		// battle scene looks it up again.
		if (s_DuelManager == null){
			if (FindSceneObjectsOfType(typeof(DuelManager)) == null || FindSceneObjectsOfType(typeof(DuelManager)).Length == 0){
				return null;
			}
			
			s_DuelManager = FindSceneObjectsOfType(typeof(DuelManager))[0] as DuelManager;
		}
		
		return s_DuelManager;
	}
	
	/// <summary>
	/// This must be called while a DuelManager exists, or GetDuelManager returns null.
	/// </summary>
	public static Territory.Type GetCurrentTerritoryType(){
		return	GetDuelManager().m_territoryOnDisputeType;
	}
	
	public bool GetAllLoaded(){
		return	m_allLoaded;
	}
	
	public List<NonPlayer> GetEnemyList(){
		return EnemiesList;
	}
	
	public int GetEnemyCounter(){
		return	m_enemiesCount;
	}
	/////////////////////////
	/// \GETTERS\SETTERS
	/////////////////////////
	
	/// <summary>
	/// Metodo para inicializar el modo de juego. lanzará los métodos necesarios en función de los parámetros que se reciban al llamarse.
	/// </summary>
	/// <param name="e">Modo del evento que se iniciará.</param>
	/// <param name="enemyfaction_name">Nombre de la facción enemiga.</param>
	/// <param name="territoryOnDispute">Territorio que se esta disputando.</param>
	/// <param name="oldTerritory">Territorio que se poseia.</param>
	/// <param name="territorytype">Tipo de territorio para cargar el escenario.</param>
	/// <param name="gameID">Identificador de la partida.</param>
	public void SetUp(HCMap.EventMode e, string enemyfaction_name, string territoryOnDispute, string oldTerritory, Territory.Type territorytype, int gameID){
		s_countDownTimer = 0f;
		s_earnedMoney = 0;
		s_battleWin = false;
		s_showResume = false;
		SurvivalModeActive = false;
		s_eventMode = e;
		s_gameID = gameID;
		s_oldTerritoryName = oldTerritory;
		// Tutorial and FirstBattle always load the Industrial scenario, whatever territory type is
		// passed in.
		m_territoryOnDisputeType = e == HCMap.EventMode.Tutorial || e == HCMap.EventMode.FirstBattle ? Territory.Type.Industrial : territorytype;
		// El territorio sobre el que hay que realizar acciones.
		if (territoryOnDispute != string.Empty){
			s_territoryOnDisputeName = territoryOnDispute;
		}
		// Se crea el objeto que alojará el componente Faction que necesitaremos.
		if (enemyfaction_name != string.Empty){
			EnemyFaction = new GameObject("DummyFaction").AddComponent<Faction>();
			EnemyFaction.Name = enemyfaction_name;
		}
		StartCoroutine(FirstLoad());
	}
	
	/// <summary>
	/// Método Start de Monobehaviour.
	/// Inicializa valores de partida.
	/// </summary>
	public override void Start(){
		base.Start();
		loading = Loading.GetLoading();
		loading.SetUp(Camera.mainCamera.transform.position, true);
		// Every NonPlayer already placed in the scene becomes a reusable enemy. Pooled enemies are
		// activated here, and their renderers are hidden later, when they return to the pool.
		foreach (NonPlayer p in FindSceneObjectsOfType(typeof(NonPlayer))){
			p.gameObject.SetActiveRecursively(true);
			m_maniquiPool.Add(p);
		}
		BMManager.ReturnButton += BMManager_ReturnButton;
		RenderSettings.fog = false;
		SetAutorotateOrientation(false);
	}
	
	/// <summary>
	/// Método evento OnDestroy de Monobehaviour.
	/// Utilizado para liberar la instancia del DuelManager de la partida actual.
	/// </summary>
	public void OnDestroy(){
		s_DuelManager = null;
		// Unsubscribes the static event, so a destroyed manager is not called on the next button
		// press.
		BMManager.ReturnButton -= new BMManager.ButtonHandler(BMManager_ReturnButton);
	}
	
	public void SetAutorotateOrientation(bool value){
		Screen.autorotateToLandscapeRight = value;
		Screen.autorotateToLandscapeLeft = value;
	}
	
	/// <summary>
	/// Metodo al que se llama en caso de que se acabe el evento del combate.
	/// Si al finalizar el combate el boss ha muerto = Se ha ganado el territorio.
	/// Si al finalizar el combate el boss no ha muerto = Se ha perdido el territorio.
	/// Se desactiva el player y los enemigos.
	/// </summary>
	/// <param name="win">Si se ha ganado o no el combate.</param>
	/// <param name="moneyWin">Dinero que has ganado.</param>
	public void GameOver(bool win, int moneyWin = 0){
		// Runs only once per battle. Later calls from deaths or timeouts do nothing.
		if (!m_gameOver){
			SetAutorotateOrientation(true);
			m_gameOver = true;
			// Restores normal time in case a mode slowed or paused it, because the resume screen
			// runs on the same clock.
			Time.timeScale = 1f;
			s_countDownTimer = 0;
			player.SetActive(false);
			SetEnemiesActive(false);
			s_battleWin = win;
			if (m_controller){
				m_controller.SetActive(false, true);
			}
			if (player.m_playercontroller){
				player.m_playercontroller.m_active = false;
			}
			BMManager.AllowMultitouch(false, true);
			m_battlecontroller.StartCoroutine(m_battlecontroller.SetResume(win, moneyWin));
		}
	}
	
	/// <summary>
	/// Metodo para informar de los que se ha equipado y dejar el escenario limpio de recursos que sean utilizado.
	/// Limpia de memoria los recursos del evento actual.
	/// </summary>
	public virtual IEnumerator ReturnToWorld(bool normal, int moneyWin = 0, int expWin = 0){
		int usedSecondary = 0;
		int usedSupport = 0;
		if (player.m_playercontroller){
			// These counters are read before the scene change, because the player object is lost
			// when WorldMap loads.
			usedSecondary = player.m_playercontroller.m_useSecondary;
			usedSupport = player.m_playercontroller.m_useSupport;
		}
		Settings.SaveSettings();
		AudioManager.StopAudioPlay();
		// Keeps this object alive through the level load, so the coroutine can continue and pass
		// the outcome to HCManager. It is destroyed once the handoff is done.
		DontDestroyOnLoad(gameObject);
		AsyncOperation async = Application.LoadLevelAsync("WorldMap");
		yield return async;
		EtceteraAndroid.hideProgressDialog();
		
		HCManager manager = FindSceneObjectsOfType(typeof(HCManager))[0] as HCManager;
		if (normal)
			manager.StartCoroutine(manager.LoadFactions(0, true, false, string.Empty, 0, 0, usedSecondary, usedSupport));
		else
			manager.StartCoroutine(manager.LoadFactions(0, false, s_battleWin, s_territoryOnDisputeName, moneyWin, expWin, usedSecondary, usedSupport));
		DestroyObject(gameObject);
	}
	
	public void GenerateScenario(Territory.Type type){
		m_isScenarioLoad = false;
		if (s_eventMode != HCMap.EventMode.Game){
			string pathScenario = "ProjectAssets/Prefabs/BattleScene/Scenario/";
			string pathCovers = "ProjectAssets/Prefabs/BattleScene/Props/Covers/EnviromentSpecifics/";
			// Low graphics loads the "_CubeMap" variant of the same scenario prefab.
			Instantiate(Resources.Load(pathScenario + type + (Settings.s_hiGraphics ? string.Empty : "_CubeMap")));
			AudioManager.SetAudioPlay(gameObject, Resources.Load("Audio/SFX/Environments/" + type.ToString()) as AudioClip, 1f, true);
			// Covers are skipped in the bottle minigame, the tutorial and online play.
			if (s_eventMode != HCMap.EventMode.ShotBottles && s_eventMode != HCMap.EventMode.Tutorial && s_eventMode != HCMap.EventMode.Online){
				LoadCovers(pathCovers + type, -1);
			}
		}
		m_isScenarioLoad = true;
	}
	
	/// <summary>
	/// Courutina que genera la hora del dia más el panorámico del cielo para ambientar el combate.
	/// </summary>
	/// <param name="dt">Hora exacta del dia.</param>
	public virtual IEnumerator GenerateDayTime(DayTime dt, bool randomTime = false, bool onlyWeapon = false){
		m_isDayTimeGenerate = false;
		if (s_eventMode != HCMap.EventMode.Game){
			Color dayColor = Color.blue;
			if (randomTime){
				// Picks uniformly among the DayTime names. The int Random.Range excludes Length,
				// so the index stays in bounds.
				dt = (DayTime)System.Enum.Parse(typeof(DayTime), System.Enum.GetNames(typeof(DayTime))[Random.Range(0, System.Enum.GetNames(typeof(DayTime)).Length)]);
			}
			switch (dt){
				case DayTime.day:
					dayColor = new Color(0.75f, 0.75f, 0.75f);
					break;
				case DayTime.night:
					dayColor = new Color(0.36f, 0.54f, 0.91f);
					break;
				case DayTime.noon:
					dayColor = new Color(0.76f, 0.52f, 0.22f);
					break;
			}
			if (!onlyWeapon){
				// Stealth always uses the night dome and a fixed green tint, ignoring the colour
				// chosen above.
				if (s_eventMode == HCMap.EventMode.StealthMission){
					dt = DayTime.night;
					GameObject skyDome = Instantiate(Resources.Load("ProjectAssets/Prefabs/BattleScene/Dome", typeof(GameObject))) as GameObject;
					skyDome.renderer.material.mainTexture = Resources.Load("ProjectAssets/Textures/BattleScene/Sky/" + dt + "Dome", typeof(Texture2D)) as Texture2D;
					foreach (Transform item in FindSceneObjectsOfType(typeof(Transform))){
						// Objects tagged HUD keep their own colours.
						if (item.tag != "HUD"){
							HUDController.SetColor(item, new Color(0.57f, 1f, 0.36f, 1), false);
						}
					}
				} else {
					foreach (Transform item in FindSceneObjectsOfType(typeof(Transform))){
						if (item.tag != "HUD"){
							HUDController.SetColor(item, dayColor, false);
						}
					}
					GameObject skyDome = Instantiate(Resources.Load("ProjectAssets/Prefabs/BattleScene/Dome", typeof(GameObject))) as GameObject;
					skyDome.renderer.material.mainTexture = Resources.Load("ProjectAssets/Textures/BattleScene/Sky/" + dt + "Dome", typeof(Texture2D)) as Texture2D;
				}
			}
		}
		m_isDayTimeGenerate = true;
		yield return null;
	}
	
	/// <summary>
	/// Metodo que actualiza el estado de cada personaje para comprobar vida y estados de los enemigos y del jugador.
	/// LLama al ended del personaje por si puede ser que estemos en el modo Survival.
	/// </summary>
	public virtual void UpdateStatus(Character character){
		if (character.GetComponent<Player>()){
			// Player.
			if (character.IsDie){
				GameOver(false);
			}
		} else if (character.GetComponent<NonPlayer>()){
			// Enemy.
			if (character.IsDie){
				StartCoroutine(EnemyDefeated(character));
			}
		}
	}
	
	/// <summary>
	/// Corutina que le indica y da paso a que se comienze la partida.
	/// Pinta el indicador en pantalla de Prepara\Listo\Dibuja para comenzar el combate. Provisional de momento.
	/// Llama a que el jugador y los enemigos entren en juego y al evento GameActive del HUDController para paso de información necesario.
	/// </summary>
	protected virtual IEnumerator SetEventActive(){
		// Event modes with their own HUD use it; otherwise the global battle HUD is used.
		HUDController controller = m_controller ? m_controller : m_battlecontroller;
		m_eventLoaded = true;
		// Sets m_eventLoaded and reports it, which lets the loading bar reach its last phase.
		if (!m_allLoaded) {
			LoadingManage();
		}
		while (!m_allLoaded) {
			yield return null;
		}
		yield return StartCoroutine(loading.Loaded());
		if (m_onActiveEventShowStartMsg){
			TextBox.createBox = false;
			// Timing of the start sequence: 0.3 s, then "get ready" for 1.5 s, then "draw" for 1 s
			// before the player and enemies are activated.
			yield return new WaitForSeconds(0.3f);
			m_battlecontroller.SetVisibleGetReady();
			AudioManager.SetAudioPlay(Camera.mainCamera.gameObject, Resources.Load("Audio/Dialogues/Events/GetReady") as AudioClip, 1f);
			yield return new WaitForSeconds(1.5f);
			m_battlecontroller.SetVisibleDraw();
			AudioManager.SetAudioPlay(Camera.mainCamera.gameObject, Resources.Load("Audio/Dialogues/Events/Draw") as AudioClip, 1f);
			yield return new WaitForSeconds(1.0f);
			SetAutorotateOrientation(false);
			if (m_controller){
				m_controller.ControllerStart();
			}
			if (m_onActiveEventActivePlayer){
				player.SetActive(true);
			}
			if (m_onActiveEventActiveEnemies){
				SetEnemiesActive(true);
			}
		} else {
			if (m_controller){
				m_controller.ControllerStart ();
			}
		}
		BMManager.AllowMultitouch(true, true);
	}
	
	/// <summary>
	/// Metodo para pintar la cuenta atras.
	/// Sera accesible mediante el GetDuelManager.s_countDownTimer, donde será seteado aqui y se podrá consumir desde el HUD
	/// </summary>
	/// <param name="time">Tiempo que durará la cuenta atrás.</param>
	public static IEnumerator CountDown(float time){
		// The countdown does not start until loading has finished, so loading time is not counted
		// against the player.
		while (!GetDuelManager().GetAllLoaded()){
			yield return null;
		}
		float counter = Time.time;
		float timer = Time.time + time;
		bool alarmPlayed = false;
		while (counter < timer){
			// Timbre para dar aviso de que empieza.
			if (!alarmPlayed && s_countDownTimer < 10.0f && ((int)(s_countDownTimer)% 1000 == 0)){
				alarmPlayed = true;
				AudioManager.SetAudioPlay(Camera.mainCamera.gameObject, Resources.Load("Audio/SFX/Battle FX/Alarms/CountDown") as AudioClip, 1f);
			}
			counter = Time.time;
			s_countDownTimer = timer - counter;
			// The half-second window makes the text turn red once, near the 10-second mark, rather
			// than on every frame.
			if (s_countDownTimer < 10.0f && s_countDownTimer > 9.5f){
				GetDuelManager().m_battlecontroller.SetActionTextRed();
			}
			// Si el tiempo se termina.
			yield return null;
		}
		s_countDownTimer = 0;
		// Subscribers are notified only when the full time has run out.
		CountDownfinished(true);
	}
	
	public void LaunchWave(){
		StartCoroutine(LoadEnemies(s_eventMode, false));
	}
	
	public void StartWave(){
		StartCoroutine(SetEventActive());
	}
	
	public void StartBattleStealthMission(){
		SetEnemiesActive(true);
	}
	
	public void LoadCovers(string path, int numCovers = -1){
		Object[] coverList = Resources.LoadAll(path);
		List<Object> coverListChecked = new List<Object>();
		foreach (var item in coverList){
			// "_destroy" assets are the broken versions of covers and are not placed as standalone
			// covers.
			if (!item.name.Contains("_destroy")){
				coverListChecked.Add(item);
			}
		}
		// Covers alternate sides. x is a random distance from 11.9 to 14 on the left or right, and
		// z is between 8 and 12.
		bool dirRand = Random.value < 0.5f ? false : true;
		if (s_eventMode == HCMap.EventMode.FirstBattle){
			GameObject cov = Instantiate(coverListChecked[0]) as GameObject;
			cov.GetComponent<Obstacle>().ObstacleSetUp(path, 1, true);
			cov.transform.position += new Vector3(Random.Range(11.900001f, 14f) * (dirRand ? 1 : -1), -7, Random.Range(COVERS_RANGE.z, COVERS_RANGE.w));
		} else {
			// With numCovers at -1, a random number from 1 to the available count is placed, or 0
			// if the folder is empty. Covers are taken in load order.
			numCovers = numCovers != -1 ? numCovers : coverListChecked.Count != 0 ? Random.Range(1, coverListChecked.Count + 1) : 0;
			for (int i = 0; i < numCovers; ++i){
				dirRand = !dirRand;
				GameObject cov = Instantiate(coverListChecked[i]) as GameObject;
				cov.GetComponent<Obstacle>().ObstacleSetUp(path, 0, false);
				cov.transform.position += new Vector3(Random.Range(11.900001f, 14f) * (dirRand ? 1 : -1), -7, Random.Range(COVERS_RANGE.z, COVERS_RANGE.w));
			}
		}
	}

	/// <summary>
	/// Carga la Información del personaje protagonista alojada en DataBase en función del servidor al que se este accediendo.
	/// Se apunta a la base de datos local si no estamos conectados con Online a true.
	/// Si el cheat de poder elegir nombre está activado, se le añadirá el nombre elegido si el confirmar nombre por defecto está a false.
	/// </summary>
	public virtual IEnumerator LoadPlayer(){
		yield return StartCoroutine(DataBase.LoadPlayer(0, player));
		while (!DataBase.GetIsLoadPlayer()){
			yield return null;
		}
		player.IsThird = false;
		player.CurrentWeapon.GetUV(player.CurrentWeapon, player);
		player.CurrentWeapon.sprite.SetUp();
		// Weapon factor goes from 1.2 at level 0 to 1.0 at level 50. For example, level 25 gives
		// 1.1. Lerp clamps t, so levels above 50 stay at 1.0.
		player.CurrentWeapon.SetUpWeapon(Mathf.Lerp((float)1.20,(float)1.0,(float)player.Level/50));
		
		if (player.CheckItem(player.CurrentSecondary)){
			if (player.CurrentSecondary.CurrentType == Secondary.ThrowingType.Parabolic){
				// Si el torcido es parabolico, setear las variables necesarias.
				player.CurrentSecondary.parabolicPath = player.CurrentSecondary.gameObject.GetComponent<ParabolicMovement>();
				player.CurrentSecondary.parabolicPath.SetStart();
			}
		}
		if (player.m_playercontroller){
			yield return StartCoroutine(player.m_playercontroller.SetTextures());
		}
		// Si el cheat esta activado, ponerle al Protagonista estado de inmortal.
		if (Settings.s_cheatsActived && player.Name == "ImOmega" && Application.loadedLevelName == "Battle"){
			player.m_inmortal = true;
		}
		m_playerLoaded = true;
	}
	
	public virtual IEnumerator FirstLoad(){
		// loading is assigned in Start, which can run after SetUp has started this coroutine.
		while (loading == null){
			yield return null;
		}
		StartCoroutine(LoadPlayer());
		switch (s_eventMode){
			case HCMap.EventMode.BossDuel:
				break;
			case HCMap.EventMode.FactionBattle:
				break;
			case HCMap.EventMode.FinalBoss:
				LoadFinalBoss();
				break;
			case HCMap.EventMode.Game: // Se esta cargando Odd23
				StartCoroutine(LoadOdd23());
				break;
			case HCMap.EventMode.MutantDuel:
				break;
			case HCMap.EventMode.SaveHostages:
				StartCoroutine(LoadSaveHostages());
				break;
			case HCMap.EventMode.ShotBottles:
				StartCoroutine(LoadShotBottles());
				break;
			case HCMap.EventMode.StealthMission:
				StartCoroutine(LoadStealthMission());
				break;
			case HCMap.EventMode.Survival:
				StartCoroutine(LoadSurvival());
				break;
			case HCMap.EventMode.Tutorial:
				StartCoroutine(LoadTutorial());
				break;
			case HCMap.EventMode.FirstBattle:
				StartCoroutine(LoadFirstBattle());
				break;
			case HCMap.EventMode.Online:
				LoadOnline();
				break;
		}
		StartCoroutine(LoadSound());
		
		m_setupLoaded = true;
		// Reports the setup phase. The player phase is reported after LoadPlayer finishes.
		LoadingManage();
		
		StartCoroutine(LoadEnemies(s_eventMode));
		while(!m_playerLoaded){
			yield return null;
		}
		LoadingManage();
	}
	/// <summary>
	/// Corutina que se encarga de cargar el sonido de ambiente según el evento de combate.
	/// </summary>
	public IEnumerator LoadSound(){
		AudioManager.StopAudioPlay();
		AudioManager.StopTrackPlay();

		AudioClip[] list = new AudioClip[0];
		bool[] loops = new bool[0];
		if (s_eventMode == HCMap.EventMode.BossDuel || s_eventMode == HCMap.EventMode.FactionBattle || s_eventMode == HCMap.EventMode.FinalBoss || s_eventMode == HCMap.EventMode.StealthMission){
			// The intro plays once, then the faction loop and the tension track repeat. FinalBoss
			// uses its own theme instead of the faction name.
			list = new AudioClip[]{
				Resources.Load("Audio/Music/GameModes/BattleThemes/Intro/" + (s_eventMode == HCMap.EventMode.FinalBoss ? "FinalBattle" : EnemyFaction.Name) + "_Intro") as AudioClip , 
				Resources.Load("Audio/Music/GameModes/BattleThemes/Loop/" + (s_eventMode == HCMap.EventMode.FinalBoss ? "FinalBattle" : EnemyFaction.Name) + "_Loop") as AudioClip,
				Resources.Load("Audio/Music/GameModes/BattleThemes/Tension/Tension") as AudioClip};
			loops = new bool[]{ false, true, true}; 
		} else {
			string leivmotive =  "Audio/Music/GameModes/MiniGames/LeivMotive";
			string tension = "Audio/Music/GameModes/BattleThemes/Tension/Tension";
			loops = new bool[]{ true}; 
			switch (s_eventMode){
				case HCMap.EventMode.FirstBattle:
					list = new AudioClip[]{Resources.Load(tension) as AudioClip};
					break;
				case HCMap.EventMode.Game:
					list = new AudioClip[]{Resources.Load(leivmotive) as AudioClip};
					break;
				case HCMap.EventMode.MutantDuel:
					list = new AudioClip[]{Resources.Load(tension) as AudioClip};
					break;
				case HCMap.EventMode.SaveHostages:
					list = new AudioClip[]{Resources.Load(tension) as AudioClip};
					break;
				case HCMap.EventMode.ShotBottles:
					list = new AudioClip[]{Resources.Load(leivmotive) as AudioClip};
					break;
				case HCMap.EventMode.Survival:
					list = new AudioClip[]{Resources.Load(tension) as AudioClip};
					break;
				case HCMap.EventMode.Online:
					list = new AudioClip[]{Resources.Load(tension) as AudioClip};
					break;
				case HCMap.EventMode.Tutorial:
					list = new AudioClip[]{Resources.Load(leivmotive) as AudioClip};
					break;
			}
		}
		AudioManager.SetUpTrack(list, loops);
		yield return null;
	}
	
	/// <summary>
	/// Consumes only one pending flag per call, checked in the order player, setup, enemy, scene,
	/// event. Each consumed flag advances the loading bar by one phase. Callers set one flag and
	/// call this each time, so five calls are needed to reach phase 5.
	/// </summary>
	protected void LoadingManage(){
		if (m_playerLoaded){
			m_playerLoaded = false;
			loading.LoadingStatus(loading.actualLoadingPhase + 1);
		} else if (m_setupLoaded){
			m_setupLoaded = false;
			loading.LoadingStatus(loading.actualLoadingPhase + 1);
		} else if (m_enemyLoaded){
			m_enemyLoaded = false;
			loading.LoadingStatus(loading.actualLoadingPhase + 1);
		} else if (m_sceneLoaded){
			m_sceneLoaded = false;
			loading.LoadingStatus(loading.actualLoadingPhase + 1);
		} else if (m_eventLoaded){
			m_eventLoaded = false;
			loading.LoadingStatus(loading.actualLoadingPhase + 1);
		}
		// Phase 5 means all five loading steps have reported. SetEventActive and CountDown both
		// wait on m_allLoaded.
		if (loading.actualLoadingPhase == 5){
			m_allLoaded = true;
		}
	}
	
	protected virtual void LoadOnline (){
		m_onActiveEventActivePlayer = true;
	}
	
	private void LoadFinalBoss (){
		Handheld.PlayFullScreenMovie("Video/Preboss.mp4", Color.black, FullScreenMovieControlMode.Full, FullScreenMovieScalingMode.AspectFit);
		PluginManager.FlurryEvent("Video: Preboss");
	}
	
	private IEnumerator LoadSurvival(){
		GameObject survival = Instantiate(Resources.Load("ProjectAssets/Prefabs/GUI/Battle/Events/Survival")) as GameObject;
		m_controller = survival.GetComponent<HUDController>();
		yield return null;
	}
	
	private IEnumerator LoadOdd23(){
		if (player.m_playercontroller){
			GameObject pc = player.m_playercontroller.gameObject;
			// The minigame replaces the player controller, so the reference is cleared before the
			// object is destroyed.
			player.m_playercontroller = null;
			Destroy(pc);
		}
		GameObject odd23 = Instantiate(Resources.Load("ProjectAssets/Prefabs/GUI/Battle/Events/Odd23")) as GameObject;
		m_controller = odd23.GetComponent<HUDController>();
		m_onActiveEventActiveEnemies = false;
		m_onActiveEventActivePlayer = false;
		m_onActiveEventShowStartMsg = false;
		yield return null;
	}
	
	private IEnumerator LoadTutorial(){
		GameObject tutorial = Instantiate(Resources.Load("ProjectAssets/Prefabs/GUI/Battle/Events/BattleTutorial")) as GameObject;
		m_controller = tutorial.GetComponent<HUDController>();
		m_onActiveEventActiveEnemies = false;
		m_onActiveEventActivePlayer = false;
		m_onActiveEventShowStartMsg = false;
		yield return null;
	}

	private IEnumerator LoadFirstBattle(){
		GameObject firstBattle = Instantiate(Resources.Load("ProjectAssets/Prefabs/GUI/Battle/Events/FirstBattle")) as GameObject;
		m_controller = firstBattle.GetComponent<HUDController>();
		yield return null;
	}
	
	private IEnumerator LoadSaveHostages(){
		GameObject hostages = Instantiate(Resources.Load("ProjectAssets/Prefabs/Events/Hostages")) as GameObject;
		m_controller = hostages.GetComponent<HUDController>();
		hostages.GetComponentInChildren<Obstacle>().ObstacleSetUp(string.Empty, player.Level, false);
		yield return null;
	}
	
	private IEnumerator LoadShotBottles(){
		GameObject shotBottles = Instantiate(Resources.Load("ProjectAssets/Prefabs/Events/Bottles")) as GameObject;
		m_controller = shotBottles.GetComponent<HUDController>();
		m_onActiveEventActiveEnemies = false;
		m_onActiveEventShowStartMsg = false;
		yield return null;
	}
	
	private IEnumerator LoadStealthMission(){
		GameObject stealthMission = Instantiate(Resources.Load("ProjectAssets/Prefabs/GUI/Battle/Events/StealthMission")) as GameObject;
		m_controller = stealthMission.GetComponent<HUDController>();
		m_onActiveEventActiveEnemies = false;
		yield return null;
	}
		
	/// <summary>
	/// Enemy count grows with player level: max 2 below 7, 3 up to 14, 4 up to 24, then 5. Fewer
	/// factions remaining raise the minimum.
	/// </summary>
	private int GetRandomEnemies(){
		int min = 1;
		int max = 2;
		if (player.Level >= 7 && player.Level < 15){
			max = 3;	
		} else if (player.Level >= 15 && player.Level < 25){
			max = 4;	
		} else if (player.Level >= 25){
			max = 5;
		}
		
		switch (HCMap.s_factionsNamesList.Count){
			case 5:
				min = Mathf.Clamp(2, 1, max);
				break;
			case 4:
				min = Mathf.Clamp(3, 1, max);
				break;
			case 3:
				min = Mathf.Clamp(4, 1, max);
				break;
			case 2:
				min = Mathf.Clamp(5, 1, max);
				break;
		}
		
		// Random.Range with ints excludes the upper bound. For example, at level 10, max is 3 and
		// min is 1, so the result is 1 or 2. When the faction count makes min reach max, the clamp
		// leaves min equal to max, and Random.Range then returns that value.
		return Random.Range(min, max);
	}
	private int GetMinionsLeveled(){
		int ratioMax = 8;
		if (player.Level >= 5 && player.Level < 10){
			ratioMax = 15;
		} else if (player.Level >= 10 && player.Level < 15){
			ratioMax = 10;
		} else if (player.Level >= 15 && player.Level < 25){
			ratioMax = 15;
		} else if (player.Level >= 25){
			ratioMax = player.Level + 10;
		}
		
		// For example, at level 12, ratioMax is 10 and ratioMin is Clamp(7, 1, 10) = 7.
		// Random.Range(7, 10) then gives 7 to 9, and the final clamp keeps the result within 1 to
		// 50.
		int ratioMin = Mathf.Clamp(player.Level - 5, 1, ratioMax);
		return Mathf.Clamp(Random.Range(ratioMin, ratioMax), 1, 50);
	}
	
	protected virtual NonPlayer GetReadyEnemyFromPool(){
		foreach (NonPlayer p in m_maniquiPool){
			if(!EnemiesList.Contains(p)){
				SetRenderAndCollider(p, true);
				// Removing during the foreach is followed by an immediate return, so the
				// enumeration does not continue.
				m_maniquiPool.Remove(p);
				return p;
			}
		}
		return null;
	}
	
	public void SetRenderAndCollider(Character character, bool enable){
		HUDController.SetActiveRendererRecursively(character.transform, enable);
		character.gameObject.collider.enabled = enable;
		if (character.GetComponent<NonPlayer>() && character.GetComponent<NonPlayer>().m_secondaryCollider)
			character.GetComponent<NonPlayer>().m_secondaryCollider.enabled = enable;
	}
	
	protected virtual IEnumerator LoadEnemies(HCMap.EventMode e, bool eventActive = true){
		switch (e){
			case HCMap.EventMode.FinalBoss:
				GameObject rick = Instantiate(Resources.Load("ProjectAssets/Prefabs/GameWorld/Enemies/RickVonHunter")) as GameObject;
				SetUpEnemyAndItems(rick, e);
				// Se llama a esta linea para quitarle la mano a Rick que no las trae.
				loading.RecievePlayerData(rick, 2);
				break;
			case HCMap.EventMode.BossDuel:
				SetUpEnemyAndItems(GetReadyEnemyFromPool().gameObject, e);
				break;
			case HCMap.EventMode.FactionBattle:
				int random = GetRandomEnemies();
				for (int i= 0; i<random; ++i){
					SetUpEnemyAndItems(GetReadyEnemyFromPool().gameObject, e);
				}
				break;
			case HCMap.EventMode.Survival:
				int actualWave = 0;
				if (m_controller!=null){
					actualWave = ((HCSurvival)m_controller).GetWave();
				}
				// Waves 0 to 3 spawn wave+1 enemies. Wave 4 spawns one boss-strength enemy.
				int maxEnemies = actualWave+1;
				if (actualWave < 4){
					for (int i = 0; i < maxEnemies; ++i){
						SetUpEnemyAndItems(GetReadyEnemyFromPool().gameObject, e);
					}
				} else if (actualWave == 4){
					SetUpEnemyAndItems(GetReadyEnemyFromPool().gameObject, HCMap.EventMode.BossDuel);
				}
				// New wave enemies fade in over one second.
				for (int i = 0; i < EnemiesList.Count; ++i){
					m_battlecontroller.StartCoroutine(m_battlecontroller.Fade(EnemiesList[i].transform, HUDController.m_FadingType.IN, 0, 1, 1, 0f, 1f, "_TintColor"));
				}
				break;
			case HCMap.EventMode.SaveHostages:
				for (int i = 0; i < Random.Range(1, 2); ++i){
					SetUpEnemyAndItems(GetReadyEnemyFromPool().gameObject, e);
				}
				break;
			case HCMap.EventMode.MutantDuel:
				GameObject mutant = Instantiate(Resources.Load("ProjectAssets/Prefabs/GameWorld/Enemies/Mutant")) as GameObject;
				SetUpEnemyAndItems(mutant, e);
				break;
			case HCMap.EventMode.StealthMission:
				for (int i = 0; i < Random.Range(2, 4); ++i){
					SetUpEnemyAndItems(GetReadyEnemyFromPool().gameObject, e);
				}
				break;
			case HCMap.EventMode.Tutorial:
				// El eventMode del Script NonPlayer en el modo tutorial no cambia a pesar de cambiar el s_CurrentEventMode a Game para
				// imitar el funcionamiento de este, a modo tutorial. Se carga el ScareCrow en vez del modelo del pipirin.
				SetUpEnemyAndItems(Instantiate(Resources.Load("ProjectAssets/Prefabs/GameWorld/Enemies/ScareCrow")) as GameObject, e);
				break;
			case HCMap.EventMode.FirstBattle:
				SetUpEnemyAndItems(GetReadyEnemyFromPool().gameObject, e);
				break;
			default:
				break;
		}
		yield return StartCoroutine(SetTextures(e, eventActive));
	}
	
	protected void SetUpEnemyAndItems(GameObject pnj, HCMap.EventMode e){
		List<GameObject> others = new List<GameObject>();
		foreach (NonPlayer p in FindSceneObjectsOfType(typeof(NonPlayer))){
			others.Add(p.gameObject);
		}
		// The scarecrow, Rick and the mutant keep their prefab positions. All others get a random
		// spaced offset, pushed 75 units further back.
		if (!pnj.GetComponent<ScareCrow>() && !pnj.GetComponent<RickVonHunter>() && !pnj.GetComponent<Mutant>()){
			//-- Zona de distancia entre los enemigos.
			Vector3 offSetProximity = ProximityDealer(others.ToArray(), e == HCMap.EventMode.StealthMission ? LONG_ENEMY_RANGE : ENEMY_RANGE, ENEMY_THRESHOLD);
			offSetProximity.z += OFF_SET_PNJ_POSITION;
			pnj.transform.position += offSetProximity;
			// The offset is stored so EnemyDefeated can remove it when the enemy returns to the
			// pool.
			pnj.GetComponent<NonPlayer>().SetProximityDealer(offSetProximity);
		}
		NonPlayer buratti = pnj.GetComponent<NonPlayer>();
		if (FindSceneObjectsOfType(typeof(Faction)).Length > 0){
			buratti.CurrentFaction = (Faction)FindSceneObjectsOfType(typeof(Faction))[0];
		}
		if (buratti.Name == null){
			buratti.Name = Character.CharacterNameGenerator();
		}
		int ratio = GetMinionsLeveled();
		// Boss strength follows the level needed for the player's level, raised to that value plus
		// 5 when the player's level is above it. For example, with a needed level of 10, a level
		// 20 player gets 15 and a level 12 player gets 10.
		int ratioBoss = player.Level > HCMap.GetLevelNeeded(player.Level) + 5 ? HCMap.GetLevelNeeded(player.Level) + 5 : HCMap.GetLevelNeeded(player.Level);
		switch (e){
			case HCMap.EventMode.FinalBoss:
				if (buratti.CurrentFaction != null && buratti.CurrentFaction.Boss && buratti.Name != buratti.CurrentFaction.Boss.Name){
					buratti.Name = buratti.CurrentFaction.Boss.Name;
				}
				buratti.CharacterStatsGenerator(ratioBoss, true);
				// Final boss health is three times its generated value, and a boss duel gets two
				// times.
				buratti.Health = buratti.Health * 3;
				buratti.m_imABoss = true;
				break;
			case HCMap.EventMode.BossDuel:
				if (buratti.CurrentFaction != null && buratti.CurrentFaction.Boss && buratti.Name != buratti.CurrentFaction.Boss.Name){
					buratti.Name = buratti.CurrentFaction.Boss.Name;
				}
				buratti.CharacterStatsGenerator(ratioBoss, true);
				buratti.Health = buratti.Health * 2;
				buratti.m_imABoss = true;
				break;
			case HCMap.EventMode.MutantDuel:
				buratti.CharacterStatsGenerator(ratio, true);
				buratti.Health = buratti.Health * 2;
				break;
			case HCMap.EventMode.FactionBattle:
				buratti.CharacterStatsGenerator(ratio, true);
				buratti.Health = Mathf.CeilToInt(buratti.Health * 1.2f);
				break;
			case HCMap.EventMode.SaveHostages:
				buratti.CharacterStatsGenerator(ratio, true);
				break;
			case HCMap.EventMode.Survival:
				buratti.CharacterStatsGenerator(ratio, true);
				break;
			case HCMap.EventMode.StealthMission:
				buratti.CharacterStatsGenerator(ratio, true);
				break;
			case HCMap.EventMode.FirstBattle:
				buratti.CharacterStatsGenerator(1, true);
				buratti.m_inmortal = true;
				break;
			default:
				break;
		}
		// Full health is set after the mode multipliers, so the multiplied value is the starting
		// health.
		buratti.CurrentHealth = buratti.Health;
		// Bosses get equipment scaled by 1.2.
		buratti.CharacterEquipmentGenerator(true, true, s_eventMode == HCMap.EventMode.BossDuel || s_eventMode == HCMap.EventMode.FinalBoss ? 1.2f : 1.0f);
		
		buratti.Target = player;
		// Enemies are counted only once. Nothing is added while SurvivalModeActive is set.
		if (!EnemiesList.Contains(buratti) && !SurvivalModeActive){
			EnemiesList.Add(buratti);
			++m_enemiesCount;
		}
	}

	private void BMManager_ReturnButton(ButtonMesh button){
		if (button != null){
			// When an event HUD is active, the global HUD also receives the button.
			if (m_controller != m_battlecontroller){
				m_battlecontroller.SetButtonAction(button);
			}
			if (m_controller){
				m_controller.SetButtonAction(button);
			}
			if (player.m_playercontroller){
				player.m_playercontroller.SetButtonAction(button);
			}
		}
	}
	
	protected virtual void SetEnemiesActive(bool _value){
		// Setea todos los NPC a estado Activo\Inactivo
		foreach (NonPlayer np in EnemiesList){
			np.SetActive(_value);
		}
	}
	
	private void SetUpCovers (GameObject pnj){
		pnj.transform.position += ProximityDealer(FindSceneObjectsOfType(typeof(Obstacle)) as GameObject[], COVERS_RANGE, COVERS_THRESHOLD);
	}
	
	/// <summary>
	/// Método para gestionar la distancia entre los objetos de la batalla.
	/// </summary>
	/// <returns>
	/// The dealer.
	/// </returns>
	/// <param name='others'>
	/// Existing elements.
	/// </param>
	/// <param name='distanceRange'>
	/// Distance range.
	/// </param>
	/// <param name='distanceThreshold'>
	/// Minimum distance to the existing elements.
	/// </param>
	private Vector3 ProximityDealer(GameObject[] others, Vector4 distanceRange, int distanceThreshold){
		// Calcular la posición para el NPC.
		Vector3 offSetProximity = new Vector3(UnityEngine.Random.Range(distanceRange.x, distanceRange.y), 0f, UnityEngine.Random.Range(distanceRange.z, distanceRange.w));
		// Keeps drawing random positions until one is farther than the threshold from every
		// existing object. With no others, the first draw is returned.
		if (others != null && others.Length > 0){
			bool calculationDone = false;
			while (!calculationDone){
				int counter = 0;
				foreach (GameObject p in others){
					if (Vector3.Distance(offSetProximity, p.transform.position) > distanceThreshold){
						counter++;
					}
					if (counter == others.Length){
						calculationDone = true;
						break;
					}
				}
				if (!calculationDone){
					offSetProximity = new Vector3(UnityEngine.Random.Range(distanceRange.x, distanceRange.y), 0f, UnityEngine.Random.Range(distanceRange.z, distanceRange.w));
				}
			}
		}
		return offSetProximity;
	}
		
	protected virtual IEnumerator SetTextures(HCMap.EventMode e, bool eventActive = true){
		// Specially built enemies skip texture blending. Blending runs one enemy at a time,
		// waiting for each render to finish.
		if (e != HCMap.EventMode.FinalBoss && e != HCMap.EventMode.MutantDuel && e != HCMap.EventMode.Tutorial){
			for (int i = 0; i < EnemiesList.Count; ++i){
				NonPlayer npj = EnemiesList[i];
				StartCoroutine(TBMaticTM.BlendTextures(npj, npj, true, true));
				while (TBMaticTM.IsRendering()){
					yield return null;
				}
			}
		}
		// During first load, the enemy phase is reported and scene loading follows. Later waves go
		// straight to activation unless eventActive is false.
		if (!m_allLoaded) {
			m_enemyLoaded = true;
			LoadingManage();
			StartCoroutine(LoadScene(m_territoryOnDisputeType, daytime, m_randomDayTime));
		} else if (eventActive) {
			StartCoroutine(SetEventActive());
		}
		yield return null;
	}
	
	protected IEnumerator LoadScene(Territory.Type _type, DayTime _daytime, bool randomtime = false){
		if (Settings.s_hiGraphics){
			 Camera.mainCamera.GetComponent<BloomAndLensFlares>().enabled = true;
		}
		GenerateScenario(_type);
		while (!m_isScenarioLoad){
			yield return null;
		}
		if (Settings.s_hiGraphics)
			StartCoroutine(GenerateDayTime(_daytime, randomtime));
		
		m_sceneLoaded = true;
		LoadingManage();
		StartCoroutine(SetEventActive());
	}
	
	// Pnj acaba de ser eliminado por alguna mecánica.
	protected virtual IEnumerator EnemyDefeated(Character character){
		bool launchGameOver = false;
		// No quedan mas enemigos, se ha ganado.
		if (EnemiesList.Count - 1 <= 0 && s_eventMode != HCMap.EventMode.Survival){
			GameOver(true);
			// This flag keeps the later empty-list check from calling GameOver a second time.
			launchGameOver = true;
		}
		++Settings.StatList[19].Value; // Total de Minions eliminados
		if (character.name == "Mutant(Clone)"){
			++Settings.StatList[11].Value; // Total de minibosses vencidos
			AudioManager.SetAudioPlay(player.gameObject, Resources.Load("Audio/SFX/Battle FX/Impacts/NonPlayer/Mutant/Mutant_Death") as AudioClip, 1f);
			
		} else if (s_eventMode == HCMap.EventMode.BossDuel || s_eventMode == HCMap.EventMode.FinalBoss){
			AudioManager.SetAudioPlay(player.gameObject, Resources.Load("Audio/SFX/Battle FX/Impacts/NonPlayer/Boss/Boss_Death") as AudioClip, 1f);
		} else {
			AudioManager.SetAudioPlay(player.gameObject, Resources.Load("Audio/SFX/Battle FX/Impacts/NonPlayer/Death/Human_Death_0" + Random.Range(1, 3)) as AudioClip, 1f);
		}
		// Se esta deteniendo cualquier animacion en curso.
		Transform position = character.transform;
		NonPlayer np = character.GetComponent<NonPlayer>();
		np.SetActive(false);
		np.AnimDeath(np.Headshoted);
		np.transform.collider.enabled = false;
		float deathTime = DEATH_TIME;
		m_battlecontroller.StartCoroutine(m_battlecontroller.Fade(np.transform, HUDController.m_FadingType.OUT, 0, deathTime, 1, 0f, 1f, "_TintColor"));
		if (player.Level < 50){
			// The experience shown is an even share of the battle total, divided by the number of
			// enemies registered in SetUpEnemyAndItems.
			ParticleTextManager.SetText(position, "+" + (HCBattle.GetEarnedEXP()/m_enemiesCount).ToString(), 4f, false);
		}
		// Resets half a second before the 2-second fade ends, so the pooled body is moved while it
		// is still almost invisible.
		yield return new WaitForSeconds(deathTime - 0.5f);
		np.ResetCharacter();
		// Removes the spawn offset added in SetUpEnemyAndItems and zeroes x, so the pooled enemy
		// goes back to its base lane position.
		Vector3 pnjActualP = np.transform.position - np.GetProximityDealer();
		pnjActualP.x = 0;
		np.transform.position = pnjActualP;
		SetRenderAndCollider(np, false);
		// Returns the enemy to the pool, so a later wave can take it again through
		// GetReadyEnemyFromPool.
		m_maniquiPool.Add(np);
		AudioManager.SetAudioPlay(player.gameObject, Resources.Load("Audio/SFX/Battle FX/Alarms/AddEXP") as AudioClip, 1f);
		yield return new WaitForSeconds(1f);
		TBMaticTM.ClearChar(character);
		// The enemy is removed from the list only after the delays, so GetReadyEnemyFromPool skips
		// it until then, because it is still listed.
		EnemiesList.Remove(character.GetComponent<NonPlayer>());
		if (EnemiesList.Count == 0 && s_eventMode == HCMap.EventMode.Survival){
			((HCSurvival)m_controller).EndWave();
		}
		if (EnemiesList.Count == 0 && !launchGameOver && s_eventMode != HCMap.EventMode.Survival){
			GameOver(true);
		}
	}
}
