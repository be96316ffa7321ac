/*
 * Gives every test its own engine state: a unique temp folder as persistentDataPath, dataPath
 * taken from the assembly's "Assets" metadata, and a reset PlayerLoop. Dispose resets the loop
 * again and deletes the folder.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;

// A fresh engine for each test: PlayerPrefs in a temp folder, no objects, no scenes.
public abstract class EngineTest : IDisposable
{
    protected readonly string dataFolder;

    protected EngineTest()
    {
        dataFolder = Path.Combine(Path.GetTempPath(), "dstore-test-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dataFolder);
        Application.persistentDataPath = dataFolder;
        Application.dataPath = typeof(EngineTest).Assembly.GetCustomAttributes<AssemblyMetadataAttribute>().First(a => a.Key == "Assets").Value;
        PlayerLoop.Reset();
    }

    public virtual void Dispose()
    {
        PlayerLoop.Reset();
        // A folder that is still locked is left behind instead of failing the test.
        try { Directory.Delete(dataFolder, true); } catch (IOException) { }
    }
}
