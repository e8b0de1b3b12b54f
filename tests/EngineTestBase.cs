using System;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each test starts from a clean engine and its own data folder, with the shipped Resources. The
/// builders make what a scene or prefab would hold; Tap drives the phone's touch through frames.
/// </summary>
public abstract class EngineTestBase : IDisposable
{
    protected readonly string m_dataPath;

    protected EngineTestBase()
    {
        Engine.Reset();
        m_dataPath = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));
        Application.SetPersistentDataPath(m_dataPath);
    }

    public virtual void Dispose()
    {
        Engine.Reset();
        try { Directory.Delete(m_dataPath, true); } catch (IOException) { }
    }

    protected static Camera MainCamera()
    {
        GameObject go = new GameObject("Main Camera");
        go.tag = "MainCamera";
        Camera cam = go.AddComponent<Camera>();
        cam.orthographic = true;
        go.transform.position = new Vector3(0f, 0f, -10f);
        return cam;
    }

    /// <summary>A ButtonMesh as a scene holds it: renderer, collider, and text meshes as children.</summary>
    protected static ButtonMesh Button(string name, Vector3 position, Transform parent = null, int texts = 0)
    {
        GameObject go = new GameObject(name);
        if (parent != null) go.transform.parent = parent;
        go.transform.position = position;
        ButtonMesh button = go.AddComponent<ButtonMesh>();
        button.m_textMeshArray = new TextMesh[texts];
        for (int i = 0; i < texts; i++)
        {
            GameObject label = new GameObject(name + "_Text" + i);
            label.transform.parent = go.transform;
            button.m_textMeshArray[i] = label.AddComponent<TextMesh>();
        }
        return button;
    }

    protected static Vector2 ScreenOf(Component c)
    {
        Vector3 s = Camera.main.WorldToScreenPoint(c.transform.position);
        return new Vector2(s.x, s.y);
    }

    /// <summary>A finger down and up on the object, then frames until the game has taken it.</summary>
    protected static void Tap(Component c, float seconds = 0.2f)
    {
        Input.Tap(ScreenOf(c));
        Engine.Run(seconds);
    }
}
