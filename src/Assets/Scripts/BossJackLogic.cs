/*
 * Runs a boss fight in which a boss rises from a box, turns to track the player and attacks on a
 * countdown until it has been hit enough times to die. JackBoxStart opens the box and switches to
 * idle. While idle, Update turns the boss toward a point offset from the player and counts down to
 * an attack. Each new attack raises HeadHitCount. The public HitHead, EndAttack and JackDead
 * methods react to a hit, return the boss to idle, and finish the fight. HeadHitCount is shared by
 * Update's chain-lowering math, HitHead's voice and light choice, and the death check.
 */
using UnityEngine;
using SmartLocalization;

public class BossJackLogic : MonoBehaviour
{
    public Transform JackObject;

    private Animator Anim;
    public Animator JackBoxAnim;

    public Animator ChainsAnim;

    public Animator MainChainAnim;
    public Transform MainChainObj;

    public CameraShake CamShakeObj;

    public Transform[] OnLights;

    public ActionLevelObject ActivateWhenDead;

    public PlayerScript Player;
    public GameObject HeadSlamParticles;

    public AudioClip SFXBossAppear;
    public AudioClip[] SFXBossAppearVoice;
    public AudioClip[] SFXBossSlams;
    public AudioClip[] SFXBossSlamsVoiceA;
    public AudioClip[] SFXBossSlamsVoiceB;
    public AudioClip[] SFXBossSlamsVoiceC;
    public AudioClip SFXBossRetreat;

    public AudioClip[] SFXBossPlayerFail;

    /// <summary>
    /// The delay between attacks is AttackTime plus a random extra of up to AttackTimeRandom
    /// seconds.
    /// </summary>
    public float AttackTime = 1.5f;
    public float AttackTimeRandom = 4.0f;
    public float AttackTimeDecreasePerAttack = 0.50f;
    /// <summary>
    /// HeadHitDeathCount minus one divides LiftHeight in Update, so it must be greater than 1.
    /// </summary>
    public int HeadHitDeathCount = 6;
    public float LiftHeight = 6.0f;
    public float LiftMoveTime = 0.25f;

    public float RotationSpeed = 5.0f;
    public float SpeedIncreasePerAttack = 10.0f;

    /// <summary>
    /// Range, in degrees, that EndAttack picks the boss's lead angle from.
    /// </summary>
    public float AngleAheadMin = 10;
    public float AngleAheadMax = 130;

    /// <summary>
    /// Yaw range, in degrees, where the boss aims straight at the player and its attack countdown
    /// pauses.
    /// </summary>
    public float BlindSpotMin = 210;
    public float BlindSpotMax = 330;

    private AudioSource OneShotSFX;
    private AudioSource VoiceSFX;

    enum JackState
    {
        Jack_Neutral,
        Jack_Idle,
        Jack_Attacking,
    };

    /// <summary>
    /// Starts as Jack_Neutral, so Update only tracks the player and attacks after JackBoxStart sets
    /// idle.
    /// </summary>
    JackState State;

    float Timer;

    float TargetAimAngle;

    bool IsInBlindSpot;

    bool IsDead;

    float AngleAhead;

    int HeadHitCount;

    float LiftMoveTimer;

    /// <summary>
    /// Makes the player-fail voice play once rather than every frame the player is dead.
    /// </summary>
    bool BossKilledPlayer;

    void Awake()
    {
        OneShotSFX = HelperFunctions.CreateAudioSource(gameObject, HelperFunctions.MixerGroup.AudioGroup_SFX);
        VoiceSFX = HelperFunctions.CreateAudioSource(gameObject, HelperFunctions.MixerGroup.AudioGroup_SFX);
    }

    // Use this for initialization
    void Start()
    {
        Anim = GetComponent<Animator>();
        HeadHitCount = 0;
        // The chain starts fully raised and drops one step per hit.
        MainChainObj.localPosition = new Vector3(0, LiftHeight, 0);
        LiftMoveTimer = 0.0f;
        HeadSlamParticles.SetActive(false);
    }

    public void JackBoxStart()
    {
        JackBoxAnim.SetBool("BoxOpen", true);
        if (SFXBossAppear)
            OneShotSFX.PlayOneShot(SFXBossAppear);
        HelperFunctions.PlayRandomSound(VoiceSFX, SFXBossAppearVoice);

        SetState(JackState.Jack_Idle);
        Timer = AttackTime;
        IsDead = false;
        Anim.SetBool("JackDead", false);

        // This first lead angle is used until EndAttack picks a random one.
        AngleAhead = 90.0f;
    }

    // Update is called once per frame
    void Update()
    {
        if (IsDead)
        {
            return;
        }

        if (!BossKilledPlayer && Player.PlayerState == PlayerScript.State.Dead)
        {
            BossKilledPlayer = true;
            HelperFunctions.PlayRandomSound(VoiceSFX, SFXBossPlayerFail);
        }

        if (LiftMoveTimer > 0.00f)
        {
            // With LiftHeight 6 and HeadHitDeathCount 6, each step is 1.2. After the first hit it
            // moves from 6 to 4.8, and after the fifth from 1.2 to 0.
            float moveIncrement = LiftHeight / (HeadHitDeathCount - 1);
            float currentHeight = LiftHeight - ((HeadHitCount - 1) * moveIncrement);
            float targetHeight = currentHeight - moveIncrement;
            // The blend fraction rises from 0 to 1 as LiftMoveTimer counts down from LiftMoveTime.
            MainChainObj.localPosition = Vector3.Lerp(new Vector3(0, currentHeight, 0), new Vector3(0, targetHeight, 0), 1.0f - (LiftMoveTimer / LiftMoveTime));
            LiftMoveTimer -= Time.deltaTime;
            if (LiftMoveTimer <= 0.00f)
            {
                // Snaps to the exact target, because the last frame's fraction usually stops short
                // of 1.
                MainChainObj.localPosition = new Vector3(0, targetHeight, 0);
            }
        }

        if (State == JackState.Jack_Idle)
        {
            Vector3 playerToBoss = Player.transform.position - transform.position;
            // Atan2 gives -180 to 180, so adding 180 gives a yaw from 0 to 360.
            float angleToPlayer = Mathf.Atan2(playerToBoss.z, -playerToBoss.x) * Mathf.Rad2Deg + 180;
           
            Vector3 currentRotation = transform.rotation.eulerAngles;
            if (currentRotation.y > BlindSpotMin && currentRotation.y < BlindSpotMax)
            {
                IsInBlindSpot = true;
            }
            else
            {
                // The lead is added or subtracted according to Player.TurnToggle.
                if (Player.TurnToggle == true)
                {
                     angleToPlayer += AngleAhead;
                }
                else
                {
                    angleToPlayer -= AngleAhead;
                }
                IsInBlindSpot = false;
            }

            Quaternion lookRotation = Quaternion.Euler(new Vector3(0, angleToPlayer));
            // Turning is capped at RotationSpeed degrees per second. That speed grows by
            // SpeedIncreasePerAttack after each attack: 5, 15, 25 with the defaults.
            transform.rotation = Quaternion.RotateTowards(transform.rotation, lookRotation, RotationSpeed * Time.deltaTime);

            if (!IsInBlindSpot)
            {
                if (State != JackState.Jack_Attacking)
                {
                    Timer -= Time.deltaTime;
                    // A hit is counted when the attack starts, not when HitHead runs.
                    if (Timer < 0)
                    {
                        SetState(JackState.Jack_Attacking);
                        HeadHitCount++;
                        // Once this is set, Update returns at its first check, so the boss stops
                        // turning and attacking.
                        if (HeadHitCount >= HeadHitDeathCount)
                        {
                            IsDead = true;
                            Anim.SetBool("JackDead", true);
                        }
                    }
                }    
            }
        }
    }

    void SetState(JackState state)
    {
        State = state;
        // The animator gets the enum's position: 0 neutral, 1 idle, 2 attacking.
        Anim.SetInteger("JackState", (int)State);
    }

    public void JackDead()
    {
        ChainsAnim.SetBool("JackHit", false);
        MainChainAnim.SetBool("JackHit", false);
        MainChainAnim.SetBool("Stop", true);
        if (ActivateWhenDead)
        {
            ActivateWhenDead.DoAction();
        }
    }

    public void HitHead()
    {
        ChainsAnim.SetBool("JackHit", true);
        MainChainAnim.SetBool("JackHit", true);

        HeadSlamParticles.SetActive(true);

        HelperFunctions.PlayRandomSound(OneShotSFX, SFXBossSlams);
        // Hit 1 uses voice set A, hits 2 and 3 use B, hits 4 and 5 use C, and the final hit plays
        // the retreat clip.
        if (HeadHitCount == HeadHitDeathCount)
        {
            if (SFXBossRetreat)
                VoiceSFX.PlayOneShot(SFXBossRetreat);
        }
        else if (HeadHitCount < 2)
        {
            HelperFunctions.PlayRandomSound(VoiceSFX, SFXBossSlamsVoiceA);
        }
        else if (HeadHitCount < 4)
        {
            HelperFunctions.PlayRandomSound(VoiceSFX, SFXBossSlamsVoiceB);
        }
        else
        {
            HelperFunctions.PlayRandomSound(VoiceSFX, SFXBossSlamsVoiceC);
        }
           
        if (CamShakeObj)
            CamShakeObj.ShakeCamera(0.60f);
        // HeadHitCount must be at least 1 here, and OnLights needs at least HeadHitDeathCount
        // entries.
        OnLights[HeadHitCount-1].gameObject.SetActive(true);

        // Starts the chain-lowering blend that Update plays out.
        LiftMoveTimer = LiftMoveTime;
    }

    public void EndAttack()
    {
        ChainsAnim.SetBool("JackHit", false);
        MainChainAnim.SetBool("JackHit", false);

        SetState(JackState.Jack_Idle);
        // With the defaults, the first wait is 1.5 to 5.5 seconds.
        Timer = AttackTime + Random.Range(0.0f, AttackTimeRandom);
        RotationSpeed += SpeedIncreasePerAttack;

        // The random extra shrinks 4, 3.5, 3 and so on until it reaches 0.5.
        if (AttackTimeRandom > 0.50f)
        {
            AttackTimeRandom -= AttackTimeDecreasePerAttack;
        }

        AngleAhead = Random.Range(AngleAheadMin, AngleAheadMax);

        HeadSlamParticles.SetActive(false);
    }
}
