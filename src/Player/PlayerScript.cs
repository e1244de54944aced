using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// This class controls the NPC / Robot in game
/// </summary>
public class PlayerScript : MonoBehaviour
{
    /// <summary>
    /// PausePlayer, TogglePaused and Update test PlayerState &gt;= WaitingForMagnet, so
    /// WaitingForMagnet must stay the last value. Any state added after it is treated the same way.
    /// </summary>
    public enum State
    {
        Invalid,
        Walking,
        Scared,
        Teleporting,
        Dead,
        WaitingForMagnet
    }

    public enum CharacterType
    {
        Player,
        Killer
    }

    public State PlayerState;
    public CharacterType Type;
    public float MoveSpeed = 1.5f;
    public float PlayerGroundOffset = 0.25f;
    public float ExitPointRise = 0.1f;
    public float CollisionObjectOffset = 0.5f;
    public float MovedBlockDistanceCheck = 0.1f;
    public float MovingBlockDistanceCheck = 1f;
    public float TurnPlayerCoolDownTime = 0.5f;
    public float ShadowFadeTime = 0.2f;
    public float ShadowDarkness = 140f;
    public float InvulnerableTime = 1f;
    public float PausedMoveDistAllow = 0.15f;

    // Ray offsets for Invert 3
    public Vector3 RayOffset = new Vector3(0.25f, 0f, -0.25f);

    // Line to Character Script objects
    public Vector3 Target;

    public bool TurnToggle;
    public GameObject HitMaker;
    public Transform PlayerObj;
    public Transform PlayerExplodeObj;
    public GameObject Shadow;
    public GameObject Shield;

    // Where the robot wants to move to
    public Vector3 TargetPos;
    public Vector3 TrueTargetPos;

    // Linear interpolation values
    public Vector3 ForwardDir = new Vector3(0f, 0f, 0f);
    public Vector3 PotentialDir = new Vector3(0f, 0f, 0f);
    public float Moving = 0f;

    // SFX
    public AudioClip SFXWalkStartClip;
    public AudioClip SFXWalkStopClip;
    public AudioClip SFXWalkLoopClip;
    public AudioClip SFXWalkTurnClip;
    public AudioClip SFXReachExitClip;
    public AudioClip SFXDropLandClip;
    public AudioClip SFXPickupClip;
    public AudioClip SFXExplode01;
    public AudioClip SFXExplode02;
    public AudioClip SFXShield;

    // Private data
    private Vector3 StartMovePos;
    private Vector3 StartPausePos;

    // Invert 3 - handle two player
    public bool InvertedPlayer = false;
    public PlayerScript LinkedPlayer;

    /// <summary>
    /// Game object we are currently stood on
    /// </summary>
    private GameObject StoodOnObject = null;
    private GameObject StartOnObject = null;

    private Vector3 StoodOnObjectPos;
    private LiftLevelObject CurrentLiftObj;

    // Vars before subclasssing
    private Material ShadowMaterial;
    private float ShadowFadeTimer = 0f;
    private bool ShadowFadeIn = true;

    private bool PauseOverride = false;
    private bool Paused = false;

    private bool IsAttachedToTarget = false;
    private bool SlopeTransition = false;
    private bool SlopeTransitionReversed = false;
    private bool IsOnConveyor = false;
    private bool ForceReEvaluate = false;
    
    private Vector3 TeleportPos;
    private Quaternion TeleportRot;

    private float TurnPlayerCoolDownTimer;
    private float CannotMoveTimer;
    private bool CanSeePlayerLastUpdate = true;

    private float SlowDownFactor = 1f;

    private AudioSource OneShotSFX;
    private AudioSource WalkingSFX;
    private AudioSource PickupSFX;

    private int NumShields;
    private float InvulnerableTimer;

    private float HighestTouchForce = 0f;

    // Animator pointer
    private Animator Anim;

    // Use this for initialization
    void Awake()
    {
        Anim = GetComponent<Animator>();
        Anim.SetFloat("WalkSpeed", 1f);

        OneShotSFX = HelperFunctions.CreateAudioSource(gameObject, HelperFunctions.MixerGroup.AudioGroup_SFX);
        PickupSFX = HelperFunctions.CreateAudioSource(gameObject, HelperFunctions.MixerGroup.AudioGroup_SFX);
        WalkingSFX = HelperFunctions.CreateAudioSource(gameObject, HelperFunctions.MixerGroup.AudioGroup_SFX);
        WalkingSFX.clip = SFXWalkLoopClip;
        WalkingSFX.loop = true;

        if (InvertedPlayer) // Disable sound on helper object Invert 3 secondary player
        {
            WalkingSFX.volume = 0f;
        }

        // The source is started and paused at once, so later UnPause calls resume the loop without
        // needing Play.
        WalkingSFX.Play();
        WalkingSFX.Pause();

        if (GameMaster.instance)
        {
            NumShields = GameMaster.instance.GetNumShields();
            Debug.Log("Num Shields:" + NumShields);
        }

        if (Shadow)
        {
            MeshRenderer renderer = Shadow.GetComponent<MeshRenderer>();
            // A copy keeps the alpha fade on this character from changing the shared material.
            ShadowMaterial = new Material(renderer.sharedMaterial);
            renderer.material = ShadowMaterial;
        }

        if (Type == CharacterType.Player)
        {
            // The player model stays hidden until StartPlayer.
            PlayerObj.gameObject.SetActive(false);
        }
    }

    public void StartPlayer()
    {
        if (Type == CharacterType.Player)
        {
            PlayerObj.gameObject.SetActive(true);

            bool WaitingForMagnet = false;

            // This is a second for the the small basenji player on invert 3
            // We don't want this player to be picked up by the magnet at the start of the level
            if (!InvertedPlayer)
            {
                // Only the primary character can be dropped in by the magnet. While it waits, the
                // walking sound and in-game movement stay off.
                if (GameManager.instance.DropOffWithFlyingMagnet(this))
                {
                    WaitingForMagnet = true;
                    PlayerState = State.WaitingForMagnet;
                }
            }

            if (!WaitingForMagnet)
            {
                PlayerState = State.Walking;
                WalkingSFX.UnPause();

                ShadowFadeTimer = 0.1f;
                ShadowFadeIn = true;

                if (GameMaster.instance)
                {
                    GameMaster.instance.SetInGameMovement(true);
                }
            }
        }
        else // Invert 3 player character
        {
            ShadowFadeTimer = 0.1f;
            ShadowFadeIn = true;

            PlayerState = State.Walking;
        }
    }

    // Use this for initialization
    void Start()
    {
        TargetPos = transform.position;
        TrueTargetPos = TargetPos;
        ForwardDir = transform.forward;
        PlayerObj.forward = ForwardDir;

        if (GameMaster.instance)
        {
            // When a GameMaster exists, the speed set in the inspector is replaced by the
            // game-wide value.
            MoveSpeed = GameMaster.instance.GetRobotSpeed();
        }
    }

    public void TurnPlayer(bool TurnLinkedToo)
    {
        if (PlayerState == State.Dead) { return; }

        if (TurnPlayerCoolDownTimer <= 0f)
        {
            // Slimmed down version of CanSeeNewPosition
            Vector3 MovePos = transform.position;
            Vector3 BasePos = transform.position + RayOffset;

            PotentialDir = -transform.forward;
            // This probes the tile behind. At Moving 0.3 the start tile lies 0.7 of a tile back,
            // so the distance is 1 - Moving rather than a full step.
            MovePos = BasePos + PotentialDir * (1 - Moving);

            // With turningAround true, a hit only updates StoodOnObject. The new target comes from
            // the swap below, not from SetStoodOnObject.
            if (IsNewPositionValid(MovePos, true))
            {
                ForwardDir = transform.forward;
                // Swapping start and target and mirroring Moving keeps the current position. At
                // Moving 0.3 the lerp is 0.7 of the way from start to target. After the swap,
                // Moving 0.7 measured from the old target gives the same point, so the turn has no
                // jump.
                Moving = 1 - Moving;

                Vector3 temp = StartMovePos;
                StartMovePos = TargetPos;
                TargetPos = temp;
                TrueTargetPos = TargetPos;

                IsAttachedToTarget = false;
                transform.Rotate(new Vector3(0f, 180f, 0f));
                TurnToggle = !TurnToggle;

                OneShotSFX.PlayOneShot(SFXWalkTurnClip);

                // The linked call passes false so the two characters do not keep turning each
                // other.
                if (TurnLinkedToo && LinkedPlayer)
                {
                    LinkedPlayer.TurnPlayer(false);
                }
            }

            // The cooldown restarts even when the turn is refused, so repeated requests are
            // throttled either way.
            TurnPlayerCoolDownTimer = TurnPlayerCoolDownTime;
        }
    }

    public void TogglePaused()
    {
        if (PlayerState >= State.WaitingForMagnet) { return; }

        PauseOverride = !PauseOverride;
    }

    public void PausePlayer(bool OnOff)
    {
        if (PlayerState >= State.WaitingForMagnet) { return; }

        bool bIgnorePausing = false;

        // While a lift is moving, the state still changes but the stop and start sounds are
        // skipped.
        if (CurrentLiftObj && CurrentLiftObj.IsMoving())
        {
            bIgnorePausing = true;
        }

        // So if we are on a movable we want to double check
        // our distance from it to reset us freaks a little
        if (!Paused && OnOff && GameManager.instance.ShouldStopAllCharacters(true))
        {
            Transform TestTransform = transform.parent;
            if (TestTransform)
            {
                LevelObject MovableObj = TestTransform.gameObject.GetComponent<LevelObject>();

                if (MovableObj && MovableObj.IsMovable)
                {
                    Vector3 temp = transform.position - TestTransform.transform.position;
                    float MagnitudeTest = temp.sqrMagnitude;
                    // This is a squared comparison: with MovingBlockDistanceCheck 1, the reset
                    // happens when the character is more than 1 unit from the movable parent's
                    // pivot. Setting Moving to 0 and snapping to the tile's target drops any step
                    // in progress.
                    if (MagnitudeTest > (MovingBlockDistanceCheck * MovingBlockDistanceCheck))
                    {
                        Debug.Log("Player too far on a moving block - resetting position");

                        Moving = 0f;
                        SetStoodOnObject(TestTransform.gameObject, false);
                        transform.position = TargetPos;
                    }
                }
            }
        }

        // Only edges act. Paused still holds the previous value here and is updated at the end, so
        // repeated calls with the same OnOff change nothing beyond the distance check above.
        if (OnOff && !Paused)
        {
            PlayerState = State.Scared;
            StartPausePos = transform.position;

            // Stop animations
            Anim.SetInteger("AnimState", 1);

            if ((Type == CharacterType.Player) && !bIgnorePausing && !InvertedPlayer)
            {
                OneShotSFX.PlayOneShot(SFXWalkStopClip);
                WalkingSFX.Pause();
            }
        }
        else if(!OnOff && Paused)
        {
            PlayerState = State.Walking;

            // If we've moved too far, cancel any automated movement to a block
            float DistCheck = Vector3.Distance(StartPausePos, transform.position);
            // If the character was carried more than PausedMoveDistAllow (0.15) while paused, the
            // old start point is stale. Resetting it avoids a snap back along the old lerp.
            if (DistCheck > PausedMoveDistAllow)
            {
                ReEvaluateMovingValue();
            }

            // Restore animations
            Anim.SetInteger("AnimState", 0);

            if ((Type == CharacterType.Player) && !bIgnorePausing && !InvertedPlayer)
            {
                OneShotSFX.PlayOneShot(SFXWalkStartClip);
                WalkingSFX.UnPause();
                CanSeePlayerLastUpdate = true;
            }
        }

        Paused = OnOff;
    }

    private void ReEvaluateMovingValue()
    {
        // If we've moved too far whilst paused cancel any movement to a block
        // Reset the position values to our current position so we don't snap / jump
        StartMovePos = transform.position;
        // Moving 0 makes the next walking update pick a new direction from the current position.
        Moving = 0f;

        Debug.Log("Reset Moving = " + Moving);
    }

    // Update is called once per frame
    void Update()
    {
        // Shadow Fading
        GameMaster gm = GameMaster.instance;

        if (ShadowFadeTimer > 0f && ShadowMaterial)
        {
            ShadowFadeTimer -= Time.deltaTime;

            if (ShadowFadeTimer < 0f)
            {
                ShadowFadeTimer = 0f;
            }

            float DarkNess = ShadowDarkness / 255f;
            // Alpha runs between 0 and ShadowDarkness/255, about 0.55 for 140. StartPlayer sets
            // the timer to 0.1 against a ShadowFadeTime of 0.2, so that fade-in starts at about
            // half darkness (0.27).
            float TimeNess = ((ShadowFadeTimer / ShadowFadeTime) * DarkNess);

            if (ShadowFadeIn)
            {
                ShadowMaterial.SetColor("_Colour", new Color(0f, 0f, 0f, DarkNess - TimeNess));
            }
            else
            {
                ShadowMaterial.SetColor("_Colour", new Color(0f, 0f, 0f, TimeNess));
            }
        }

        if (PlayerState == State.Dead) { return; }

        // No need to update shadows - exiting to magnet etc
        if (PlayerState >= State.WaitingForMagnet) { return; }

        if (InvulnerableTimer > 0f)
        {
            InvulnerableTimer -= Time.deltaTime;
            if (InvulnerableTimer <= 0f)
            {
                Shield.SetActive(false);
            }
        }

        // This is handled during movement OnOff events - so we don't have lots of calls to the gameobject
        if (Paused)
        {
            // While paused, the resume decision is polled each frame unless the pause was toggled
            // on manually.
            if(!PauseOverride)
                PausePlayer(GameManager.instance.ShouldStopAllCharacters(false));
        }

        bool ManualAnimationControl = false;

        if (gm)
        {
            float PressForce = GameManager.instance.PressForce;

            // Only allow reactivation of screen (force) for android.
            if (PressForce < (HighestTouchForce - gm.PressForceSnap) && Paused && GameManager.instance.AllowUnPauseOnForceTouch())
            {
                PausePlayer(false);
            }

            if (PlayerState == State.Walking)
            {
                if (GameManager.instance.StopCharacters && (HighestTouchForce > 0f))
                {
                    // The slowdown is the current press divided by the peak press, scaled, clamped
                    // to 0..1 and then inverted. With a press of 0.3, a peak of 0.6 and scale 1,
                    // the ratio is 0.5 and speed is halved. Pressing as hard as the peak pauses
                    // the character.
                    SlowDownFactor = (PressForce / HighestTouchForce) * gm.PressForceScale;

                    if (SlowDownFactor < 0f)
                    {
                        SlowDownFactor = 0f;
                    }
                    else if (SlowDownFactor > 1f)
                    {
                        SlowDownFactor = 1f;
                    }

                    SlowDownFactor = 1f - SlowDownFactor;

                    if (PressForce >= HighestTouchForce)
                    {
                        PausePlayer(true);
                    }
                }
                else
                {
                    // Without a stop request the peak is cleared, so each new press measures its
                    // own peak.
                    HighestTouchForce = 0f;
                    SlowDownFactor = 1f;
                }

                Anim.SetFloat("WalkSpeed", SlowDownFactor);
                ManualAnimationControl = true;
            }

            if (PressForce > HighestTouchForce)
            {
                HighestTouchForce = PressForce;
            }
        }

        float MoveDistance = MoveSpeed * SlowDownFactor * Time.deltaTime;

        if (IsOnConveyor)
        {
            MoveDistance *= 1f;
        }

        if (TurnPlayerCoolDownTimer > 0f)
        {
            TurnPlayerCoolDownTimer -= Time.deltaTime;
        }

        // In-Game info text - if we can't see the player
        if (Type == CharacterType.Player && !InvertedPlayer)
        {
            if (!CanSeePlayer())
            {
                if (PlayerState == State.Walking)
                {
                    // The walking sound changes only on the frame visibility changes.
                    if (CanSeePlayerLastUpdate)
                    {
                        WalkingSFX.Pause();
                    }
                }

                // Time accumulates only while the character is not visible and resets once it is
                // visible again. After more than 3 s the hint text is shown.
                CannotMoveTimer += Time.deltaTime;

                // In-Game info text
                if (CannotMoveTimer > 3.0f)
                {
                    if (gm)
                    {
                        gm.ShowInfoText("GAME.CANTMOVE", true);
                    }
                }

                CanSeePlayerLastUpdate = false;
            }
            else
            {
                if (PlayerState == State.Walking)
                {
                    if (!CanSeePlayerLastUpdate)
                    {
                        WalkingSFX.UnPause();
                    }
                }

                CannotMoveTimer = 0f;

                if (gm)
                {
                    gm.HideInfoText(true);
                }

                CanSeePlayerLastUpdate = true;
            }
        }

        if (PlayerState == State.Walking)
        {
            if (Moving > 0f && !ForceReEvaluate)
            {
                Moving -= MoveDistance;

                if (Moving > 0f)
                {
                    Vector3 TempTargetPos = TargetPos;

                    // Add transition over the top of slopes
                    if(SlopeTransition)
                    {
                        Vector3 SlopeOffset = transform.up * CollisionObjectOffset;
                        if(SlopeTransitionReversed)
                        {
                            SlopeOffset *= -1f;
                        }

                        // Before halfway the offset raises the target; from halfway on it is moved
                        // onto the start instead. At Moving 0.5 both give the midpoint plus half
                        // the offset, so the switch causes no jump.
                        if(Moving > 0.5f)
                        {
                            TempTargetPos += SlopeOffset;
                        }
                        else
                        {
                            // Since we aren't moving upto our target then any transition we do
                            // Will need to start / begin from the halfway point Moving
                            StartMovePos += SlopeOffset;
                            SlopeTransition = false;
                        }
                    }
        
                    // Movimg forward
                    transform.position = Vector3.Lerp(TempTargetPos, StartMovePos, Moving);

                    // Parenting at the halfway point makes the character follow the tile's
                    // position at that moment rather than at the start of the step.
                    if (!IsAttachedToTarget && Moving <= 0.5f)
                    {
                        ParentStoodOnObject();
                    }
                }
                else // Reached destination so start the next walking leg
                {
                    // Snap to the true target, because the lerp target may have been offset for
                    // slopes or illusion jumps.
                    Moving = 0f;
                    transform.position = TrueTargetPos;

                    if (StoodOnObject)
                    {
                        CurrentLiftObj = StoodOnObject.GetComponent<LiftLevelObject>();

                        if (CurrentLiftObj)
                        {
                            CurrentLiftObj.StartLift(true);
                        }

                        LevelObject ThisLevelObject = StoodOnObject.GetComponent<LevelObject>();

                        if (ThisLevelObject)
                        {
                            // Only Player characters can end the level; triggers and teleports
                            // fire for any type.
                            if (Type == CharacterType.Player)
                            {
                                if (ThisLevelObject.IsOnExit(transform.position))
                                {
                                    StartExitSequence(ThisLevelObject.gameObject);
                                }
                            }

                            TriggerLevelObject triggerObj = StoodOnObject.GetComponent<TriggerLevelObject>();

                            if (triggerObj)
                            {
                                triggerObj.CharacterReached(this);
                            }

                            TeleportLevelObject TelObj = StoodOnObject.GetComponent<TeleportLevelObject>();
                            if(TelObj)
                            {
                                TelObj.DoTeleport(this);
                            }
                        }
                    }
                }
            }

            // Check if we need to still stop movement - handles a delay with the lifts
            bool bStopMove = false;

            // This runs every walking frame, so a lift that is still moving keeps the character
            // paused after arrival.
            if (CurrentLiftObj && CurrentLiftObj.IsMoving())
            {
                bStopMove = true;
            }

            if (PauseOverride)
            {
                bStopMove = true;
            }

            // Check to see if we need to pause the robot (i/e magnet has come or touch pressure)
            if (bStopMove)
            {
                PausePlayer(true);
            }
            else
            {
                PausePlayer(GameManager.instance.ShouldStopAllCharacters(ManualAnimationControl));
            }

            // Don't move when paused
            if (Paused) { return; }

            // Still moving as normal
            if (PlayerState == State.Walking)
            {
                Vector3 MovePos = transform.position;
                Vector3 BasePos = transform.position + RayOffset;

                // Stairs animation
                if (StoodOnObject)
                {
                    LevelObject levObj = StoodOnObject.GetComponent<LevelObject>();

                    if (levObj)
                    {
                        Anim.SetBool("OnStairs", levObj.IsSlope);
                    }
                }
                
                // Don't move with a floating kibble
                // Could be a true or false (for the AI smart pathing)
                if (Moving <= 0f)
                {
                    IsOnConveyor = false;

                    bool TargetPosFound = false;

                    if (StoodOnObject)
                    {
                        LevelObject levObj = StoodOnObject.GetComponent<LevelObject>();

                        if (levObj && levObj.IsConveyor)
                        {
                            IsOnConveyor = true;
                        }
                    }

                    // On a conveyor the direction is forced to the belt's backward axis and no
                    // other direction is tried.
                    if (IsOnConveyor)
                    {
                        PotentialDir = -StoodOnObject.transform.forward;
                        MovePos = BasePos + PotentialDir;

                        if (IsNewPositionValid(MovePos, false))
                        {
                            ForwardDir = PotentialDir;

                            // Get the amount we need to rotate
                            float Angle = Vector3.SignedAngle(transform.forward, ForwardDir, Vector3.up);
                            transform.Rotate(new Vector3(0f, Angle, 0f));

                            TargetPosFound = true;
                        }
                    }
                    else
                    {
                        // Directions are tried in this order: ahead, left, right, back. A
                        // successful IsNewPositionValid already sets the new tile, StartMovePos
                        // and Moving = 1, so the first hit wins.
                        PotentialDir = transform.forward;
                        MovePos = BasePos + PotentialDir;

                        if (IsNewPositionValid(MovePos, false))
                        {
                            TargetPosFound = true;
                        }
                        else
                        {
                            PotentialDir = -transform.right;
                            MovePos = BasePos + PotentialDir;

                            if (IsNewPositionValid(MovePos, false))
                            {
                                ForwardDir = PotentialDir;
                                transform.Rotate(new Vector3(0f, -90f, 0f));

                                TargetPosFound = true;
                            }
                            else
                            {
                                PotentialDir = transform.right;
                                MovePos = BasePos + PotentialDir;

                                if (IsNewPositionValid(MovePos, false))
                                {
                                    ForwardDir = PotentialDir;
                                    transform.Rotate(new Vector3(0f, 90f, 0f));

                                    TargetPosFound = true;
                                }
                                else
                                {
                                    PotentialDir = -transform.forward;
                                    MovePos = BasePos + PotentialDir;

                                    if (IsNewPositionValid(MovePos, false))
                                    {
                                        ForwardDir = PotentialDir;
                                        transform.Rotate(new Vector3(0f, 180f, 0f));

                                        TargetPosFound = true;
                                    }
                                }
                            }
                        }
                    }

                    if (TargetPosFound)
                    {
                        if (!Paused)
                        {
                            Anim.SetInteger("AnimState", 0);
                        }
                    }
                    else
                    {
                        // With no walkable direction the idle animation plays, and Moving stays 0
                        // so the search repeats next frame.
                        Anim.SetInteger("AnimState", 1);
                    }
                }
            }
        }
    }

    // Ensure we can see the player
    // This returns false when the camera is facing forwards (Player Object Up Vector & Camera forward roughly)
    private bool CanSeePlayer()
    {
        float angVal = Vector3.Dot(Camera.main.transform.forward, PlayerObj.transform.up);
        // The dot product exceeds 0.1 when the camera looks roughly along the model's up, which
        // counts as not visible.
        if (angVal > 0.1f)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Looks ahead to see if there is anything below our next destination
    /// </summary>
    /// <returns><c>true</c>, if new position valid was ised, <c>false</c> otherwise.</returns>
    /// <param name="pos">Position.</param>
    private bool IsNewPositionValid(Vector3 pos, bool turningAround)
    {
        RaycastHit hit;

        // The probe point is projected to the screen and the ray is cast from the camera. The tile
        // chosen is therefore the first Walkable surface that appears at that point on screen,
        // which can lie at a different depth from the character.
        Vector3 ScreenPos = Camera.main.WorldToScreenPoint(pos);
        Ray ray = Camera.main.ScreenPointToRay(ScreenPos);

        GameObject HitObject = null;

        int layerMask = 1 << LayerMask.NameToLayer("Walkable");
        bool IsSlopeObject = false;

        if (StoodOnObject)
        {
            LevelObject LevObj = StoodOnObject.GetComponent<LevelObject>();

            if (LevObj && LevObj.IsSlope)
            {
                IsSlopeObject = true;

                // Cast top down for slopes
                Vector3 dest = pos + transform.up;
                // On a slope the ray is cast straight down from 1 unit above the probe, for up to
                // 2.5 units, instead of from the camera.
                if (Physics.Raycast(dest, -transform.up, out hit, 2.5f, layerMask))
                {
                    if (HitMaker) { HitMaker.transform.position = hit.point; }
                    HitObject = hit.transform.gameObject;
                }
            }
        }

        if (!IsSlopeObject && Physics.Raycast(ray, out hit, Mathf.Infinity, layerMask))
        {
            float DotResult = Vector3.Dot(hit.normal, transform.up);
            Debug.DrawLine(Camera.main.transform.position, hit.point, Color.yellow);

            // This will be 1, but if the object hit is at an angle, or a different orientation, then we need to stop.
            float Tolerance = 0.75f;
            float TeleportTolerance = 1f;

            // Both vectors are unit length, so the dot product never exceeds 1 and the upper bound
            // never applies. In effect the surface normal must lie within about 75 degrees of the
            // character's up (a dot above 0.25).
            if (DotResult > (1 - Tolerance) && DotResult < (1 + Tolerance))
            {
                bool bAllowPositionUpdate = true;

                // This next bit stops us trying to move to an object that is behind the hit object
                // i/e 2 objects on the Z axis at different Y height
                Vector3 tempPos = (transform.position - hit.point);

                // This applies only when the character is roughly upright (up.y at least 0.7). A
                // hit within half a unit on x but more than 1 unit away in height is rejected.
                if (transform.up.y >= 0.7f && Mathf.Abs(tempPos.x) < 0.5f && Mathf.Abs(tempPos.y) > TeleportTolerance)
                {
                    Debug.Log("Disallow the position due to too close for an illusion" + tempPos);
                    bAllowPositionUpdate = false;
                }

                // If in 'Impossible Steps' then make sure we can see the player objects before we stop them
                // This stops us from going through walls at the end of the game (illusion invert 4)
                if (GameMaster.instance)
                {
                    int CurrentLevelIndex = GameMaster.instance.GetCurrentLevelIndex();
                    // This applies only on these two level indices and only for hits more than 4
                    // units away. A ray is cast from the camera through the character's own screen
                    // point. If anything other than a PlayerScript is hit first, the move is
                    // refused unless that object allows walking through.
                    if (CurrentLevelIndex == 15 || CurrentLevelIndex == 18)
                    {
                        if(tempPos.magnitude > 4f)
                        {
                            // Create a ray from ourself
                            int layerMaskCharacter = (1 << LayerMask.NameToLayer("Walkable")) | (1 << LayerMask.NameToLayer("Character"));
                            Vector3 playerScreenPos = Camera.main.WorldToScreenPoint(transform.position);
                            RaycastHit hitPlayer;
                            Ray playerRay = Camera.main.ScreenPointToRay(playerScreenPos);

                            if (Physics.Raycast(playerRay, out hitPlayer, Mathf.Infinity, layerMaskCharacter))
                            {
                                GameObject newHitObject = hitPlayer.transform.gameObject;
                                PlayerScript ps = newHitObject.GetComponent<PlayerScript>();

                                if (ps == null)
                                {
                                    bAllowPositionUpdate = false;

                                    if (newHitObject)
                                    {
                                        LevelObject lvObj = newHitObject.GetComponent<LevelObject>();
                                        if (lvObj && lvObj.AllowWalkThrough)
                                        {
                                            Debug.Log("Allowing walk through level object...");
                                            bAllowPositionUpdate = true;
                                        }
                                    }

                                    if (!bAllowPositionUpdate)
                                    {
                                        Debug.Log("Disallow move, can't see player...");
                                    }
                                }
                            }
                        }
                    }
                }

                if (bAllowPositionUpdate)
                {
                    if (HitMaker) { HitMaker.transform.position = hit.point; }
                    HitObject = hit.transform.gameObject;
                }
            }
        }

        // Surface must be walkable
        if (HitObject)
        {
            if (turningAround)
            {
                StoodOnObject = HitObject;
                StoodOnObjectPos = StoodOnObject.transform.position;

                return true;
            }

            LevelObject LevObj = HitObject.GetComponent<LevelObject>();
            if (LevObj.IsWalkable)
            {
                StartMovePos = transform.position;
                SetStoodOnObject(HitObject, true);
                Moving = 1f;

                PlayerState = State.Walking;
                IsAttachedToTarget = false;

                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Attaches the player to this game object.
    /// This is done when half way to the destination
    /// for an upto date position of the block
    /// </summary>
    private void ParentStoodOnObject()
    {
        // If the object has moved too far away, then cancel us attaching
        float DistCheck = MovedBlockDistanceCheck * MovedBlockDistanceCheck;

        Vector3 temp = StoodOnObjectPos - StoodOnObject.transform.position;
        float val = Vector3.SqrMagnitude(temp);
        // Attach only if the tile is still within MovedBlockDistanceCheck of where it was when
        // chosen; with 0.1 that means a squared drift of at most 0.01. Otherwise the character
        // turns back instead of riding a tile that has moved.
        if (Mathf.Abs(val) <= DistCheck)
        {
            transform.parent = StoodOnObject.transform;
            IsAttachedToTarget = true;

            LevelObject lvlObj = StoodOnObject.GetComponent<LevelObject>();

            if (lvlObj)
            {
                if (lvlObj.IsExit)
                {
                    Vector3 NewPos = PlayerObj.localPosition;
                    NewPos.y += ExitPointRise;
                    PlayerObj.localPosition = NewPos;
                }
                else
                {
                    PlayerObj.localPosition = Vector3.zero;
                }
            }
        }
        else
        {
            // Object that the player was meant to hit has moved - 
            // so redetermine the direction and path to move in
            TurnPlayer(false);

            Debug.Log("Target object moved so turning the player - dist: " + val);
        }
    }

    public void KillPlayer()
    {
        if (PlayerState != State.Dead && InvulnerableTimer <= 0f)
        {
            // A shield absorbs the hit, turns the character around and makes it immune for
            // InvulnerableTime. Killer characters never use shields.
            if (NumShields > 0 && Type == CharacterType.Player)
            {
                InvulnerableTimer = InvulnerableTime;
                Shield.SetActive(true);

                TurnPlayer(false);

                NumShields--;
                OneShotSFX.PlayOneShot(SFXShield);
            }
            else
            {
                PlayerState = State.Dead;
                WalkingSFX.Stop();
                PlayerExplodeObj.gameObject.SetActive(true);
                PlayerObj.gameObject.SetActive(false);

                // The upper bound is exclusive for ints, so val is 0 or 1.
                int val = Random.Range(0, 2);
                if (val == 0)
                {
                    OneShotSFX.PlayOneShot(SFXExplode01);
                }
                else
                {
                    OneShotSFX.PlayOneShot(SFXExplode02);
                }

                StartCoroutine(Respawn());
            }
        }
    }

    // Collision method with son-of-crux character
    // Mainly for the illusions kill character
    void OnTriggerEnter(Collider other)
    {
        // Only a Killer's trigger kills, and only characters of type Player.
        if (Type == CharacterType.Killer)
        {
            PlayerScript ps = other.GetComponent<PlayerScript>();

            if (ps && ps.Type == CharacterType.Player)
            {
                ps.KillPlayer();
            }
        }
    }

    public void TeleportTo(GameObject obj, float timer)
    {
        PlayerState = State.Teleporting;
        TeleportPos = obj.transform.position;
        TeleportRot = obj.transform.rotation;
        Moving = 0f;

        SetStoodOnObject(obj, false);

        Debug.Log("Teleport to: " + obj);

        StartCoroutine(Teleport(timer));
    }

    private void SetStoodOnObject(GameObject obj, bool AllowIllusionJump)
    {
        // Trigger anything - we are leaving this object
        if (StoodOnObject == null)
        {
            // The character is parented here only when it had no tile yet. Otherwise parenting
            // waits until ParentStoodOnObject at the halfway point.
            if (obj)
            {
                transform.parent = obj.transform;
            }
        }
        else
        {
            TriggerLevelObject triggerObj = StoodOnObject.GetComponent<TriggerLevelObject>();

            if (triggerObj)
            {
                triggerObj.CharacterRemoved(this);
            }
        }

        // Cache the previous object if we just used a slope!
        LevelObject ExistingLevObj = null;
        bool bExistingSlope = false;
        if (StoodOnObject != null)
        {
            ExistingLevObj = StoodOnObject.GetComponent<LevelObject>();
            if (ExistingLevObj != null && ExistingLevObj.IsSlope)
            {
                bExistingSlope = true;
            }
        }

        SlopeTransition = false;

        StartOnObject = StoodOnObject;
        StoodOnObject = obj;
        // obj must not be null, because its transform is read here. StartOnObject keeps the
        // previous tile.
        StoodOnObjectPos = StoodOnObject.transform.position;

        // Check for collider surface "just in case" we are in the air
        Vector3 NewTargetPos = StoodOnObject.transform.position;

        // Set the higher so the surface is between this and the object!
        NewTargetPos += (transform.up * CollisionObjectOffset);

        LevelObject LevObj = StoodOnObject.GetComponent<LevelObject>();
        if (LevObj)
        {
            if (LevObj.IsSlope)
            {
                // Get the actual hit surface of the object
                int layerMask = 1 << LayerMask.NameToLayer("Walkable");
                RaycastHit hit;
                Vector3 dest = StoodOnObject.transform.position + transform.up;
                // The target is taken from the surface hit straight down from 1 unit above the
                // pivot, within 2 units. On a miss the offset point is kept.
                if (Physics.Raycast(dest, -transform.up, out hit, 2.0f, layerMask))
                {
                    NewTargetPos = hit.point;
                }

                // If the last object was a flat tile, then we need to add a transition
                // Over the top of the slope to make it look natural
                if (!bExistingSlope)
                {
                    SlopeTransition = true;

                    float TestZeroVal = Vector3.Dot(NewTargetPos, transform.up);
                    float CurrentZeroVal = Vector3.Dot(transform.position, transform.up);

                    // Heights are compared along the character's up. A lower target leaves the
                    // offset pointing up; a higher one flips it.
                    if(TestZeroVal < CurrentZeroVal)
                    {
                        SlopeTransitionReversed = false;
                    }
                    else
                    {
                        SlopeTransitionReversed = true;
                    }
                }
            }
            else if(bExistingSlope)
            {
                // The last object wa a slope so this next tile (not slope)
                // needs a transition over it
                SlopeTransition = true;

                float TestZeroVal = Vector3.Dot(NewTargetPos, transform.up);
                float CurrentZeroVal = Vector3.Dot(transform.position, transform.up);

                // This is the reverse of the slope-entry case: here a lower target flips the
                // offset.
                if (TestZeroVal < CurrentZeroVal)
                {
                    SlopeTransitionReversed = true;
                }
                else
                {
                    SlopeTransitionReversed = false;
                }
            }
        }

        // Cache the true value of where we need to end up so we can
        // use temporary values when slowing down due to touch controls and
        // stop us from missing our position before we naturally end up on the center
        // point of the square
        TrueTargetPos = NewTargetPos;
        TargetPos = NewTargetPos;

        // Stop us from slipping through a wall when moving off an object
        // will be corrected when we set our new target position and move there
        if (AllowIllusionJump)
        {
            Vector3 dist = Camera.main.transform.position;
            float NewPoint = Vector3.SqrMagnitude(dist - StartMovePos);
            float Cached = Vector3.SqrMagnitude(dist - NewTargetPos);
            float DistCheck = Mathf.Abs(Cached - NewPoint);

            // NewPoint and Cached are squared distances from the camera, so 65 is compared against
            // a difference of squares, not a distance. When start and target differ that much in
            // depth, the farther end is replaced by a point one step along PotentialDir from the
            // nearer end, so the lerp stays a single step. TrueTargetPos keeps the real target for
            // the snap on arrival.
            if (DistCheck > 65f)
            {
                if (NewPoint < Cached)
                {
                    TargetPos = (StartMovePos + PotentialDir);
                }
                else
                {
                    StartMovePos = (TargetPos - PotentialDir);
                }
            }
        }
    }

    IEnumerator Teleport(float timer)
    {
        // The state is checked once, when the coroutine starts, and not again after the wait.
        if (PlayerState == State.Teleporting)
        {
            // If we are shrinking, revert back to full size...
            transform.localScale = new Vector3(1f, 1f, 1f);

            transform.position = TeleportPos;
            transform.rotation = TeleportRot;
            ForwardDir = transform.forward;
            PlayerObj.forward = ForwardDir;

            yield return new WaitForSeconds(timer);

            // The target is set to the landing point so the next walking update searches for a
            // direction from there.
            TargetPos = transform.position;
            TrueTargetPos = TargetPos;
            PlayerState = State.Walking;
        }
    }

    IEnumerator Respawn()
    {
        if (PlayerState == State.Dead)
        {
            // The whole scene reloads after 2 s; nothing is reset here.
            yield return new WaitForSeconds(2f);

            GameMaster.instance.ReloadCurrentScene();
        }
    }

    // This function starts the exit from a level with the Son-of-Crux
    // character walking towards the Flying Magnet
    private void StartExitSequence(GameObject triggeredBy)
    {
        // Animation and SFX
        Anim.SetInteger("AnimState", 2);

        WalkingSFX.Pause();
        OneShotSFX.PlayOneShot(SFXReachExitClip);

        // WaitingForMagnet stops movement in Update and makes pause requests be ignored.
        PlayerState = PlayerScript.State.WaitingForMagnet;

        GameManager.instance.CaptureLevelTimer();

        GameManager.instance.ExitWithFlyingMagnet(this);

        LoadSubLevelObject LoadSubObj = triggeredBy.GetComponent<LoadSubLevelObject>();
        if (LoadSubObj)
        {
            LoadSubObj.LoadSubLevel();
        }
    }

    public void SetOnMagnet()
    {
        // Animation
        Anim.SetInteger("AnimState", 4);

        // Just wait on the magnet...
        PlayerState = State.WaitingForMagnet;

        ShadowFadeTimer = ShadowFadeTime;
        ShadowFadeIn = false;
    }

    public void MagnetDropOff()
    {
        // Drop player SFX over the course of 1.8s
        Anim.SetInteger("AnimState", 5);

        // PlayDelayed plays the source's own clip, so the clip must be assigned first.
        OneShotSFX.clip = SFXDropLandClip;
        OneShotSFX.PlayDelayed(0.25f);
    }

    public void MagnetDropped()
    {
        // Start walking
        Anim.SetInteger("AnimState", 0);

        // Start the in game timer
        if (GameMaster.instance)
        {
            GameMaster.instance.SetInGameMovement(true);
        }

        ShadowFadeTimer = ShadowFadeTime;
        ShadowFadeIn = true;

        PlayerState = State.Walking;

        // Ensure rotation is correct after animation is done
        Vector3 localRot = transform.localRotation.eulerAngles;
        // Pitch and roll left by the drop animation are cleared; only the yaw is kept.
        localRot.x = 0f;
        localRot.z = 0f;
        transform.localRotation = Quaternion.Euler(localRot);

        // Reset teh segment timer
        GameManager.instance.StartLevelTimer();
        
        // Resume walking sound
        WalkingSFX.UnPause();

        // Reset any potential stacked kibble block movements
        IsNewPositionValid(transform.position, false);
    }

    public void MagnetArrived()
    {
        Anim.SetInteger("AnimState", 3);
        PlayerState = State.WaitingForMagnet;

        ShadowFadeTimer = ShadowFadeTime;
        ShadowFadeIn = false;

        // Play the pickup sound
        PickupSFX.clip = SFXPickupClip;
        PickupSFX.PlayDelayed(1.1f);
    }

    public void PlayerExistingLevelWithoutMagnet()
    {
        WalkingSFX.Stop();
        PlayerState = State.WaitingForMagnet;
    }
}
