using UnityEngine;

public class LiftLevelObject : MonoBehaviour
{
    public float LiftHeight = 4f;       //the height the lift moves up
    public float MoveSpeed = 0.5f;      //the speed it lifts
    public float ReturnTime = 2f;       //the time the lift returns
    public bool Returning;              //when true, it will return to its start posiion after triggered
    public bool OneShot;                //when true, the lift can only be triggered once

    //audio sources
    public AudioClip SFXLiftStart;
    public AudioClip SFXLiftLoop;
    public AudioClip SFXLiftEnd;

    private Vector3 TargetPos;
    private Vector3 StartMovePos;
    private float Moving = 0f;
    private bool Direction = false;
    private int TriggeredCount = 0;
    private float ReturnTimer;

    //SFX
    private AudioSource LiftStartEndSFX;
    private AudioSource LiftLoopSFX;

    void Awake()
    {
        LiftStartEndSFX = HelperFunctions.CreateAudioSource(gameObject, HelperFunctions.MixerGroup.AudioGroup_SFX);
        LiftLoopSFX = HelperFunctions.CreateAudioSource(gameObject, HelperFunctions.MixerGroup.AudioGroup_SFX);
        LiftLoopSFX.clip = SFXLiftLoop;
        LiftLoopSFX.loop = true;
    }

    /// <summary>
    /// A restart mid-travel takes the current position as its start, so it covers the full
    /// LiftHeight from there.
    /// </summary>
    public void StartLift(bool playerTriggered)
    {
        // OneShot only blocks player triggers. The automatic return still runs.
        if (OneShot && TriggeredCount > 0 && playerTriggered)
            return;

        //play lift sfx
        LiftStartEndSFX.PlayOneShot(SFXLiftStart);
        LiftLoopSFX.Play();

        StartMovePos = this.transform.localPosition;
        // Direction flips on each arrival, so the next start travels back down.
        if (Direction)
        {
            TargetPos = StartMovePos + (-this.transform.up * LiftHeight);
        }
        else
        {
            TargetPos = StartMovePos + (this.transform.up * LiftHeight);
        }

        if (playerTriggered && Returning)
        {
            // Travel plus wait. With MoveSpeed 0.5, travel takes 2s, so the return starts 2 + 2 =
            // 4s after this trigger.
            ReturnTimer = ReturnTime + 1f / MoveSpeed;
        }

        TriggeredCount++;
        this.Moving = 1f;
    }

    public bool IsMoving()
    {
        return this.Moving > 0f;
    }

    // Update is called once per frame
    void Update()
    {
        if (Moving > 0f)
        {
            // Moving drains from 1 to 0. Lerp(Target, Start, Moving) therefore goes from start to
            // target.
            float alpha = MoveSpeed * Time.deltaTime;
            Moving -= alpha;
            if (Moving > 0f)
            {
                this.transform.localPosition = Vector3.Lerp(TargetPos, StartMovePos, Moving);
            }
            else
            {
                Direction = !Direction;
                this.Moving = 0f;
                this.transform.localPosition = TargetPos;
                //play lift end sfx
                LiftStartEndSFX.PlayOneShot(SFXLiftEnd);
                LiftLoopSFX.Stop();
            }
        }

        if(ReturnTimer >0f)
        {
            ReturnTimer-= Time.deltaTime;
            if (ReturnTimer <= 0f)
            {
                // Passing false means the return neither schedules another return nor is blocked
                // by OneShot.
                StartLift(false);
            }
        }
    }
}
