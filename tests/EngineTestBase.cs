using System;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each test starts from a clean engine, its own data folder and the shipped Resources.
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
}
