/*
 * Checks level completion scoring and what persists between runs. CompleteLevel times a level by
 * starting the timer, running the engine for the given seconds and capturing the time. The tests
 * then read results from GameManager and SaveLoad.
 */
using UnityEngine;
using Xunit;

// Completion and scoring, saved progress and settings
public class ProgressTests : Game
{
    static GameManager CompleteLevel(float seconds)
    {
        GameManager manager = GameManager.instance;
        manager.StartLevelTimer();
        EngineHost.Run(seconds);
        manager.CaptureLevelTimer();
        return manager;
    }

    [Fact]
    public void CompletingASavableLevelSavesTheBestTimeAndAwardsItsPoints()
    {
        Boot();
        StartLevel(Scenes.LevelTwo);

        GameManager manager = CompleteLevel(20.5f);

        SaveLoad save = SaveLoad.instance;
        // Level two's best time sits at index 1, so BestTimes is indexed from zero by level.
        Assert.Equal(20.5f, save.BestTimes[1], 2);
        Assert.Equal(2, save.LevelsCompleted);
        // A point for finishing, and 100 * (1 - 20.5 / 60) for the time
        Assert.Equal(66, manager.AwardPoints);
        // Truncated, the two parts give 1 + 65 = 66. That also reaches upgrade 1 and leaves it
        // pending.
        Assert.Equal(66, save.CurrentScore);
        Assert.Equal(1, save.CurrentUpgrade);
        Assert.True(GameMaster.instance.PendingUpgrade);
    }

    [Fact]
    public void TheFirstLevelIsNotScored()
    {
        Boot();
        StartLevel(Scenes.LevelOne);

        CompleteLevel(20.5f);

        Assert.Equal(0, SaveLoad.instance.CurrentScore);
        Assert.Equal(0, SaveLoad.instance.LevelsCompleted);
    }

    [Fact]
    public void SavedProgressAndSettingsAreReadBackInTheNextRun()
    {
        Boot();
        SaveLoad.instance.StartedGame();
        StartLevel(Scenes.LevelTwo);
        CompleteLevel(20.5f);
        SaveLoad.instance.SetSFXVolume(-12f);
        SaveLoad.instance.SetMusicVolume(-3f);
        SaveLoad.instance.SavePlayerData();
        PlayerPrefs.Save();

        // Restart with the prefs file starts a new run that keeps only what was saved; Boot then
        // loads it back.
        Restart(PrefsFile);
        Boot();

        SaveLoad save = SaveLoad.instance;
        // Level one was never finished here, so its slot stays 0.
        Assert.Equal(0f, save.BestTimes[0]);
        Assert.Equal(20.5f, save.BestTimes[1], 2);
        Assert.Equal(66, save.CurrentScore);
        Assert.Equal(1, save.CurrentUpgrade);
        Assert.Equal(2, save.LevelsCompleted);
        Assert.Equal(1, save.NumGames);
        Assert.Equal(1, save.NumPlays);
        Assert.Equal(-12f, save.GetSFXVolume());
        Assert.Equal(-3f, save.GetMusicVolume());
        Assert.Equal(1, PlayerPrefs.GetInt("LastSaveLevelIndex", -1));
    }
}
