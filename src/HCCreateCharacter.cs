/*
 * Runs a two-step character creation screen for the current player: one set of buttons spends
 * skill points and picks a class, another cycles face, skin, hair and hair colour, and two step
 * panels slide sideways by 60 units when the step changes. SetButtonAction dispatches each tap by
 * button name and ends with ControllerUpdate, which rewrites the registered labels and button
 * captions from the player's current values. Names come from a touch keyboard or a generator and
 * are checked for length and against a comma-separated word list before a popup confirms creation.
 * LaunchCreatePlayer then prunes the inventory to equipped entries and starts the tutorial event
 * and the intro movie.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class HCCreateCharacter : HUDController
{
    #region Variables

    public enum Step
    {
        Step1,
        Step2
    }
    /// <summary>
    /// Longest name kept; SetName cuts longer input down to its first 9 characters.
    /// </summary>
    public const int MAX_CHAR_LIMIT = 9;
    /// <summary>
    /// Gap along x by which the inactive step panel is placed beyond stepStartPosition.
    /// </summary>
    private const float DISTANCE_BETWEEN_STEPS = 60;

    public ButtonMesh Left_Button;
    public ButtonMesh Right_Button;
    public ButtonMesh Class_Button;
    public ButtonMesh Name_Button;
    public ButtonMesh Random_Button;
    public TextMesh   Health_Label;
    public TextMesh   Level_Label;
    public TextMesh   XP_Label;
    public ButtonMesh Accuracy_Button;
    public ButtonMesh Aim_Button;
    public ButtonMesh Constitution_Button;
    public ButtonMesh Luck_Button;
    public ButtonMesh ReloadSpeed_Button;
    public ButtonMesh Speed_Button;
    public TextMesh   SkillPoints_Label;
    public TextMesh   Points_Label;
    public Transform m_transformStep1;
    public ButtonMesh Face_Button;
    public ButtonMesh FaceSkin_Button;
    public ButtonMesh Hair_Button;
    public ButtonMesh HairColor_Button;
    public Transform m_transformStep2;
    /// <summary>
    /// Set by ChangeStep; decides what Left_Button and Right_Button do and what captions they show.
    /// </summary>
    public Step currentStep;

    /// <summary>
    /// Base x for the active step panel; it stays 0 unless SetStepStartPositionX is called before a
    /// step change.
    /// </summary>
    private float stepStartPosition;
    /// <summary>
    /// True while the SetName keyboard coroutine runs, so a second Name_Button tap does not open
    /// another keyboard.
    /// </summary>
    private bool m_showKeyboard;
    #endregion
    #region Methods

    /// <summary>
    /// Lower-cased entries of the profanity list, filled in Start.
    /// </summary>
    List<string> m_forbiddenNames = new List<string>();

    public void SetStepStartPositionX(float x)
    {
        stepStartPosition = x;
    }

    public override void Start()
    {
        // Each comma-separated entry is lower-cased, so matching against lower-cased names ignores
        // case.
        TextAsset textAsset = Resources.Load("ProjectAssets/Misc/Profanity/profanity_list") as TextAsset;
        foreach (string profanity in textAsset.text.Split(','))
        {
            m_forbiddenNames.Add(profanity.ToLower());
        }

        base.Start();
        // Slides to Step1 after base.Start; ChangeStep also runs ControllerUpdate, so the captions
        // are filled on the first frame.
        ChangeStep(Step.Step1);
    }

    public override void SetButtonAction(ButtonMesh button)
    {
        base.SetButtonAction(button);

        foreach(ButtonMesh localButton in m_buttonMeshList)
        {
            if(button == localButton)
            {
                switch(button.name)
                {
                    case "Left_Button":
                        // Left means Restart on Step1 and Back on Step2; Right means Next on Step1
                        // and Create on Step2, matching the captions ControllerUpdate sets.
                        switch(currentStep)
                        {
                            case Step.Step1:
                                RestartStats();
                                break;
                            case Step.Step2:
                                ChangeStep(Step.Step1);
                                break;
                        }
                    break;
                    case "Right_Button":
                        switch(currentStep)
                        {
                            case Step.Step1:
                                ChangeStep(Step.Step2);
                                break;
                            case Step.Step2:
                                CreatePlayer();
                                break;
                        }
                    break;
                    case "Class_Button":
                        SwitchClass();
                    break;
                    case "Name_Button":
                        // Ignored while a keyboard from an earlier tap is still open.
                        if (!m_showKeyboard)
                            StartCoroutine(SetName());
                    break;
                    case "Random_Button":
                        RandomName();
                    break;
                    case "Accuracy_Button":
                        AddStat(button);
                    break;
                    case "Aim_Button":
                        AddStat(button);
                    break;
                    case "Constitution_Button":
                        AddStat(button);
                    break;
                    case "Luck_Button":
                        AddStat(button);
                    break;
                    case "ReloadSpeed_Button":
                        AddStat(button);
                    break;
                    case "Speed_Button":
                        AddStat(button);
                    break;
                    case "Face_Button":
                        SwitchFace();
                    break;
                    case "FaceSkin_Button":
                        SwitchSkinColor();
                    break;
                    case "Hair_Button":
                        SwitchHair();
                    break;
                    case "HairColor_Button":
                        SwitchHairColor(true);
                    break;
                }
                // The click sound plays for any matched button, including stat taps made with no
                // points left.
                AudioManager.SetAudioPlay(null, Resources.Load("Audio/SFX/Menu FX/Buttons/Click") as AudioClip, 0.5f, false, 1.0f, false, true);
                break;
            }
        }
        // Runs after every tap, matched or not, so the captions reflect any change.
        ControllerUpdate();
    }

    public override void ControllerUpdate()
    {
        base.ControllerUpdate();

        // Only labels registered in m_textMeshList are written, each matched by its object name.
        foreach (TextMesh localTextMesh in m_textMeshList)
        {
            switch(localTextMesh.name)
            {
                case "Health_Label":
                    Health_Label.text = "HP "+m_player.Health;
                break;
                case "Level_Label":
                    Level_Label.text = "LVL "+m_player.Level;
                break;
                case "XP_Label":
                    // Shows current experience over the amount GetEXPtoLevelUp returns for the
                    // current level.
                    XP_Label.text = string.Format("XP {0} / {1}", m_player.Experience, m_player.GetEXPtoLevelUp(m_player.Level));
                break;
                case "SkillPoints_Label":
                    SkillPoints_Label.text = LangText.GetText("LA_SKILL_POINTS");
                break;
                case "Points_Label":
                    Points_Label.text = m_player.skillPoints.ToString();
                break;
            }
        }

        foreach (ButtonMesh localButton in m_buttonMeshList)
        {
            switch(localButton.name)
            {
                case "Left_Button":
                    switch(currentStep)
                    {
                        case Step.Step1:
							localButton.SetTextArray(new string[] {LangText.GetText ("RESTART")});
                        break;
                        case Step.Step2:
							localButton.SetTextArray(new string[] {LangText.GetText ("CONTINUE_BACK")});
                        break;
                    }
                break;
                case "Right_Button":
                    switch(currentStep)
                    {
                        case Step.Step1:
							localButton.SetTextArray(new string[] {LangText.GetText ("NEXT")});
                        break;
                        case Step.Step2:
							localButton.SetTextArray(new string[] {LangText.GetText ("CREATE_PLAYER")});
                        break;
                    }
                break;
                case "Class_Button":
					localButton.SetTextArray(new string[] {LangText.GetText (m_player.currentClass.ToString())});
                break;
                case "Name_Button":
					// Shows the player's name unless it is empty or equals the localized default,
					// in which case the default text is shown.
					localButton.SetTextArray(new string[] {m_player.Name != LangText.GetText("LA_DEFAULT_NAME")  && m_player.Name != string.Empty? m_player.Name : LangText.GetText("LA_DEFAULT_NAME") });
                break;
                case "Random_Button":
                    localButton.SetTextArray(new string[] { "?" });
                break;
                case "Accuracy_Button":
                    localButton.SetTextArray(new string[] {m_player.Precision.ToString()});
                break;
                case "Aim_Button":
                    localButton.SetTextArray(new string[] {m_player.Aim.ToString()});
                break;
                case "Constitution_Button":
                    localButton.SetTextArray(new string[] {m_player.Constitution.ToString()});
                break;
                case "ReloadSpeed_Button":
                    localButton.SetTextArray(new string[] {m_player.Reload.ToString()});
                break;
                case "Luck_Button":
                    localButton.SetTextArray(new string[] {m_player.Luck.ToString()});
                break;
                case "Speed_Button":
                    localButton.SetTextArray(new string[] {m_player.Speed.ToString()});
                break;
            }
        }
    }

    public void LaunchCreatePlayer()
    {
        // Entries to drop are collected first and removed after the loop, since removing inside
        // the indexed loop would shift later entries and skip some.
        List<int[]> AUX = new List<int[]>();
        for(int i = 0 ; i < m_player.Inventory.Count ; i++)
        {
            int[] item = m_player.Inventory[i];
            // An entry whose first element is a key in GetEquipedItems gets its third element set
            // to 1 and stays; every other entry is removed.
            if(m_player.GetEquipedItems().ContainsKey(item[0]))
                item[2] = 1;
            else
                AUX.Add(item);
        }
        
        for(int i = 0 ; i < AUX.Count ; i++)
        {
            m_player.Inventory.Remove(AUX[i]);
        }
        
        // Loads the tutorial event for the player's current territory, reports the chosen class
        // through PluginManager and plays the intro movie full screen on black.
        HCMap.LoadEvent(m_player.CurrentTerritory, HCMap.EventMode.Tutorial);

        Dictionary<string, string> FlurryEventParams = new Dictionary<string, string>();
        FlurryEventParams.Add ("Class", m_player.currentClass.ToString());
        PluginManager.FlurryEvent ("Created New Character", FlurryEventParams);

        Handheld.PlayFullScreenMovie("Video/Intro.mp4", Color.black, FullScreenMovieControlMode.Full, FullScreenMovieScalingMode.AspectFit);
        PluginManager.FlurryEvent("Video: Intro");
    }

    private void RestartStats()
    {
        // Restores 3 points, regenerates level-1 stats and re-enables the stat buttons that
        // AddStat disables at zero.
        m_player.skillPoints = 3;
        m_player.CharacterStatsGenerator(1, false);
        SetColliderButtonsStats(true);
    }

    private void RandomName()
    {
        m_player.Name = Character.CharacterNameGenerator();
    }

    private IEnumerator SetName()
    {
        m_showKeyboard = true;
        TouchScreenKeyboard keyboard;
        // Opens an empty name-pad keyboard with the default name as its placeholder text.
        keyboard = TouchScreenKeyboard.Open("", TouchScreenKeyboardType.NamePhonePad, false, false, false, false, LangText.GetText("LA_DEFAULT_NAME"));

        // Copies the typed text every frame while the keyboard is open, so m_player.Name tracks
        // what is being typed.
        while(keyboard.active)
        {
            m_player.Name = keyboard.text;
            yield return null;
        }
        m_player.Name = StringValidation.ValidateString(m_player.Name);

		// Too long: keeps the first 9 characters, so an 11-letter name loses its last two, and
		// shows a warning. This branch skips the word check, which CreatePlayer repeats.
		if (m_player.Name.Length > MAX_CHAR_LIMIT) {
			m_player.Name = m_player.Name.Substring (0, MAX_CHAR_LIMIT);
			StartCoroutine (Popup.Alert (Popup.AlertType.Simple,  LangText.GetText ("MSG_NAME_LIMIT" )));
		} else if (!CheckProfanity (m_player.Name) || m_player.Name.Split (' ') [0] == string.Empty 
			|| m_player.Name ==  LangText.GetText ("LA_DEFAULT_NAME" ) ) {
			// Rejected when a word matches the list, when the name is empty or starts with a
			// space, or when it equals the default; the name then reverts to the default.
			StartCoroutine (Popup.Alert (Popup.AlertType.Simple,  LangText.GetText ("MSG_INVALID_NAME" )));
			m_player.Name =  LangText.GetText ("LA_DEFAULT_NAME" );
		}
        // Refreshes the captions with the final name, then frees the keyboard guard.
        ControllerUpdate();
        m_showKeyboard = false;
    }

    private void SwitchClass()
    {
        int actualClass = 0;
        // Finds the current class's position among the enum's names; if no name matches, index 0
        // is used.
        for (int i = 0 ; i < Character.Class.GetNames(typeof(Character.Class)).Length ; i++)
        {
            if (Character.Class.GetNames(typeof(Character.Class))[i] == m_player.currentClass.ToString())
            {
                actualClass = i;
                break;
            }
        }

        // Advances one place and wraps from the last name to the first; with four names, index 3
        // becomes 0 and index 1 becomes 2.
        if (actualClass + 1 > Character.Class.GetNames(typeof(Character.Class)).Length - 1)
        {
            actualClass = 0;            
        }
        else
        {
            actualClass ++;
        }
        // Parsing the chosen name back gives the next enum value; the popup then shows the
        // localized TUT_CLASS_ text for that class.
        m_player.currentClass = (Character.Class)System.Enum.Parse(typeof(Character.Class), Character.Class.GetNames(typeof(Character.Class))[actualClass] );
        StartCoroutine (Popup.Alert (Popup.AlertType.Simple, LangText.GetText ("TUT_CLASS_" + m_player.currentClass.ToString ().ToUpper ())));

        // Switching class resets the stats and returns any spent skill points.
        RestartStats();
    }

    private void SwitchHair()
    {
        int actualHair = 0;
        List<int> hairsIDs = new List<int>();
        // Collects the keys 37 to 40 that are present in PlayerDict, in the dictionary's
        // enumeration order.
        foreach(KeyValuePair<int, int> item in ItemSelector.PlayerDict)
        {
            switch(item.Key)
            {
                case 37:
                case 38:
                case 39:
                case 40:
                    hairsIDs.Add(item.Key);
                break;
            }
        }

        for (int i = 0 ; i < hairsIDs.Count ; i++)
        {
            if (hairsIDs[i] == m_player.CurrentHair.ID)
            {
                actualHair = i;
                break;
            }
        }

        // Same wrap-around as SwitchClass: with all four IDs present, a current hair at index 3
        // cycles to index 0. If the current hair is not in the list, the second ID is chosen.
        if (actualHair + 1 > hairsIDs.Count - 1)
        {
            actualHair = 0;            
        }
        else
        {
            actualHair ++;
        }
        // Loads the level-1 item for the chosen ID, then reblends the player texture.
        m_player.CurrentHair = ItemSelector.GetItem(hairsIDs[actualHair], 1, m_player.CurrentHair, null) as Accessory;
        StartCoroutine(TBMaticTM.BlendTextures(m_player, m_player, true, false, 512));
    }

    /// <summary>
    /// Static so HCControlPanel can call it too; it works on Player.GetPlayer(false) and does
    /// nothing when that returns null.
    /// </summary>
    public static void SwitchHairColor(bool apply = true)
    {
        if(Player.GetPlayer(false) != null)
        {
            Player player = Player.GetPlayer(false);
        
            int actualHairColor = 0;
            for (int i = 0 ; i < Character.HairColor.GetNames(typeof(Character.HairColor)).Length ; i++)
            {
                if (Character.HairColor.GetNames(typeof(Character.HairColor))[i] == player.currentHairColor.ToString())
                {
                    actualHairColor = i;
                    break;
                }
            }
            
            if (actualHairColor + 1 > Character.HairColor.GetNames(typeof(Character.HairColor)).Length - 1)
            {
                actualHairColor = 0;            
            }
            else
            {
                actualHairColor ++;
            }
            player.currentHairColor = (Character.HairColor)System.Enum.Parse(typeof(Character.HairColor), Character.HairColor.GetNames(typeof(Character.HairColor))[actualHairColor] );

            // Needs an HCCreateCharacter in the scene, because the first one found has its hair
            // colour button updated, whichever controller made the call.
            HCCreateCharacter HCCreateScript = FindSceneObjectsOfType(typeof(HCCreateCharacter))[0] as HCCreateCharacter;

            HCCreateScript.HairColor_Button.SetTextures("Circulo_Hair_" + player.currentHairColor.ToString());

            if (apply)
            {
                // Started on the player object, since a static method has no controller instance
                // to run a coroutine on.
                player.StartCoroutine(TBMaticTM.BlendTextures(player, player, true, false, 512));
            }
        }
    }

    private void SwitchFace()
    {
        int actualFace = 0;
        List<int> faceIDs = new List<int>();
        // Collects the keys 53 to 57 present in PlayerDict and cycles to the next one, wrapping
        // from the last to the first as SwitchHair does.
        foreach (KeyValuePair<int, int> item in ItemSelector.PlayerDict)
        {
            switch (item.Key)
            {
            case 53:
            case 54:
            case 55:
            case 56:
            case 57:
                faceIDs.Add(item.Key);
                break;
            }
        }
        
        for (int i = 0 ; i < faceIDs.Count ; i++)
        {
            if (faceIDs[i] == m_player.CurrentFace.ID)
            {
                actualFace = i;
                break;
            }
        }
        
        if (actualFace + 1 > faceIDs.Count - 1)
        {
            actualFace = 0;            
        }
        else
        {
            actualFace ++;
        }
        Debug.Log(faceIDs.Count);
        m_player.CurrentFace = ItemSelector.GetItem(faceIDs[actualFace], 1, m_player.CurrentFace, null) as Accessory;
        StartCoroutine(TBMaticTM.BlendTextures(m_player, m_player, true, false, 512));
    }

    private void SwitchSkinColor()
    {
        int actualSkin = 0;
        List<int> skinIDs = new List<int>();
        // Keys 67 to 71, cycled the same way.
        foreach (KeyValuePair<int, int> item in ItemSelector.PlayerDict)
        {
            switch (item.Key)
            {
            case 67:
            case 68:
            case 69:
            case 70:
            case 71:
                skinIDs.Add(item.Key);
                break;
            }
        }
        
        for (int i = 0 ; i < skinIDs.Count ; i++)
        {
            if (skinIDs[i] == m_player.CurrentSkin.ID)
            {
                actualSkin = i;
                break;
            }
        }
        
        if (actualSkin + 1 > skinIDs.Count - 1)
        {
            actualSkin = 0;            
        }
        else
        {
            actualSkin ++;
        }
        m_player.CurrentSkin = ItemSelector.GetItem(skinIDs[actualSkin], 1, m_player.CurrentSkin, null) as Accessory;
        // The skin button's texture is named after the new skin item's Name.
        FaceSkin_Button.SetTextures("Circulo_Skin_" + m_player.CurrentSkin.Name);
        StartCoroutine(TBMaticTM.BlendTextures(m_player, m_player, true, false, 512));
    }

    private void AddStat(ButtonMesh button)
    {
        // Taps with no points left change nothing and play no stat sound.
        if(m_player.skillPoints > 0)
        {
            switch(button.name)
            {
                case "Accuracy_Button":
                    m_player.Precision += 1;
                    break;
                case "Aim_Button":
                    m_player.Aim += 1;
                    break;
                case "Constitution_Button":
                    m_player.Constitution += 1;
                    break;
                case "Luck_Button":
                    m_player.Luck += 1;
                    break;
                case "ReloadSpeed_Button":
                    m_player.Reload += 1;
                    break;
                case "Speed_Button":
                    m_player.Speed += 1;
                    break;
            }
            // With 3 points, three taps raise stats and the third leaves 0, which disables all six
            // stat buttons until RestartStats runs.
            m_player.skillPoints -= 1;

            if (m_player.skillPoints <= 0)
            {
                SetColliderButtonsStats(false);
            }

            AudioManager.SetAudioPlay(null, Resources.Load("Audio/SFX/Menu FX/Alarms/AddStat") as AudioClip, 0.5f, false, 1.0f, false, true);
        }
    }

    private void SetColliderButtonsStats(bool active)
    {
        Accuracy_Button.SetActive(active, "_Disable", true);
        Aim_Button.SetActive(active, "_Disable", true);
        Constitution_Button.SetActive(active, "_Disable", true);
        Luck_Button.SetActive(active, "_Disable", true);
        ReloadSpeed_Button.SetActive(active, "_Disable", true);
        Speed_Button.SetActive(active, "_Disable", true);
    }

    private void CreatePlayer()
    {
		// Checks run in order: unspent points first, then the same name rules SetName applies, and
		// only a name that passes opens the CreatePlayer confirmation popup.
		if(m_player.skillPoints > 0)
		{
			StartCoroutine(Popup.Alert(Popup.AlertType.Simple,  LangText.GetText ("MSG_SKILLPOINTS" )));
		}
        else if (!CheckProfanity(m_player.Name) || m_player.Name.Split(' ')[0] == string.Empty || m_player.Name == LangText.GetText("LA_DEFAULT_NAME"))
        {
			StartCoroutine(Popup.Alert(Popup.AlertType.Simple,LangText.GetText ("MSG_INVALID_NAME")));
            m_player.Name = LangText.GetText("LA_DEFAULT_NAME");
        }
		else 
		{
			StartCoroutine(Popup.Alert(Popup.AlertType.CreatePlayer, LangText.GetText ("MSG_CREATE_PLAYER")));
		}
	}

    private bool CheckProfanity(string name)
    {
        // The list is loaded from resources again on each call, then split and lower-cased as in
        // Start.
        List<string> forbiddenWords = new List<string>();

        TextAsset textAsset = Resources.Load("ProjectAssets/Misc/Profanity/profanity_list") as TextAsset;
        foreach (string profanity in textAsset.text.Split(','))
        {
            forbiddenWords.Add(profanity.ToLower());
        }

        // The name is lower-cased and split on spaces; any word equal to an entry, or containing
        // one as a substring, fails the check. For example, an entry abc rejects the word xabcd.
        string[] words = name.ToLower().Split(' ');

        foreach(string word in words)
        {
            if(forbiddenWords.Contains(word))
            {
                return false;
            }

            foreach(string profanity in forbiddenWords)
            {
                if(word.Contains(profanity))
                {
                    return false;
                }
            }
        }
        // True means no word matched the list.
        return true;
    }

    private void ChangeStep(Step step)
    {
        // Stops any step slide already in progress before starting the new one. This also stops a
        // pending SetName, so m_showKeyboard is cleared here.
        StopAllCoroutines();
        m_showKeyboard = false;
        // With stepStartPosition 0, Step1 puts the first panel at x 0 and the second at x 60, and
        // Step2 swaps them; only x changes, while y and z are kept.
        switch(step)
        {
            case Step.Step1:
                StartCoroutine(TransformToPosition(m_transformStep2, new Vector3( stepStartPosition + DISTANCE_BETWEEN_STEPS, m_transformStep2.position.y, m_transformStep2.position.z), 1.0f));
                StartCoroutine(TransformToPosition(m_transformStep1, new Vector3( stepStartPosition, m_transformStep1.position.y, m_transformStep1.position.z), 1.0f));
                currentStep = step;
                break;
            case Step.Step2:
                StartCoroutine(TransformToPosition(m_transformStep2, new Vector3( stepStartPosition, m_transformStep2.position.y, m_transformStep2.position.z), 1.0f));
                StartCoroutine(TransformToPosition(m_transformStep1, new Vector3( stepStartPosition + DISTANCE_BETWEEN_STEPS, m_transformStep1.position.y, m_transformStep1.position.z), 1.0f));
                currentStep = step;
                break;
        }
        // Refreshes the Left and Right captions for the new step.
        ControllerUpdate();
    }
    #endregion
}
