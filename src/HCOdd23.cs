using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Odd 23 CompletedScripts HUDController
/// </summary>

public class HCOdd23 : HUDController
{
    
    public DuelManager manager;
    
    //--------
    public ButtonMesh Leave_Button;
    public ButtonMesh Bet_Button;
    public ButtonMesh Deal_Button;
    public ButtonMesh Hold_Button;
    public ButtonMesh Double_Button;
    public ButtonMesh Continue_Button;
    public ButtonMesh LeftArrow_Button;
    public ButtonMesh RightArrow_Button;
    //--------
    public TextMesh BetResult_Label;
    public TextMesh ChooseYourBet_Label;
    public TextMesh OpponentBalance_Label;
    public TextMesh OpponentScore_Label;
    public TextMesh Pot_Label;
    public TextMesh YourBalance_Label;
    public TextMesh YourBet_label;
    public TextMesh YourScore_Label;
    public TextMesh ResumeMsg_Label;
    //--------
    public Transform Labels;
    public Transform BetBox;
    public Transform ResumeBox;
    public Transform InitPosition;
    public Transform PlayerPosition;
    public Transform CrupierPosition;
    //--------

    public int m_betIndex;
    public int maxindex = 5;
    
    public int m_playerBet;
    public int m_opponentBet;
    public int m_oddPot;
    public int m_playerScore;
    public int m_opponentScore;
    public int m_opponentMoney;
    
    public int inicMoney;
    public int percent;
    public int minbet;
    public int maxbet;

    private List<int> m_ingameCards = new List<int>();
    private List<GameObject> m_opponentHand = new List<GameObject>();
    private List<GameObject> m_playerHand = new List<GameObject>();
    private List<Texture2D> m_deck = new List<Texture2D>();
    private List<string> m_deckNames = new List<string>();    

    public bool m_loaded = false;
    public bool m_betting = false;
    public bool m_dealing = false;
    public bool m_playerWaiting = false;
    public bool m_opponentWaiting = false;
    public bool m_playing = false;
    public bool m_settingMoney = false;
    public bool m_playerDoubled = false;
    public bool m_opponentDoubled = false;
    public bool m_playerTurn = true;
    bool m_goToWorld = false;
    public bool m_settingCard = false;
    public bool m_playerHold = false;
    public bool m_opponentHold = false;
    public bool m_playerWin = false;
    public bool m_playerLose = false;
    public bool m_notEnoughCash = false;

    //--------

    /// <summary>
    /// Call this to go back to world on the Continue Button panel when you lose orroun out of cash.
    /// </summary>
    private void GoToWorld()
    {
        if (!m_goToWorld)
        {
            m_goToWorld = true;
            ShowBetPanel(false);
            DuelManager.s_battleWin = true;
            // The money change passed back is the net result over the whole session, measured from
            // the balance at the start.
            manager.StartCoroutine(manager.ReturnToWorld(false, m_player.Money - inicMoney, 0));
        }
    }

    //--------
    /// <summary>
    /// At the first time we start the game using another method 
    /// </summary>
    public static void LaunchFirstPlay()
    {
        // Uses the first HCOdd23 found in the scene, so exactly one is expected.
        HCOdd23 hc = (HCOdd23)FindSceneObjectsOfType(typeof(HCOdd23))[0];
        hc.ShowBetPanel(true);
    }
    //--------

    public override void Start()
    {
        base.Start();
        StartCoroutine(LoadAllStuff());
    }

    /// <summary>
    /// Loads all the datas and stuff 
    /// </summary>
    IEnumerator LoadAllStuff()
    {
        manager = (DuelManager)FindSceneObjectsOfType(typeof(DuelManager))[0];
        m_deckNames = AtlasReader.GetTexturesInAtlas("GUICards");
        // AtlasReader adds a "Void" frame to every atlas; it is no card.
        m_deckNames.Remove("Void");
        inicMoney = m_player.Money;
        // Opponent starts with 50% to 80% of the player's money, clamped to 1..10000. Example:
        // player 200 gives a draw between 100 and 160.
        m_opponentMoney = Mathf.Clamp(UnityEngine.Random.Range(m_player.Money * 50 / 100, m_player.Money * 80 / 100), 1, 10000);
        SetBet(false);        
        SetArrows();
        yield return new WaitForSeconds(1f);
        m_betting = true;
        ControllerUpdate();

        m_active = true;
        yield return new WaitForSeconds(1f);
        if (Settings.ShowOdd23Tutorial)
        {
            StartCoroutine(Popup.Odd23Rules());            
        }
        else
        {
            ShowBetPanel(true);
        }

        ShowButton(Deal_Button, false);
        ShowButton(Hold_Button, false);
        ShowButton(Double_Button, false);
    }

    /// <summary>
    /// What to do when youre clicking the safe box.
    /// This looks big and complicated, but really isnt.
    /// All buttons have their purpose and can be clicked only on their own time, except the Arrows, that can be clicked most of the time.
    /// </summary>
    /// <param name="button"> Buttons from the box </param>
    public override void SetButtonAction(ButtonMesh button)
    {
        base.SetButtonAction(button);
        if (!m_dealing)
        {
            //Sets the button click
            foreach (ButtonMesh buttons in m_buttonMeshList)
            {
                if (button == buttons)
                {
                    //Default button sound
                    AudioManager.SetAudioPlay(null,(AudioClip)Resources.Load("Audio/SFX/Menu FX/Buttons/Click"),0.5f,false,1f,false,true);
                    switch (button.name)
                    {
                        case "LeftArrow_Button":
                            // change minbet and maxbet
                            SetBet(false);
                            break;

                        case "RightArrow_Button":
                            // change minbet and maxbet
                            SetBet(true);
                            break;

                        case "Leave_Button":
                            GoToWorld();
                            break;

                        case "Bet_Button":
                            DoBet();
                            break;

                        case "Deal_Button":
                            StartCoroutine(Deal(true));
                            break;

                        case "Continue_Button":
                            // Ends the session when either side is broke; otherwise resets the
                            // table for a new bet.
                            if (m_notEnoughCash || m_opponentMoney == 0)
                            {
                                GoToWorld();
                            }
                            else
                            {
                                ShowResumePanel(false);
                                ShowBetPanel(true);
                                ClearTable();
                            }
                            break;

                        case "Hold_Button":
                            Hold();
                            break;

                        case "Double_Button":
                            Double(true);
                            break;

                        default:
                            break;
                    }
                }
            }
        }

        ControllerUpdate();
    }

    /// <summary>
    /// Set all the buttons off texture - not worth to update all of them everytime they're clicked. Only need the off texture once. 
    /// </summary>
    /// <returns></returns>
    public override IEnumerator SetTextures()
    {
        StartCoroutine(base.SetTextures());
        foreach (ButtonMesh buttonmesh in m_buttonMeshList)
        {
            switch (buttonmesh.name)
            {
                case "Leave_Button":
                    buttonmesh.SetTextures("Button_OFF", AtlasResources.AtlasType.Generic, false);
                    break;
                case "Bet_Button":
                    buttonmesh.SetTextures("Button_OFF", AtlasResources.AtlasType.Generic, false);
                    break;
                case "Deal_Button":
                    buttonmesh.SetTextures("Button_OFF", AtlasResources.AtlasType.Generic, false);
                    break;
                case "Hold_Button":
                    buttonmesh.SetTextures("Button_OFF", AtlasResources.AtlasType.Generic, false);
                    break;
                case "Double_Button":
                    buttonmesh.SetTextures("Button_OFF", AtlasResources.AtlasType.Generic, false);
                    break;
                case "Continue_Button":
                    buttonmesh.SetTextures("Button_OFF", AtlasResources.AtlasType.Generic, false);
                    break;

                default:
                    break;
            }
        }
        yield return null;
    }

    /// <summary>
    /// Called whenever we need to update informations
    /// </summary>
    public override void ControllerUpdate()
    {
        base.ControllerUpdate();

        // Sets the texts
        foreach (TextMesh textmesh in m_textMeshList)
        {
            switch (textmesh.name)
            {
                case "BetResult_Label":
                    textmesh.text = m_playerBet.ToString()+"  {";
                    break;

                case "ChooseYourBet_Label":
                    textmesh.text = LangText.GetText("ODD23_CHOOSE_YOUR_BET")+"\n"+LangText.GetText("ODD23_MINIMUM_BET");
                    break;

                case "OpponentBalance_Label":
                    textmesh.text = LangText.GetText("LA_BALANCE") + 
                        ((m_opponentMoney == 0 && m_playing) ? "- " + LangText.GetText("LA_ALL_IN") + " -" : m_opponentMoney + "  {");
                    break;

                case "OpponentScore_Label":
                    textmesh.text = LangText.GetText("LA_OPPONENT_SCORE") + m_opponentScore.ToString() + 
                        (m_opponentHold ? "- " + LangText.GetText("LA_HOLD") + " -" : string.Empty);
                    break;

                case "Pot_Label":
                    textmesh.text = LangText.GetText("LA_POT") + m_oddPot + "  {  " + 
                        ((m_playerDoubled || m_opponentDoubled) ? " "+ LangText.GetText("LA_DOUBLE") : string.Empty);
                    break;

                case "YourBalance_Label":
                    textmesh.text = LangText.GetText("LA_BALANCE") + 
                        (m_player.Money == 0 && m_playing ? "- " + LangText.GetText("LA_ALL_IN") + " -" : m_player.Money + "  {");
                    break;

                case "YourBet_Label":
                    textmesh.text = LangText.GetText("LA_YOUR_BET") + m_playerBet.ToString() + "  {";
                    break;

                case "YourScore_Label":
                    textmesh.text = LangText.GetText("LA_YOUR_SCORE") + m_playerScore.ToString()+ 
                        (m_playerHold ? "- " + LangText.GetText("LA_HOLD") + " -" : string.Empty);
                    break;

                default:
                    break;
            }
        }
        // Sets the buttons
        foreach (ButtonMesh buttonmesh in m_buttonMeshList)
        {
            switch (buttonmesh.name)
            {
                case "Leave_Button":
                    buttonmesh.SetTextArray(new string[] { LangText.GetText("ODD23_LEAVE") });
                    break;
                case "Bet_Button":
                    buttonmesh.SetTextArray(new string[] { LangText.GetText("ODD23_BET") });
                    break;
                case "Deal_Button":
                    buttonmesh.SetTextArray(new string[] { LangText.GetText("DEAL") });
                    break;
                case "Hold_Button":
                    buttonmesh.SetTextArray(new string[] { LangText.GetText("HOLD") });
                    break;
                case "Double_Button":
                    buttonmesh.SetTextArray(new string[] { LangText.GetText("DOUBLE") });
                    break;
                case "Continue_Button":
                    if (m_notEnoughCash)
                    {
                        buttonmesh.SetTextArray(new string[] { LangText.GetText("ODD23_LEAVE") });
                    }
                    else
                    {
                        buttonmesh.SetTextArray(new string[] { LangText.GetText("CONTINUE") });
                    }
                    break;
                default:
                    break;
            }
        }
    }
        
    //----------------------------

    //----------------------------
    #region Bets FUnctions
    /// <summary>
    /// Call this to set the bet to Plus or Minus. Usend only on the Bet function.
    /// </summary>
    /// <param name="plus"></param>
    private void SetBet(bool plus)
    {
        if (plus)
        {
            if (m_betIndex < maxindex )//Can't go put the limit
                m_betIndex++;
        }
        else//Can't go below the limit
            if (m_betIndex > 0)
                m_betIndex--;

        // Interpolate between minbet and maxbet by index out of maxindex, floored. Example: minbet
        // 10, maxbet 120, index 2 of 5 gives floor(54) = 54.
        m_playerBet = Mathf.FloorToInt(Mathf.Lerp(minbet, maxbet,(float)m_betIndex/(float)maxindex));
    }

    /// <summary>
    /// The core of the bet, where we substract the money necessary and start the fight.
    /// </summary>
    private void DoBet()
    {
        if (!m_goToWorld)
        {
            ShowBetPanel(false);
            if (m_playerTurn)
            {
                ShowButton(Deal_Button, true);
                ShowButton(Hold_Button, true);
            }

            // The opponent matches the bet but can only stake what it has; the pot holds the two
            // stakes added together.
            m_opponentBet = m_playerBet > m_opponentMoney ? m_opponentMoney : m_playerBet;

            StartCoroutine(SetMoney(true, -m_playerBet));
            StartCoroutine(SetMoney(false, -m_opponentBet));

            m_oddPot = m_playerBet + m_opponentBet;

            // The turn flag is read before it flips below, so the next round is dealt the other
            // way round.
            StartCoroutine(Deal(m_playerTurn));
            m_notEnoughCash = false;
            m_playing = true;
            // Alternates who takes the opening turn from round to round.
            m_playerTurn = !m_playerTurn;
        }
    }

    /// <summary>
    /// Self explanatory
    /// </summary>
    /// <param name="_value"></param>
    private void ShowLabels(bool _value)
    {
        if (_value)
            StartCoroutine(TransformToPosition(Labels, new Vector3(Camera.mainCamera.transform.position.x, 5, Labels.position.z), 1f));
        else
            StartCoroutine(TransformToPosition(Labels, new Vector3(Camera.mainCamera.transform.position.x, 9, Labels.position.z), 1f));
    }

    /// <summary>
    /// Another self explanatory
    /// </summary>
    /// <param name="_value"></param>
    private void ShowBetPanel(bool _value)
    {
        m_loaded = true;
        if (_value)
        {
            SetArrows();
            StartCoroutine(TransformToPosition(BetBox, new Vector3(Camera.mainCamera.transform.position.x, BetBox.position.y, BetBox.position.z), 1f));
            ShowLabels(true);
        }
        else
            StartCoroutine(TransformToPosition(BetBox, new Vector3(-30, BetBox.position.y, BetBox.position.z), 1f));
        
        AudioManager.SetAudioPlay(null, (AudioClip)Resources.Load("Audio/SFX/Menu FX/Buttons/ChangePanel"), 0.5f, false, 1f, false, true);
    }   

    /// <summary>
    /// Limits for the arrows in the bets
    /// </summary>
    private void SetArrows()
    {
        //Limit 1: minimum enough money for opponent(estimated as similar to player), minimum 1
        //Limit 2: 5% of player money
        //Limit 3 : if not equals, show arrows

        percent = Mathf.CeilToInt((float)m_player.Money * 0.05f);
        // Clamp(x, x, percent) gives percent when opponent money is above it and opponent money
        // otherwise, so minbet is the smaller of the two. Example: opponent 120, percent 10 gives
        // 10.
        minbet = Mathf.Clamp(m_opponentMoney, m_opponentMoney, percent);
        // Player money capped at opponent money, raised to percent if below it. Example: player
        // 200, percent 10, opponent 120 gives 120.
        maxbet = Mathf.Clamp(m_player.Money, percent, m_opponentMoney);

        // Recomputed here because minbet and maxbet may have changed with the balances, while
        // m_betIndex keeps its step.
        m_playerBet = Mathf.FloorToInt(Mathf.Lerp(minbet, maxbet,(float)m_betIndex/(float)maxindex));

        if (minbet == maxbet)
        {
            LeftArrow_Button.SetVisible(false, true, true);
            RightArrow_Button.SetVisible(false, true, true);
        }
        else
        {
            LeftArrow_Button.SetVisible(true, true, true);
            RightArrow_Button.SetVisible(true, true, true);
        }
    }
    #endregion

    //----------------------------
    #region Lock And Buttons Functions
    
    private void ShowButton(ButtonMesh button, bool _value)
    {
        button.SetVisible(_value, true, true);
    }

    /// <summary>
    /// Shows or hides the resume panel
    /// </summary>
    /// <param name="_value"></param>
    private void ShowResumePanel(bool _value)
    {        
        if (_value)
        {
            StartCoroutine(TransformToPosition(ResumeBox, new Vector3(Camera.mainCamera.transform.position.x, ResumeBox.position.y, ResumeBox.position.z), 1f));
            ShowButton(Deal_Button, false);
            ShowButton(Hold_Button, false);
            ShowButton(Double_Button, false);
        }
        else
            StartCoroutine(TransformToPosition(ResumeBox, new Vector3(30, ResumeBox.position.y, ResumeBox.position.z), 1f));

        AudioManager.SetAudioPlay(null, (AudioClip)Resources.Load("Audio/SFX/Menu FX/Buttons/ChangePanel"), 0.5f, false, 1f, false, true);
    }

    /// <summary>
    /// Hold Function. Yep, bad name, I know.
    /// </summary>
    private void Hold()
    {
        m_playerHold = true;
        if (m_playerHold && m_opponentHold)
            Check();
        else
            StartCoroutine(Deal(true));
        
        ShowButton(Deal_Button, false);
        ShowButton(Hold_Button, false);
        ShowButton(Double_Button, false);
    }

    /// <summary>
    /// Doubles the bet, mostly for the player. Call this only on action, or else wont get AtlasInfo
    /// </summary>
    /// <param name="isPlayer"></param>
    private void Double(bool isPlayer)
    {
        // Each side pays its current bet again before the bets are doubled, so the amount taken
        // equals the increase in the bet.
        StartCoroutine(SetMoney(true, -m_playerBet));
        StartCoroutine(SetMoney(false, -m_opponentBet));

        // The pot is rebuilt from both doubled bets. Example: bets 10 and 10 become 20 and 20, pot
        // 40.
        m_opponentBet *= 2;
        m_playerBet *= 2;

        m_oddPot = m_playerBet + m_opponentBet;

        if (isPlayer)
        {
            m_playerDoubled = true;
            ShowButton(Deal_Button, false);
            ShowButton(Hold_Button, false);
            ShowButton(Double_Button, false);
            StartCoroutine(Deal(isPlayer));
        }
        else
        {
            m_opponentDoubled = true;
        }

        ControllerUpdate();        
        AudioManager.SetAudioPlay(m_player.gameObject, (AudioClip)Resources.Load("Audio/SFX/Menu FX/Alarms/AddStat"), 1f, false, 1, false, false);
    }

    /// <summary>
    /// Clears all card objects, ingame cards, lists. Self explanatory
    /// </summary>
    private void ClearTable()
    {
        AudioManager.SetAudioPlay(m_player.gameObject, (AudioClip)Resources.Load("Audio/SFX/Menu FX/Alarms/Card_Shuffle"), 1f, false, 1, false, false);
        m_playerBet = 0;
        m_oddPot = 0;

        m_betIndex = 0;

        m_playerDoubled = false;
        m_opponentDoubled = false;

        m_playerScore = 0;
        m_opponentScore = 0;

        m_playerHold = false;
        m_opponentHold = false;

        m_playerWin = false;
        m_playerLose = false;

        m_playerWaiting = false;
        m_opponentWaiting = false;

        m_opponentHand.Clear();
        m_playerHand.Clear();
        m_ingameCards.Clear();

        SetBet(false);

        foreach (GameObject tag in GameObject.FindGameObjectsWithTag("Card"))
        {
            Destroy(tag.gameObject);
        }
    }
    #endregion

    //----------------------------
    #region Stuff and Buttons Functions
    
    /// <summary>
    /// Set the money variables. They run until a certain point where they need to be set exactly. 
    /// </summary>
    /// <param name="isPlayer">Is it the player?</param>
    /// <param name="money">The money amount</param>
    private IEnumerator SetMoney(bool isPlayer, int money)
    {
        m_settingMoney = true;
        float t = 0;
        if (money != 0)
        {            
            if (isPlayer)
            {
                if (money > 0)
                {
                    m_notEnoughCash = false;
                }
                else
                {
                    AudioManager.SetAudioPlay(m_player.gameObject, (AudioClip)Resources.Load("Audio/SFX/Menu FX/Buttons/Sell"), 1f, false, 1, false, true);
                }

            }
            // Avoid negative numbers and keeps max 6 digits
            int finalMoney = Mathf.Clamp((isPlayer? m_player.Money : m_opponentMoney) + money, 0, HCHeader.MAX_ODDS);
            int intimoney = isPlayer ? m_player.Money : m_opponentMoney;
            // Steps the displayed balance toward the target each frame; past 0.8 it jumps straight
            // to the final value so it lands exactly.
            while (t < 1)
            {
                if (isPlayer)
                    m_player.Money = (int)Mathf.Lerp(intimoney, finalMoney, t);
                else
                    m_opponentMoney = (int)Mathf.Lerp(intimoney, finalMoney, t);
                // t grows by frame time, so the animation lasts about 0.8 seconds whatever the
                // frame rate.
                t += Time.deltaTime;
                yield return new WaitForSeconds(Time.deltaTime);
                if (t > 0.8f)
                {
                    t = 1;
                    if (isPlayer)
                        m_player.Money = finalMoney;
                    else
                        m_opponentMoney = finalMoney;
                    break;
                }
                ControllerUpdate();
            }
        }
        // Checked even when money is 0, so a player who is already broke gets flagged here too.
        if (m_player.Money == 0){
            m_notEnoughCash = true;
        }
        m_settingMoney = false;
        ControllerUpdate();
    }

    /// <summary>
    /// This is a ton of checks. Let's say this has a little of everything, throw some mumbo jumbo inside and hopefully it works properly.
    /// </summary>
    private void Check()
    {
        // Only runs while no result is set, or on equal scores, so a decided round is not settled
        // twice.
        if (!m_playerWin && !m_playerLose || m_playerScore == m_opponentScore)
        {
            //Auto Hold
            if (m_playerScore == 23)
                m_playerHold = true;

            //Player Win one way
            if (m_opponentScore > 23)
            {
                m_playerWin = true;
                m_playerLose = false;
                SetResume();
                UpdateAchievement();
            }
            //Player lose one way
            if (m_playerScore > 23)
            {
                m_playerWin = false;
                m_playerLose = true;
                SetResume();
            }

            //Opponent laughs and holds if reaches 23
            if (!m_opponentHold && m_opponentScore == 23)
            {
                m_opponentHold = true;
                Object[] ob = Resources.LoadAll("Audio/Dialogues/Hints/Minion/Laugh");
                // Picks a random clip from the folder. This throws if the folder has no clips.
                AudioManager.SetAudioPlay(gameObject, ob[Random.Range(0, ob.Length)] as AudioClip, 1f, false, 1f, false, false);
            }

            //Victory Check
            if (m_playerHold && m_opponentHold)
            {
                //Tie
                if (m_playerScore == m_opponentScore)
                {
                    ResumeMsg_Label.text = LangText.GetText("ODD23_TIE").Replace("_SPLIT_","\n");
                }
                //Player lose other way
                else if (m_playerScore < m_opponentScore && m_opponentScore <= 23)
                {
                    m_playerLose = true;
                    SetResume();
                }
                //or else
                else if (m_playerScore <= 23)
                {
                    m_playerWin = true;
                    SetResume();
                    UpdateAchievement();
                }
            }
            else
            {
                //Player lose final
                if (m_playerHold && m_opponentScore > m_playerScore && m_opponentScore < 23)
                {
                    m_playerLose = true;
                    SetResume();
                }
            }

            //Stop Dealings
            StartCoroutine(SetNextStep());

        }

        ControllerUpdate();
    }

    /// <summary>
    /// Yes, if you win you will get an achievement!
    /// </summary>
    private void UpdateAchievement()
    {
        // Stat slots 4 and 21 both go up by one on each win.
        Settings.StatList[4].Value++;
        Settings.StatList[21].Value++;
    }

    /// <summary>
    /// Sets the resume message. 
    /// </summary>
    private void SetResume()
    {
        if (m_playerWin)
        {
            ResumeMsg_Label.text = LangText.GetText("ODD23_YOU_WIN");
            AudioManager.SetAudioPlay(m_player.gameObject, (AudioClip)Resources.Load("Audio/Dialogues/Events/YouWin"), 0.5f, false, 1f, false, false);
            //Good End Sound
            if (m_opponentMoney == 0)
            {
                ResumeMsg_Label.text = LangText.GetText("ODD23_GOOD_JOB").Replace("_SPLIT_","\n");
                AudioManager.SetAudioPlay(m_player.gameObject, (AudioClip)Resources.Load("Audio/Music/Resume/GoodEnding"), 0.5f, false, 1f, false, false);
                ShowLabels(false);
            }
        }
        else
        {
            ResumeMsg_Label.text = LangText.GetText("ODD23_YOU_LOSE").Replace("_SPLIT_","\n");
            Object[] ob = Resources.LoadAll("Audio/Dialogues/Hints/Minion/Phrase");
            AudioManager.SetAudioPlay(gameObject, ob[Random.Range(0, ob.Length)] as AudioClip, 1f, false, Random.Range(1.1f,0.9f), false, false);
            //Bad End sound
            if (m_player.Money == 0)
            {
                ResumeMsg_Label.text = LangText.GetText("ODD23_OOOPS").Replace("_SPLIT_","\n");
                AudioManager.SetAudioPlay(m_player.gameObject, (AudioClip)Resources.Load("Audio/Music/Resume/BadEnding"), 0.5f, false, 1f, false, false);
                ShowLabels(false);
            }
        }
    }

    /// <summary>
    /// Here we the players and opponents what to do next, basically. Sets everything to finish the match or swap player to give them the opportunity to double.
    /// </summary>
    IEnumerator SetNextStep()
    {
        // A result or a double hold ends the round. The pot goes to the winner, and on a tie it is
        // split in half between both sides.
        if (m_playerWin || m_playerLose || (m_playerHold && m_opponentHold))
        {
            if (m_playerWin)
            {
                yield return StartCoroutine(SetMoney(true, m_oddPot));
            }
            else if (m_playerLose)
            {
                yield return StartCoroutine(SetMoney(false, m_oddPot));
            }
            else if (m_playerHold && m_opponentHold)
            {
                // Both halves use integer division, so on an odd pot one unit is paid to nobody.
                // Example: pot 21 pays 10 and 10.
                StartCoroutine(SetMoney(true, m_oddPot / 2));
                yield return StartCoroutine(SetMoney(false, m_oddPot / 2));
            }

            ShowResumePanel(true);
        }
        else if (!m_playerWin && !m_playerLose)
        {
            // When only one side holds, the other side keeps being dealt without waiting for a
            // button.
            if (!m_playerHold && m_opponentHold || m_playerHold && !m_opponentHold)
            {
                StartCoroutine(Deal(false));
            }
            // An empty player hand means this is the opening deal, so the player is dealt straight
            // away.
            if (m_playerHand.Count > 0)
            {
                if (!m_playerHold && !m_playerDoubled)
                {
                    ShowButton(Deal_Button, true);
                    ShowButton(Hold_Button, true);
                }

                // Doubling is offered only on the first two cards, with a score of 11 to 13, while
                // neither side has doubled and both can still pay.
                if (!m_playerDoubled && !m_opponentDoubled && !m_playerHold
                    && m_playerHand.Count == 2 && m_playerScore > 10 && m_playerScore < 14 && m_player.Money >= m_playerBet && m_opponentMoney >= m_opponentBet)
                {
                    // The sound only plays the first time the button appears.
                    if (!Double_Button.m_active)
                    {
                        ShowButton(Double_Button, true);
                        AudioManager.SetAudioPlay(m_player.gameObject, (AudioClip)Resources.Load("Audio/SFX/Battle FX/Alarms/AddEXP"), 1f, false, 1f, false, false);
                    }
                }
                else
                {
                    ShowButton(Double_Button, false);
                }
            }
            else
            {
                StartCoroutine(Deal(true));
            }
        }
    }

    /// <summary>
    /// Calculates the score of a hand, counting aces as 11 while it doesn't pass 23, else as 1
    /// </summary>
    /// <param name="IsPlayer">Should it be the player Score?</param>
    private void GetScore(bool IsPlayer)
    {
        List<GameObject> cartas = IsPlayer ? m_playerHand : m_opponentHand;
        int aceCount = 0;
        int valor = 0;

        //Convert "A" to 11
        for (int i = 0; i < cartas.Count; i++)
        {
            // Card names begin with a two-character rank: "A-", "J-", "Q-", "K-", or digits that
            // int.Parse reads. Any other prefix throws here.
            string card = cartas[i].name.Substring(0, 2);

            // Check cards
            if (card == "A-")
            {
                aceCount++;
            }
            else if (card == "J-" || card == "K-" || card == "Q-")
            {
                valor += 10;
            }
            else
            {
                valor += int.Parse(card);
            }

        }
        // Aces are added after the other cards, each counting 11 while the total stays at 23 or
        // below, otherwise 1. Example: 9 plus two aces gives 20, then 21.
        for (int f = 0; f < aceCount; f++)
        {
            if (valor + 11 <= 23)
            {
                valor += 11;
            }
            else
            {
                valor++;
            }
        }

        if (IsPlayer)
            m_playerScore = valor;
        else
            m_opponentScore = valor;
    }
    #endregion

    //----------------------------
    #region Coroutines
    /// <summary>
    /// Card Setting Coroutine - Animation and "throwing" the card to the table and on top of the hands.
    /// </summary>
    /// <param name="isPlayer">again, is it the player?</param>
    IEnumerator SetCards(bool isPlayer, float speed = 1)
    {
        // Draws again until it gets an index not already on the table. This would loop forever if
        // every card in the atlas were in play.
        int randomCard = UnityEngine.Random.Range(0, m_deckNames.Count);
        while (m_ingameCards.Contains(randomCard))
        {
            randomCard = UnityEngine.Random.Range(0, m_deckNames.Count);
        }
        m_ingameCards.Add(randomCard);

        string texName = m_deckNames[randomCard];        
        GameObject card = Instantiate(Resources.Load("ProjectAssets/Prefabs/GUI/Battle/Events/Carta"), InitPosition.position, Quaternion.LookRotation(-Vector3.forward)) as GameObject;
        AtlasResources.UVLoad(card.transform, texName, AtlasResources.AtlasType.Cards, false);
        card.name = texName;
        card.tag = "Card";

        Vector3 destination = isPlayer ? PlayerPosition.position : CrupierPosition.position;
        
        if (isPlayer)
        {
            m_playerHand.Add(card);
            m_playerWaiting = true;
        }
        else
        {
            m_opponentHand.Add(card);
            m_opponentWaiting = true;
        }
        // The score is updated as soon as the card is assigned, before the dealing animation ends.
        GetScore(isPlayer);

        //Wait.
        m_settingCard = true;
        StartCoroutine(TransformToPosition(card.transform, destination, 1f));
        // Waits for an exact position match, which relies on TransformToPosition finishing on the
        // destination.
        while (card.transform.position != destination)
        {
            yield return null;
        }

        AudioManager.SetAudioPlay(m_player.gameObject, (AudioClip)Resources.Load("Audio/SFX/Menu FX/Alarms/Card_Deal"), 1f, false, 1f, false, false);
        
        //To quickly put the cards side by side, there is a little math to define.
        List<GameObject> cartas = isPlayer ? m_playerHand : m_opponentHand;
        Transform t_card = cartas[0].transform;

        Vector3 offset = new Vector3(0.5f, 0f);

        if (cartas.Count > 1)
        {
            int counter = 0;
            // Every card after the first shifts 0.5 to the left, spreading out the hand that is
            // already on the table.
            for (int i = 1; i < cartas.Count; i++)
            {
                t_card = cartas[i].transform;
                StartCoroutine(TransformToPosition(t_card, t_card.position - offset, 1f));
                counter++;
            }

            yield return new WaitForSeconds(1f);

            // counter always equals Count - 1 after the loop, so the flag always clears once the
            // one-second wait is over.
            if (counter == (cartas.Count - 1))
            {
                m_settingCard = false;

            }
        }
        else
        {
            m_settingCard = false;
        }
    }

    /// <summary>
    /// Dealing Coroutine - This is responsible for handling the entire dealing proccess. Some of its functionalities is having variables storing info on who is still waiting for a card, etc. Needs to use time steps and breaks, to work properly.
    /// </summary>
    /// <param name="isPlayer">yep, this one is totally if is the player</param>
    IEnumerator Deal(bool isPlayer)
    {
        // Re-entrant calls do nothing while a deal is running, and the button handler also ignores
        // clicks during it.
        if (!m_dealing)
        {
            if (isPlayer)
            {
                ShowButton(Deal_Button, false);
                ShowButton(Hold_Button, false);
                ShowButton(Double_Button, false);
            }
            m_dealing = true;
            // A player-started deal clears the player's waiting flag, so the player gets a card.
            // An opponent-only deal marks the player as already waiting.
            m_playerWaiting = isPlayer ? false : true;
            m_opponentWaiting = false;

            if (!m_playerHold && !m_playerWaiting)
            {
                StartCoroutine(SetCards(true));
                yield return new WaitForSeconds(1);
            }
            if (!m_opponentHold)
            {
                OpponentAction();
                yield return new WaitForSeconds(1);
            }
            else
            {
                m_opponentWaiting = true;
            }

            // Keeps spinning until both sides are waiting for their next step and no card is
            // moving. OpponentAction can also clear m_dealing when it holds.
            while (m_dealing)
            {
                if (!m_settingCard)
                {
                    if (
                        //Both waiting
                        (m_playerWaiting && !m_playerHold && m_opponentWaiting && !m_opponentHold) ||
                        //Opponent Waiting
                        (m_playerHold && m_opponentWaiting && !m_opponentHold) ||
                        //Player Waiting
                        (m_playerWaiting && !m_playerHold && m_opponentHold)
                        )
                        m_dealing = false;
                }
                yield return null;
            }



            // After a double, that side takes one more card and is then held.
            if (m_playerDoubled)
                m_playerHold = true;
            if (m_opponentDoubled)
                m_opponentHold = true;
            Check();
        }
    }

    /// <summary>
    /// AI Logic
    /// </summary>
    void OpponentAction()
    {
        //If player hold OR (andIf) gets worse than 21 AND player < 23
        if (m_playerHold && m_opponentScore < 23 && m_opponentScore > m_playerScore || (
            //or (if) don't have a better score AND hold or if have more than 3 cards and don't have a better score
            ((m_opponentScore >= m_playerScore || (m_opponentHand.Count > 3 && m_opponentScore >= m_playerScore)) &&
            //and (if) have between 20 and 23 AND player less than 23 or when player is over 23
            (m_opponentScore > 19 && m_opponentScore < 24 && m_playerScore < 23) || m_playerScore > 23)))
        {
            m_opponentHold = true;
            m_dealing = false;
        }
        else
        {
            // The opponent doubles with the same rule the player's button uses. Its card is still
            // dealt after the double.
            if (!m_playerDoubled && !m_opponentDoubled && m_opponentHand.Count == 2 && m_opponentScore > 10 && m_opponentScore < 14 && m_opponentMoney >= m_opponentBet && m_playerScore < 23)
            {
                Double(false);
            }

            StartCoroutine(SetCards(false));
        }
    }
    #endregion
}
