/*
 * Runs an online Photon duel scene on top of DuelManager. Awake resets static state, reads the bot
 * flag from the room properties and starts a countdown that abandons the match if the master
 * client's player never appears. Start waits for the room to fill, spawns the local player with
 * PhotonNetwork.Instantiate and runs the base setup. Loading continues through the overridden
 * FirstLoad, LoadEnemies, SetTextures and SetEventActive. SetEventActive waits for every listed
 * OnlinePlayer to load and for m_remotePlayerLoaded before activating the event. Deaths, rematches
 * and disconnects lead to EnemyDefeated, GameOver, RetryMatch or ReturnToWorld. The static player
 * list is filled through AddPlayer and RemovePlayer.
 */
using System.Collections;
using UnityEngine;

public class OnlineManager : DuelManager
{
    /// <summary>
    /// Awake reads entry 0 as the local spawn point and entry 1 as the remote or bot spawn point,
    /// so at least two are needed.
    /// </summary>
    public Transform[] StartPoints;
    public static Transform s_localStartPoint;
    public static Transform s_remoteStartPoint;

    /// <summary>
    /// SetEventActive waits on this flag unless a bot is present, and clears it once it has been
    /// seen.
    /// </summary>
    public bool m_remotePlayerLoaded = false;

    /// <summary>
    /// Set from the room's Bot property in Awake and by NetworkPlayerScript when the remote player
    /// drops before game over. When it is set, LoadEnemies spawns a bot, SetEventActive skips
    /// waiting for a remote client, and RetryMatch always takes the disconnected branch.
    /// </summary>
    public static bool s_hasBot = false;
    /// <summary>
    /// When AddPlayer brings the count up to the room's maxPlayers, it closes and hides the room
    /// and sets s_roomFull.
    /// </summary>
    public static System.Collections.Generic.List<OnlinePlayer> s_onlinePlayerList = new System.Collections.Generic.List<OnlinePlayer>();
    public static bool s_roomFull = false;

    public const float COUNTDOWN_TIME = 10f;
    /// <summary>
    /// Becomes true once an OnlinePlayer owned by the master client is in the list. Timeout and
    /// OnMasterClientSwitched abandon the match while it is still false.
    /// </summary>
    private bool m_masterClientIsReady = false;
    private static OnlineManager s_OnlineManager;

    /// <summary>
    /// The first OnlineManager found is cached and also stored in the base class's s_DuelManager.
    /// With none in the scene the method returns null and caches nothing, so callers such as
    /// NetworkPlayerScript poll it.
    /// </summary>
    public static OnlineManager GetOnlineDuelManager()
    {

        if ( s_OnlineManager == null )
        {
            if ( FindSceneObjectsOfType( typeof(OnlineManager) ) == null || FindSceneObjectsOfType( typeof(OnlineManager) ).Length == 0 )
            {
                return null;
            }

            s_OnlineManager = FindSceneObjectsOfType( typeof(OnlineManager) )[0] as OnlineManager;
            s_DuelManager = s_OnlineManager;
        }

        return s_OnlineManager;
    }

    public static bool GetGameOverStatus()
    {
        return GetOnlineDuelManager().m_gameOver;
    }

    public void Awake()
    {
        // Static fields outlive scene loads, so each entry into the online scene resets them
        // before use.
        s_eventMode = HCMap.EventMode.Online;
        s_gameID = 0;
        s_OnlineManager = this;
        s_roomFull = false;

        s_onlinePlayerList.Clear();

        s_localStartPoint = StartPoints[0];
        s_remoteStartPoint = StartPoints[1];

        // Without a Photon connection, the previous scene in build order is loaded and Awake stops
        // before reading room properties or starting the countdown.
        if ( !PhotonNetwork.connected )
        {
            Application.LoadLevel( Application.loadedLevel - 1 );
            return;
        }

        // When the room's Bot property is present, it must hold a bool for this cast.
        if ( PhotonNetwork.room.customProperties.ContainsKey("Bot") && (bool) PhotonNetwork.room.customProperties["Bot"] == true )
        {
            s_hasBot = true;
        }
        else
        {
            s_hasBot = false;
        }    

        // The coroutine is started by name so that InstantiatePlayer can cancel it with
        // StopCoroutine("Timeout"), which only stops coroutines started by string.
        StartCoroutine( "Timeout", COUNTDOWN_TIME );       
    }

    public override void Start()
    {
        // Turns Photon's message dispatch back on so queued events and RPCs reach this scene's
        // objects.
        PhotonNetwork.isMessageQueueRunning = true;     
        StartCoroutine( InstantiatePlayer() );
        EtceteraAndroid.hideProgressDialog();
    }   

    /// <summary>
    /// Counts down by each frame's deltaTime. With 10 seconds at 60 fps, that is about 600 frames.
    /// The loop also ends early when the connection or the room is lost. Afterwards, if the master
    /// client's player was never seen, RetryMatch(false) shows the disconnected alert.
    /// </summary>
    IEnumerator Timeout(float time = COUNTDOWN_TIME)
    {
        float timeLeft = time;

        while ( timeLeft > 0 && (PhotonNetwork.connected) && PhotonNetwork.room != null)
        {
            timeLeft -= Time.deltaTime;
            yield return new WaitForEndOfFrame();
        }

        if ( !m_masterClientIsReady )
        {
            GetOnlineDuelManager().RetryMatch( false );
        }
    }

    IEnumerator InstantiatePlayer()
    {
        m_masterClientIsReady = false;

        // Waits until the room is full, or until it is gone (a null room ends the wait as well).
        while ( PhotonNetwork.room != null && PhotonNetwork.room.playerCount < PhotonNetwork.room.maxPlayers )
        {
            yield return null;
        }

        foreach ( OnlinePlayer op in s_onlinePlayerList )
        {
            if ( op.photonView.owner.isMasterClient )
            {
                m_masterClientIsReady = true;
            }
        }

        // The master client spawns at once. Every other client re-polls each frame in a fresh
        // coroutine until the master client's OnlinePlayer shows up in the list, so the master
        // client's player always exists first.
        if ( m_masterClientIsReady || PhotonNetwork.isMasterClient ) 
        {
            StopCoroutine("Timeout");

            // Setting player here releases LoadPlayer, which waits for it.
            GameObject GO = PhotonNetwork.Instantiate( "OnlinePlayer", s_localStartPoint.position, s_localStartPoint.rotation, 0 );
            player = GO.GetComponent<OnlinePlayer>();

            base.Start();
            StartCoroutine( GetOnlineBattle() );
            // The Desert territory passed here is later replaced in SetTextures by the Territory
            // value from the room properties.
            SetUp( HCMap.EventMode.Online, "DesertWalkers", string.Empty, string.Empty, Territory.Type.Desert, HCManager.s_gameID );  
        }
        else
        {
            yield return new WaitForEndOfFrame();
            StartCoroutine( InstantiatePlayer() );
        }
    }

    private IEnumerator GetOnlineBattle()
    {       
        // Restarts itself each frame until the online battle controller exists, then stores it as
        // both the battle controller and the generic controller.
        if ( HCOnlineBattle.GetOnlineBattle() == null )
        {
            yield return new WaitForEndOfFrame();
            StartCoroutine( GetOnlineBattle() );        
        }
        else
        {
            m_battlecontroller = HCOnlineBattle.GetOnlineBattle();
            m_controller = m_battlecontroller;          
        }
    }

    public override IEnumerator FirstLoad()
    {
        while ( !loading )
        {
            yield return null;
        }

        // The intro and loop clips are chosen by FinalBattle in FinalBoss mode and by the enemy
        // faction's name otherwise. The tension clip is shared.
        AudioClip[] list = new AudioClip[] { 
                                                Resources.Load("Audio/Music/GameModes/BattleThemes/Intro/" + (s_eventMode == HCMap.EventMode.FinalBoss ? "FinalBattle" : EnemyFaction.Name ) + "_Intro") as AudioClip,
                                                Resources.Load("Audio/Music/GameModes/BattleThemes/Loop/"  + (s_eventMode == HCMap.EventMode.FinalBoss ? "FinalBattle" : EnemyFaction.Name ) +  "_Loop") as AudioClip,
                                                Resources.Load("Audio/Music/GameModes/BattleThemes/Tension/Tension") as AudioClip
                                            };

        // This array is index-aligned with the clips: the intro plays once, and the loop and
        // tension tracks repeat.
        bool[] loops = new bool[] { false, true, true };

        AudioManager.StopAudioPlay();
        AudioManager.SetUpTrack( list, loops );

        m_onActiveEventActivePlayer = true;
        m_setupLoaded = true;

        LoadingManage();

        StartCoroutine( LoadEnemies( s_eventMode ) );
    }

    protected override void LoadOnline()
    {
        m_onActiveEventActivePlayer = true;
    }

    protected override IEnumerator LoadEnemies( HCMap.EventMode e,  bool eventActive = true )
    {
        // The bot is a pooled enemy set up as a BossDuel opponent at the remote spawn point. The
        // room is then closed and hidden. With maxPlayers set to 0, SetUpPlayer's wait for a full
        // list ends at once, and OnPhotonPlayerDisconnected never calls RetryMatch.
        if ( s_hasBot )
        {
            GameObject bot = GetReadyEnemyFromPool().gameObject;
            SetUpEnemyAndItems( bot, HCMap.EventMode.BossDuel );
            bot.transform.position = s_remoteStartPoint.position;
            bot.transform.rotation = s_remoteStartPoint.rotation;

            PhotonNetwork.room.maxPlayers = 0;
            PhotonNetwork.room.open = false;
            PhotonNetwork.room.visible = false;

            s_roomFull = true;
        }

        // The base enemy loading runs in both cases, after any bot has been placed.
        yield return StartCoroutine( base.LoadEnemies( e ) );
    }

    public override IEnumerator LoadPlayer()
    {
        while ( player == null )
        {
            yield return null;
        }
    }

    public IEnumerator SetUpPlayer()
    {
        // First waits for the list to reach maxPlayers, then for each player's m_isLoaded. It then
        // destroys the cameras of every player except the local one, so only the local view
        // renders.
        while ( PhotonNetwork.room != null && s_onlinePlayerList.Count < PhotonNetwork.room.maxPlayers )
        {
            yield return null;
        }

        foreach ( OnlinePlayer op in s_onlinePlayerList )
        {
            while ( !op.m_isLoaded )
            {
                yield return null;
            }

            if ( op != player )
            {
                if ( op.m_mainCamera != null )
                {
                    Destroy( op.m_mainCamera );
                }

                if ( op.m_OnlineHUDcamera != null )
                {
                    Destroy( op.m_OnlineHUDcamera );
                }
            }
        }

        OnlinePlayer onlinePlayer = player.GetComponent<OnlinePlayer>();

        onlinePlayer.IsThird = false;
        onlinePlayer.CurrentWeapon.GetUV( onlinePlayer.CurrentWeapon, onlinePlayer );
        onlinePlayer.CurrentWeapon.sprite.SetUp();
        // The weapon factor falls from 1.2 at level 0 to 1.1 at level 25 and 1.0 at level 50.
        // Mathf.Lerp clamps its input, so levels above 50 stay at 1.0.
        onlinePlayer.CurrentWeapon.SetUpWeapon( Mathf.Lerp( 1.2f, 1f, player.Level / 50f ) );

        // Parabolic secondaries need the ParabolicMovement component on their own GameObject to
        // set their starting path.
        if ( onlinePlayer.CurrentSecondary && onlinePlayer.CurrentSecondary.CurrentType == Secondary.ThrowingType.Parabolic )
        {
            #region simple
            onlinePlayer.CurrentSecondary.parabolicPath = onlinePlayer.CurrentSecondary.gameObject.GetComponent<ParabolicMovement>();
            onlinePlayer.CurrentSecondary.parabolicPath.SetStart();
            #endregion
        }

        HCPlayer playerController = player.m_playercontroller;

        if ( playerController == null )
        {
            playerController = HCOnlinePlayer.GetOnlinePlayerController();
        }

        playerController.SetUp();
        yield return StartCoroutine( playerController.SetTextures() );

        // Each loading stage sets its flag and then calls LoadingManage: m_setupLoaded in
        // FirstLoad, m_enemyLoaded in SetTextures and m_playerLoaded here.
        m_playerLoaded = true;
        BMManager.s_active = true;
        LoadingManage();    
    }

    public void RetryResponse( bool retryResponse, bool doRetry = true )
    {
        // The answer goes to the other clients as a buffered doRetry RPC. The local rematch runs
        // only when doRetry is true.
        player.photonView.RPC( "doRetry", PhotonTargets.OthersBuffered, retryResponse );

        if ( doRetry )
        {
            RetryMatch( retryResponse );
        }
    }

    public void RetryMatch( bool doRetry )
    {
        BMManager.s_active = true;

        TextBox.createBox = false;
        TextBox.waiting = false;

        if ( doRetry )
        {
            // A rematch needs a full human room. It resets and shows both characters, clears game
            // over, resets the battle, returns the camera to the start of its Dead clip, spends
            // energy and reruns SetEventActive. With a bot or a missing player, it shows the
            // disconnected alert and stops the countdown.
            if ( !s_hasBot && s_onlinePlayerList.Count >= PhotonNetwork.room.maxPlayers )
            {
                foreach ( OnlinePlayer op in s_onlinePlayerList )
                {
                    op.ResetCharacter();
                    SetRenderAndCollider( op, true );
                }

                m_gameOver = false;
                HCOnlineBattle.GetOnlineBattle().ResetResume();

                // A Dead clip that is still playing is rewound and stopped. Otherwise frame 0 of
                // the clip is sampled, so the camera goes back to the clip's opening pose either
                // way.
                if ( Camera.mainCamera.animation.IsPlaying( "Dead" ) )
                {
                    Camera.mainCamera.animation.Rewind( "Dead" );
                    Camera.mainCamera.animation.Stop( "Dead" );
                }
                else
                {
                    Camera.mainCamera.gameObject.SampleAnimation( Camera.mainCamera.animation.GetClip( "Dead" ), 0f );
                }

                Settings.SpendEnerG();
                StartCoroutine( SetEventActive() );
            }
            else
            {
                StartCoroutine( Popup.Alert( Popup.AlertType.PlayerDisconnected, LangText.GetText( "ON_PLAYER_DISCONNECTED" ), 0, string.Empty, string.Empty, string.Empty, false ) );
                HCOnlineBattle.GetOnlineBattle().StopCoroutine("Countdown");
            }

        }
        else
        {
            StartCoroutine( Popup.Alert( Popup.AlertType.PlayerDisconnected, LangText.GetText( "ON_PLAYER_DISCONNECTED" ), 0, string.Empty, string.Empty, string.Empty, false ) );
            HCOnlineBattle.GetOnlineBattle().StopCoroutine("Countdown");
        }
    }

    protected override void SetEnemiesActive( bool _value )
    {
        foreach ( NonPlayer np in EnemiesList )
        {
            np.SetActive( _value );
            // The bot was set up as a BossDuel enemy, so its boss flag is cleared here. The online
            // players are toggled along with the enemies.
            np.m_imABoss = false;
        }

        foreach ( OnlinePlayer op in s_onlinePlayerList )
        {
            op.SetActive( _value );
        }
    }

    protected override IEnumerator SetTextures( HCMap.EventMode e, bool eventActive = true )
    {
        eventActive = true;

        if ( EnemiesList != null && EnemiesList.Count > 0 )
        {
            for( int i = 0; i < EnemiesList.Count; i++ )
            {
                NonPlayer npj = EnemiesList[i];

                // Only one texture blend runs at a time: each enemy waits until TBMaticTM has
                // finished rendering before its blend starts.
                while ( TBMaticTM.IsRendering() )
                {
                    yield return null;
                }

                StartCoroutine( TBMaticTM.BlendTextures( npj, npj, true ) );
            }
        }

        m_enemyLoaded = true;
        LoadingManage();

        // The room properties must hold Territory and DayTime as ints for these casts.
        m_territoryOnDisputeType = (Territory.Type) (int) PhotonNetwork.room.customProperties["Territory"];
        daytime = ( DuelManager.DayTime ) ( int )PhotonNetwork.room.customProperties["DayTime"];
        StartCoroutine( LoadScene( m_territoryOnDisputeType, daytime, false ) );
    }

    protected override IEnumerator SetEventActive()
    {
        // Order matters: the local player is set up first, then announced to the others with
        // returnLoaded, then the remote client's flag is awaited (this is skipped with a bot), and
        // only then does the base event start.
        yield return StartCoroutine( SetUpPlayer() );

        player.photonView.RPC( "returnLoaded", PhotonTargets.OthersBuffered, true );

        while ( !m_remotePlayerLoaded && s_hasBot == false )
        {
            yield return null;
        }

        // Taken, so a rematch waits for the other client's next announcement.
        m_remotePlayerLoaded = false;

        Debug.Log( "done loading" );

        StartCoroutine( base.SetEventActive() );
    }

    /* PHOTON */
    public static void AddPlayer( OnlinePlayer player )
    {
        s_onlinePlayerList.Add( player );

        // The room is closed and hidden once the list reaches the room's size, so nobody else can
        // join mid-duel.
        if ( s_onlinePlayerList.Count >= PhotonNetwork.room.maxPlayers )
        {
            PhotonNetwork.room.open = false;
            PhotonNetwork.room.visible = false;

            s_roomFull = true;
        }

        Debug.Log( "OnPhotonPlayerInstantiated: " + player + "[" + player.photonView.viewID.ID + "]" );
    }

    public static void RemovePlayer( OnlinePlayer player )
    {
        s_onlinePlayerList.Remove( player );
    }

    public override void UpdateStatus( Character character )
    {
        // If the local OnlinePlayer (not IsThird) dies, the game ends in a loss. If the remote
        // player or the bot dies, EnemyDefeated runs, and it ends in GameOver(true).
        if ( character.GetComponent<OnlinePlayer>() )
        {
            OnlinePlayer op = character.GetComponent<OnlinePlayer>();

            if ( op.IsDie )
            {
                Debug.Log( "end game!! " + op.Name + " is dead!" );                

                if ( !op.IsThird )
                {
                    GameOver( false );
                }
                else
                {
                    StartCoroutine( EnemyDefeated( op ) );
                }
            }
        }
        else if ( character.GetComponent<NonPlayer>() )
        {
            NonPlayer np = character.GetComponent<NonPlayer>();

            if ( np.IsDie )
            {
                Debug.Log( "end game!! " + np.Name + " is dead!" );

                StartCoroutine( EnemyDefeated( np ) );
                np.SetActive( false );
            }
        }
    }

    public override IEnumerator ReturnToWorld( bool normal, int moneyWin = 0, int expWin = 0 )
    {
        // Leaves the room, waits until Photon reports no room and the state is Connected again,
        // and only then runs the base return.
        PhotonNetwork.room.open = false;
        PhotonNetwork.room.visible = false;
        PhotonNetwork.LeaveRoom();

        Debug.Log( "closing" );

        while ( PhotonNetwork.room != null )
        {
            yield return new WaitForSeconds( Time.deltaTime );
        }

        Debug.Log( "closed" );

        while ( PhotonNetwork.connectionState != ConnectionState.Connected )
        {
            yield return null;
        }

        Debug.Log( "reconnected" );
        StartCoroutine( base.ReturnToWorld( false, moneyWin ) );        
    }

    protected override IEnumerator EnemyDefeated( Character character )
    {
        // A character counts as a bot when it has a NonPlayer component; otherwise it is an
        // OnlinePlayer.
        bool isBot = (bool) character.GetComponent<NonPlayer>();

        #region SOUND
        // Random.Range with ints excludes its upper bound, so this picks death sound 01 or 02.
        AudioManager.SetAudioPlay( player.gameObject, Resources.Load("Audio/SFX/Battle FX/Impacts/NonPlayer/Death/Human_Death_0"+Random.Range( 1, 3 )) as AudioClip, 1f );
        #endregion

        Transform position = character.transform;

        character.SetActive(false);

        if ( !isBot )
        {
            OnlinePlayer op = character.GetComponent<OnlinePlayer>();
            op.AnimDeath( op.Headshoted );
        }
        else
        {
            NonPlayer np = character.GetComponent<NonPlayer>();
            np.AnimDeath( np.Headshoted );
        }

        character.transform.collider.enabled = false;

        m_battlecontroller.StartCoroutine( m_battlecontroller.Fade( character.transform, HUDController.m_FadingType.OUT, 0, DEATH_TIME, 1f, 0f, 1f, "_TintColor" ) );

        // The fade starts first, then 1.5 s plus 1 s pass before a bot is removed from
        // EnemiesList, the character's texture data is cleared and the win is declared.
        yield return new WaitForSeconds( 1.5f );

        character.SetActive(false);

        yield return new WaitForSeconds( 1f );

        if ( !isBot )
        {
            OnlinePlayer op = character.GetComponent<OnlinePlayer>();
        }
        else
        {
            NonPlayer np = character.GetComponent<NonPlayer>();
            EnemiesList.Remove( np );
        }

        TBMaticTM.ClearChar( character );

        GameOver( true );
    }

    //PHOTON
    void OnPhotonPlayerConnected( PhotonPlayer player )
    {
        Debug.Log( "OnPhotonPlayerConnected: " + player + "[" + player.ID + "]" );
    }

    void OnPhotonPlayerDisconnected( PhotonPlayer player )
    {
        // The room is closed in every case, but the match is abandoned only when the list has
        // fewer players than the room's size.
        PhotonNetwork.room.open = false;
        PhotonNetwork.room.visible = false;

        Debug.LogWarning( "Room is open " + PhotonNetwork.room.open );

        if ( s_onlinePlayerList.Count < PhotonNetwork.room.maxPlayers )
        {
            RetryMatch( false );
        }
    }

    void OnLeftRoom()
    {
        Debug.LogWarning( "OnLeftRoom" );
    }

    void OnReceivedRoomList()
    {
        Debug.LogWarning( "OnReceivedRoomList" );
    }

    void OnReceivedRoomListUpdate()
    {
        Debug.LogWarning( "OnReceivedRoomListUpdate" );
    }

    void OnMasterClientSwitched( PhotonPlayer player )
    {
        Debug.LogWarning( "OnMasterClientSwitched: " + player );

        // Changing master client before the master client's player appeared ends the match,
        // because this client never spawns without it.
        if ( !m_masterClientIsReady )
        {
            PhotonNetwork.room.open = false;
            PhotonNetwork.room.visible = false;

            StartCoroutine( base.ReturnToWorld( false ) );
        }
    }

    void OnConnectedToPhoton()
    {
        Debug.LogWarning( "OnConnectedToPhoton" );
    }

    void OnDisconnectedFromPhoton()
    {
        Debug.LogWarning( "OnDisconnectedFromPhoton" );
        // Losing the connection goes straight to the base return and skips this class's wait on
        // leaving the room.
        StartCoroutine( base.ReturnToWorld( false ) );
    }

    void OnFailedToConnectToPhoton()
    {
        Debug.LogWarning( "OnFailedToConnectToPhoton" );

        StartCoroutine( base.ReturnToWorld( false ) );
    }

    void OnPhotonInstantiate()
    {
        Debug.LogWarning( "OnPhotonInstantiate" );
    }
}
