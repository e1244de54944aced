using UnityEngine;

public class TutorialController : MonoBehaviour
{
    public GameObject TheFinger;
    public GameObject TVController;
    public AnimationClip ShowFingerAnim;
    public AnimationClip HideFingerAnim;

    Animation AnimComp;
    HUDFinger FingerComp;

    bool FingerOn = false;
    int StepCounter = 0;

	public void DoAction (int index)
    {
        StepCounter = index;

        if ( StepCounter == 0 )
        {
            // First hold finger
            if (GameMaster.IsAmazonTV())
            {
                ShowFinger("TUT.TAPHOLD_TV", true);
            }
            else if (IsDesktop())
            {
                ShowFinger("TUT.TAPHOLD_KEY", true);
            }
            else
            {
                ShowFinger("TUT.TAPHOLD", true);
            }
        }
        else if ( StepCounter == 1 )
        {
            // Hide
            HideFinger();
        }
        else if ( StepCounter == 2 )
        {
            // Continue hold finger
            if (ForceTouchPlugin.IsTracking())
            {
                // It's a 3D touch phone so show this animation
                ShowFinger("TUT.3DTOUCH", true);
            }
            else if (GameMaster.IsAmazonTV())
            {
                ShowFinger("TUT.TAPHOLD_TV", true);
            }
            else if (IsDesktop())
            {
                ShowFinger("TUT.TAPHOLD_KEY", true);
            }
            else
            {
                ShowFinger("TUT.TAPHOLD", true);
            }
        }
        else if (StepCounter == 3)
        {
            // Hide
            HideFinger();
        }
        else if (StepCounter == 4)
        {
            // Do turn gesture
            if (GameMaster.IsAmazonTV())
            {
                ShowFinger("TUT.TAPTURN_TV", false);
            }
            else if (IsDesktop())
            {
                ShowFinger("TUT.TAPTURN_KEY", false);
            }
            else
            {
                ShowFinger("TUT.TAPTURN", false);
            }
        }
        else if (StepCounter == 5)
        {
            // Hide
            HideFinger();
        }

        Debug.Log("Tutorial Action" + StepCounter );
        StepCounter++;
    }

    // ====================================================================
    void ShowFinger(string message, bool hold)
    {
        AnimComp.clip = ShowFingerAnim;
        AnimComp.Play();

        TheFinger.SetActive(true);
        TVController.SetActive(GameMaster.IsAmazonTV());

        if ( hold )
        {
            FingerComp.SetMode(FingerMode.kTouchAndHold);
        }
        else
        {
            FingerComp.SetMode(FingerMode.kMotion);
        }

        GameMaster gm = GameMaster.instance;
        if (gm)
        {
            gm.ShowInfoText(message, false);
        }

        FingerOn = true;
    }

    // ====================================================================
    void HideFinger()
    {
        if (FingerOn)
        {
            AnimComp.clip = HideFingerAnim;
            AnimComp.Play();

            FingerOn = false;
        }
        GameMaster gm = GameMaster.instance;
        if (gm)
        {
            gm.HideInfoText(false);
        }
    }

	// ====================================================================
	void Start ()
    {
        AnimComp = GetComponent<Animation>();
        FingerComp = GetComponent<HUDFinger>();
	}

    // ====================================================================
    void Update ()
    {
	
	}

    // ====================================================================
    bool IsDesktop()
    {
        bool isDesktop = false;
#if UNITY_EDITOR
        isDesktop = true;
#endif
        return isDesktop;
    }

}
