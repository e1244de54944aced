using UnityEngine;
using System.Collections.Generic;
using Facebook.Unity;

public class SocialHandler : MonoBehaviour
{
    public static SocialHandler instance
    {
        get;
        private set;
    }

    private const string TWITTER_ADDRESS = "http://twitter.com/intent/tweet";

    public string FBUserID = "0";
    public string FBUserEmail = string.Empty;
    public string FBName = string.Empty;

    private bool TwitterShareCheck;

    public void TwitterShare(string message)
    {
        TwitterPost.ShareOnTwitter(message);
        TwitterShareCheck = true;
    }

    void Update()
    {
        if (TwitterShareCheck)
        {
            var result = TwitterPost.DidShare();
            if (result == TwitterPost.TwitterReturn.Successful)
            {
                Debug.Log("Twitter post successful!");
                if (GameMaster.instance)
                {
                    GameMaster.instance.AwardForPosting();
                }
            }
            else if (result == TwitterPost.TwitterReturn.Cancelled)
            {
                Debug.Log("Twitter post cancelled");
                TwitterShareCheck = false;
            }
        }
    }

    public void FacebookShare(string message)
    {
        string shareLink = "http://play.google.com/store/apps/details?id=com.zalravel.DreamMachineAndroid";
        FB.ShareLink(
            new System.Uri(shareLink),
            "Dream Machine",
            message,
            null,
            this.ShareCallback);
    }

    public void FacebookLogin()
    {
        if (FB.IsLoggedIn)
        {
            FB.LogOut();
        }
        else
        {
            var permissions = new List<string>() {"public_profile", "email", "user_friends"};
            FB.LogInWithReadPermissions(permissions, this.AuthCallback);
        }
    }

    public bool IsFBLoggedIn()
    {
        return FB.IsLoggedIn;
    }

    private void AuthCallback(ILoginResult result)
    {
        if (FB.IsLoggedIn)
        {
            AccessToken aToken = AccessToken.CurrentAccessToken;
            FBUserID = aToken.UserId;

            FB.API("/me?fields=email", HttpMethod.GET, delegate (IGraphResult graphResult)
            {
                if (!string.IsNullOrEmpty(graphResult.Error))
                {
                    Debug.Log("could not get email address");
                    return;
                }

                FBUserEmail = graphResult.ResultDictionary["email"] as string;
                Debug.Log("FB Email " + FBUserEmail);
            }, null);

            FB.API("/me?fields=name", HttpMethod.GET, delegate (IGraphResult graphResult)
            {
                if (!string.IsNullOrEmpty(graphResult.Error))
                {
                    Debug.Log("could not get email address");
                    return;
                }

                FBName = graphResult.ResultDictionary["name"] as string;
                Debug.Log("FB name " + FBName);
            }, null);
        }

        else
        {
            Debug.Log("User cancelled login");
        }
    }

    private void ShareCallback(IShareResult result)
    {
        if (result.Cancelled || !string.IsNullOrEmpty(result.Error))
        {
            Debug.Log("ShareLink Error: " + result.Error);
        }
        else if (!string.IsNullOrEmpty(result.PostId))
        {
            // Print post identifier of the shared content
            Debug.Log(result.PostId);
            if (GameMaster.instance)
            {
                GameMaster.instance.AwardForPosting();
            }
        }
        else
        {
            // Share succeeded without postID
            Debug.Log("ShareLink success!");
            if (GameMaster.instance)
            {
                GameMaster.instance.AwardForPosting();
            }
        }
    }

    private void FBInit()
    {
        if (!FB.IsInitialized)
        {
            // Initialize the Facebook SDK
            Debug.Log("FB init called");
            FB.Init(this.InitCallback, this.OnHideUnity);
        }
        else
        {
            // Already initialized, signal an app activation App Event
            FB.ActivateApp();
        }
    }

    private void InitCallback()
    {
        if (FB.IsInitialized)
        {
            // Signal an app activation App Event
            FB.ActivateApp();
            // Continue with Facebook SDK
            AuthCallback(null);
        }
        else
        {
            Debug.Log("Failed to Initialize the Facebook SDK");
        }
    }

    private void OnHideUnity(bool isGameShown)
    {
        if (!isGameShown)
        {
            // Pause the game - we will need to hide
            Time.timeScale = 0f;
        }
        else
        {
            // Resume the game - we're getting focus again
            Time.timeScale = 1f;
        }
    }

    public void Initialise()
    {
        FBInit();
    }

    public void GotoGDFacebook()
    {
    }

    public void GotoGDTwitter()
    {
    }

    public void RateTheGame()
    {
    }

    public void SendReportEmail()
    {
    }

    public int GetPlatformNumber()
    {
#if UNITY_ANDROID
        return 1;
#elif UNITY_IOS
        return 2;
#else //if (UNITY_WEBGL)
        return 3;
#endif
    }

    //WWW.EscapeURL is a little iffy
    private string MyEscapeURL(string url)
    {
        return WWW.EscapeURL(url).Replace("+", "%20");
    }

    void Awake()
    {
        instance = this;
    }
}
