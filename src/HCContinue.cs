/*
 * Builds the continue menu. It reads the saved games from DataBase, turns them into one Hashtable
 * row per game and hands the rows to a ScrollList. A slot press loads the WorldMap scene and
 * passes the button ID to HCManager.LoadFactions. The back button returns the menu to MAIN. The
 * list is rebuilt through ControllerUpdate each time the panel becomes active.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
public class HCContinue : HUDController {
    public ButtonMesh Back_Button;
    public ScrollList Continue_Scroll;
    public GameObject Continue_List;
    public List<Hashtable> m_continueHashtable = new List<Hashtable>();
    public override void Start()
    {
        base.Start();
        Back_Button.SetTextArray(new string[] { LangText.GetText("CONTINUE_BACK") });
        if (m_active)
        {
            // base.Start has already run ControllerUpdate through SetUp. LoadDataFile clears the
            // row list first, so this second call rebuilds the rows rather than duplicating them.
            LoadDataFile();
        }
    }
    public override void SetButtonAction(ButtonMesh button)
    {
        base.SetButtonAction(button);
        foreach (ButtonMesh button_Mesh in m_buttonMeshList)
        {
            if (button == button_Mesh)
            {
                switch (button.name)
                {
                    case "ContinueSlot_Button" :
                       LoadFile(button.m_ID);
                                       break;
                    case "Back_Button" :
                        LaunchBack();                     
                        break;
                }
                break;
            
            }
        }
    }
    public override void ControllerUpdate()
    {
        if (m_active) {
            LoadDataFile();
        }
    }
    public override void SetActive(bool _value, bool doTransition = true)
    {

        if (_value)
        {
            Continue_List.active = true;
            // When the panel is reopened after a hide, m_active is still false here, so this call
            // does nothing. With a transition, base.SetActive comes back into this method as
            // SetActive(true, false) after 0.25 s, and the list is rebuilt once base has set
            // m_active.
            ControllerUpdate();
        }
        else
        {
            Continue_List.active = false;
        }
        base.SetActive(_value,doTransition);

    }
    void LaunchBack()
    {
        Menu.GetMenu().m_currentState = Menu.States.MAIN;
        Menu.LaunchSetMode();
        AudioManager.SetAudioPlay(null, Resources.Load("Audio/SFX/Menu FX/Buttons/Click") as AudioClip, 0.5f, false, 1f, false, true);
    }
    void LoadFile(int ID) {
        // Stops any earlier LoadGame on this behaviour, so a second slot press restarts the load
        // instead of running two loads at once.
        StopAllCoroutines();
        StartCoroutine(LoadGame(ID));
    }
    void LoadDataFile()
    {
        m_continueHashtable.Clear();
        int gamesAmount= DataBase.CountGames();
        for (int i = 0; i < gamesAmount; i++ )
        DataBase.ReadGame(DataBase.GetGamesID()[i]);
        for (int i = 0; i < gamesAmount; i++)
        {
            string textureName = "Box_Double";
            // Row 0 is labelled with the autosave text instead of a stored name. The other fields
            // come from DataBase arrays at the same index i.
            string[] textArray = { i == 0 ? LangText.GetText("LA_AUTOSAVE") : DataBase.m_name[i], DataBase.m_date[i], LangText.GetText("LA_LVL")+" " +DataBase.m_level[i], LangText.GetText("LOAD") };
            Hashtable ht = new Hashtable();
            ht.Add("TextureName", textureName);
            ht.Add("AtlasType", AtlasResources.AtlasType.Generic);
            ht.Add("Strings", textArray);
            ht.Add("ButtonID", i);
            m_continueHashtable.Add(ht);
        }
        Continue_Scroll.SetUp(m_continueHashtable, ScrollList.Direction.DEFAULT, ScrollList.Alignment.DEFAULT);
        UpdateLists(transform);
    }
   IEnumerator LoadGame(int id)
    {
        AudioManager.StopAudioPlay();
        // Keeps this object alive across the scene load so the coroutine can resume. After
        // LoadFactions is started on the manager's own object, this object is destroyed.
        DontDestroyOnLoad(gameObject);
        AudioManager.SetAudioPlay(null, Resources.Load("Audio/SFX/Menu FX/Buttons/Click") as AudioClip, 0.5f, false, 1f, false, true);
        AsyncOperation async = Application.LoadLevelAsync("WorldMap");
        yield return async;
        HCManager manager = HCManager.GetHCManager();
        manager.StartCoroutine(manager.LoadFactions(id, true));
        DestroyObject(this.gameObject);
    }
}
