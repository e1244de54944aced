/*
 * Turns player input into effects chosen by Type: it plays an Animation whole or in equal
 * segments, rotates the transform, counts calls to fire another ActionLevelObject, moves the
 * camera, or hands off to boss and tutorial components. DoAction starts a discrete action and sets
 * IsDoingAction. Update then watches the clip and clears that flag, and GameManager's current
 * action object, when the clip or segment ends. SetProgress instead scrubs the clip or rotation to
 * a continuous value, and ReachedLimit reports whether a value is outside the allowed range. Once
 * ActionCompleted is set, DoAction and SetProgress return immediately.
 */
using UnityEngine;
using System.Collections.Generic;

public class ActionLevelObject : MonoBehaviour
{
    public enum ActionType
    {
        Anim,
        Rotatable,
        Counter,
        SetCameraTarget,
        SetCameraOffset,
        JackBoss,
        MonkeyBoss,
        Tutorial,
    };

    /// <summary>
    /// Incoming values in SetProgress and ReachedLimit are divided by this, it is the clip playback
    /// speed in DoAction, and the camera types pass it on to GameManager.
    /// </summary>
    public float AnimScale = 1.0f;
    /// <summary>
    /// Awake copies this into AnimScale only when it is positive and GameMaster.IsAmazonTV() is
    /// true.
    /// </summary>
    public float AnimScaleFireTVOverride = 0.0f; // Only do this if set

    public ActionType Type;
    public bool Reverse;
    public bool Loops = true;

    public bool OnceOnly;
    public bool StopCharacters = true;
    /// <summary>
    /// Above 1, each DoAction plays only one equal slice of the clip; for example, 4 means steps of
    /// 0.25 normalized time.
    /// </summary>
    public float AnimSegments = 1.0f;

    public ActionLevelObject TriggerObjectOnCount;
    public int NumActionsForTrigger = 4;

    public Vector3 RotationAxis = new Vector3(1, 0, 0);
    public Vector3 CameraOffset = new Vector3(0, 0, 0);

    public bool AutoStart;

    public FrontendHandler FrontendHandler;

    /// <summary>
    /// Set from the start of an action until Update sees the clip or segment end; while set,
    /// DoAction does not start another one.
    /// </summary>
    bool IsDoingAction;
    Vector3 StartRotation;
    bool ActionCompleted;
    /// <summary>
    /// Filled only when the Animation has no default clip, so index-based clip selection in
    /// DoAction works only in that case.
    /// </summary>
    List<string> Animations = new List<string>();
    int ActionCounter;
    /// <summary>
    /// Current normalized position between segments, running from 0 to 1; Update moves it to
    /// NextSegmentAnim when a segment finishes.
    /// </summary>
    float AnimSegmentProgression;
    float NextSegmentAnim = 1.0f;

    void Awake()
    {
        if (GameMaster.IsAmazonTV() && AnimScaleFireTVOverride > 0.0f)
        {
            AnimScale = AnimScaleFireTVOverride;
        }

        if (Type == ActionType.Anim)
        {
            Animation anim = gameObject.transform.GetComponent<Animation>();
            if (anim)
            {
                if (anim.clip == null)
                {
                    // Collects every state name in enumeration order and makes the first one the
                    // clip, so later code can rely on anim.clip.name.
                    foreach (AnimationState state in anim)
                    {
                        Animations.Add(state.name);
                    }
                    if (Animations.Count > 0)
                    {
                        anim.clip = anim.GetClip(Animations[0]);
                    }
                }
                // Stops the clip from playing on start, so playback only begins from DoAction or
                // SetProgress.
                anim.playAutomatically = false;
            }
        }

        // Captured before AutoStart runs; Rotatable adds its angles to this base.
        StartRotation = transform.localRotation.eulerAngles;
        if (AutoStart)
        {
            DoAction();
        }
    }

    public void DoActionInReverse()
    {
        // The direction is flipped for this one call only and restored before returning. Segment
        // progress set during the call persists.
        Reverse = !Reverse;
        DoAction();
        Reverse = !Reverse;
    }

    public void DoAction(int index = 0)
    {
        if (ActionCompleted)
        {
            return;
        }

        // Only the start of a new action is guarded here; the Counter and Tutorial branches below
        // run on every call.
        if (!IsDoingAction)
        {
            if (Type == ActionType.Anim)
            {
                Animation anim = gameObject.transform.GetComponent<Animation>();
                if (anim)
                {
                    // Index 0 keeps whatever clip is current, including one picked by an earlier
                    // index.
                    if (index > 0)
                    {
                        if (Animations.Count > index)
                        {
                            anim.clip = anim.GetClip(Animations[index]);
                        }
                    }
                    AnimationState state = anim[anim.clip.name];

                    if (AnimSegments > 1.0f)
                    {
                        if (Reverse)
                        {
                            // Going backwards from 0 wraps to 1. With 4 segments and progress 1,
                            // the target becomes 0.75 and the speed is negative.
                            if (AnimSegmentProgression <= 0.0f)
                            {
                                AnimSegmentProgression = 1.0f;
                            }
                            NextSegmentAnim = AnimSegmentProgression - (1.0f / AnimSegments);
                            state.speed = -AnimScale;
                        }
                        else
                        {
                            // Going forwards from 1 wraps to 0. With 4 segments and progress 0.5,
                            // the target becomes 0.75.
                            if (AnimSegmentProgression >= 1.0f)
                            {
                                AnimSegmentProgression = 0.0f;
                            }
                            NextSegmentAnim = AnimSegmentProgression + (1.0f / AnimSegments);
                            state.speed = AnimScale;
                        }
                        state.normalizedTime = AnimSegmentProgression;
                    }
                    else
                    {
                        // Whole-clip reverse plays from the end at negative speed; forward starts
                        // from the stored segment position.
                        state.normalizedTime = 0;
                        if (Reverse)
                        {
                            state.time = state.length;
                            state.speed = -AnimScale;
                        }
                        else
                        {
                            state.time = AnimSegmentProgression * state.length;
                            state.speed = AnimScale;
                        }
                    }

                    anim.Play();
                    if (StopCharacters)
                    {
                        // GameManager holds this object while it plays, and Update hands it null
                        // when the action ends.
                        GameManager.instance.SetCurrentActionObject(this);
                    }

                    // The counter is never reset, so once it reaches NumActionsForTrigger, every
                    // later start also fires the target.
                    ActionCounter++;
                    if ((ActionCounter >= NumActionsForTrigger) && (TriggerObjectOnCount))
                    {
                        TriggerObjectOnCount.DoAction();
                    }
                }
            }
            else if (Type == ActionType.SetCameraTarget)
            {
                // Camera types usually have no Animation, so Update clears IsDoingAction on the
                // next frame.
                GameManager.instance.SetCameraTarget(transform, AnimScale, false);
            }
            else if (Type == ActionType.SetCameraOffset)
            {
                GameManager.instance.SetCameraOffset(CameraOffset, AnimScale);
            }
            IsDoingAction = true;

            // Both flags are reset so the monkey can be lowered again on the next call.
            if (Type == ActionType.MonkeyBoss)
            {
                Debug.Log("Monkey boss action");
                BossMonkeyLogic monkey = GetComponent<BossMonkeyLogic>();
                if (monkey)
                {
                    monkey.LowerMonkey();
                }
                ActionCompleted = false;
                IsDoingAction = false;
            }
        }

        // With NumActionsForTrigger at 4, the fourth call and every call after it fire
        // TriggerObjectOnCount.
        if (Type == ActionType.Counter)
        {
            ActionCounter++;
            if ((ActionCounter >= NumActionsForTrigger) && (TriggerObjectOnCount))
            {
                TriggerObjectOnCount.DoAction();
                ActionCompleted = false;
            }
        }
        else if (Type == ActionType.Tutorial)
        {
            // The index is forwarded to TutorialController, and IsDoingAction is cleared so the
            // next call is accepted at once.
            ActionCounter++;
            TutorialController tutorial = GetComponent<TutorialController>();
            if (tutorial)
            {
                tutorial.DoAction(index);
            }
            IsDoingAction = false;
        }
    }

    public void SetProgress(float value)
    {
        if (ActionCompleted)
        {
            return;
        }
        if (Type == ActionType.Anim)
        {
            Animation anim = gameObject.transform.GetComponent<Animation>();
            if (anim)
            {
                // The input is scaled first; for example, AnimScale 2 and value 3 give 1.5.
                value = value * (1.0f / AnimScale);
                if (Loops)
                {
                    // Looping keeps only the fractional part, so 1.25 becomes 0.25, or 0.75 when
                    // reversed. A negative value such as -0.25 also floors to 0.75.
                    int iv = Mathf.FloorToInt(value);
                    value = value - iv;
                    if (Reverse)
                    {
                        value = 1.0f - value;
                    }
                }
                else
                {
                    // Non-looping values are clamped to 0..1. Reaching 1 with OnceOnly latches
                    // completion, so SequenceLogic.PlayAnims runs only once.
                    if (value >= 1.0f)
                    {
                        value = 1.0f;
                        if (OnceOnly)
                        {
                            ActionCompleted = true;
                            SequenceLogic sequenceLogic = GetComponent<SequenceLogic>();

                            if (sequenceLogic)
                            {
                                sequenceLogic.PlayAnims();
                            }
                        }
                    }
                    else if (value < 0.0f)
                    {
                        value = 0.0f;
                    }
                }
                AnimationState state = anim[anim.clip.name];
                state.normalizedTime = value;
                // Zero speed freezes the pose at the given time, so the clip follows the input
                // instead of playing on.
                state.speed = 0;
                anim.Play();
            }


            // This gets the wrapped or clamped value when an Animation exists, otherwise the raw
            // input.
            if (this.FrontendHandler)
            {
                this.FrontendHandler.SetClockProgress(value);
            }
        }
        else if (Type == ActionType.Rotatable)
        {
            // The fraction of a full turn is applied about RotationAxis. AnimScale 1, value 0.25
            // and axis (1,0,0) give 90 degrees on X added to StartRotation.
            value = value * (1.0f / AnimScale);
            int iv = Mathf.FloorToInt(value);
            value = value - iv;
            if (Reverse)
            {
                value = 1.0f - value;
            }
            Vector3 rotateValue = RotationAxis * value;
            Vector3 newRotation = StartRotation + rotateValue * 360.0f;
            transform.localRotation = Quaternion.Euler(newRotation);
        }
        else if (Type == ActionType.JackBoss)
        {
            value = value * (1.0f / AnimScale);
            bool TriggerAction = false;
            // A scaled magnitude of 1 in either direction latches completion, clears GameManager's
            // action and interacting objects, and starts the Jack box.
            if (value >= 1.0f)
            {
                TriggerAction = true;
            }
            else if (value <= -1.0f)
            {
                TriggerAction = true;
            }

            if (TriggerAction)
            {
                ActionCompleted = true;
                GameManager.instance.SetCurrentActionObject(null);
                GameManager.instance.SetCurrentInteractingObject(null);

                BossJackLogic boss = GetComponent<BossJackLogic>();
                if (boss)
                {
                    boss.JackBoxStart();
                }
            }
        }
    }

    public bool ReachedLimit(float value)
    {
        if (ActionCompleted)
        {
            return true;
        }

        // Looping objects never reach a limit unless they are completed.
        if (!Loops)
        {
            float toCheck = value * (1.0f / AnimScale);
            if (this.FrontendHandler)
            {
                float completeFactor = 1.0f;
                if (SaveLoad.instance)
                {
                    // With a FrontendHandler, the upper bound is the fraction of levels completed;
                    // for example, 3 of 12 gives 0.25.
                    completeFactor = SaveLoad.instance.LevelsCompleted / (float)GameMaster.CommonDefs.kNumLevels;
                }
                if (toCheck > completeFactor)
                {
                    return true;
                }
                if (toCheck < 0.0f)
                {
                    return true;
                }
            }
            else
            {
                if (toCheck > 1.0f)
                {
                    return true;
                }
                if (toCheck < 0.0f)
                {
                    return true;
                }
            }
        }
        return false;
    }

    void Update()
    {
        if (IsDoingAction)
        {
            Animation anim = gameObject.transform.GetComponent<Animation>();
            if (anim)
            {
                // A segment ends when normalized time passes NextSegmentAnim in the playing
                // direction, or when the clip stops. Time is then snapped to that boundary and
                // stored as the new progress, and zero speed holds it there.
                if (AnimSegments > 1.0f)
                {
                    AnimationState state = anim[anim.clip.name];
                    bool stopped = !anim.IsPlaying(anim.clip.name);
                    float time = state.normalizedTime;
                    bool finished = false;
                    if (Reverse)
                    {
                        if ((time <= NextSegmentAnim) || (stopped == true))
                        {
                            AnimSegmentProgression = NextSegmentAnim;
                            state.normalizedTime = NextSegmentAnim;
                            finished = true;
                        }
                    }
                    else
                    {
                        if ((time >= NextSegmentAnim) || (stopped == true))
                        {
                            AnimSegmentProgression = NextSegmentAnim;
                            state.normalizedTime = NextSegmentAnim;
                            finished = true;
                        }
                    }
                    if (finished)
                    {
                        state.speed = 0.0f;
                        IsDoingAction = false;
                        if (StopCharacters)
                        {
                            GameManager.instance.SetCurrentActionObject(null);
                        }
                    }
                }
                else
                {
                    // Whole-clip actions end as soon as the clip stops playing.
                    if (anim.IsPlaying(anim.clip.name) == false)
                    {
                        if (StopCharacters)
                        {
                            GameManager.instance.SetCurrentActionObject(null);
                        }
                        IsDoingAction = false;
                    }
                }
            }
            else
            {
                // Without an Animation there is nothing to wait for, so the action ends here.
                IsDoingAction = false;
            }
        }
    }
}
