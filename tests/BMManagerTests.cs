using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class BMManagerTests : EngineTestBase
{
    readonly List<ButtonMesh> m_returned = new List<ButtonMesh>();

    void Record(ButtonMesh button) { m_returned.Add(button); }

    static Camera MainCamera()
    {
        GameObject go = new GameObject("Main Camera");
        go.tag = "MainCamera";
        Camera cam = go.AddComponent<Camera>();
        cam.orthographic = true;
        go.transform.position = new Vector3(0f, 0f, -10f);
        return cam;
    }

    static ButtonMesh Button(string name, Vector3 position)
    {
        GameObject go = new GameObject(name);
        go.transform.position = position;
        ButtonMesh button = go.AddComponent<ButtonMesh>();
        button.m_textMeshArray = new TextMesh[0];
        return button;
    }

    static Vector2 ScreenOf(Component c)
    {
        Vector3 s = Camera.main.WorldToScreenPoint(c.transform.position);
        return new Vector2(s.x, s.y);
    }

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
