using System;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Each test gets its own persistent data folder, never the user's, and an empty scene.</summary>
public abstract class Sandbox : IDisposable
{
    protected readonly string folder = Path.Combine(Path.GetTempPath(), "program-tests-" + Guid.NewGuid().ToString("N"));

    protected Sandbox()
    {
        Directory.CreateDirectory(folder);
        Application.persistentDataPath = folder;
        Application.platform = RuntimePlatform.LinuxPlayer;
        UnityEngine.Screen.width = 1280; UnityEngine.Screen.height = 720;
        EngineLoop.Clear();
        // Keys and the button that another test left down go up; the empty frame ends the events.
        Input.SetMouseButton(0, false);
        Input.touches.Clear();
        foreach (KeyCode key in Enum.GetValues<KeyCode>()) Input.SetKey(key, false);
        EngineLoop.Frame(0f);
    }

    public virtual void Dispose()
    {
        EngineLoop.Clear();
        Directory.Delete(folder, true);
    }
}
