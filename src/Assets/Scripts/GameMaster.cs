/*
 * Keeps game-wide state in one instance that survives scene loads: level and upgrade
 * configuration, save-point data, UI screens and theme music. Gameplay levels are scenes at build
 * index LevelOffset and above. CurrentLevel is a zero-based offset from that index, and
 * CurrentLevelSaveIndex points into SavableLevels when the loaded scene is listed there.
 * OnLevelWasLoaded sets up the HUD, resolves that save index and either shows the intro screen or
 * starts the level; HideIntroScreen starts it after the intro. The Show and Hide methods create
 * and destroy UI prefabs, toggling canvas interactivity and an input override that
 * IsAllowedInGameInput checks before the plain movement flag.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Audio;

//
// GameMaster - This is the overseer that controls all game data and shared objects
//



// =================================================================================
// GameMaster
// =================================================================================
public class GameMaster : MonoBehaviour
{
    public GameDefinition GameDef;

    public int VersionNum = 1;

    /// <summary>
    /// Each entry's Index is a scene build index; CurrentLevelSaveIndex selects an entry here or is
    /// -1 when the loaded scene is not listed.
    /// </summary>
    public LevelInfo[] SavableLevels;
    public UpgradeInfo[] Upgrades;
    /// <summary>
    /// Scene build index for which OnLevelWasLoaded returns before any HUD or level setup.
    /// </summary>
    public int CreditsLevelIndex = 0;
    public int NumLevels = 0;

    public int BasePoints = 1;
    public float BaseSpeed = 1.5f;
    /// <summary>
    /// Applied once per speed upgrade reached, and compounded, in GetRobotSpeed.
    /// </summary>
    public float SpeedUpgradePct = 0.1f;
    /// <summary>
    /// Fraction of the current upgrade's point threshold that is awarded as a one-time bonus by
    /// AwardForPosting.
    /// </summary>
    public float PostBonusPct = 0.1f;

    public float PressForceSnap = 0.25f;
    public float PressForceScale = 1.0f;

    // Savepoint
    public bool HasSavePoint = false;
    /// <summary>
    /// Valid only while HasSavePoint is true; every level-loading method clears that flag.
    /// </summary>
    public Vector3 CurrentSavePos;
    public Quaternion CurrentSaveRot;

    public Material LevelupMaterial;

    // Hud stuff
    private float LastLevelTime = 0f;
    /// <summary>
    /// Zero means there is no best time, and UpdateLevelTime then does nothing.
    /// </summary>
    private float CurrentBestTime = 0f;    // The best time of the current level

    /// <summary>
    /// Holds -1 when the loaded scene is not in SavableLevels; entry 0 is treated as not savable
    /// and as having no best time.
    /// </summary>
    int CurrentLevelSaveIndex = -1;         // Index of the current level if it is saved
    /// <summary>
    /// Build index of the first gameplay scene: scene index = CurrentLevel + LevelOffset, so level
    /// 0 is scene 3.
    /// </summary>
    int LevelOffset = 3;

    // In game input checks
    bool AllowInGameInput = true;
    /// <summary>
    /// Menus and pause clear this override; while it is false in-game input is refused whatever
    /// AllowInGameInput says.
    /// </summary>
    bool AllowInGameInputOverride = true;

    public Transform PauseMenuPrefab;
    public Transform InGameHUDPrefab;
    public Transform ResultsScreenPrefab;
    public Transform OptionsScreenPrefab;
    public Transform IntroScreenPrefab;
    public Transform InfoTextPrefab;
    public Transform UpgradeScreenPrefab;
    public Transform GDMessagePrefab;

    public AudioMixerGroup MixerSFXGroup;
    public AudioMixerGroup MixerMusicGroup;

    public bool PendingUpgrade;
    public bool HasAwardedForPosting;

    Transform PauseMenu;
    Transform InGameHUD;
    Transform ResultsScreen;
    Transform OptionsScreen;
    Transform IntroScreen;
    Transform InfoText;
    Transform UpgradeScreen;
    Transform GDMessageScreen;

    UIController HUDController;

    public CanvasGroup FrontendGroup;
    public CanvasGroup HUDGroup;
    public CanvasGroup ResultsGroup;

    int CurrentLevel = 0;
    bool IsWarning = false;
    bool HasChangedLanguage = false;
    bool Paused = false;

    public enum CommonDefs { kNumLevels = 20, kNumThemes = 4 }
    /// <summary>
    /// Set in Awake; the static helpers and other classes reach the shared state through it.
    /// </summary>
    public static GameMaster instance { get; private set; }

    AudioSource ThemeMusic;

    // =============================================================================
    public static bool IsAmazonTV()
    {
        // Returns the instance's answer, which the instance method always gives as false, and
        // false when no instance exists.
        if (instance)
        {
            return instance.Int_IsAmazonTV();
        }

        return false;
    }

    // =============================================================================
    public bool Int_IsAmazonTV()
    {
        return false;
    }

    // =============================================================================
    public bool IsShowingOptionsScreen()
    {
        // The comparison uses Unity's null check, so a destroyed options screen also counts as not
        // showing.
        if (OptionsScreen != null)
        {
            return true;
        }

        return false;
    }

    // =============================================================================
    public bool IsAllowedInGameInput()
    {
        // The override from menus and pause takes priority; only when it is set does the movement
        // flag decide.
        if (!AllowInGameInputOverride)
        {
            return false;
        }

        return AllowInGameInput;
    }

    // =============================================================================
    public void SetInGameMovement(bool OnOff)
    {
        Debug.Log("Allow ingame movement " + OnOff );
        AllowInGameInput = OnOff;
    }

    // =============================================================================
    public void ResetInputOverride()
    {
        AllowInGameInputOverride = true;
    }

    // =============================================================================
    public void SetFrontendGroup(CanvasGroup group)
    {
        FrontendGroup = group;
    }

    // =============================================================================
    public void SetHUDGroup(CanvasGroup group)
    {
        HUDGroup = group;
    }

    // =============================================================================
    public void SetResultsGroup(CanvasGroup group)
    {
        ResultsGroup = group;
    }

    // =============================================================================
    public void AwardForPosting()
    {
        // Gives the bonus at most once until HideUpgradeScreen clears the flag.
        if (HasAwardedForPosting == false)
        {
            // Calculate bonus
            int Bonus = GetUpgradePostBonusAmount();

            // Award
            SaveLoad.instance.AddPoints(Bonus);

            HasAwardedForPosting = true;
        }
    }

    // =============================================================================
    public int GetUpgradePostBonusAmount()
    {
        // Calculate bonus
        if (SaveLoad.instance)
        {
            // Calculate bonus
            int CurrentUpgradeLevel = SaveLoad.instance.CurrentUpgrade;
            // Uses the upgrade level stored in SaveLoad, not the one recalculated from the score.
            // Example: a stored level of 2 with a threshold of 205 and a percentage of 0.1 gives
            // 20.5, rounded up to 21; level 0 gives no bonus.
            if (CurrentUpgradeLevel > 0)
            {
                float Bonus = Upgrades[CurrentUpgradeLevel - 1].Points * PostBonusPct;
                return Mathf.CeilToInt(Bonus);
            }
        }

        return 0;
    }

    // =============================================================================
    public int GetCurrentUpgradeLevel()
    {
        // Find the current level upgrade
        int UpgradeLevel = 0;
        // Counts thresholds from the start of Upgrades and stops at the first one not reached, so
        // Upgrades is expected in rising order of Points. Example: thresholds 100, 250 and 500
        // with score 300 give level 2.
        int CurrentScore = SaveLoad.instance.CurrentScore;
        foreach (UpgradeInfo Upgrade in Upgrades)
        {
            if (CurrentScore >= Upgrade.Points)
            {
                UpgradeLevel++;
            }
            else
            {
                break;
            }
        }

        return UpgradeLevel;
    }

    // =============================================================================
    public UpgradeType GetCurrentUpgradeType()
    {
        if (SaveLoad.instance)
        {
            int CurrentUpgradeLevel = SaveLoad.instance.CurrentUpgrade;
            if (CurrentUpgradeLevel > 0)
            {
                return Upgrades[CurrentUpgradeLevel - 1].Type;
            }
        }

        // With no upgrade stored, or no SaveLoad instance, speed is reported as the default type.
        return UpgradeType.kUpgradeSpeed;
    }

    // =============================================================================
    public int GetNextUpgradePoints()
    {
        int UpgradeLevelIndex = GetCurrentUpgradeLevel();
        // Returns 0 once every threshold has been reached.
        if (UpgradeLevelIndex >= Upgrades.Length)
        {
            return 0;
        }

        // Return next one
        return Upgrades[UpgradeLevelIndex].Points;
    }

    // =============================================================================
    public void UpdateLevelupMaterial(int totalScore)
    {
        float level = 0f;

        int UpgradeLevel = GetCurrentUpgradeLevel();
        int CurrentLevelUp = 0;
        if (UpgradeLevel > 0)
        {
            CurrentLevelUp = Upgrades[UpgradeLevel - 1].Points;
        }

        int NextLevelUp = 0;
        if (UpgradeLevel < Upgrades.Length)
        {
            NextLevelUp = Upgrades[UpgradeLevel].Points;
        }

        // Example: current threshold 100, next 250 and total score 175 give 1 - 75/150 = 0.5. Past
        // the last threshold NextLevelUp stays 0, Distance is not positive, and the material is
        // set to 0.
        int Distance = NextLevelUp - CurrentLevelUp;
        if (Distance > 0)
        {
            level = 1f - ((float)(NextLevelUp-totalScore) / Distance);
        }
        LevelupMaterial.SetFloat("_LevelupAmount", level);
    }

    // =============================================================================
    public float GetRobotSpeed()
    {
        float speed = BaseSpeed;

        int UpgradeLevel = GetCurrentUpgradeLevel();
        // Speed compounds for each speed upgrade reached: with base 1.5 and two speed upgrades at
        // 0.1, speed is 1.5 × 1.1 × 1.1 = 1.815.
        for (int i=0; i<UpgradeLevel; i++)
        {
            if (Upgrades[i].Type == UpgradeType.kUpgradeSpeed)
            {
                speed = speed * (1f + SpeedUpgradePct);
            }
        }

        return speed;
    }

    // =============================================================================
    public bool HasUpgradeType(UpgradeType type)
    {
        int UpgradeLevel = GetCurrentUpgradeLevel();
        // Only upgrades already reached by the current score count.
        for (int i=0; i<UpgradeLevel; i++)
        {
            if (Upgrades[i].Type == type)
            {
                return true;
            }
        }

        return false;
    }

    // =============================================================================
    public int GetNumShields()
    {
        int numShields = 0;
        int UpgradeLevel = GetCurrentUpgradeLevel();
        // Each shield upgrade reached adds one shield, so repeated shield entries stack.
        for (int i=0; i<UpgradeLevel; i++)
        {
            if (Upgrades[i].Type == UpgradeType.kUpgradeShield)
            {
                numShields++;
            }
        }

        return numShields;
    }

    // =============================================================================
    public void UpdateLevelTime(float levelTimer)
    {
        // Without a recorded best time there is nothing to compare against, so the HUD timer is
        // left alone.
        if (CurrentBestTime <= 0f)
        {
            return;
        }

        if ((levelTimer - LastLevelTime) >= 0.5f)
        {
            // Fraction of the best time still left, clamped at 0. Example: best time 60 and timer
            // 45 give 0.25; any time past 60 gives 0.
            float val = 1f - (levelTimer / CurrentBestTime);
            if (val < 0f)
            {
                val = 0f;
            }
            HUDController.UpdateTimer(val);
        }
    }

    // =============================================================================
    void Awake ()
    {
        // Record this object as a singleton and destroy if we already exist
        instance = this;
        // Keeps this object, its music source and its screen references alive across scene
        // changes.
        DontDestroyOnLoad(gameObject);

        OptionsScreen = null;

        HasSavePoint = false;

        // Log piracy
        ZalraVel.PiracyChecker.LogInfo();

        // Create theme music
        SceneManager.LoadScene("Startup");
        ThemeMusic = HelperFunctions.CreateAudioSource(gameObject, HelperFunctions.MixerGroup.AudioGroup_Music);
        ThemeMusic.loop = true;
        // Ignoring the listener pause keeps the theme music playing while PauseGame pauses all
        // other audio.
        ThemeMusic.ignoreListenerPause = true;
    }

    // =============================================================================
    void Start ()
    {
        SocialHandler.instance.Initialise();
        SaveLoad.instance.LoadPlayerData();
        SaveLoad.instance.LoadGameData();
        // Restores the last save index, defaulting to 0, so OnLevelWasLoaded can tell whether a
        // loaded level is the same one.
        CurrentLevelSaveIndex = PlayerPrefs.GetInt("LastSaveLevelIndex", 0);
    }

    // =============================================================================
    void OnLevelWasLoaded(int level)
    {
        // Change language on startup
        if (HasChangedLanguage == false)
        {
            // Get the system language and change to this
            var languageMgr = SmartLocalization.LanguageManager.Instance;
            var deviceCulture = languageMgr.GetDeviceCultureIfSupported();
            if (deviceCulture != null)
            {
                // We have a supported language for the device language
                languageMgr.ChangeLanguage(deviceCulture);
                Debug.Log("Setting Language to " + deviceCulture.englishName);
            }
            else
            {
                // The device language is not supported
                Debug.Log("The device language is not available in the current application. Loading default.");
            }

            // Set so that this doesn't happen again
            HasChangedLanguage = true;
        }

        bool ShowIntro = false;

        // Cleared on every scene load, including the credits scene, before the early return.
        PendingUpgrade = false;

        if (level == CreditsLevelIndex)
        {
            return;
        }

        // Show HUD controls if in game
        if (level >= LevelOffset)
        {
            // The HUD is created for each gameplay scene; HUDController is what UpdateLevelTime
            // writes to.
            InGameHUD = (Transform)Instantiate(InGameHUDPrefab);
            InGameHUD.gameObject.SetActive(true);
            HUDController = InGameHUD.GetComponentInChildren<UIController>();
            SaveLoad.instance.StartedPlay();

            // Reset level savepoint if this is a new level
            int LevelIndex = CurrentLevel + LevelOffset;
            Debug.Log("Level Index loaded: " + LevelIndex);
            // The short-circuit keeps SavableLevels from being indexed with -1. A fresh match
            // stores the index, shows the intro and sets ShowIntro, which stops the level starting
            // below; HideIntroScreen starts it instead.
            if (CurrentLevelSaveIndex == -1 || SavableLevels[CurrentLevelSaveIndex].Index != LevelIndex)
            {
                CurrentLevelSaveIndex = -1;
                for (int i=0; i<SavableLevels.Length; i++)
                {
                    LevelInfo Level = SavableLevels[i];
                    if (Level.Index == LevelIndex)
                    {
                        // Store that this is the current saveable level
                        CurrentLevelSaveIndex = i;
                        PlayerPrefs.SetInt("LastSaveLevelIndex", CurrentLevelSaveIndex);
                        ShowIntro = true;
                        ShowIntroScreen();
                        break;
                    }
                }
            }

            // If this level doesn't exist then treat it as the first level savable (otherwise it reverts to the old record)
            if (LevelIndex == SavableLevels[1].Index-1)
            {
                CurrentLevelSaveIndex = 0;
                PlayerPrefs.SetInt("LastSaveLevelIndex", CurrentLevelSaveIndex);
            }

            // Non-savable and entry-0 levels get 0 here, which disables the HUD timer updates.
            CurrentBestTime = GetCurrentLevelBestTime();
        }
        else
        {
            // Restores normal time in non-gameplay scenes in case the game was left paused.
            Time.timeScale = 1.0f;
        }

        // Start the level for the GameManager if the intro isn't going to appear
        if (ShowIntro == false)
        {
            if (GameManager.instance)
            {
                GameManager.instance.StartTheLevel();
            }
        }
    }

    // =============================================================================
    public int CalculatePoints(float previousCompletedTime, float levelCompletedTime) // returns total points scored
    {
        // Example: BasePoints 1 and a first completion scoring 40 give 41. A later, faster run
        // scoring 55 against a previous 40 gives 1 + 15 = 16, and a run that is not faster gives
        // just 1. An unlisted level always gives BasePoints.
        int Points = BasePoints; // get a few points for simply completing the level :)

        int LevelScore = 0;
        if (CurrentLevelSaveIndex != -1)
        {
            LevelInfo LevelSaveInfo = SavableLevels[CurrentLevelSaveIndex];
            // A previous time of 0 is read as no earlier completion.
            if (previousCompletedTime == 0f)
            {
                // No last performance at this level so just give the score
                Debug.Log("Time : " + levelCompletedTime + " MaxTime: " + LevelSaveInfo.MaxTime + " MaxPoints: " + LevelSaveInfo.MaxPoints);
                LevelScore = HelperFunctions.TimeToScore(levelCompletedTime, LevelSaveInfo.MaxTime, LevelSaveInfo.MaxPoints);
                Points += LevelScore;
            }
            else
            {
                if (levelCompletedTime < previousCompletedTime)
                {
                    // Award extra points if the new time is better
                    int prevScore = HelperFunctions.TimeToScore(previousCompletedTime, LevelSaveInfo.MaxTime, LevelSaveInfo.MaxPoints);
                    int newScore = HelperFunctions.TimeToScore(levelCompletedTime, LevelSaveInfo.MaxTime, LevelSaveInfo.MaxPoints);
                    if (newScore > prevScore)
                    {
                        LevelScore = newScore - prevScore;
                        Points += LevelScore;
                    }
                }
            }
        }

        return Points;
    }

    // =============================================================================
    public bool IsCurrentLevelSavable()
    {
        // Entry 0 is listed but excluded from saving.
        if (CurrentLevelSaveIndex == 0)
        {
            return false;
        }

        return (CurrentLevelSaveIndex != -1);
    }

    // =============================================================================
    public float SaveCurrentLevelTime(float levelCompletedTime)
    {
        // Returns whatever SaveLoad.SaveLevelTime returns for a listed level, and 0 otherwise,
        // which CalculatePoints would treat as no earlier completion.
        if (CurrentLevelSaveIndex != -1)
        {
            float previousCompletedTime = SaveLoad.instance.SaveLevelTime(levelCompletedTime, CurrentLevelSaveIndex);
            return previousCompletedTime;
        }

        return 0f;
    }

    // =============================================================================
    public float GetCurrentLevelBestTime()
    {
        if (CurrentLevelSaveIndex == 0)
        {
            return 0f;
        }

        if (CurrentLevelSaveIndex != -1)
        {
            return SaveLoad.instance.GetBestLevelTime(CurrentLevelSaveIndex);
        }

        return 0f;
    }

    // =============================================================================
    public string GetCurrentLevelName()
    {
        if (CurrentLevelSaveIndex != -1)
        {
            return SavableLevels[CurrentLevelSaveIndex].Name;
        }

        return "NOT FOUND";
    }

    // =============================================================================
    public int GetCurrentLevelIndex()
    {
        return CurrentLevelSaveIndex;
    }

    // =============================================================================

    public void StartGame (int levelIndex)
    {
        HasSavePoint = false;

        // Load first level
        if (levelIndex == 0)
	    {
            CurrentLevel = 0;
            SceneManager.LoadScene(LevelOffset);
        }
        else if (levelIndex > 0)
        {
            CurrentLevel = levelIndex-LevelOffset;
            SceneManager.LoadScene(levelIndex);
        }
	}

    // =============================================================================

    public void ReloadCurrentScene ()
    {
        // Hide any menus
        HidePauseMenu();

        AdsInterface.instance.ShowVideoAd();

        SceneManager.LoadScene(SceneManager.GetActiveScene().name);
	}

    // =============================================================================

    public void LoadNextLevel ()
    {
        int SceneIndex = 0;
        
        HidePauseMenu();
        HasSavePoint = false;

        // Example: with NumLevels 20, finishing CurrentLevel 19 returns to the frontend instead of
        // loading a scene past the last level.
        if (CurrentLevel == (NumLevels-1))
	    {
            SceneManager.LoadScene("Frontend");
            return;
	    }
	    else
	    {
		    CurrentLevel++;
            SceneIndex = CurrentLevel + LevelOffset;		    
	    }
        SceneManager.LoadScene(SceneIndex);
    }

    // =============================================================================

    public void LoadPreviousLevel ()
    {
        int SceneIndex = 0;
        HasSavePoint = false;

        HidePauseMenu();
        // Clamped at 0, so at the first level this reloads that level.
        if ( CurrentLevel > 0 )
        {
            CurrentLevel--;
        }

        SceneIndex = CurrentLevel + LevelOffset;
        SceneManager.LoadScene(SceneIndex);
    }

    // =============================================================================
    public void BackToFrontend()
    {
        HidePauseMenu();
        HasSavePoint = false;

        // Removes the in-game HUD before the frontend loads.
        if (InGameHUD)
        {
            Destroy(InGameHUD.gameObject);
        }

        // Resets the override so that frontend input is not left blocked by a pause or results
        // screen.
        AllowInGameInputOverride = true;
        SceneManager.LoadScene("Frontend");

    }

    // =============================================================================
    public void LoadCredits()
    {
        // Goto credits
        SceneManager.LoadScene("Credits");
    }

    // =============================================================================

    public void PauseGame (bool pause)
    {
        // Repeated calls with the same state do nothing, so timers and input are not reset twice.
        if (pause == Paused)
        {
            return;
        }

        Paused = pause;
        if (pause)
        {
            // Pause
            if (GameManager.instance)
            {
                GameManager.instance.PauseLevelTimer(true);
                if (HUDGroup)
                {
                    HUDGroup.interactable = false;
                }
            }
            // Stopping time, refusing in-game input and pausing the listener together freeze
            // gameplay; the theme music ignores the listener pause.
            Time.timeScale = 0.0f;
            AllowInGameInputOverride = false;
            AudioListener.pause = true;

            Debug.Log("Pause Game");
        }
        else
        {
            // Unpause
            if (GameManager.instance)
            {
                GameManager.instance.PauseLevelTimer(false);
                if (HUDGroup)
                {
                    HUDGroup.interactable = true;
                }
                // Clears input held down while paused before play resumes.
                GameManager.instance.ResetInput();
            }
            Time.timeScale = 1.0f;
            AllowInGameInputOverride = true;
            AudioListener.pause = false;
            Debug.Log("Unpause Game");
        }
    }

    // =============================================================================
    public void ShowPauseMenu()
    {
        // Only one pause menu exists at a time, and pausing happens before it is created.
        if (PauseMenu == null)
        {
            PauseGame(true);

			PauseMenu = (Transform)Instantiate(PauseMenuPrefab);
            PauseMenu.gameObject.SetActive(true);
        }
    }

    // =============================================================================
    public void HidePauseMenu()
    {
        if (PauseMenu)
        {
            Destroy(PauseMenu.gameObject);
            // Unpauses only when a menu was actually shown, then gives focus back to any open
            // results screen.
            PauseGame(false);
            RefocusResultsScreen();
        }
    }

    // =============================================================================
    public void ShowResultsScreen()
    {
        // Locks the HUD and in-game input until HideResultsScreen undoes both.
        if (ResultsScreen == null)
        {
            Debug.Log ( "Show Results screen..." );
            ResultsScreen = (Transform)Instantiate ( ResultsScreenPrefab );
            ResultsScreen.gameObject.SetActive(true);

            if (HUDGroup)
            {
                HUDGroup.interactable = false;
            }

            AllowInGameInputOverride = false;
        }
    }

    // =============================================================================
    public void RefocusResultsScreen()
    {
        // Assumes the results prefab has a UIResultsController in its children.
        if (ResultsScreen != null)
        {
            GameObject go = ResultsScreen.gameObject;
            UIResultsController Results = go.GetComponentInChildren<UIResultsController>();
            Results.RefocusResultsScreen();
        }
    }

    // =============================================================================
    public void HideResultsScreen()
    {
        if (ResultsScreen)
        {
            AllowInGameInputOverride = true;
            Destroy(ResultsScreen.gameObject);

            if (HUDGroup)
            {
                HUDGroup.interactable = true;
            }
        }
    }

    // =============================================================================
    public void ShowOptionsScreen()
    {
        // Disables frontend controls while options are open; IsShowingOptionsScreen reports this
        // screen.
        if (OptionsScreen == null)
        {
            Debug.Log("Show Options screen...");
            OptionsScreen = (Transform)Instantiate(OptionsScreenPrefab);
            OptionsScreen.gameObject.SetActive(true);

            if (FrontendGroup)
            {
                FrontendGroup.interactable = false;
            }

            AllowInGameInputOverride = false;
        }
    }

    // =============================================================================
    public void HideOptionsScreen()
    {
        if (OptionsScreen)
        {
            Destroy(OptionsScreen.gameObject);

            if (FrontendGroup)
            {
                FrontendGroup.interactable = true;
            }

            // Clearing the reference keeps IsShowingOptionsScreen false after hiding.
            OptionsScreen = null;
        }
        // Restored even when no options screen existed.
        AllowInGameInputOverride = true;
    }

    // =============================================================================
    public void ShowIntroScreen()
    {
        if (IntroScreen == null)
        {
            Debug.Log("Show Intro screen...");
            // OnLevelWasLoaded calls this only after setting a valid save index, so the intro
            // appears there.
            if ( CurrentLevelSaveIndex != -1)
            {
                IntroScreen = (Transform)Instantiate(IntroScreenPrefab);
                IntroScreen.gameObject.SetActive(true);
            }

            if (HUDGroup)
            {
                HUDGroup.interactable = false;
            }

            AllowInGameInputOverride = false;
        }
    }

    // =============================================================================
    public void HideIntroScreen()
    {
        if (IntroScreen)
        {
            Destroy(IntroScreen.gameObject);
            if (HUDGroup)
            {
                HUDGroup.interactable = true;
            }
            AllowInGameInputOverride = true;
            // Starts the level here because OnLevelWasLoaded skipped starting it when the intro
            // was shown.
            GameManager.instance.StartTheLevel();
        }
    }

    // =============================================================================
    public void ShowUpgradeScreen()
    {
        if (UpgradeScreen == null)
        {
            Debug.Log("Show Upgrade screen");
            UpgradeScreen = (Transform)Instantiate(UpgradeScreenPrefab);
            UpgradeScreen.gameObject.SetActive(true);
            // Showing the screen consumes the pending upgrade, and the results screen behind it
            // stops taking input.
            PendingUpgrade = false;

            if (ResultsGroup)
            {
                ResultsGroup.interactable = false;
            }
        }
    }

    // =============================================================================
    public void HideUpgradeScreen()
    {
        if (UpgradeScreen)
        {
            Debug.Log("Hide Upgrade screen");
            Destroy(UpgradeScreen.gameObject);

            // Allows AwardForPosting to grant its bonus again after another upgrade screen.
            HasAwardedForPosting = false;

            if (ResultsGroup)
            {
                ResultsGroup.interactable = true;
            }

            // Refocus helper
            RefocusResultsScreen();
        }
    }

    // =============================================================================
    public void ShowInfoText(string text, bool isWarning)
    {
        // Only one info text exists; a call while one is showing is ignored, and its message is
        // not replaced.
        if (InfoText == null)
        {
            Debug.Log("Show info text...");
            InfoText = (Transform)Instantiate(InfoTextPrefab);
            InfoText.gameObject.SetActive(true);

            UIInfoController controller = InfoText.gameObject.GetComponent<UIInfoController>();
            if (controller)
            {
                controller.SetMessage(text);
            }

            // Records whether this text is a warning so that HideInfoText removes it only on a
            // matching request.
            IsWarning = isWarning;
        }
    }

    // =============================================================================
    public void HideInfoText(bool isWarning)
    {
        if (InfoText)
        {
            // Example: with a warning showing, HideInfoText(false) leaves it on screen but clears
            // the flag, so a later HideInfoText(false) removes it.
            if (isWarning == IsWarning)
            {
                Debug.Log("Hide info text...");
                Destroy(InfoText.gameObject);
            }
            IsWarning = false;
        }
    }

    public void ShowGDMessageScreen() {
        // Works like the options screen: frontend controls and in-game input are locked until
        // HideGDMessageScreen.
        if (GDMessageScreen == null)
        {
            Debug.Log("Show GDMessage screen...");
            GDMessageScreen = (Transform)Instantiate(GDMessagePrefab);
            GDMessageScreen.gameObject.SetActive(true);

            if (FrontendGroup)
            {
                FrontendGroup.interactable = false;
            }

            AllowInGameInputOverride = false;
        }
    }

    // =============================================================================
    public void HideGDMessageScreen()
    {
        if (GDMessageScreen)
        {
            Destroy(GDMessageScreen.gameObject);

            if (FrontendGroup)
            {
                FrontendGroup.interactable = true;
            }
        }
        // Restored even when no such screen existed.
        AllowInGameInputOverride = true;
    }

    // =============================================================================
    // Theme music access
    // =============================================================================
    public void PlayThemeMusic(AudioClip music)
    {
        // Passing the clip already set leaves it playing without restarting.
        if (ThemeMusic.clip != music)
        {
            ThemeMusic.clip = music;
            ThemeMusic.Play();
        }
    }

    public void StopThemeMusic()
    {
        ThemeMusic.Stop();
        // Clearing the clip makes the next PlayThemeMusic call restart even with the same clip.
        ThemeMusic.clip = null;
    }

    // =============================================================================
    // Savepoint logic
    // =============================================================================
    public void SetSavePoint(Transform trans)
    {
        HasSavePoint = true;
        // Stores the transform's world position and rotation at the time of the call.
        CurrentSavePos = trans.position;
        CurrentSaveRot = trans.rotation;
    }

    // =============================================================================
    [System.Serializable]
    public struct LevelInfo
    {
        public string Name;
        /// <summary>
        /// Scene build index compared against CurrentLevel + LevelOffset; MaxPoints and MaxTime are
        /// passed to HelperFunctions.TimeToScore.
        /// </summary>
        public int Index;
        public int MaxPoints;
        public int MaxTime;
    }

    // =============================================================================
    [System.Serializable]
    public struct UpgradeInfo
    {
        /// <summary>
        /// Score needed to reach this upgrade; the upgrade-level count stops at the first unmet
        /// threshold.
        /// </summary>
        public int Points;
        public UpgradeType Type;
    }

    // =============================================================================
    public enum UpgradeType
    {
        kUpgradeSpeed,
        kUpgradeShield
    }
}
