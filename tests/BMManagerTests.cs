using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class BMManagerTests : EngineTestBase
{
    readonly List<ButtonMesh> m_returned = new List<ButtonMesh>();

    void Record(ButtonMesh button) { m_returned.Add(button); }

    [Fact]
    public void TapReachesTheButtonUnderTheFingerAndEmptySpaceGivesNull()
    {
        MainCamera();
        new GameObject("Manager").AddComponent<BMManager>();
        ButtonMesh play = Button("Play_Button", new Vector3(2f, 1f, 0f));
        BMManager.ReturnButton += Record;
        try
        {
            Input.Tap(ScreenOf(play));
            Engine.Run(0.2f);
            Input.Tap(new Vector2(5f, 5f));
            Engine.Run(0.2f);
        }
        finally
        {
            BMManager.ReturnButton -= Record;
        }
        Assert.Equal(2, m_returned.Count);
        Assert.Same(play, m_returned[0]);
        Assert.Null(m_returned[1]);
    }
}
