/*
 * Checks what BMManager reports on its static ReturnButton event. A tap on a button gives that
 * button, and a tap on empty space gives null. Releasing a button that is being dragged ends the
 * drag, puts the button back to OFF and reports no click.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class BMManagerTests : EngineTestBase
{
    readonly List<ButtonMesh> m_returned = new List<ButtonMesh>();

    void Record(ButtonMesh button) { m_returned.Add(button); }

    [Fact]
    public void ATapGivesTheButtonAndEmptySpaceGivesNull()
    {
        MainCamera();
        new GameObject("Manager").AddComponent<BMManager>();
        ButtonMesh play = Button("Play_Button", new Vector3(2f, 1f, 0f));
        BMManager.ReturnButton += Record;
        // The handler is removed in finally, so it leaves the static event even if a frame throws.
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
            // Five pixels of movement while pressed is enough to put the button into DRAGGING
            // before the release.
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
