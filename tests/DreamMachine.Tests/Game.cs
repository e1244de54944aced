using System;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

// Each test starts the engine afresh with the game's scenes and a PlayerPrefs file of its own
public abstract class Game : IDisposable
{
    /// <summary>
    /// A new file name per instance; xUnit makes one instance per test, so no test sees another's
    /// saved prefs.
    /// </summary>
    protected readonly string PrefsFile = Path.Combine(Path.GetTempPath(), "DreamMachine.Tests." + Guid.NewGuid().ToString("N") + ".json");

    protected Game()
    {
        // Runs before every test, so each one starts on a fresh engine.
        Restart(PrefsFile);
    }

    public void Dispose()
    {
        // File.Delete does not throw for a missing file, so a test that never saved prefs still
        // disposes.
        File.Delete(PrefsFile);
    }

    // A new run of the game on the same machine: nothing kept but the saved PlayerPrefs
    protected static void Restart(string prefsFile)
    {
        EngineHost.Reset();
        EngineHost.PlayerPrefsPath = prefsFile;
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

    // A level of the test's own, built after the game's scenes and started from the frontend's way in
    protected static void PlayLevel(Action<Transform> build, bool boot = true)
    {
        Vector3 focus = new Vector3(1.5f, 0, 1.5f);
        // Registered before Boot, so the scene exists by the time StartLevel asks for it.
        EngineHost.RegisterScene("TestLevel", () =>
        {
            GameObject level = Scenes.Make("TestLevel");
            level.AddComponent<LevelManager>().Theme = Scenes.Theme(level.transform);
            build(level.transform);
            FlyingMagnet magnet = Scenes.Magnet(focus);
            Scenes.CameraRig(level, magnet.transform, focus);
        });
        if (boot)
        {
            Boot();
        }
        // The index after LevelTwo, where this test level is registered.
        StartLevel(Scenes.LevelTwo + 1);
    }

    // Frames until the robot walks on its own after the magnet's drop
    protected static PlayerScript Landed(string name = "Robot")
    {
        PlayerScript robot = Find<PlayerScript>(name);
        // At most 600 frames, so a robot that never walks fails the Assert below instead of
        // hanging the test.
        for (int i = 0; i < 600 && robot.PlayerState != PlayerScript.State.Walking; i++)
        {
            EngineHost.Step();
        }
        Assert.Equal(PlayerScript.State.Walking, robot.PlayerState);
        return robot;
    }

    // Frames until the condition holds, up to a limit in seconds; false if it never did
    protected static bool Until(Func<bool> condition, float seconds)
    {
        // Up to seconds / FrameTime frames: a 1 s limit with a 0.25 s frame steps at most 4 times.
        for (int i = 0; i < seconds / EngineHost.FrameTime; i++)
        {
            if (condition())
            {
                return true;
            }
            EngineHost.Step();
        }
        // One last check, so a condition that came true on the final frame still counts.
        return condition();
    }

    protected static void Near(Vector3 expected, Vector3 actual, float tolerance = 0.01f)
    {
        Assert.True(Vector3.Distance(expected, actual) <= tolerance, "Expected " + expected + " but was " + actual);
    }

    // Where a point of the world is on the screen, moved by some pixels
    protected static Vector2 ScreenPoint(Vector3 world, float dx = 0, float dy = 0)
    {
        Vector3 screen = Camera.main.WorldToScreenPoint(world);
        return new Vector2(screen.x + dx, screen.y + dy);
    }

    // A finger round the cog from its right, under it, to its left: half a turn
    protected static void TurnHalfRound(string cogName)
    {
        Vector3 cog = EngineHost.Find(cogName).transform.position;
        // Screen y grows upwards, so -30 is under the cog.
        EngineHost.TouchDown(ScreenPoint(cog, 30, 0));
        EngineHost.Step();
        EngineHost.TouchMove(ScreenPoint(cog, 0, -30));
        EngineHost.Run(0.5f);
        EngineHost.TouchMove(ScreenPoint(cog, -30, 0));
        EngineHost.Run(0.5f);
        EngineHost.TouchUp();
        EngineHost.Run(1.0f);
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
            // Restored in finally so a throwing action does not leave later output captured; the
            // exception still propagates.
            Console.SetOut(console);
        }
        return log.ToString();
    }
}
