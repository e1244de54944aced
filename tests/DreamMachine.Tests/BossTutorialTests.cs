/*
 * Each fact builds a level of its own inside the PlayLevel callback and covers the jack, head and
 * monkey bosses and the tutorial. It wires the component's public fields to freshly made objects
 * whose names let Find fetch them again afterwards. It then drives the logic the way level actions
 * and animation events would, through SetProgress, DoAction and SendMessage. Between steps it
 * advances the engine with Step, Run or Until and checks animator parameters, active flags,
 * positions and animation playback. Until gives each wait a bounded number of frames, so a state
 * that never arrives fails the assertion instead of hanging.
 */
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// Bosses and the tutorial
public class BossTutorialTests : Game
{
    /// <summary>
    /// Gives the named child an Animator, so a boss field expecting one can later be checked
    /// through its parameters.
    /// </summary>
    static Animator Animated(Transform parent, string name) { return Scenes.Make(name, parent).AddComponent<Animator>(); }

    /// <summary>
    /// Later checks read these objects back with Find&lt;Animation&gt;(name), so each one must
    /// carry an Animation as well as the action.
    /// </summary>
    static ActionLevelObject Anim(Transform parent, string name) { return Scenes.Action(Scenes.Make(name, parent), ActionLevelObject.ActionType.Anim); }

    /// <summary>
    /// Each clip is built with 0.5f and added under its own name, so GetClip and IsPlaying can look
    /// it up by that string.
    /// </summary>
    static Animation Clips(GameObject go, params string[] names)
    {
        Animation anim = go.AddComponent<Animation>();
        foreach (string name in names)
        {
            anim.AddClip(new AnimationClip(name, 0.5f), name);
        }
        return anim;
    }

    [Fact]
    public void TheJackBossOpensTurnsAttacksLosesItsHeadLightsAndDies()
    {
        PlayLevel(level =>
        {
            // Three blocks along z give the dropped robot ground to land on, and Landed waits up
            // to 600 frames for it to walk.
            for (int z = 0; z < 3; z++)
            {
                Scenes.Block(level, new Vector3(0, 0, z));
            }
            GameObject jack = Scenes.Make("Jack", level, new Vector3(3, 0, 1));
            jack.AddComponent<Animator>();
            BossJackLogic boss = jack.AddComponent<BossJackLogic>();
            // The JackBoss action type is what SetProgress on this object's ActionLevelObject acts
            // on below.
            jack.AddComponent<ActionLevelObject>().Type = ActionLevelObject.ActionType.JackBoss;
            boss.JackBoxAnim = Animated(jack.transform, "Box");
            boss.ChainsAnim = Animated(jack.transform, "Chains");
            boss.MainChainAnim = Animated(jack.transform, "MainChain");
            boss.MainChainObj = boss.MainChainAnim.transform;
            boss.OnLights = new[] { Scenes.Make("Light1", jack.transform).transform, Scenes.Make("Light2", jack.transform).transform, Scenes.Make("Light3", jack.transform).transform };
            boss.HeadSlamParticles = Scenes.Make("Slam", jack.transform);
            boss.ActivateWhenDead = Anim(level, "Escape");
            boss.Player = Scenes.Robot(level, Vector3.zero);
            boss.HeadHitDeathCount = 3;
            boss.AttackTime = 0.5f;
            // No random part and a short attack time keep each attack within the two-second limits
            // the loop gives Until.
            boss.AttackTimeRandom = 0f;
            boss.RotationSpeed = 90f;
        });
        Landed();
        BossJackLogic jackBoss = Find<BossJackLogic>("Jack");
        Animator jackAnim = jackBoss.GetComponent<Animator>();

        // The cog's turn reaches the box
        Find<ActionLevelObject>("Jack").SetProgress(1f);
        Assert.True(jackBoss.JackBoxAnim.GetBool("BoxOpen"));
        Assert.Equal(1, jackAnim.GetInteger("JackState"));
        // One frame at 90 degrees per second is enough to move the boss off its starting yaw.
        EngineHost.Step();
        Assert.NotEqual(0f, jackBoss.transform.rotation.eulerAngles.y);

        // Each pass waits for attack state 2, sends HitHead as an animation event would, then
        // EndAttack, which must put JackState back to 1.
        for (int hit = 1; hit <= 2; hit++)
        {
            Assert.True(Until(() => jackAnim.GetInteger("JackState") == 2, 2));
            jackBoss.gameObject.SendMessage("HitHead");
            Assert.True(jackBoss.ChainsAnim.GetBool("JackHit"));
            // Hit n lights OnLights[n - 1]: the first light after the first hit, the second after
            // the second.
            Assert.True(jackBoss.OnLights[hit - 1].gameObject.activeSelf);
            EngineHost.Run(0.3f);
            // After 0.3 seconds the main chain's local y must be 6 − 3·hit to three decimals: 3
            // after the first hit, 0 after the second.
            Assert.Equal(6f - 3f * hit, jackBoss.MainChainObj.localPosition.y, 3);
            jackBoss.gameObject.SendMessage("EndAttack");
            Assert.Equal(1, jackAnim.GetInteger("JackState"));
        }
        // After the second hit the boss must report JackDead within two seconds, and the JackDead
        // message then stops the main chain and plays the Escape action.
        Assert.True(Until(() => jackAnim.GetBool("JackDead"), 2));
        jackBoss.gameObject.SendMessage("JackDead");
        Assert.True(jackBoss.MainChainAnim.GetBool("Stop"));
        Assert.True(Find<Animation>("Escape").isPlaying);
    }

    [Fact]
    public void TheHeadBossFiresAlongAlternatePathsAndTheShotExplodes()
    {
        PlayLevel(level =>
        {
            GameObject head = Scenes.Make("Head", level);
            BossHeadLogic boss = head.AddComponent<BossHeadLogic>();
            boss.LeftPathNodes = Scenes.Make("Left", level).transform;
            boss.RightPathNodes = Scenes.Make("Right", level).transform;
            // The nodes lie at x = −1, −2, −3 on the left and 1, 2, 3 on the right, so the sign of
            // the ball's x shows which path a shot took.
            for (int i = 0; i < 3; i++)
            {
                Scenes.Make("L" + i, boss.LeftPathNodes, new Vector3(-1 - i, 0, 0));
                Scenes.Make("R" + i, boss.RightPathNodes, new Vector3(1 + i, 0, 0));
            }
            boss.BossHead = Scenes.Make("Skull", head.transform);
            boss.Projectile = Scenes.Make("Ball", level);
            boss.ProjectileExplode = Scenes.Make("Boom", level);
            // The Boom clip is both added by name and set as the explosion Animation's clip.
            Clips(boss.ProjectileExplode, "Boom").clip = boss.ProjectileExplode.GetComponent<Animation>().GetClip("Boom");
            boss.ExplodeParticle = boss.ProjectileExplode.AddComponent<ParticleSystem>();
            boss.BallAnim = Clips(boss.Projectile, "BallBounceAnim");
            boss.BossAnimator = head.AddComponent<Animator>();
            boss.FireTime = 1f;
        });
        BossHeadLogic head = Find<BossHeadLogic>("Head");

        // With FireTime 1 the first shot must come within 1.1 seconds, the extra 0.1 leaving room
        // for frame steps.
        Assert.True(Until(() => head.HasFired, 1.1f));
        Assert.True(head.BossAnimator.GetBool("Shoot"));
        Assert.True(head.BallAnim.IsPlaying("BallBounceAnim"));
        Assert.False(head.ProjectileExplode.activeSelf);
        EngineHost.Run(0.3f);
        // An x below −1.5 after 0.3 seconds means the first shot followed the left nodes; the
        // later check for x above 1.5 means the next one took the right.
        Assert.True(head.Projectile.transform.position.x < -1.5f);

        // The explosion object, inactive at launch, must turn on within a second with its
        // particles playing.
        Assert.True(Until(() => head.ProjectileExplode.activeSelf, 1));
        Assert.True(head.ExplodeParticle.isPlaying);
        EngineHost.Run(0.3f);
        Assert.True(head.Projectile.transform.position.x > 1.5f);

        // The first explosion's animation has played out; the next shot's plays it again
        Animation boom = head.ProjectileExplode.GetComponent<Animation>();
        EngineHost.Run(0.3f);
        Assert.False(boom.isPlaying);
        // Up to one second is allowed for the following shot to start Boom again.
        Assert.True(Until(() => boom.IsPlaying("Boom"), 1));
    }

    [Fact]
    public void TheMonkeyBossDeliversCluesSmashesThemAndDiesAfterItsHits()
    {
        PlayLevel(level =>
        {
            GameObject monkey = Scenes.Make("Monkey", level);
            monkey.AddComponent<Animator>();
            BossMonkeyLogic boss = monkey.AddComponent<BossMonkeyLogic>();
            monkey.AddComponent<ActionLevelObject>().Type = ActionLevelObject.ActionType.MonkeyBoss;
            boss.BossObject = Anim(level, "Lower");
            boss.ExitAnim = Anim(level, "GlovesOff");
            boss.BackgroundAnim = Anim(level, "Backdrop");
            boss.ElectricSections = new[] { Anim(level, "Sparks0"), Anim(level, "Sparks1") };
            boss.ClueObject = Scenes.Make("Conveyor", level).transform;
            // The clue starts at z = 4 and moves toward ClueEnd at z = 0 at speed 1, so by the
            // Clash check its z must be below 0.5.
            boss.ClueStart = Scenes.Make("ClueStart", level, new Vector3(0, 0, 4)).transform;
            boss.ClueEnd = Scenes.Make("ClueEnd", level, new Vector3(0, 0, 0)).transform;
            boss.ClueHolder = Scenes.Make("Holder", level).transform;
            boss.CluePieces = new[] { Scenes.Make("Clue0", level).transform, Scenes.Make("Clue1", level).transform };
            boss.ClashParticles = monkey.AddComponent<ParticleSystem>();
            // Two hits: the first DoAction below plays only the Lower animation and the second
            // plays GlovesOff.
            boss.NumHitsTillDead = 2;
            boss.ClueNextTime = 0.5f;
            boss.ClueSpeed = 1f;
        });
        BossMonkeyLogic monkey = Find<BossMonkeyLogic>("Monkey");
        Animator anim = monkey.GetComponent<Animator>();
        // After one frame, every clue piece and electric section checked here must be hidden.
        EngineHost.Step();
        Assert.False(monkey.CluePieces[0].gameObject.activeSelf);
        Assert.False(monkey.ElectricSections[0].gameObject.activeSelf);

        Assert.True(Until(() => monkey.CluePieces[0].gameObject.activeSelf || monkey.CluePieces[1].gameObject.activeSelf, 1));
        // Either clue piece is accepted; the test takes whichever one became active.
        Transform clue = monkey.CluePieces[0].gameObject.activeSelf ? monkey.CluePieces[0] : monkey.CluePieces[1];
        // While it travels the clue sits under the Conveyor; MonkeySmash hides it and moves it
        // back under Holder.
        Assert.Equal("Conveyor", clue.parent.name);
        Assert.True(Until(() => anim.GetBool("Clash"), 1.5f));
        Assert.True(clue.position.z < 0.5f);

        monkey.gameObject.SendMessage("MonkeySmash");
        Assert.False(clue.gameObject.activeSelf);
        Assert.Equal("Holder", clue.parent.name);
        // Either electric section may switch on after the smash, and the backdrop animation plays.
        Assert.True(monkey.ElectricSections[0].gameObject.activeSelf || monkey.ElectricSections[1].gameObject.activeSelf);
        Assert.True(Find<Animation>("Backdrop").isPlaying);

        ActionLevelObject hit = Find<ActionLevelObject>("Monkey");
        hit.DoAction();
        Assert.True(Find<Animation>("Lower").isPlaying);
        Assert.False(Find<Animation>("GlovesOff").isPlaying);
        hit.DoAction();
        Assert.True(Find<Animation>("GlovesOff").isPlaying);
    }

    [Fact]
    public void TutorialStepsShowAndHideTheFingerWithTheirTextAndTheRippleFades()
    {
        // The flag is static and set before the level loads, and the messages checked below are
        // the ones expected on a device with native touch.
        ForceTouchPlugin.DeviceHasNativeTouch = true;
        PlayLevel(level =>
        {
            GameObject tutorial = Scenes.Make("Tutorial", level);
            Animation anim = Clips(tutorial, "ShowFinger", "HideFinger");
            TutorialController controller = tutorial.AddComponent<TutorialController>();
            controller.ShowFingerAnim = anim.GetClip("ShowFinger");
            controller.HideFingerAnim = anim.GetClip("HideFinger");
            controller.TheFinger = Scenes.Make("Finger", tutorial.transform);
            controller.TVController = Scenes.Make("TVController", tutorial.transform);
            HUDFinger finger = tutorial.AddComponent<HUDFinger>();
            finger.AnimComp = controller.TheFinger.AddComponent<Animator>();
            finger.RippleMesh = Scenes.Make("Ripple", tutorial.transform).transform;
            finger.RippleMesh.gameObject.AddComponent<MeshRenderer>().sharedMaterial = new Material("Ripple");
            // The ripple object points back at the HUDFinger, and StartRipple below then works on
            // the Ripple mesh and its material.
            Scenes.Make("RippleEvent", tutorial.transform).AddComponent<HUDRipple>().TheFinger = finger;
            tutorial.AddComponent<ActionLevelObject>().Type = ActionLevelObject.ActionType.Tutorial;
        });
        ActionLevelObject step = Find<ActionLevelObject>("Tutorial");
        Animation anim = Find<Animation>("Tutorial");
        Animator finger = Find<Animator>("Finger");

        // Each DoAction(n) runs tutorial step n, and a frame must pass before its animation and
        // text are checked.
        step.DoAction(0);
        EngineHost.Step();
        Assert.True(anim.IsPlaying("ShowFinger"));
        Assert.True(finger.GetBool("HoldDown"));
        Assert.Equal("Tap and hold to stop the robot", Find<Text>("Message").text);
        // Running 0.6 seconds outlasts the 0.5f clips before the next step.
        EngineHost.Run(0.6f);

        step.DoAction(1);
        EngineHost.Step();
        Assert.True(anim.IsPlaying("HideFinger"));
        // Step 1 hides the finger, and no cloned InfoText must exist afterwards.
        Assert.Null(EngineHost.Find("InfoText(Clone)"));

        // The finger's show animation, played out at step 0, plays again
        step.DoAction(2);
        EngineHost.Step();
        Assert.True(anim.IsPlaying("ShowFinger"));
        Assert.Equal("Press firmly to stop the robot", Find<Text>("Message").text);
        step.DoAction(3);
        EngineHost.Step();
        step.DoAction(4);
        EngineHost.Step();
        // By step 4 HoldDown is cleared and the message asks for a tap instead.
        Assert.False(finger.GetBool("HoldDown"));
        Assert.Equal("Tap the robot to turn it around", Find<Text>("Message").text);

        Find<HUDRipple>("RippleEvent").StartRipple();
        Material ripple = Find<MeshRenderer>("Ripple").sharedMaterial;
        // After one second the ripple's x scale must be about 1 and its alpha about 0.5 to one
        // decimal; after 2.1 seconds in all the alpha must be exactly 0, so the fade ends in
        // between.
        EngineHost.Run(1f);
        Assert.Equal(1f, Find<Transform>("Ripple").localScale.x, 1);
        Assert.Equal(0.5f, ripple.GetColor("_Color").a, 1);
        EngineHost.Run(1.1f);
        Assert.Equal(0f, ripple.GetColor("_Color").a);
    }
}
