using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class BMManagerTests : EngineTestBase
{
    readonly List<ButtonMesh> m_returned = new List<ButtonMesh>();

    void Record(ButtonMesh button) { m_returned.Add(button); }

    [Fact]
    public void TapToContinueReachesTheMainMenuThroughMenusHandler()
    {
        MainCamera();
        Menu menu = Engine.BuildPrefab(() => new GameObject("Menu")).AddComponent<Menu>();
        HCMain main = new GameObject("HCMain").AddComponent<HCMain>();
        main.transform.parent = menu.transform;
        main.TapToContinue_Button = Button("TapToContinue_Button", new Vector3(0f, -2f, 0f), main.transform, 1);
        main.NewGame_Button = Button("NewGame_Button", new Vector3(0f, 3f, 0f), main.transform, 1);
        main.OddlandLogo = Button("OddlandLogo", new Vector3(-5f, 3f, 0f), main.transform);
        main.logo_oddland = new GameObject("logo_oddland").transform;
        main.logo_company = new GameObject("logo_company").transform;
        menu.m_HCMain = main;
        HCContinue continueScreen = new GameObject("HCContinue").AddComponent<HCContinue>();
        continueScreen.Back_Button = Button("Back_Button", new Vector3(5f, -3f, 0f), continueScreen.transform, 1);
        continueScreen.Continue_List = new GameObject("Continue_List");
        continueScreen.Continue_Scroll = Button("Continue_Scroll", new Vector3(0f, 0f, 5f), continueScreen.Continue_List.transform).gameObject.AddComponent<ScrollList>();
        continueScreen.Continue_Scroll.m_viewArea = continueScreen.Continue_Scroll.collider;
        continueScreen.Continue_Scroll.parentObject = Button("ContinueSlot_Button", new Vector3(0f, 0f, 5f), continueScreen.Continue_List.transform, 4);
        menu.m_HCContinue = continueScreen;
        Engine.AddToScene(menu.gameObject);
        Engine.Run(0.1f);
        menu.m_currentState = Menu.States.MAIN;
        Menu.LaunchSetMode();
        Engine.Run(1f);

        Tap(main.TapToContinue_Button, 3f);

        // HCMain.LaunchTapToContinue moved the tap button off screen and New Game to the centre line.
        Assert.Equal(-30f, main.TapToContinue_Button.transform.position.x, 1);
        Assert.InRange(main.NewGame_Button.transform.position.y, -0.1f, 0.1f);
    }

    [Fact]
    public void ATapGivesTheButtonAndEmptySpaceGivesNull()
    {
        MainCamera();
        new GameObject("Manager").AddComponent<BMManager>();
        ButtonMesh play = Button("Play_Button", new Vector3(2f, 1f, 0f));
        BMManager.ReturnButton += Record;
        try
        {
            Tap(play);
            Input.Tap(new Vector2(5f, 5f));
            Engine.Run(0.2f);
        }
        finally
        {
            BMManager.ReturnButton -= Record;
        }
        Assert.Equal(new ButtonMesh[] { play, null }, m_returned);
    }

    [Fact]
    public void ReleaseAfterADragEndsTheDragAndIsNoClick()
    {
        MainCamera();
        new GameObject("Manager").AddComponent<BMManager>();
        ButtonMesh slider = Button("Slider", Vector3.zero);
        slider.m_draggable = true;
        List<ButtonMesh> ended = new List<ButtonMesh>();
        slider.EndDragHandler += b => ended.Add(b);
        BMManager.ReturnButton += Record;
        try
        {
            Vector2 at = ScreenOf(slider);
            Input.Press(at);
            Input.Move(at + new Vector2(5f, 0f));
            Engine.Run(0.1f);
            Assert.Equal(ButtonMesh.ButtonState.DRAGGING, slider.GetButtonState());
            Input.Release();
            Engine.Run(0.1f);
        }
        finally
        {
            BMManager.ReturnButton -= Record;
        }
        Assert.Equal(new[] { slider }, ended);
        Assert.Equal(ButtonMesh.ButtonState.OFF, slider.GetButtonState());
        Assert.Empty(m_returned);
    }
}
