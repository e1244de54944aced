/*
 * Backs one UI canvas that acts as a HUD, a pause menu or neither. Awake registers its canvas
 * group with GameMaster. Start translates the listed Text elements and fills in the touch slider,
 * the timer visibility, and the pause menu's score and upgrade details. Update maps Escape and
 * Menu to pausing or resuming. The button methods play a UI sound and then hand off to GameMaster,
 * AdsInterface or Leaderboards.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIController : MonoBehaviour 
{
	public Text Score;
	public Text NextUpgrade;
	public Text Level;
	public bool IsPauseMenu;
	public bool IsHUD;

	public Text[] LocaliseText;

	public Slider TouchSlider;
	public Image Timer;

	public GameObject DefaultButton;

	public GameObject[] HideForWindows;

	public CanvasGroup TheCanvasGroup;

	public GameObject FireTVController;

	void Awake()
	{
		if ( TheCanvasGroup && GameMaster.instance )
		{
			GameMaster.instance.SetHUDGroup( TheCanvasGroup );
		}
	}

	// Use this for initialization
	void Start () 
	{
		FireTVController.SetActive( GameMaster.IsAmazonTV() );

		foreach( Text t in LocaliseText )
		{
			// Each Text's authored text serves as the lookup key and is replaced by the translated
			// value, so a second pass would look up the translated string as a key.
			t.text = SmartLocalization.LanguageManager.Instance.GetTextValue( t.text );
		}

		if ( IsPauseMenu && SaveLoad.instance )
		{
			SaveLoad.instance.UpdatedPoints();
		}
	
		GameManager man = GameManager.instance;
		if ( man && TouchSlider )
		{
			TouchSlider.value = man.PressForce;
		}

		if ( GameMaster.instance && Timer )
		{
			// A stored best time of zero hides the timer image.
			if ( GameMaster.instance.GetCurrentLevelBestTime() == 0 )
			{
				Timer.gameObject.SetActive( false );
			}
		}

		if ( IsPauseMenu )
		{
			Score.text = SaveLoad.instance.CurrentScore.ToString("n0");
			if ( GameMaster.instance )
			{
				// The upgrade level is shown one-based, so level 0 displays as 1.
				Level.text = ( GameMaster.instance.GetCurrentUpgradeLevel() + 1 ).ToString();

				int nextPoints = GameMaster.instance.GetNextUpgradePoints();
				// Zero or less hides the next-upgrade line. Otherwise, the <NUM> marker in the
				// localised string is replaced with the points formatted with group separators and
				// no decimals, so 12500 shows as 12,500 in an English culture.
				if ( nextPoints > 0 )
				{
					string up = SmartLocalization.LanguageManager.Instance.GetTextValue( "FE.NEXTUPGRADE" );
					string point = GameMaster.instance.GetNextUpgradePoints().ToString("n0");
					up = up.Replace( "<NUM>", point );
					NextUpgrade.text = up;
				}
				else
				{
					NextUpgrade.gameObject.SetActive( false );
				}
			}
		}
	}
	
	// Update is called once per frame
	void Update () 
	{
		//Keyboard input
		if ( IsPauseMenu )
		{
			//Escape or menu key
			if ( Input.GetKeyDown( KeyCode.Escape ) || Input.GetKeyDown( KeyCode.Menu ) )
			{
				Continue();
			}
		}

		// The HUD only reacts while time is running, so Escape does nothing here when timeScale is
		// zero.
		if ( IsHUD && Time.timeScale > 0 )
		{			
			//Escape or menu key
			if ( Input.GetKeyDown( KeyCode.Escape ) || Input.GetKeyDown( KeyCode.Menu ) )
			{
				ShowPauseMenu();
			}
		}
	}
	
	public void ShowPauseMenu()
	{
		UIAudioManager.PlayUIAudio( UIAudioManager.UISound.Hard );
		GameMaster.instance.ShowPauseMenu();
	}

	public void Continue()
	{
		UIAudioManager.PlayUIAudio( UIAudioManager.UISound.Back );
		GameMaster.instance.HidePauseMenu();
	}

	public void BackToFrontend()
	{
		UIAudioManager.PlayUIAudio( UIAudioManager.UISound.Back );
		GameMaster.instance.BackToFrontend();
	}

	public void LoadNextLevel()
	{
		UIAudioManager.PlayUIAudio( UIAudioManager.UISound.Soft );
		GameMaster.instance.LoadNextLevel();
	}


	public void LoadPreviousLevel()
	{
		UIAudioManager.PlayUIAudio( UIAudioManager.UISound.Soft );
		GameMaster.instance.LoadPreviousLevel();
	}

	public void Restart()
	{
		UIAudioManager.PlayUIAudio( UIAudioManager.UISound.Soft );
		AdsInterface.instance.ShowVideoAd();
		GameMaster.instance.ReloadCurrentScene();
	}

	/// <summary>
	/// This writes straight to GameManager, which Start reads back into TouchSlider, so the slider
	/// shows the current force whenever this UI starts.
	/// </summary>
	public void PressureChanged( float value )
	{
		if ( GameManager.instance )
		{
			GameManager.instance.PressForce = value;
		}
	}

	/// <summary>
	/// Unity clamps fillAmount to 0..1, so the value acts as the filled fraction of the timer
	/// image.
	/// </summary>
	public void UpdateTimer( float value )
	{
		if ( Timer )
		{
			Timer.fillAmount = value;
		}
	}

	public void ShowLeaderboards()
	{
		UIAudioManager.PlayUIAudio( UIAudioManager.UISound.Soft );
		Leaderboards.instance.ShowLeaderboards();
	}
	
	public void ShowAchievements()
	{
		UIAudioManager.PlayUIAudio( UIAudioManager.UISound.Soft );
		Leaderboards.instance.ShowAchievements();
	}
}
