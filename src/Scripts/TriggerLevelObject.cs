/*
 * Handles buttons, switches, pressure pads, save points and level-exit triggers. Player scripts
 * report arrivals and departures through CharacterReached and CharacterRemoved, which count
 * players and call TurnOn or TurnOff. Those play the sound and fire the linked ActionLevelObjects,
 * and Update turns a trigger off once CountdownTimer expires. LoadNextLevel and ShowResults
 * instead react to the physics trigger in OnTriggerEnter, acting only on the first Player entry.
 */
using UnityEngine;

//button, pressure pad and level loading trigger
public class TriggerLevelObject : MonoBehaviour {

    public bool OffIsOnActionInReverse = true;
    public bool OneShot = true;     //if this can only be triggered once true

    public enum TriggerType
    {
        Button,
        DualStateSwitch,
        PressurePad,
        LoadNextLevel,
        ShowResults,
        SavePoint,
    }

	public enum ReverseAction
	{
		DontApply,
		ForceReverse,
		ForceNoReverse,
	}

    public TriggerType Type;
	public ActionLevelObject ActivateWhenTurnedOn;
	public ActionLevelObject ActivateWhenTurnedOff;

	public ReverseAction ForceReverseAction = ReverseAction.DontApply;
    public int ActionIndex;
    public int ActivateTriggerCount = 1;        //how many players need to activate the trigger for it to activate
    public float ButtonTimer;                   //how long the button will stay in the on state for before turning off
    public GameObject ButtonMesh;
    public AudioClip SFXWhenTrigged;            //played when the button is presssed
    public Material SavePointOnMaterial;        //what to change the savepoint button to

    private int CharacterReachCounter = 0;      //how many characters have activated this trigger
    private int ActivateCounter = 0;
    private bool isOn;
    private float CountdownTimer = 0f;
    private AudioSource OneShotSFX;

    public void CharacterReached(PlayerScript player)
    {
        if (IsOnButton(player))
        {
            // OnTriggerEnter also raises CharacterReachCounter for every Player collider entry, so
            // both paths feed the same count. ActivateCounter is only ever raised, so Button and
            // PressurePad compare total arrivals with ActivateTriggerCount. With a count of 2, the
            // second arrival turns the trigger on.
            CharacterReachCounter++;
            ActivateCounter++;

            switch (Type)
            {
                case TriggerType.Button:
                {
                    if (ActivateCounter >= ActivateTriggerCount)
                    {
                        TurnOn();
                    }
                    break;
                }
                case TriggerType.DualStateSwitch:
                {
                    // Each accepted arrival flips a DualStateSwitch, and ActivateTriggerCount is
                    // not consulted.
                    if (isOn)
                    {
                        TurnOff();
                    }
                    else
                    {
                        TurnOn();
                    }
                    break;
                }
                case TriggerType.PressurePad:
                {
                    if (ActivateCounter >= ActivateTriggerCount)
                    {
                        TurnOn();
                    }
                    break;
                }
                case TriggerType.SavePoint:
                {
                    ActivateSavePoint();
                    break;
                }
            }
        }
    }

    public void CharacterRemoved(PlayerScript player)
    {
        if (IsOnButton(player))
        {
            CharacterReachCounter--;

            switch (Type)
            {
                case TriggerType.Button:
                {
                    break;
                }
                case TriggerType.DualStateSwitch:
                {
                    break;
                }

                case TriggerType.PressurePad:
                {
                    // Once the last player leaves, the pad stays on for a further 0.25 s, which
                    // Update counts down while the pad is on.
                    if (CharacterReachCounter <= 0)
                    {
                        //delay so the player feels like its been designed to stay on (even for less time than holding down a physical button should)
                        CountdownTimer = 0.25f;
                    }
                    break;
                }
            }
        }
    }

    bool IsOnButton(PlayerScript player)
    {
        if (ButtonMesh)
        {
            // Both vectors point at the trigger's origin, one from the button mesh and one from
            // the player. A dot product below 0.8 (more than about 37 degrees apart) rejects the
            // player. Without a ButtonMesh, every player counts.
            Vector3 origPos = this.transform.position - ButtonMesh.transform.position;
            origPos.Normalize();
            Vector3 playerPos = this.transform.position - player.transform.position;
            playerPos.Normalize();
            float dot = Vector3.Dot(origPos, playerPos);
            if (dot < 0.8f)
            {
                return false;
            }
        }

        return true;
    }

    void ActivateSavePoint()
    {
        // ActionIndex doubles as the once-only flag here: it is 0 only before the first
        // activation.
        if (ActionIndex == 0 && ButtonMesh && GameMaster.instance)
        {
            //dont do this more than once!
            ActionIndex++;

            GameMaster.instance.SetSavePoint(ButtonMesh.transform);
            SetSavepointMaterial();

            if (SFXWhenTrigged)
            {
                OneShotSFX.PlayOneShot(SFXWhenTrigged);
            }
        }
    }

    void Awake()
    {
        OneShotSFX = HelperFunctions.CreateAudioSource(gameObject, HelperFunctions.MixerGroup.AudioGroup_SFX);

        // A save point shows its on material at load whenever GameMaster reports that a save point
        // exists.
        if (Type == TriggerType.SavePoint && GameMaster.instance && GameMaster.instance.HasSavePoint)
        {
            SetSavepointMaterial();
        }
    }

    void SetSavepointMaterial()
    {
        if (ButtonMesh)
        {
            MeshRenderer mesh = ButtonMesh.GetComponent<MeshRenderer>();
            if (mesh)
            {
                // Assigning .material gives this renderer its own material instance, leaving other
                // renderers that share the original unchanged.
                mesh.material = SavePointOnMaterial;
            }
        }
    }

    // Use this for initialization
    void Start()
    {
        isOn = false;
    }

    // Update is called once per frame
    void Update()
    {
        // Only a trigger that is on counts down. ButtonTimer and the pressure-pad release delay
        // both feed CountdownTimer.
        if (isOn && CountdownTimer > 0f)
        {
            CountdownTimer -= Time.deltaTime;
            if (CountdownTimer <= 0f)
            {
                TurnOff();
            }
        }
    }

    void TurnOn()
    {
        if (!isOn)
        {
            if (SFXWhenTrigged)
            {
                OneShotSFX.PlayOneShot(SFXWhenTrigged);
            }

            if (ActivateWhenTurnedOn != null)
            {
				// ForceReverseAction overwrites the target's Reverse flag before DoAction runs,
				// while DontApply leaves the flag as it was.
				if(ForceReverseAction == ReverseAction.ForceNoReverse)
				{
					ActivateWhenTurnedOn.Reverse = false;
				}
				else if(ForceReverseAction == ReverseAction.ForceReverse)
				{
					ActivateWhenTurnedOn.Reverse = true;
				}
                ActivateWhenTurnedOn.DoAction(ActionIndex);
            }

            // A one-shot Button hides its mesh and stays on, so later arrivals cannot fire it
            // again. A repeatable Button never sets isOn, so it fires on every qualifying arrival.
            if (Type == TriggerType.Button && OneShot)
            {
                if (ButtonMesh)
                {
                    ButtonMesh.SetActive(false);
                }
                isOn = true;
            }

            if (Type == TriggerType.DualStateSwitch || Type == TriggerType.PressurePad)
            {
                isOn = true;
            }

            if(ButtonTimer >0f)
            {
                CountdownTimer = ButtonTimer;
            }
        }
    }

    void TurnOff()
    {
        if (isOn)
        {
            if (SFXWhenTrigged)
            {
                OneShotSFX.PlayOneShot(SFXWhenTrigged);
            }

            // A dedicated off action runs in reverse or forward according to
            // OffIsOnActionInReverse. Without one, a reversing trigger undoes its on action
            // instead.
            if (ActivateWhenTurnedOff != null)
            {
                //general off use
                if (OffIsOnActionInReverse)
                {
                    ActivateWhenTurnedOff.DoActionInReverse();
                }
                else
                {
                    ActivateWhenTurnedOff.DoAction(ActionIndex);
                }
            }
            else if(OffIsOnActionInReverse && ActivateWhenTurnedOn)
            {
                //dual state use
                ActivateWhenTurnedOn.DoActionInReverse();
            }

            isOn = false;
        }
    }

    void OnTriggerEnter(Collider other)
    {
        if (other.tag == "Player")
        {
            CharacterReachCounter++;
            switch (Type)
            {
                
                case TriggerType.LoadNextLevel:
                {
                    // Only the entry that brings the count to 1 acts.
                    if (CharacterReachCounter == 1)
                    {
                        GameManager.instance.FadeAndLoadNextLevel();
                    }
                    break;
                }
                case TriggerType.ShowResults:
                {
                    if (CharacterReachCounter == 1)
                    {
                        //stop player moving and start move home
                        if(ActivateWhenTurnedOn)
                        {
                            ActivateWhenTurnedOn.DoAction(0);

                            PlayerScript player = other.GetComponent<PlayerScript>();
                            if (player)
                            {
                                // The player is parented to the action object, so it is carried
                                // along as that object moves.
                                player.transform.parent = ActivateWhenTurnedOn.transform;
                                player.PlayerExistingLevelWithoutMagnet();
                            }
                        }

                        if (GameMaster.instance && GameMaster.instance.IsCurrentLevelSavable())
                        {
                            // The level timer is captured before the results screen is shown, and
                            // both happen only for a savable level.
                            GameManager.instance.CaptureLevelTimer();
                            GameMaster.instance.ShowResultsScreen();
                        }
                    }
                    break;
                }
            }
        }
    }
}
