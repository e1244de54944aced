using System;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;

// Each test starts the engine afresh with the game's scenes and a PlayerPrefs file of its own
public abstract class Game : IDisposable
{
    protected readonly string PrefsFile = Path.Combine(Path.GetTempPath(), "DreamMachine.Tests." + Guid.NewGuid().ToString("N") + ".json");

    protected Game()
    {
        Restart(PrefsFile);
    }

    public void Dispose()
    {
        File.Delete(PrefsFile);
    }

    // A new run of the game on the same machine: nothing kept but the saved PlayerPrefs
    protected static void Restart(string prefsFile)
    {
        EngineHost.Reset();
        PlayerPrefs.Path = prefsFile;
        Scenes.RegisterAll();
    }

    // Unity loads Boot, which goes on to Startup
    protected static void Boot()
    {
        SceneManager.LoadScene("Boot");
        EngineHost.Step();
        EngineHost.Step();
    }

    protected static void StartLevel(int sceneIndex)
    {
        GameMaster.instance.StartGame(sceneIndex);
        EngineHost.Step();
    }

    protected static T Find<T>(string name)
    {
        return EngineHost.Find(name).GetComponent<T>();
    }

    // What the game logs while the action runs
    protected static string Log(Action action)
    {
        TextWriter console = Console.Out;
        StringWriter log = new StringWriter();
        Console.SetOut(log);
        try
        {
            action();
        }
        finally
        {
            Console.SetOut(console);
        }
        return log.ToString();
    }
}
