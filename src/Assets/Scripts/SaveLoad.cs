/*
 * Keeps progress, play counts, score and per-level best times in PlayerPrefs, and reads and writes
 * the audio mixer volumes. LoadGameData fills BestTimes in the same order as
 * GameMaster.SavableLevels, and SaveLevelTime and SaveGameData rely on that order. Several paths
 * send the score to Leaderboards and re-check achievements after changing data.
 * GameMaster.instance and Leaderboards.instance must already exist for most of these calls.
 */
using UnityEngine;
using System.Collections.Generic;

public class SaveLoad : MonoBehaviour {

	private int 		NumSavableLevels;
	public int			CurrentScore;
	public int			CurrentUpgrade;
	public UnityEngine.Audio.AudioMixer MasterMixer;


	public int			LevelsCompleted;
	public string 		Predicate;

	public int			NumGames;			//Starts a game - hitting play
	public int			NumPlays;			//Actually Loads a level

	public bool			ResetScoreDebug;

	public List<float> 	BestTimes = new List<float>();

	//public static property
	public static SaveLoad instance { get; private set; }

	public void SetSFXVolume(float value)
	{
		MasterMixer.SetFloat("SFXVol", value);
	}

	public void SetMusicVolume(float value)
	{
		MasterMixer.SetFloat("MusicVol", value);
	}

	public float GetSFXVolume() {
		float sfxVol = 0.0f;
		MasterMixer.GetFloat("SFXVol", out sfxVol);
		return sfxVol;
	}

	public float GetMusicVolume() {
		float musicVol = 0.0f;
		MasterMixer.GetFloat("MusicVol", out musicVol);
		return musicVol;
	}

	public void LoadGameData() {
		GameMaster.LevelInfo[] levelList = GameMaster.instance.SavableLevels;

		if( levelList.Length == 0 ) {
			Debug.LogWarning("Level count is zero, not loading level data");
			return;
		}
				
		BestTimes.Clear();
		
		for( int i = 0; i < levelList.Length; i++ )
		{
			// Each level's time key is its name plus "_Time", so renaming a level in SavableLevels
			// drops its stored time.
			string levelName = levelList[i].Name + "_Time";
			// Zero stands for "no time recorded yet", and SaveLevelTime depends on that.
			BestTimes.Add(PlayerPrefs.GetFloat(levelName,0.0f));
		}

		//Play Stats
		NumGames = PlayerPrefs.GetInt("NumGames",0);
		NumPlays = PlayerPrefs.GetInt("NumPlays",0);

		CurrentScore = PlayerPrefs.GetInt("PlayerScore",0);

		//Submit to game center in case it fails the first time, we can always resubmit the same score
		if(CurrentScore>0)
		{
			// Resubmitting the stored score on load is harmless, because the same value is sent
			// again.
			Leaderboards.instance.SubmitScore(CurrentScore);
		}
					
		LevelsCompleted = PlayerPrefs.GetInt("LevelsCompleted",0);
		if(GameMaster.instance)
		{
			// The GameMaster check matters here, since AddPoints later uses GameMaster.instance
			// without one.
			CurrentUpgrade = GameMaster.instance.GetCurrentUpgradeLevel();
		}

		Debug.Log("Loaded Level Data - Score:" + CurrentScore + " UpgradeLevel:" + CurrentUpgrade + " LevelsCompleted:" + LevelsCompleted);

		UpdatedPoints();
		ApplyAchievements();
	}

	public void StartedGame() {
		NumGames++;
		PlayerPrefs.SetInt("NumGames",NumGames);
	}

	public void StartedPlay() {
		NumPlays++;
		PlayerPrefs.SetInt("NumPlays",NumPlays);
	}

	public float SaveLevelTime(float levelCompleteTime, int saveIndex) {
		float previousTime = 0.0f;
		// Only the upper bound is checked, so a negative index would throw when the list is
		// indexed.
		if( saveIndex >= BestTimes.Count ) {
			Debug.LogWarning("Invalid level Index for saving the time");
			return 0.0f;
		}

		//Since we are actually saving the beginning on the level (taking scene zero into account, we need to increment by one)
		int adjustedSaveIndex = (saveIndex+1);
		{
			if(adjustedSaveIndex > LevelsCompleted) {
				LevelsCompleted = adjustedSaveIndex;
			}
		}

		Debug.Log("Save level complete index: " + LevelsCompleted);
		
		previousTime = BestTimes[saveIndex];
		// A stored zero counts as unset, so the first completion is always kept. For example, with
		// a best of 42.5, a run of 40 is saved and a run of 45 is not.
		if(levelCompleteTime < BestTimes[saveIndex] || BestTimes[saveIndex] == 0.0f)
		{
			BestTimes[saveIndex] = levelCompleteTime;
			// The raised LevelsCompleted is only written to PlayerPrefs inside SaveGameData. If
			// the time is not a new best, that progress stays in memory.
			SaveGameData();
		}

		// The caller gets the old best, which is 0 when none existed, and can compare it with the
		// new run.
		return previousTime;
	}

	public void AddPoints(int points) {
		
		CurrentScore += points;
		// This writes the score to PlayerPrefs, but PlayerPrefs.Save is only called in
		// SaveGameData.
		PlayerPrefs.SetInt("PlayerScore", CurrentScore);

		CurrentUpgrade = GameMaster.instance.GetCurrentUpgradeLevel();

		if(CurrentScore>0)
		{
			Leaderboards.instance.SubmitScore(CurrentScore);
		}
		
		UpdatedPoints();
		ApplyAchievements();
	}
	
	public void HandlePredicate(string predicate) {
		if(predicate!=Predicate) 
		{
			DecodePredicate(1);
		}
	
	}

	public float GetBestLevelTime(int saveIndex) {
		if( saveIndex >= BestTimes.Count ) {
			Debug.LogWarning("Invalid level Index for saving the time");
			return 0.0f;
		}

		return BestTimes[saveIndex];
	}


	public void SaveGameData() {
		GameMaster.LevelInfo[] levelList = GameMaster.instance.SavableLevels;

		if( levelList.Length == 0 ) {
			Debug.LogWarning("Level count is zero, not saving level data");
			return;
		}

		// This keeps BestTimes aligned index by index with SavableLevels. If LoadGameData returned
		// early, BestTimes is empty and saving stops here.
		if( BestTimes.Count != levelList.Length) {
			Debug.LogWarning("Number of Best Times doesn't match the level data");
			return;
		}
		
		for( int i = 0; i < levelList.Length; i++ )
		{
			string levelName = levelList[i].Name + "_Time";
			PlayerPrefs.SetFloat(levelName, BestTimes[i]);
		}
		
		PlayerPrefs.SetInt("PlayerScore", CurrentScore);
		PlayerPrefs.SetInt("LevelsCompleted", LevelsCompleted);

		Debug.Log("Saved Level Data");
		
		// This flushes every pending PlayerPrefs write, including the play counts and score set
		// elsewhere.
		PlayerPrefs.Save();

		if(CurrentScore>0)
		{
			Leaderboards.instance.SubmitScore(CurrentScore);
		}

		UpdatedPoints();
		ApplyAchievements();
	}

	void  Awake ()
	{
		instance = this;

		CurrentUpgrade = 0;
		CurrentScore = 0;

		Predicate = "foresee";
	}

	void DecodePredicate(int i) {
		int bitribberish = CurrentScore & (~CurrentUpgrade);
		bitribberish += LevelsCompleted;
		if(i>0)
		{
			DecodePredicate(i++);
		}
	}

	public void LoadPlayerData() {
		// The volumes are stored under their own keys, separate from the mixer parameter names.
		// When nothing is stored, both default to 0.
		SetSFXVolume(PlayerPrefs.GetFloat("SFXVolume",0.0f));
		SetMusicVolume(PlayerPrefs.GetFloat("MusicVolume",0.0f));
	}

	public void SavePlayerData() {

		PlayerPrefs.SetFloat("SFXVolume", GetSFXVolume());
		PlayerPrefs.SetFloat("MusicVolume", GetMusicVolume());
	}

	private void ApplyAchievements() {
		//Achievements
		GameMaster master = GameMaster.instance;
		Leaderboards leaderboards = Leaderboards.instance;
		// Achievements are skipped entirely if either singleton is missing.
		if(master && leaderboards)
		{
			//Upgrades
			if(master.HasUpgradeType(GameMaster.UpgradeType.kUpgradeSpeed)) {
				leaderboards.CompletedAchievement(Leaderboards.AchievementIDs.SpeedUpgrade);
			}
			if(master.HasUpgradeType(GameMaster.UpgradeType.kUpgradeShield)) {
				leaderboards.CompletedAchievement(Leaderboards.AchievementIDs.ShieldUpgrade);
			}
			//Chapters
			if(LevelsCompleted>=5) {
				leaderboards.CompletedAchievement(Leaderboards.AchievementIDs.Chapter1);
			}
			if(LevelsCompleted>=10) {
				leaderboards.CompletedAchievement(Leaderboards.AchievementIDs.Chapter2);
			}
			if(LevelsCompleted>=15) {
				leaderboards.CompletedAchievement(Leaderboards.AchievementIDs.Chapter3);
			}
			if(LevelsCompleted>=20) {
				leaderboards.CompletedAchievement(Leaderboards.AchievementIDs.Chapter4);
			}		
		}
	}

	public void UpdatedPoints()
	{
		//Update percent to next levelup
		if(GameMaster.instance)
		{
			// GameMaster turns the raw score into the progress display toward the next upgrade.
			GameMaster.instance.UpdateLevelupMaterial(CurrentScore);
		}
	}
}
