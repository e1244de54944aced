/*
 * Drives a boss that alternates shots between two paths. Start copies the world positions of each
 * path root's children into lists, and Update counts FireTimer down while sweeping the head
 * through 90 degrees about Y. When the timer runs out, Fire explodes the previous projectile where
 * it stands, flips the side, places the projectile on that side's first node and aims it at the
 * next one. Update then walks the projectile from node to node and hides the explosion after
 * ExplodeTime seconds, and the cycle repeats because Fire resets FireTimer.
 */
using UnityEngine;
using System.Collections.Generic;

public class BossHeadLogic : MonoBehaviour
{
    public Transform LeftPathNodes;
    public Transform RightPathNodes;
    public GameObject BossHead;
    public GameObject Projectile;
    public GameObject ProjectileExplode;
    public ParticleSystem ExplodeParticle;
    public Animation BallAnim;
    public Animator BossAnimator;
    public float FireTime = 5.0f;
    public float FireSpeed = 6.0f;
    public float ExplodeTime = 2.0f;
    public bool HasFired;
    public AudioClip SFXBossFire;
    public AudioClip[] SFXExplode;

    /// <summary>
    /// World positions of the path nodes, copied once in Start in child order, so later moves of
    /// the node objects are not picked up.
    /// </summary>
    private List<Vector3> LeftNodes = new List<Vector3>();
    private List<Vector3> RightNodes = new List<Vector3>();
    private float FireTimer;
    private float ExplodeTimer;
    private int FireNodeIndex;
    private Vector3 FireTargetPos;
    private Animation ExplodeAnim;
    private bool FiringLeft;
    private bool Firing;
    private AudioSource OneShotSFX;
    private AudioSource ExplodeSFX;

    public void FiredAnimEvent()
    {
        if (BossAnimator)
        {
            BossAnimator.SetBool("Shoot", false);
        }
    }

	// Use this for initialization
	void Awake ()
    {
        OneShotSFX = HelperFunctions.CreateAudioSource(gameObject, HelperFunctions.MixerGroup.AudioGroup_SFX);
        ExplodeSFX = HelperFunctions.CreateAudioSource(gameObject, HelperFunctions.MixerGroup.AudioGroup_SFX);
        if (ProjectileExplode)
        {
            ProjectileExplode.SetActive(false);
            ExplodeAnim = ProjectileExplode.GetComponent<Animation>();
        }
	}

    private void Start()
    {
        if (LeftPathNodes)
        {
            foreach (Transform node in LeftPathNodes)
            {
                LeftNodes.Add(node.position);
            }
        }

        if (RightPathNodes)
        {
            foreach (Transform node in RightPathNodes)
            {
                RightNodes.Add(node.position);
            }
        }

        FireTimer = FireTime;
    }

    // Update is called once per frame
    void Update ()
    {
        if (FireTimer > 0.0f)
        {
            // Maps the remaining time to an angle between 90 and 0: with FireTime 5 and 2.5
            // seconds left, fireRatio is 45. The left branch turns the head from 90 toward 0 and
            // the right branch turns it from 0 toward 90, matching the angles that Fire snaps to.
            float fireRatio = (FireTimer / FireTime) * 90.0f;
            if (FiringLeft)
            {
                BossHead.transform.localRotation = Quaternion.Euler(new Vector3(0, fireRatio, 0));
            }
            else
            {
                BossHead.transform.localRotation = Quaternion.Euler(new Vector3(0, 90.0f - fireRatio, 0));
            }

            FireTimer -= Time.deltaTime;
            if (FireTimer < 0.0f)
            {
                Fire();
            }
        }

        if (Firing)
        {
            // Once the last node is reached, SetNextTarget leaves FireTargetPos unchanged, so the
            // projectile rests there until the next Fire.
            Projectile.transform.position = Vector3.MoveTowards(Projectile.transform.position, FireTargetPos, FireSpeed * Time.deltaTime);
            float dist = Vector3.Distance(Projectile.transform.position, FireTargetPos);
            if (dist <= 0.05f)
            {
                SetNextTarget();
            }
        }

        if (ExplodeTimer > 0.0f)
        {
            ExplodeTimer -= Time.deltaTime;
            if (ExplodeTimer <= 0.0f)
            {
                ProjectileExplode.SetActive(false);
            }
        }
	}

    bool SetNextTarget()
    {
        ++FireNodeIndex;
        if (FiringLeft)
        {
            if (FireNodeIndex < LeftNodes.Count)
            {
                FireTargetPos = LeftNodes[FireNodeIndex];
            }
            else
            {
                return false;
            }
        }
        else
        {
            if (FireNodeIndex < RightNodes.Count)
            {
                FireTargetPos = RightNodes[FireNodeIndex];
            }
            else
            {
                return false;
            }
        }

        return true;
    }

    void ExplodeBomb()
    {
        // Skipped on the first shot, because Fire sets HasFired only after calling this method.
        if (HasFired)
        {
            ExplodeAnim.Play();
            ExplodeParticle.Clear();
            ExplodeParticle.Play();
            HelperFunctions.PlayRandomSound(ExplodeSFX, SFXExplode);
            float bottom = Projectile.transform.localPosition.y;
            Vector3 pos = Projectile.transform.position;
            // Drops the explosion below the projectile by the projectile's local height plus 0.6:
            // world y 3.0 with local y 1.2 gives 3.0 - 1.8 = 1.2.
            pos.y -= bottom + 0.6f;
            ProjectileExplode.transform.position = pos;
            ProjectileExplode.SetActive(true);
            ExplodeTimer = ExplodeTime;
        }
    }

    void Fire()
    {
        // Must run before the projectile is moved below, so that the explosion appears where the
        // last shot ended up.
        ExplodeBomb();

        FireNodeIndex = 0;
        Firing = true;
        FireTimer = FireTime;
        HasFired = true;

        OneShotSFX.PlayOneShot(SFXBossFire);

        if (BossAnimator)
        {
            BossAnimator.SetBool("Shoot", true);
        }

        if (BallAnim)
        {
            BallAnim.Play("BallBounceAnim");
            // Time is reset after Play so that the bounce restarts from the beginning even if it
            // was still running.
            BallAnim["BallBounceAnim"].time = 0.0f;
            BallAnim["BallBounceAnim"].speed = 1.5f;
        }

        FiringLeft = !FiringLeft;

        if (FiringLeft)
        {
            BossHead.transform.localRotation = Quaternion.Euler(new Vector3(0, 90.0f, 0));
        }
        else
        {
            BossHead.transform.localRotation = Quaternion.Euler(new Vector3(0, 0, 0));
        }

        if (FiringLeft)
        {
            // Each side needs at least one node, because an empty list makes this index throw.
            Projectile.transform.position = LeftNodes[0];
        }
        else
        {
            Projectile.transform.position = RightNodes[0];
        }

        // Index 0 is the spawn point, so this call aims at node 1. With a single node it returns
        // false and the old target stays.
        SetNextTarget();
    }
}
