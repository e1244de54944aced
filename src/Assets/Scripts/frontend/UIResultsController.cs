/*
 * Fills the level results screen from GameManager and GameMaster, then steps through a fade-in, a
 * count-up delay and, when GameMaster has an upgrade pending, the upgrade screen. Timers run on
 * Time.realtimeSinceStartup, so they advance regardless of Time.timeScale. Each button handler
 * plays a sound and requests a video ad before handing off to the level flow. LoadNextLevel reruns
 * the fade in reverse.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using UnityEngine.EventSystems;
using SmartLocalization;

public class UIResultsController : MonoBehaviour
{

    public float FadeTime = 0.75f;
    public float CountupTime = 1.0f;
    public Text CurrentTime;
    public Text BestTime;
    public Text TotalScore;
    public Text Description;
    public Text AddPoints;
    public Text Level;
    public Text NextUpgrade;
    public CanvasGroup TheCanvasGroup;
    public GameObject DefaultButton;
    public GameObject[] HideForWindows;


    /// <summary>
    /// Because this field is static, its value is shared by every instance. Start and the end of
    /// the fade reset it before elapsed time is measured.
    /// </summary>
    private static float Lastframetime;
    private bool FadeIn = true;
    private float FadeTimer = 0f;
    public float CountTimer = 0f;
    private bool HasUpdatedForAward = false;
    public Text[] LocaliseText;

    public void RefocusResultsScreen()
    {
        // Returns keyboard or controller focus to the default button.
        EventSystem.current.SetSelectedGameObject(DefaultButton);
    }

    // Use this for initialization
    void Start()
    {
        for (int i = 0; i < LocaliseText.Length; i++)
        {
			// Each listed Text holds a localisation key in the editor, which is replaced at start
			// by its translated string.
			LocaliseText[i].text = LanguageManager.Instance.GetTextValue(LocaliseText[i].text);
        }
        if (GameManager.instance)
        {
            if (GameManager.instance.Vignette)
            {
                GameManager.instance.Vignette.FadeToWash();
            }
            float time = GameManager.instance.LevelCompleteTime;
            float best = GameManager.instance.PreviousCompleteTime;
            CurrentTime.text = HelperFunctions.ComposeTimeString(time);
            BestTime.text = HelperFunctions.ComposeTimeString(best);
            // The comparison uses whole seconds. For example, 42.7 s against a best of 45.2 s
            // becomes 42 vs 45, reported as 3 with the plural seconds word.
            int iTime = Mathf.FloorToInt(time);
            int iBest = Mathf.FloorToInt(best);
            

            // do something with the numbers
            if (iBest == 0)
            {
				// A floored best of 0 counts as a first completion, so the current time is also
				// shown as the best.
				Description.text = LanguageManager.Instance.GetTextValue("FE.LEVELNEW");
                BestTime.text = HelperFunctions.ComposeTimeString(time);
            }
            else
            {
                if (iTime == iBest)
                {
					Description.text = LanguageManager.Instance.GetTextValue("FE.LEVELSAME");
                }
                else if (iTime < iBest)
                {
                    string temp = LanguageManager.Instance.GetTextValue("FE.LEVELFASTER");
                    int number = iBest - iTime;
                    string numberString = number.ToString();
                    if (number == 1)
                    {
                        numberString += " " + LanguageManager.Instance.GetTextValue("FE.SECOND");
                    }
                    else
                    {
                        numberString += " " + LanguageManager.Instance.GetTextValue("FE.SECONDS");
                    }

                    Description.text = temp.Replace("<TIME>", numberString);
                }
                else
                {
                    string temp = LanguageManager.Instance.GetTextValue("FE.LEVELSLOWER");
                    int number = iTime - iBest;
                    string numberString = number.ToString();
                    if (number == 1)
                    {
                        numberString += " " + LanguageManager.Instance.GetTextValue("FE.SECOND");
                    }
                    else
                    {
                        numberString += " " + LanguageManager.Instance.GetTextValue("FE.SECONDS");
                    }
                    Description.text = temp.Replace("<TIME>", numberString);
                }
            }

            AddPoints.text = GameManager.instance.AwardPoints.ToString("n0");
            TotalScore.text = SaveLoad.instance.CurrentScore.ToString("n0");
            if (GameMaster.instance)
            {
                //set number on level icon
                Level.text = (GameMaster.instance.GetCurrentUpgradeLevel() + 1).ToString();
                //set when the next level is and how much upgrade needs to be got

                int nextLevel = GameMaster.instance.GetNextUpgradePoints();
                // The next-upgrade line is hidden while an upgrade is pending or when no positive
                // point target is returned. Otherwise <NUM> in the localised text is replaced with
                // the formatted points.
                if (GameMaster.instance.PendingUpgrade == false && nextLevel > 0)
                {
                    string desc = LanguageManager.Instance.GetTextValue("FE.NEXTUPGRADE");
                    string num = GameMaster.instance.GetNextUpgradePoints().ToString("n0");
                    desc = desc.Replace("<NUM>", num);
                    NextUpgrade.text = desc;
                }
                else
                {
                    NextUpgrade.gameObject.SetActive(false);
                }
            }
        }

        FadeTimer = FadeTime;
        FadeIn = true;



        // The canvas starts fully transparent, and Update raises its alpha to 1 over FadeTime.
        TheCanvasGroup.alpha = 0.0f;

        Lastframetime = Time.realtimeSinceStartup;
        if (TheCanvasGroup && GameMaster.instance)
        {
            GameMaster.instance.SetResultsGroup(TheCanvasGroup);
        }

        if (DatabaseInterface.instance)
        {
            DatabaseInterface.instance.LogOn();
        }
    }

    // Update is called once per frame
    void Update()
    {
        if (FadeTimer > 0.0f)
        {
            float delta = Time.realtimeSinceStartup - Lastframetime;
            Lastframetime = Time.realtimeSinceStartup;
            FadeTimer -= delta;

            if (FadeIn)
            {
                // For example, FadeTime 0.75 with 0.25 s left gives alpha 1 - 0.25/0.75, about
                // 0.67.
                TheCanvasGroup.alpha = 1f - FadeTimer / FadeTime;
            }
            else
            {
                TheCanvasGroup.alpha = FadeTimer / FadeTime;
            }

            // Only a finished fade-in starts the count-up. The timestamp is reset here so that the
            // count-up block below measures from this moment.
            if (FadeTimer <= 0.0f && FadeIn)
            {
                CountTimer = CountupTime;
                Lastframetime = Time.realtimeSinceStartup;
            }
        }

        if (CountTimer > 0f)
        {
            float delta = Time.realtimeSinceStartup - Lastframetime;
            Lastframetime = Time.realtimeSinceStartup;
            CountTimer -= delta;

            // When the count-up ends, the upgrade screen appears, but only if GameMaster has one
            // pending.
            if (CountTimer <= 0.0f)
            {
                CountTimer = 0f;
                if (GameMaster.instance && GameMaster.instance.PendingUpgrade)
                {
                    GameMaster.instance.ShowUpgradeScreen();
                }
            }
        }

        if (HasUpdatedForAward == false)
        {
            // Polled each frame until GameMaster reports the posting award, after which the total
            // score is refreshed once and polling stops.
            if (GameMaster.instance && GameMaster.instance.HasAwardedForPosting)
            {
                TotalScore.text = SaveLoad.instance.CurrentScore.ToString("n0");
                HasUpdatedForAward = true;
            }
        }

    }


    public void Exit()
    {

        UIAudioManager.PlayUIAudio(UIAudioManager.UISound.Back);
        AdsInterface.instance.ShowVideoAd();
        //start fading and return to frontend
        GameMaster.instance.BackToFrontend();

    }

    public void LoadNextLevel()
    {
        UIAudioManager.PlayUIAudio(UIAudioManager.UISound.Back);
        AdsInterface.instance.ShowVideoAd();
        //load next level
        GameManager.instance.FadeAndLoadNextLevel();

        // Reuses the fade timer with FadeIn false, so the canvas fades out and no count-up
        // follows.
        FadeTimer = FadeTime;
        FadeIn = false;
    }

    public void Restart()
    {

        UIAudioManager.PlayUIAudio(UIAudioManager.UISound.Soft);
        AdsInterface.instance.ShowVideoAd();
        //reload current level
        GameMaster.instance.ReloadCurrentScene();

    }

    public void ShowLeaderboards()
    {
        UIAudioManager.PlayUIAudio(UIAudioManager.UISound.Soft);
        Leaderboards.instance.ShowLeaderboards();
    }


}
