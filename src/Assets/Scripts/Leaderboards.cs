/*
 * Connects the game to Google Play Games through Unity's Social API for sign-in, score reporting
 * and achievement unlocking. Awake activates the platform, restores the player's cached name and
 * ID, and builds the achievement name list. Start then authenticates. On success, the cached
 * identity is refreshed and achievements are loaded, which only logs a count. Callers reach
 * everything through the static instance.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using UnityEngine.SocialPlatforms;

public class Leaderboards : MonoBehaviour
{
    /// <summary>
    /// Assigned in each Awake, so the most recently awakened component is the one callers reach.
    /// </summary>
    public static Leaderboards instance
    {
        get;
        private set;
    }

    private string LeaderboardName;
    public string LocalUserName = string.Empty;
    public string GCID = string.Empty;
    private List<string> AchievementNames;

    /// <summary>
    /// Each value's integer is used as an index into the names added by SetupNames, so enum order
    /// and Add order must stay in step.
    /// </summary>
    public enum AchievementIDs
    {
        SpeedUpgrade,
        ShieldUpgrade,
        Chapter1,
        Chapter2,
        Chapter3,
        Chapter4
    }

    private void SetupNames()
    {
        AchievementNames = new List<string>();
        LeaderboardName = "LEADERBOARD_ID";
        AchievementNames.Add("ACHIEVEMENT_ID_1");
        AchievementNames.Add("ACHIEVEMENT_ID_2");
        AchievementNames.Add("ACHIEVEMENT_ID_3");
        AchievementNames.Add("ACHIEVEMENT_ID_4");
        AchievementNames.Add("ACHIEVEMENT_ID_5");
        AchievementNames.Add("ACHIEVEMENT_ID_6");
    }

    public void ShowLeaderboards()
    {
        Social.ShowLeaderboardUI();
    }

    public void ShowAchievements()
    {
        Social.ShowAchievementsUI();
    }

    public void  SubmitScore(int score)
    {
        // The outcome is only logged; a failed report is not retried.
        Social.ReportScore(score, LeaderboardName, (bool success) => { Debug.Log((success) ? "Reported score successfully" : "Failed to report score");});
    }

    public void CompletedAchievement(AchievementIDs achievement)
    {
        // For example, Chapter1 casts to 2 and selects the third added name; a value at or beyond
        // the list count is ignored.
        int achID = (int)achievement;
        if (achID < AchievementNames.Count)
        {
            string achName = AchievementNames[achID];
            // If the user is not signed in, the unlock is dropped rather than queued.
            if (Social.localUser.authenticated)
            {
                Debug.Log("Achievement Completed: " + achName);
                Social.ReportProgress(achName, 100.0f, HandleAchievement);
            }
        }
    }
    
    // debug
    private void HandleAchievement(bool success)
    {
        Debug.Log("Handled Achievement " + success);
    }
    
    void Awake()
    {
        instance = this;
        // Cached values from an earlier session stand until a successful sign-in replaces them.
        LocalUserName = PlayerPrefs.GetString("LocalUserName", string.Empty);
        GCID = PlayerPrefs.GetString("GCID", string.Empty);
        SetupNames();

        // Activating in Awake makes Play Games the Social platform before Start calls
        // Authenticate.
        GooglePlayGames.PlayGamesPlatform.Activate();
    }

    // Use this for initialization
    void Start () {
        AuthenticatePlayer();
	}

    private void AuthenticatePlayer()
    {
        Social.localUser.Authenticate(ProcessAuthentication);
    }

    private void ProcessAuthentication(bool success)
    {
        if (success)
        {
            Debug.Log("Authenticated, checking achievements");
            Social.LoadAchievements(ProcessLoadedAchievements);

            string tmpName = Social.localUser.userName;
            // A null or empty name leaves the cached one untouched, so a blank response never
            // erases stored data.
            if (tmpName != null && tmpName != string.Empty)
            {
                LocalUserName = tmpName;
                PlayerPrefs.SetString("LocalUserName", LocalUserName);
            }

            string tmpID = Social.localUser.id;
            if (tmpID != null && tmpID != string.Empty)
            {
                GCID = tmpID;
                PlayerPrefs.SetString("GCID", GCID);
            }
            PlayerPrefs.Save();

            Debug.Log("GCUsername " + LocalUserName + " GCUserID " + GCID);
        }
        else
        {
            Debug.Log("Failed to authenticate");
        }
    }

    private void ProcessLoadedAchievements(IAchievement [] achievements)
    {
        if (achievements.Length == 0)
        {
            Debug.Log("Error: no achievements found");
        }
        else
        {
            Debug.Log("Got " + achievements.Length + " achievements");
        }
    }
}
