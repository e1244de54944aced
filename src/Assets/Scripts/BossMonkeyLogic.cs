/*
 * Runs a boss encounter in which clue blocks slide from a start point to an end point, the boss
 * clashes with each one, and a matching electric section lights up for a few seconds. Update moves
 * the current block and, when none is active, counts down to deliver the next random one.
 * MonkeySmash, IdleBasePlaying and LowerMonkey are public and are not called from this class. The
 * block index picked in Update is shared by DeliverBlock, MonkeySmash and StopElectrics, so one
 * index chooses both the clue piece and its electric section. Once NumHitsTillDead hits are
 * counted the boss dies and Update stops doing anything.
 */
using UnityEngine;

public class BossMonkeyLogic : MonoBehaviour {

    public ActionLevelObject BossObject;    // The boss controller
    public ActionLevelObject ExitAnim;      // Gloves off

    public ActionLevelObject[] ElectricSections;
    public ActionLevelObject BackgroundAnim;
    public Material ElectricMaterial;

    public float ElectricTime = 2f;

    public int NumIdles;

    public int NumHitsTillDead = 10;        // Num hits before we die
    public float BlockHitDist = 0.1f;       // How close the monkey is to hit the block

    public float ClueSpeed = 0.5f;       // Clue speed in % per second
    public float ClueNextTime = 3f;     // The time till the clue arrives

    // Clue logic
    public Transform RotatingSections;
    public Transform ClueObject;

    public Transform ClueStart;
    public Transform ClueEnd;            // Transform for final destination

    /// <summary>
    /// Indexed by the same number as ElectricSections, so this array needs at least as many entries
    /// as ElectricSections.
    /// </summary>
    public Transform[] CluePieces;
    public Transform ClueHolder;

    // Particles
    public ParticleSystem ClashParticles;

    // SFX
    public AudioClip SFXElectricLoop;
    public AudioClip SFXElectricStart;
    public AudioClip[] SFXMonkeyDrop;
    public AudioClip SFXMonkeyDeath;

    // Internal state
    float NextPieceTimer = 0f;
    /// <summary>
    /// Progress of the current block, from 1 at ClueStart down to 0 at ClueEnd; at the default
    /// ClueSpeed of 0.5 a block takes 2 seconds.
    /// </summary>
    float Moving = 0f;
    Transform CurrentPiece;
    int CurrentPieceIndex = 0;

    /// <summary>
    /// Set once per block when it comes within BlockHitDist of the end, so the clash fires only
    /// once; IdleBasePlaying clears it.
    /// </summary>
    bool BlockHit = false;
    bool IsDead = false;

    int NumHits = 0;
    float ElectricTimer = 0f;

    Animator AnimController;

    // Audio sources
    AudioSource ElectricLoopSFX;
    AudioSource ElectricStartSFX;
    AudioSource MonkeyDropSFX;

    /// <summary>
    /// Counts random picks that repeat the previous index, so that Update can force a different
    /// section.
    /// </summary>
    int SameBlockCount = 0;

    // ===============================================================
    public void LowerMonkey()
    {
        // Each call counts one hit, and the death check uses equality: with the default of 10, the
        // tenth call starts the death sequence and plays the death sound instead of a random drop
        // sound.
        BossObject.DoAction(0);

        NumHits++;
        if (NumHits == NumHitsTillDead)
        {
            DeathSequence();
            MonkeyDropSFX.PlayOneShot(SFXMonkeyDeath);
        }
        else
        {
            HelperFunctions.PlayRandomSound(MonkeyDropSFX, SFXMonkeyDrop);
        }
    }

    // ===============================================================
    public void IdleBasePlaying()
    {
        // Returns early once dead, so the idle animation is not changed during the exit.
        if (IsDead)
        {
            return;
        }

        // Integer Random.Range excludes its upper bound, so after the +1 the animator gets 1 to
        // NumIdles; with NumIdles 3 it gets 1, 2 or 3.
        int IdleNum = Random.Range(0, NumIdles);
        AnimController.SetInteger("IdleNum", IdleNum + 1);
        AnimController.SetBool("Clash", false);
        // Clearing this lets the next block trigger its own clash in Update.
        BlockHit = false;
    }

    // ===============================================================
    public void MonkeySmash()
    {
        // Smash !
        ClashParticles.Clear();
        ClashParticles.Play();

        // Stop block
        CurrentPiece.parent = ClueHolder;
        CurrentPiece.gameObject.SetActive(false);
        // Clearing CurrentPiece makes Update start the countdown to the next block; this method
        // expects a block to be active, since it uses CurrentPiece directly.
        CurrentPiece = null;

        // Lights the section matching the block just smashed; StopElectrics later hides the
        // section at the same index.
        ElectricSections[CurrentPieceIndex].gameObject.SetActive(true);

        ElectricStartSFX.Play();
        ElectricLoopSFX.Play();
        BackgroundAnim.DoAction(0);
        // The section is hidden after ElectricTime seconds, and the next block is delivered after
        // ClueNextTime seconds. StopElectrics uses the current index, so the section it hides
        // matches this one only while ClueNextTime (default 3) is longer than ElectricTime
        // (default 2).
        ElectricTimer = ElectricTime;

        NextPieceTimer = ClueNextTime;
    }

    // ===============================================================
    void Start ()
    {
        AnimController = GetComponent<Animator>();

        ElectricLoopSFX = HelperFunctions.CreateAudioSource(gameObject, HelperFunctions.MixerGroup.AudioGroup_SFX);
        ElectricLoopSFX.clip = SFXElectricLoop;
        ElectricLoopSFX.loop = true;

        ElectricStartSFX = HelperFunctions.CreateAudioSource(gameObject, HelperFunctions.MixerGroup.AudioGroup_SFX);
        ElectricStartSFX.clip = SFXElectricStart;

        MonkeyDropSFX = HelperFunctions.CreateAudioSource(gameObject, HelperFunctions.MixerGroup.AudioGroup_SFX);

        // Hide all clue pieces in the holder
        foreach (Transform Piece in CluePieces)
        {
            Piece.parent = ClueHolder;
            Piece.transform.localPosition = Vector3.zero;
            Piece.gameObject.SetActive(false);
        }

        // The first block arrives ClueNextTime seconds after start.
        NextPieceTimer = ClueNextTime;
        CurrentPieceIndex = 0;

        foreach (ActionLevelObject Section in ElectricSections)
        {
            Section.gameObject.SetActive(false);
        }

        IdleBasePlaying();

        ClashParticles.Stop();
    }
	
	// ===============================================================
	void Update ()
    {
        if(IsDead)
        {
            return;
        }

        // Move existing piece
        if (CurrentPiece)
        {
            // Example: at speed 0.5 and 60 frames per second, each frame subtracts about 0.0083.
            float Step = ClueSpeed * Time.deltaTime;
            Moving -= Step;
            // Once Moving reaches 0 or below, the block is no longer moved and stays at its last
            // position until MonkeySmash clears it.
            if (Moving > 0f)
            {
                // With BlockHitDist 0.1 and speed 0.5, the clash starts 1.8 seconds after
                // delivery.
                if (Moving < BlockHitDist && BlockHit == false)
                {
                    // Trigger a hit
                    BlockHit = true;
                    AnimController.SetBool("Clash", true);
                }

                // Lerp runs from ClueEnd to ClueStart, so Moving 1 places the block at the start
                // and smaller values move it toward the end.
                CurrentPiece.position = Vector3.Lerp(ClueEnd.position, ClueStart.position, Moving);
            }
        }
        else
        {
            // No current piece so run a timer before the next one
            NextPieceTimer -= Time.deltaTime;
            if (NextPieceTimer <= 0f)
            {
                // Get a random block type - avoid too many of the same in a row
                int RandBlock = Random.Range(0, ElectricSections.Length);
                // Example: previous index 1 and a roll of 1 raises the count to 1 and keeps 1; a
                // later roll of 1 raises it to 2, switches to 0 and resets the count. The swap
                // only ever picks index 0 or 1, so at least two sections are needed.
                if (CurrentPieceIndex == RandBlock)
                {
                    SameBlockCount++;
                    if (SameBlockCount >= 2)
                    {
                        if (RandBlock == 0)
                        {
                            RandBlock = 1;
                        }
                        else
                        {
                            RandBlock = 0;
                        }
                        SameBlockCount = 0;
                    }
                }
                CurrentPieceIndex = RandBlock;

                // Deliver it
                DeliverBlock ( CurrentPieceIndex );
            }
        }

        // Are the electrics on ?
        if (ElectricTimer > 0f)
        {
            ElectricTimer -= Time.deltaTime;
            if (ElectricTimer <= 0f)
            {
                // Hide electric sparks
                StopElectrics();
            }
        }
	}

    // ===============================================================
    void StopElectrics()
    {
        // Hides only the section at the current index and stops the looping sound; the start sound
        // is left to finish.
        ElectricSections[CurrentPieceIndex].gameObject.SetActive(false);
        ElectricLoopSFX.Stop();
    }

    // ===============================================================
    void DeathSequence()
    {
        // Sets IsDead after hiding the electrics, so Update and IdleBasePlaying return early from
        // then on; then the exit animation action runs.
        StopElectrics();
        IsDead = true;

        ExitAnim.DoAction(0);
    }

    // ===============================================================
    void DeliverBlock(int blockIndex)
    {
        ClashParticles.Stop();

        // Setup a block
        Transform BlockObj = CluePieces[blockIndex];
        CurrentPiece = BlockObj;
        // The world position is set before reparenting; assigning Transform.parent keeps the world
        // position, so the block starts at ClueStart under ClueObject.
        CurrentPiece.position = ClueStart.position;
        BlockObj.parent = ClueObject;

        BlockObj.gameObject.SetActive(true);
        // Restarts the progress so that Update moves the block from the start.
        Moving = 1f;
    }
}
