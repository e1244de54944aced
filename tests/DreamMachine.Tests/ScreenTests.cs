/*
 * Walks the screens and scene flow from boot: saved prefs read at startup, the frontend and its
 * overlays, a level's intro and save point, the results and upgrade screens, the pause menu and
 * the HUD timer. Tests set prefs before Boot when they want saved data, then drive GameMaster,
 * controllers or keys. Scene loads and screen changes show up a frame later, so the engine is
 * stepped before asserting. FinishLevelTwo and PauseMenu bundle steps that several tests repeat.
 */
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

// Boot and scene flow, frontend, level start, results screen, HUD and pause menu
public class ScreenTests : Game
{
    /// <summary>
    /// Reads the active scene's name on each use, so it reflects the latest load.
    /// </summary>
    static string Scene { get { return SceneManager.GetActiveScene().name; } }

    static string Text(string name) { return Find<Text>(name).text; }

    [Fact]
    public void BootLoadsTheSavedDataThenStartupAndALevelGetsTheHUD()
    {
        // Prefs are written before Boot so the load reads them. The 60 points give upgrade 1, and
        // the SFX volume reaches the mixer.
        PlayerPrefs.SetInt("PlayerScore", 60);
        PlayerPrefs.SetFloat("SFXVolume", -5f);
        string log = Log(() =>
        {
            Boot();
            GameMaster.instance.BackToFrontend();
            EngineHost.Step();
        });

        Assert.Contains("Check info: Sig - 0, PackageName - None", log);
        // Across boot and the frontend load, the device-language line is logged exactly once.
        Assert.Single(System.Text.RegularExpressions.Regex.Matches(log, "device language"));
        Assert.Equal(60, SaveLoad.instance.CurrentScore);
        Assert.Equal(1, SaveLoad.instance.CurrentUpgrade);
        float volume;
        Assert.True(SaveLoad.instance.MasterMixer.GetFloat("SFXVol", out volume));
        Assert.Equal(-5f, volume);
        Assert.Equal("Frontend", Scene);
        // The frontend has no HUD; starting a level creates one and counts a play.
        Assert.Null(EngineHost.Find("InGameHUD(Clone)"));

        StartLevel(Scenes.LevelTwo);
        Assert.True(EngineHost.Find("InGameHUD(Clone)").activeInHierarchy);
        Assert.Equal(1, SaveLoad.instance.NumPlays);
    }

    [Fact]
    public void TheFrontendClockStopsAtTheLevelsCompletedAndPlayStartsThatLevel()
    {
        PlayerPrefs.SetInt("LevelsCompleted", 2);
        Boot();
        GameMaster.instance.BackToFrontend();
        EngineHost.Step();

        // With two levels completed, half a turn of the cog stops at 36 degrees and leaves the
        // clock animation at 0.1.
        TurnHalfRound("FrontendCog");
        Assert.Equal(36f, EngineHost.Find("FrontendCog").transform.localRotation.eulerAngles.y, 1);
        Assert.Equal(0.1f, Find<Animation>("Clock")["ClockAnim"].normalizedTime, 3);

        // Play is sent to the canvas as a message. After a frame, Level2 is running and one game
        // has been counted.
        EngineHost.Find("FrontendCanvas").SendMessage("Play");
        EngineHost.Step();
        Assert.Equal("Level2", Scene);
        Assert.Equal(1, SaveLoad.instance.NumGames);
    }

    [Fact]
    public void OptionsAndMessageScreensBlockTheFrontendAndCreditsLoad()
    {
        // Credits is registered to the startup scene so that LoadCredits has a scene to load.
        EngineHost.RegisterScene("Credits", Scenes.Startup);
        Boot();
        GameMaster.instance.BackToFrontend();
        EngineHost.Step();
        GameMaster master = GameMaster.instance;
        CanvasGroup group = Find<CanvasGroup>("FrontendCanvas");

        // While options show, the frontend canvas and in-game input are both blocked; hiding the
        // options restores both.
        master.ShowOptionsScreen();
        Assert.False(group.interactable);
        Assert.False(master.IsAllowedInGameInput());
        Assert.True(master.IsShowingOptionsScreen());
        master.HideOptionsScreen();
        Assert.True(group.interactable);
        Assert.True(master.IsAllowedInGameInput());

        master.ShowGDMessageScreen();
        Assert.False(group.interactable);
        Assert.False(master.IsAllowedInGameInput());
        // After hiding, the message screen needs a frame before its clone is gone.
        master.HideGDMessageScreen();
        EngineHost.Step();
        Assert.True(group.interactable);
        Assert.Null(EngineHost.Find("GDMessageScreen(Clone)"));

        master.LoadCredits();
        EngineHost.Step();
        Assert.Equal("Credits", Scene);
    }

    [Fact]
    public void ASavableLevelWaitsForItsIntroOnceAndTheTimerStartsWhenTheRobotLands()
    {
        Boot();
        StartLevel(Scenes.LevelTwo);
        PlayerScript robot = Find<PlayerScript>("Robot");
        Assert.NotNull(EngineHost.Find("IntroScreen(Clone)"));
        // A savable level holds the robot in Invalid with input blocked while the intro shows,
        // even after three seconds.
        EngineHost.Run(3.0f);
        Assert.Equal(PlayerScript.State.Invalid, robot.PlayerState);
        Assert.False(GameMaster.instance.IsAllowedInGameInput());

        // Hiding the intro releases the robot to the magnet at once. Input is allowed only after
        // landing, and the timer then measures the five seconds that follow.
        EngineHost.Find("GameMaster").SendMessage("HideIntroScreen");
        Assert.Equal(PlayerScript.State.WaitingForMagnet, robot.PlayerState);
        Landed();
        Assert.True(GameMaster.instance.IsAllowedInGameInput());
        EngineHost.Run(5.0f);
        GameManager.instance.CaptureLevelTimer();
        Assert.Equal(5.0f, GameManager.instance.LevelCompleteTime, 1);

        // Played again, the level starts at once
        GameMaster.instance.ReloadCurrentScene();
        EngineHost.Step();
        // On the reload, no intro is created and the robot goes straight to WaitingForMagnet.
        Assert.Null(EngineHost.Find("IntroScreen(Clone)"));
        Assert.Equal(PlayerScript.State.WaitingForMagnet, Find<PlayerScript>("Robot").PlayerState);
    }

    [Fact]
    public void AfterASavePointTheMagnetDropsTheRobotThere()
    {
        PlayLevel(level =>
        {
            for (int z = 0; z < 4; z++)
            {
                Scenes.Block(level, new Vector3(0, 0, z));
            }
            // The save point is the third of four blocks. Its button mesh gets a renderer so the
            // material switch can be checked.
            TriggerLevelObject save = EngineHost.Find("Block_0_0_2").AddComponent<TriggerLevelObject>();
            save.Type = TriggerLevelObject.TriggerType.SavePoint;
            save.ButtonMesh = Scenes.Make("SaveMesh", save.transform, new Vector3(0, 0.5f, 0));
            save.ButtonMesh.AddComponent<MeshRenderer>();
            save.SavePointOnMaterial = new Material("SaveOn");
            Scenes.Robot(level, Vector3.zero);
        });
        // Not a savable level: the robot comes at once
        Assert.Equal(PlayerScript.State.WaitingForMagnet, Find<PlayerScript>("Robot").PlayerState);
        PlayerScript robot = Landed();
        // The robot reaches the save point within three seconds, which switches the button to the
        // on material.
        Assert.True(Until(() => GameMaster.instance.HasSavePoint, 3));
        Assert.Equal("SaveOn", Find<MeshRenderer>("SaveMesh").sharedMaterial.name);

        // After a reload, the magnet drops the robot on the save block, half a unit up.
        GameMaster.instance.ReloadCurrentScene();
        EngineHost.Step();
        robot = Landed();
        Near(new Vector3(0, 0.5f, 2), robot.transform.position);
    }

    /// <summary>
    /// Finishes level two in the order the game needs: intro hidden, robot landed, timer started,
    /// run and captured, then a frame for the results screen to appear.
    /// </summary>
    static void FinishLevelTwo(float seconds)
    {
        GameMaster.instance.HideIntroScreen();
        Landed();
        GameManager.instance.StartLevelTimer();
        EngineHost.Run(seconds);
        GameManager.instance.CaptureLevelTimer();
        GameMaster.instance.ShowResultsScreen();
        EngineHost.Step();
    }

    [Fact]
    public void TheResultsScreenShowsTheTimesAndPointsThenTheUpgrade()
    {
        Boot();
        StartLevel(Scenes.LevelTwo);
        // A level may have no vignette to fade with
        GameManager.instance.Vignette = null;
        FinishLevelTwo(20.5f);

        // 20.5 s shows as "0:20", with seconds cut down to whole ones.
        Assert.Equal("0:20", Text("CurrentTime"));
        Assert.Equal("0:20", Text("BestTime"));
        Assert.Equal("New best time!", Text("Description"));
        Assert.Equal("66", Text("AddPoints"));
        Assert.Equal("66", Text("TotalScore"));
        Assert.Equal("2", Text("Level"));
        Assert.False(EngineHost.Find("ResultsScreen(Clone)").transform.Find("NextUpgrade").gameObject.activeSelf);
        CanvasGroup group = Find<CanvasGroup>("ResultsScreen(Clone)");
        // The results fade from alpha 0 to 1 within 0.8 s. The upgrade screen comes only after
        // another second and makes the results non-interactable.
        Assert.Equal(0f, group.alpha, 2);
        EngineHost.Run(0.8f);
        Assert.Equal(1f, group.alpha, 1);
        Assert.Null(EngineHost.Find("UpgradeScreen(Clone)"));
        EngineHost.Run(1.0f);
        Assert.NotNull(EngineHost.Find("UpgradeScreen(Clone)"));
        Assert.False(group.interactable);

        // Closing the upgrade screen makes the results interactable again and selects NextLevel.
        GameMaster.instance.HideUpgradeScreen();
        Assert.True(group.interactable);
        Assert.Equal("NextLevel", EventSystem.current.currentSelectedGameObject.name);
    }

    [Fact]
    public void OnlyABetterTimeEarnsMoreTimePointsAndTheResultsCompareItWithTheBestTime()
    {
        Boot();
        StartLevel(Scenes.LevelTwo);
        FinishLevelTwo(20.5f);
        // Restart reloads Level2 after a frame, so another run can be timed.
        Find<UIResultsController>("ResultsScreen(Clone)").Restart();
        EngineHost.Step();
        Assert.Equal("Level2", Scene);

        FinishLevelTwo(25.5f);
        // 25.5 s is slower than the best of 20.5, so only the finishing point is paid and the best
        // stays. The 5 second gap goes into the description, and 66 points are still short of 150.
        Assert.Equal(1, GameManager.instance.AwardPoints);
        Assert.Equal(20.5f, GameManager.instance.PreviousCompleteTime, 2);
        Assert.Equal(20.5f, SaveLoad.instance.BestTimes[1], 2);
        Assert.False(GameMaster.instance.PendingUpgrade);
        Assert.Equal("Slower than your best by 5 seconds", Text("Description"));
        Assert.Equal("Next upgrade at 150 points", Text("NextUpgrade"));
        Find<UIResultsController>("ResultsScreen(Clone)").Restart();
        EngineHost.Step();

        // 67 points for 19.5 s against 65 for the old best
        FinishLevelTwo(19.5f);
        // The award is the finishing point plus only the gain in time points. BestTime still shows
        // the previous best, 0:20, although BestTimes already holds 19.5.
        Assert.Equal(1 + 2, GameManager.instance.AwardPoints);
        Assert.Equal(19.5f, SaveLoad.instance.BestTimes[1], 2);
        Assert.Equal(66 + 1 + 3, SaveLoad.instance.CurrentScore);
        Assert.Equal("Faster than your best by 1 second!", Text("Description"));
        Assert.Equal("0:19", Text("CurrentTime"));
        Assert.Equal("0:20", Text("BestTime"));
        // Level two is the last: next goes to the frontend, after the fade
        Find<UIResultsController>("ResultsScreen(Clone)").LoadNextLevel();
        EngineHost.Run(1.1f);
        Assert.Equal("Frontend", Scene);

        StartLevel(Scenes.LevelTwo);
        FinishLevelTwo(19.7f);
        // 19.7 s against a best of 19.5 s is reported as the same time.
        Assert.Equal("Same as your best time", Text("Description"));
        Find<UIResultsController>("ResultsScreen(Clone)").Exit();
        EngineHost.Step();
        Assert.Equal("Frontend", Scene);
    }

    [Fact]
    public void EscapeOpensThePauseMenuWhichPausesTheLevelAndContinueResumes()
    {
        Boot();
        SaveLoad.instance.AddPoints(60);
        StartLevel(Scenes.LevelTwo);
        GameMaster.instance.HideIntroScreen();
        Landed();

        // Escape opens the pause menu after a frame: time scale 0, audio paused, and both input
        // and HUD blocked. A second frame is needed before the menu's texts are filled.
        EngineHost.PressKey(KeyCode.Escape);
        EngineHost.Step();
        Assert.Equal(0f, Time.timeScale);
        Assert.True(AudioListener.pause);
        Assert.False(GameMaster.instance.IsAllowedInGameInput());
        Assert.False(GameMaster.instance.HUDGroup.interactable);
        EngineHost.Step();
        Assert.Equal("60", Text("Score"));
        Assert.Equal("2", Text("Level"));
        Assert.Equal("Next upgrade at 150 points", Text("NextUpgrade"));

        // A second Escape closes the menu. After two frames it is gone, and time, audio and input
        // are back.
        EngineHost.PressKey(KeyCode.Escape);
        EngineHost.Step();
        EngineHost.Step();
        Assert.Null(EngineHost.Find("PauseMenu(Clone)"));
        Assert.Equal(1f, Time.timeScale);
        Assert.False(AudioListener.pause);
        Assert.True(GameMaster.instance.IsAllowedInGameInput());
    }

    /// <summary>
    /// Opens the pause menu and returns its controller once a frame has created it.
    /// </summary>
    static UIController PauseMenu()
    {
        GameMaster.instance.ShowPauseMenu();
        EngineHost.Step();
        return Find<UIController>("PauseMenu(Clone)");
    }

    [Fact]
    public void ThePauseMenuButtonsGoWhereTheySay()
    {
        Boot();
        StartLevel(Scenes.LevelTwo);

        // Each button loads after a frame, and the time scale is back at 1. LoadNextLevel from
        // Level2 goes to the frontend.
        PauseMenu().LoadPreviousLevel();
        EngineHost.Step();
        Assert.Equal("Level1", Scene);
        Assert.Equal(1f, Time.timeScale);
        PauseMenu().LoadNextLevel();
        EngineHost.Step();
        Assert.Equal("Level2", Scene);
        PauseMenu().Restart();
        EngineHost.Step();
        Assert.Equal("Level2", Scene);
        PauseMenu().LoadNextLevel();
        EngineHost.Step();
        Assert.Equal("Frontend", Scene);
        StartLevel(Scenes.LevelOne);
        PauseMenu().BackToFrontend();
        EngineHost.Step();
        Assert.Equal("Frontend", Scene);
    }

    [Fact]
    public void TheHUDTimerBarRunsDownAgainstTheBestTime()
    {
        Boot();
        StartLevel(Scenes.LevelTwo);
        FinishLevelTwo(20.5f);
        // After a first finish at 20.5 s, the reloaded level shows the timer bar measured against
        // that best.
        GameMaster.instance.ReloadCurrentScene();
        EngineHost.Step();
        Image timer = Find<Image>("Timer");
        Assert.True(timer.gameObject.activeInHierarchy);

        Landed();
        // Fill is 1 - elapsed / best: 10.25 s of 20.5 gives 0.5. Past the best, the fill stays at
        // 0.
        EngineHost.Run(10.25f);
        Assert.Equal(0.5f, timer.fillAmount, 2);
        EngineHost.Run(15f);
        Assert.Equal(0f, timer.fillAmount);
    }
}
