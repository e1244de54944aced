/*
 * Exposes one DatabaseInterface through instance and exchanges player data with a server over an
 * HTTP GET. Start loads a GUID from PlayerPrefs, or creates one, and reads the device identifier.
 * LogOn then builds a query string from those IDs and from leaderboard, social, save and language
 * data, and starts WaitForLogOn. The reply is a comma-separated list of key=value pairs that
 * ReadParam applies to PlayerID, the save data and the ad settings, raising the PendingMessage or
 * PendingChange flag.
 */
using UnityEngine;
using System;
using System.Text;
using System.Collections;
using Facebook.Unity;
using ZalraVel;

public class DatabaseInterface : MonoBehaviour
{
    /// <summary>
    /// Set in Awake to the most recently woken instance; the private setter means only this class
    /// assigns it.
    /// </summary>
    public static DatabaseInterface instance
    {
        get;
        private set;
    }

    public int PlayerID;
    public string DeviceID;
    public string UniqueID;
    public bool PendingMessage;
    public bool PendingChange;
    public string DBMessage;
    public string ServerURL = "https://www.studio.example/php/DreamMachine.php";

    void Awake()
    {
        instance = this;
        PendingMessage = false;
        PendingChange = false;
        DBMessage = string.Empty;
    }

    public void LogOn()
    {
        // Depends on Start having run first, since DeviceID and UniqueID are filled there.
        string fullSig = PiracyChecker.PiracyCheck();
        int platform = SocialHandler.instance.GetPlatformNumber();
        string logOnStr = "&playerID=" + PlayerID.ToString();
        logOnStr += "&deviceID=" + DeviceID;
        logOnStr += "&uniqueID=" + UniqueID;
        logOnStr += "&GCID=" + Leaderboards.instance.GCID;
        // Free-text values such as names and the email are URL-escaped, while IDs and numbers are
        // appended as they are.
        logOnStr += "&userName=" + WWW.EscapeURL(Leaderboards.instance.LocalUserName);
        logOnStr += "&platform=" + platform.ToString();
        logOnStr += "&vers=" + GameMaster.instance.VersionNum.ToString();
        logOnStr += "&gdp=" + fullSig;

        // The Facebook fields are added only while a Facebook session is logged in.
        if (FB.IsLoggedIn)
        {
            logOnStr += "&fbID=" + SocialHandler.instance.FBUserID;
            logOnStr += "&fbName=" + WWW.EscapeURL(SocialHandler.instance.FBName);
            logOnStr += "&email=" + WWW.EscapeURL(SocialHandler.instance.FBUserEmail);
        }

        logOnStr += "&score=" + SaveLoad.instance.CurrentScore.ToString();
        logOnStr += "&upgrade=" + SaveLoad.instance.CurrentUpgrade.ToString();
        logOnStr += "&pred=" + SaveLoad.instance.Predicate;
        logOnStr += "&levels=" + SaveLoad.instance.LevelsCompleted.ToString();
        logOnStr += "&numGames=" + SaveLoad.instance.NumGames.ToString();
        logOnStr += "&numPlays=" + SaveLoad.instance.NumPlays.ToString();

        if (SmartLocalization.LanguageManager.Instance)
        {
            SmartLocalization.SmartCultureInfo currentCulture = SmartLocalization.LanguageManager.Instance.GetDeviceCultureIfSupported();
            if (currentCulture != null)
            {
                logOnStr += "&lang=" + currentCulture.languageCode;
            }
        }

        // The command comes right after '?', and every parameter built above already begins with
        // '&'.
        string sendStr = ServerURL + "?command=LogOn" + logOnStr;
        Debug.Log("URL sent " + sendStr);

        WWW www = new WWW(sendStr);
        StartCoroutine(WaitForLogOn(www));
    }

    private IEnumerator WaitForLogOn(WWW www)
    {
        // Yielding the WWW suspends the coroutine until the request completes.
        yield return www;

        // On a request error the reply is ignored and nothing changes.
        if (www.error == null)
        {
            // Because the reply is split on commas, no value can itself contain a comma.
            string[] logParams = www.text.Split(new char[] { ',' });
            foreach (var logParam in logParams)
            {
                ReadParam(logParam);
            }
        }
    }

    void ReadParam(string logParam)
    {
        // Each pair is split on '=' and only vals[1] is used, so a value that holds a further '='
        // is cut at that sign. Unknown keys are ignored. If int.Parse meets a value that is not an
        // integer, it throws, and the remaining pairs are not read.
        if (logParam.StartsWith("playerID="))
        {
            var vals = logParam.Split(new char[] { '=' });
            if (vals.Length > 1)
            {
                PlayerID = int.Parse(vals[1]);
            }
        }
        else if (logParam.StartsWith("pred="))
        {
            var vals = logParam.Split(new char[] { '=' });
            if (vals.Length > 1)
            {
                SaveLoad.instance.HandlePredicate(vals[1]);
            }
        }
        else if (logParam.StartsWith("message="))
        {
            var vals = logParam.Split(new char[] { '=' });
            if (vals.Length > 1)
            {
                DBMessage = vals[1];
                PendingMessage = true;
            }
        }
        else if (logParam.StartsWith("predac="))
        {
            var vals = logParam.Split(new char[] { '=' });
            if (vals.Length > 1)
            {
                // The value is passed to AddPoints as an amount to add, whereas gromp below
                // overwrites CurrentScore.
                int addP = int.Parse(vals[1]);
                SaveLoad.instance.AddPoints(addP);
                PendingChange = true;
            }
        }
        else if (logParam.StartsWith("gromp="))
        {
            var vals = logParam.Split(new char[] { '=' });
            if (vals.Length > 1)
            {
                int score = int.Parse(vals[1]);
                // Sets the score outright, even when that lowers it, and saves at once.
                SaveLoad.instance.CurrentScore = score;
                SaveLoad.instance.SaveGameData();
                PendingChange = true;
            }
        }
        else if (logParam.StartsWith("wrent="))
        {
            var vals = logParam.Split(new char[] { '=' });
            if (vals.Length > 1)
            {
                int level = int.Parse(vals[1]);
                // Like bartle below, this only raises the stored value; a lower or equal number is
                // ignored and nothing is saved.
                if (level > SaveLoad.instance.LevelsCompleted)
                {
                    SaveLoad.instance.LevelsCompleted = level;
                    SaveLoad.instance.SaveGameData();
                    PendingChange = true;
                }
            }
        }
        else if (logParam.StartsWith("bartle="))
        {
            var vals = logParam.Split(new char[] { '=' });
            if (vals.Length > 1)
            {
                int upgr = int.Parse(vals[1]);
                if (upgr > SaveLoad.instance.CurrentUpgrade)
                {
                    SaveLoad.instance.CurrentUpgrade = upgr;
                    SaveLoad.instance.SaveGameData();
                    PendingChange = true;
                }
            }
        }
        else if (logParam.StartsWith("flip="))
        {
            var vals = logParam.Split(new char[] { '=' });
            if (vals.Length > 1)
            {
                int time = int.Parse(vals[1]);
                // Any positive value turns ads on, while zero or a negative value leaves EnableAds
                // as it was. The number is not otherwise used.
                if (time > 0)
                {
                    AdsInterface.instance.EnableAds = true;
                }
            }
        }
        else if (logParam.StartsWith("flop="))
        {
            var vals = logParam.Split(new char[] { '=' });
            if (vals.Length > 1)
            {
                int time = int.Parse(vals[1]);
                if (time > 0)
                {
                    AdsInterface.instance.AdSeperationTime = time;
                }
            }
        }
    }

	// Use this for initialization
	void Start ()
    {
        UniqueID = PlayerPrefs.GetString("UniqueID", string.Empty);
        // The GUID is generated once and saved, so it stays the same across launches as long as
        // the stored PlayerPrefs entry remains.
        if (UniqueID == string.Empty)
        {
            //generate unique ID
            UniqueID = Guid.NewGuid().ToString(); //System.Guid
            PlayerPrefs.SetString("UniqueID", UniqueID);
            PlayerPrefs.Save();
        }

        InitPlayerInfo();
	}

    void InitPlayerInfo()
    {
        DeviceID = SystemInfo.deviceUniqueIdentifier;
    }
}
