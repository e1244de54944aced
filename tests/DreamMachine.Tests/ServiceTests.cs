/*
 * Covers localisation, Facebook and share bonuses, the online log-on, ads, and the leaderboard
 * with achievements. Each test boots the game and checks the matching singleton or the captured
 * log. LogOnTo runs a one-shot HTTP server on the loopback address, points DatabaseInterface at it
 * and steps frames until the answer has been read. It returns the query the game sent. Restart
 * with PrefsFile gives a later run that reads the same saved prefs.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Facebook.Unity;
using SmartLocalization;
using UnityEngine;
using Xunit;

// Localised text, sharing and Facebook, online log-on, ads, leaderboard and achievements
public class ServiceTests : Game
{
    [Fact]
    public void EveryKeyTheGameAsksForHasItsTextAndTheDeviceLanguageIsTakenWhenThereIsAFile()
    {
        // The device culture is kept and restored in finally, so later tests see it unchanged.
        CultureInfo device = CultureInfo.CurrentUICulture;
        try
        {
            CultureInfo.CurrentUICulture = new CultureInfo("ja-JP");
            // With ja-JP, boot logs that the language is not available, yet every key below still
            // has text.
            string log = Log(Boot);
            Assert.Contains("The device language is not available", log);
            Assert.Null(LanguageManager.Instance.GetDeviceCultureIfSupported());
            string[] keys = { "FE.LEVELFASTER", "FE.LEVELNEW", "FE.LEVELSAME", "FE.LEVELSLOWER", "FE.NEXTUPGRADE", "FE.SECOND", "FE.SECONDS", "GAME.CANTMOVE",
                "TUT.3DTOUCH", "TUT.TAPHOLD", "TUT.TAPHOLD_KEY", "TUT.TAPHOLD_TV", "TUT.TAPTURN", "TUT.TAPTURN_KEY", "TUT.TAPTURN_TV" };
            Assert.All(keys, key => Assert.False(string.IsNullOrEmpty(LanguageManager.Instance.GetTextValue(key)), key));

            // A new run under en-GB picks English, and GAME.CANTMOVE then appears in the Message
            // text.
            Restart(PrefsFile);
            CultureInfo.CurrentUICulture = new CultureInfo("en-GB");
            Assert.Contains("Setting Language to English", Log(Boot));
            StartLevel(Scenes.LevelOne);
            GameMaster.instance.ShowInfoText("GAME.CANTMOVE", true);
            Assert.Equal("The robot is out of sight. Turn the level so you can see it!", Find<UnityEngine.UI.Text>("Message").text);
        }
        finally
        {
            CultureInfo.CurrentUICulture = device;
        }
    }

    [Fact]
    public void FacebookLogsInAndOutAndASharePaysThePostBonusOnce()
    {
        // A local account is set up before Boot so that the login has one to find.
        FB.SetLocalAccount("1234", "Ada Robot", "ada@example.com");
        Boot();
        Assert.True(FB.IsInitialized);
        SocialHandler social = SocialHandler.instance;

        social.FacebookLogin();
        Assert.True(social.IsFBLoggedIn());
        Assert.Equal("1234", social.FBUserID);
        Assert.Equal("Ada Robot", social.FBName);
        Assert.Equal("ada@example.com", social.FBUserEmail);
        // Calling FacebookLogin while logged in logs out.
        social.FacebookLogin();
        Assert.False(social.IsFBLoggedIn());

        SaveLoad.instance.AddPoints(60);
        // A tenth of the 50 points of the first upgrade
        Assert.Equal(5, GameMaster.instance.GetUpgradePostBonusAmount());
        // The first share pays the 5 point bonus. A later share pays nothing, even after half a
        // second, until the upgrade screen has closed.
        social.FacebookShare("I escaped!");
        Assert.Equal(65, SaveLoad.instance.CurrentScore);
        social.TwitterShare("I escaped!");
        EngineHost.Run(0.5f);
        Assert.Equal(65, SaveLoad.instance.CurrentScore);

        // The upgrade screen closing allows the next bonus: Twitter's this time
        GameMaster.instance.ShowUpgradeScreen();
        GameMaster.instance.HideUpgradeScreen();
        social.TwitterShare("Again");
        EngineHost.Step();
        Assert.Equal(70, SaveLoad.instance.CurrentScore);

        // Closing it again pays nothing without a new share
        GameMaster.instance.ShowUpgradeScreen();
        GameMaster.instance.HideUpgradeScreen();
        EngineHost.Run(0.5f);
        Assert.Equal(70, SaveLoad.instance.CurrentScore);
        social.TwitterShare("Once more");
        EngineHost.Step();
        Assert.Equal(75, SaveLoad.instance.CurrentScore);
    }

    [Fact]
    public void WithNoAccountTheLoginEndsCancelled()
    {
        Boot();
        Assert.Contains("User cancelled login", Log(SocialHandler.instance.FacebookLogin));
        Assert.False(SocialHandler.instance.IsFBLoggedIn());
        Assert.Equal("0", SocialHandler.instance.FBUserID);
    }

    // Logs on to a server of the test's own on this machine, which answers once with the body given; returns the query it got
    static string LogOnTo(string answer, HttpStatusCode status)
    {
        // A listener on port 0 is given a free port by the system. It is stopped at once so that
        // HttpListener can take the same port.
        TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        using (HttpListener server = new HttpListener())
        {
            server.Prefixes.Add("http://127.0.0.1:" + port + "/");
            server.Start();
            string query = null;
            // The server task answers a single request: it keeps that request's query string and
            // writes the body with the given status.
            Task serving = Task.Run(() =>
            {
                HttpListenerContext context = server.GetContext();
                query = context.Request.Url.Query;
                context.Response.StatusCode = (int)status;
                byte[] body = Encoding.UTF8.GetBytes(answer);
                context.Response.OutputStream.Write(body, 0, body.Length);
                context.Response.Close();
            });
            // The server answers whatever path it is asked for; only the host and port route the
            // request.
            DatabaseInterface.instance.ServerURL = "http://127.0.0.1:" + port + "/php/DreamMachine.php";
            DatabaseInterface.instance.LogOn();
            // Frames go on while the answer comes back, and a second after it is sent
            DateTime until = DateTime.Now.AddSeconds(10);
            while (DateTime.Now < until)
            {
                // The deadline only ever shortens. Once the task is done, frames run for one more
                // second so the game can read the answer, never past the original ten seconds.
                if (serving.IsCompleted && until > DateTime.Now.AddSeconds(1))
                {
                    until = DateTime.Now.AddSeconds(1);
                }
                EngineHost.Step();
                // The short sleep gives the request time to progress between frames.
                Thread.Sleep(2);
            }
            // Fails if the server did not finish handling a request within the time.
            Assert.True(serving.IsCompletedSuccessfully);
            return query;
        }
    }

    [Fact]
    public void TheLogOnSendsThePlayersFiguresAndAppliesTheAnswer()
    {
        Boot();
        SaveLoad.instance.AddPoints(60);
        SaveLoad.instance.StartedGame();
        DatabaseInterface db = DatabaseInterface.instance;

        // The answer is comma-separated key=value pairs. The test expects playerID, message,
        // gromp, wrent, bartle, flip and flop to become the player id, message, score (also saved
        // to prefs), levels completed, upgrade, ads on and ad separation.
        string query = LogOnTo("playerID=42,message=Welcome back,predac=10,gromp=500,wrent=7,bartle=2,flip=1,flop=30", HttpStatusCode.OK);

        // Before any answer the player id is 0. The query carries the device and unique ids and
        // the saved figures, score 60 and one game.
        Assert.StartsWith("?command=LogOn&playerID=0&deviceID=" + SystemInfo.deviceUniqueIdentifier + "&uniqueID=" + db.UniqueID, query);
        Assert.Contains("&platform=3&vers=1&gdp=IIX&score=60&upgrade=1&pred=foresee&levels=0&numGames=1&numPlays=0", query);
        Assert.Equal(42, db.PlayerID);
        Assert.Equal("Welcome back", db.DBMessage);
        Assert.True(db.PendingMessage && db.PendingChange);
        Assert.Equal(500, SaveLoad.instance.CurrentScore);
        Assert.Equal(500, PlayerPrefs.GetInt("PlayerScore"));
        Assert.Equal(7, SaveLoad.instance.LevelsCompleted);
        Assert.Equal(2, SaveLoad.instance.CurrentUpgrade);
        Assert.True(AdsInterface.instance.EnableAds);
        Assert.Equal(30f, AdsInterface.instance.AdSeperationTime);
    }

    [Fact]
    public void AFailedLogOnChangesNothingAndTheUniqueIdIsKept()
    {
        Boot();
        DatabaseInterface db = DatabaseInterface.instance;
        string unique = db.UniqueID;
        // The unique id is 36 characters long. A log-on answered with status 500 leaves the player
        // id and score untouched, and the id is read back unchanged after a restart.
        Assert.Equal(36, unique.Length);

        LogOnTo("playerID=42,gromp=500", HttpStatusCode.InternalServerError);
        Assert.Equal(0, db.PlayerID);
        Assert.Equal(0, SaveLoad.instance.CurrentScore);

        Restart(PrefsFile);
        Boot();
        Assert.Equal(unique, DatabaseInterface.instance.UniqueID);
    }

    [Fact]
    public void AnAdIsCachedAndShownOnlyWhenAdsAreEnabledAndItsSeparationTimeHasPassed()
    {
        Boot();
        AdsInterface ads = AdsInterface.instance;
        // With ads off, nothing is logged, even after 70 seconds.
        Assert.Equal("", Log(() => { EngineHost.Run(70f); ads.ShowVideoAd(); }).Replace("\n", "").Trim());

        // Separation is 3 s and cache 1 s. At 2.9 s no ad is touched; 0.2 s later the ad is cached
        // first and then shown once, though ShowVideoAd is called twice.
        ads.EnableAds = true;
        ads.AdSeperationTime = 3f;
        ads.CacheTime = 1f;
        string log = Log(() =>
        {
            EngineHost.Run(2.9f);
            ads.ShowVideoAd();
        });
        Assert.DoesNotContain("Chartboost", log);
        log = Log(() =>
        {
            EngineHost.Run(0.2f);
            ads.ShowVideoAd();
            ads.ShowVideoAd();
        });
        Assert.Contains("Chartboost: interstitial cached at Level Complete", log);
        Assert.Single(System.Text.RegularExpressions.Regex.Matches(log, "interstitial shown"));
        Assert.True(log.IndexOf("cached") < log.IndexOf("shown"));
    }

    [Fact]
    public void PointsGoToTheLeaderboardAndUpgradesAndChaptersToAchievements()
    {
        PlayerPrefs.SetInt("LevelsCompleted", 5);
        Boot();
        // Not signed in when the saved data loads: no achievement yet
        Assert.Empty(Achievements());

        // Adding points reports the score, after which achievements 1 and 3 are present, with five
        // levels completed in the saved data.
        Assert.Contains("Reported score successfully", Log(() => SaveLoad.instance.AddPoints(60)));
        Assert.Equal(new[] { "ACHIEVEMENT_ID_1", "ACHIEVEMENT_ID_3" }, Achievements());
        Assert.Equal("Local Player", Leaderboards.instance.LocalUserName);
        Assert.Contains("leaderboard screen would open", Log(Leaderboards.instance.ShowLeaderboards));
    }

    static string[] Achievements()
    {
        // ids is set in the callback but read as soon as LoadAchievements returns. So the result
        // depends on the callback having run by then, and is null otherwise.
        string[] ids = null;
        Social.LoadAchievements(list => ids = list.Select(a => a.id).OrderBy(id => id).ToArray());
        return ids;
    }
}
