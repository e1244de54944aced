/*
 * Exercises switches, action objects, camera actions and cut-scene sequences. Each test builds a
 * small level through PlayLevel, drives the components directly, then steps the engine with
 * EngineHost.Step or Run before asserting. Door and State are shared helpers: Door adds an Anim
 * action at a fixed spot, and State reads that object's clip state. The state's normalizedTime and
 * speed show how far an action has played and in which direction. The cut-scene test instead boots
 * into level two and builds its stage after the robot has landed.
 */
using UnityEngine;
using Xunit;

// Level machinery and cut-scenes
public class MachineryTests : Game
{
    /// <summary>
    /// Makes an object under the level at (3, 0, 3) and gives it an Anim action. Tests look it up
    /// again by name, so each name must be unique within a level.
    /// </summary>
    static ActionLevelObject Door(Transform level, string name)
    {
        return Scenes.Action(Scenes.Make(name, level, new Vector3(3, 0, 3)), ActionLevelObject.ActionType.Anim);
    }

    /// <summary>
    /// Reads the clip state named after the object plus "Anim", so it only works for objects whose
    /// clip follows that naming.
    /// </summary>
    static AnimationState State(string name) { return Find<Animation>(name)[name + "Anim"]; }

    [Fact]
    public void ASwitchPlaysItsActionOnAndOffAndTheRobotWaitsWhileItRuns()
    {
        // Builds three blocks in a row along z, a two-state switch on the middle one and the robot
        // on the first. Walking the row takes the robot over the switch.
        PlayLevel(level =>
        {
            for (int z = 0; z < 3; z++)
            {
                Scenes.Block(level, new Vector3(0, 0, z));
            }
            TriggerLevelObject lever = EngineHost.Find("Block_0_0_1").AddComponent<TriggerLevelObject>();
            lever.Type = TriggerLevelObject.TriggerType.DualStateSwitch;
            lever.ActivateWhenTurnedOn = Door(level, "Door");
            // With two segments, each switch action plays half of the door clip. Turning it on
            // stops at 0.5, and turning it off returns to 0.
            lever.ActivateWhenTurnedOn.AnimSegments = 2;
            Scenes.Robot(level, Vector3.zero);
        });
        PlayerScript robot = Landed();
        AnimationState door = State("Door");

        // On: the first half of the door's animation, the robot held until it ends
        Assert.True(Until(() => Find<Animation>("Door").isPlaying, 3));
        EngineHost.Step();
        // While the door plays, characters are held: ShouldStopAllCharacters reports true and the
        // robot is Scared.
        Assert.True(GameManager.instance.ShouldStopAllCharacters(true));
        Assert.Equal(PlayerScript.State.Scared, robot.PlayerState);
        // Once the half has played, the hold lifts. The state is then parked at 0.5 with speed 0,
        // not rewound.
        Assert.True(Until(() => !GameManager.instance.ShouldStopAllCharacters(true), 1));
        Assert.Equal(0.5f, door.normalizedTime, 3);
        Assert.Equal(0f, door.speed);
        // Off when it comes back over the switch: that half again, in reverse
        Assert.True(Until(() => door.speed < 0, 4));
        // Speed returning to 0 marks the end of the reverse half. normalizedTime back at 0 shows
        // it undid exactly one segment.
        Assert.True(Until(() => door.speed == 0, 1));
        Assert.Equal(0f, door.normalizedTime, 3);
    }

    [Fact]
    public void ActionRulesSegmentsOnceOnlyCounterAndForcedReverse()
    {
        // Sets up four independent cases, each checked below: a four-segment door; a non-looping
        // once-only action whose SequenceLogic plays the Finale clip; a counter that fires Counted
        // on its second action; and a trigger that forces its door into reverse.
        PlayLevel(level =>
        {
            Door(level, "Segmented").AnimSegments = 4;
            ActionLevelObject once = Door(level, "Once");
            once.Loops = false;
            once.OnceOnly = true;
            SequenceLogic sequence = once.gameObject.AddComponent<SequenceLogic>();
            sequence.AnimObjects = new[] { Door(level, "Finale").GetComponent<Animation>() };
            sequence.AnimClips = new[] { sequence.AnimObjects[0].clip };
            ActionLevelObject counter = Scenes.Make("Counter", level).AddComponent<ActionLevelObject>();
            counter.Type = ActionLevelObject.ActionType.Counter;
            counter.NumActionsForTrigger = 2;
            counter.TriggerObjectOnCount = Door(level, "Counted");
            TriggerLevelObject reverser = Scenes.Make("Reverser", level).AddComponent<TriggerLevelObject>();
            reverser.ForceReverseAction = TriggerLevelObject.ReverseAction.ForceReverse;
            reverser.ActivateWhenTurnedOn = Door(level, "Reversed");
        });

        ActionLevelObject segmented = Find<ActionLevelObject>("Segmented");
        // With four segments, each action plays a quarter. Two forward actions, each given half a
        // second, leave 0.5, and one reverse action takes it back to 0.25.
        segmented.DoAction();
        EngineHost.Run(0.5f);
        segmented.DoAction();
        EngineHost.Run(0.5f);
        Assert.Equal(0.5f, State("Segmented").normalizedTime, 3);
        segmented.DoActionInReverse();
        EngineHost.Run(0.5f);
        Assert.Equal(0.25f, State("Segmented").normalizedTime, 3);

        ActionLevelObject once = Find<ActionLevelObject>("Once");
        // Progress above 1 completes the once-only action, which starts the Finale sequence on the
        // same object. ReachedLimit(0.1) is then true.
        once.SetProgress(1.2f);
        Assert.True(Find<Animation>("Finale").IsPlaying("FinaleAnim"));
        Assert.True(once.ReachedLimit(0.1f));
        // Being once-only, the later SetProgress(0.3) has no effect and the state stays at its
        // end, 1.
        once.SetProgress(0.3f);
        Assert.Equal(1f, State("Once").normalizedTime);

        ActionLevelObject counter = Find<ActionLevelObject>("Counter");
        // NumActionsForTrigger is 2, so the first action is only counted and the second one starts
        // Counted.
        counter.DoAction();
        Assert.False(Find<Animation>("Counted").isPlaying);
        counter.DoAction();
        Assert.True(Find<Animation>("Counted").isPlaying);

        // CharacterReached is passed null rather than a robot. After one frame, ForceReverse has
        // the door playing backwards (speed below 0) from a point short of its end.
        Find<TriggerLevelObject>("Reverser").CharacterReached(null);
        EngineHost.Step();
        Assert.True(State("Reversed").speed < 0);
        Assert.True(State("Reversed").normalizedTime < 1f);
    }

    [Fact]
    public void CameraActionsMoveTheCameraToTheirTargetOrByTheirOffset()
    {
        PlayLevel(level =>
        {
            ActionLevelObject target = Scenes.Make("LookHere", level, new Vector3(5, 0, 5)).AddComponent<ActionLevelObject>();
            target.Type = ActionLevelObject.ActionType.SetCameraTarget;
            target.AnimScale = 0.2f;
            ActionLevelObject offset = Scenes.Make("Shift", level).AddComponent<ActionLevelObject>();
            offset.Type = ActionLevelObject.ActionType.SetCameraOffset;
            offset.AnimScale = 0.2f;
            offset.CameraOffset = new Vector3(0, 3, 0);
        });
        Transform cam = Camera.main.transform;

        // AnimScale 0.2 and two seconds of frames let the move finish. The camera ends 15 units
        // back along its own forward axis from the target at (5, 0, 5).
        Find<ActionLevelObject>("LookHere").DoAction();
        EngineHost.Run(2.0f);
        Near(new Vector3(5, 0, 5) - cam.forward * 15f, cam.position, 0.1f);

        // The offset is relative to where the camera already was, so (0, 3, 0) is measured from
        // the position captured before the action.
        Vector3 before = cam.position;
        Find<ActionLevelObject>("Shift").DoAction();
        EngineHost.Run(2.0f);
        Near(before + new Vector3(0, 3, 0), cam.position, 0.1f);
    }

    [Fact]
    public void ACutSceneDrivesAnimationsAudioThePlayerTheCameraAndEndsOnTheResults()
    {
        // Level two shows an intro, so it is hidden and the robot landed before Build adds the
        // stage and its sequence to the running level.
        Boot();
        StartLevel(Scenes.LevelTwo);
        GameMaster.instance.HideIntroScreen();
        PlayerScript robot = Landed();
        GameObject stage = Scenes.Make("Stage");
        SequenceLogic sequence = null;
        EngineHost.Build(() =>
        {
            sequence = stage.AddComponent<SequenceLogic>();
            sequence.PlayerCharacter = robot;
            sequence.PlayerCharacterInverted = robot;
            sequence.AnimObjects = new[] { Scenes.Action(Scenes.Make("Curtain", stage.transform), ActionLevelObject.ActionType.Anim).GetComponent<Animation>() };
            sequence.AnimClips = new[] { sequence.AnimObjects[0].clip };
            sequence.AudioSources = new[] { stage.AddComponent<AudioSource>() };
            sequence.Vignette = GameManager.instance.Vignette;
            sequence.Background = Scenes.Make("Background", stage.transform);
            sequence.ToggleMeshes = new[] { Scenes.Make("MeshA", stage.transform), Scenes.Make("MeshB", stage.transform) };
            // A child named as a camera shot; ChangeCamera below is given this name, and the
            // camera is expected to end up parented to it.
            Scenes.Make("Cam_Shot_03_171_253", stage.transform);
        });
        EngineHost.Step();
        Camera cam = Camera.main;

        // PlayAnims starts the listed animation; PlayAudio and StopAudio take an index into
        // AudioSources.
        sequence.PlayAnims();
        sequence.PlayAudio(0);
        Assert.True(Find<Animation>("Curtain").isPlaying);
        Assert.True(sequence.AudioSources[0].isPlaying);
        sequence.StopAudio(0);
        Assert.False(sequence.AudioSources[0].isPlaying);

        // AttachPlayer parents the robot to the object holding the sequence. DisablePlayer needs a
        // frame before the robot shows as Scared.
        sequence.AttachPlayer();
        Assert.Equal(stage.transform, robot.transform.parent);
        sequence.DisablePlayer();
        EngineHost.Step();
        Assert.Equal(PlayerScript.State.Scared, robot.PlayerState);

        // ChangeCamera is reached by message. It gives a perspective camera with field of view 43
        // parented to the shot object, hides Background and rescales the vignette. ResetCamera
        // restores an orthographic camera under GameManager and shows Background again.
        stage.SendMessage("ChangeCamera", "Cam_Shot_03_171_253");
        Assert.False(cam.orthographic);
        Assert.Equal(43f, cam.fieldOfView);
        Assert.Equal("Cam_Shot_03_171_253", cam.transform.parent.name);
        Assert.False(sequence.Background.activeSelf);
        Assert.Equal(new Vector3(1.1f, 1.8f, 1f), sequence.Vignette.transform.localScale);
        sequence.ResetCamera();
        Assert.True(cam.orthographic);
        Assert.Equal(GameManager.instance.transform, cam.transform.parent);
        Assert.True(sequence.Background.activeSelf);

        // With two toggle meshes, one ToggleMesh call leaves the first off and the second on.
        sequence.ToggleMesh();
        Assert.False(sequence.ToggleMeshes[0].activeSelf);
        Assert.True(sequence.ToggleMeshes[1].activeSelf);
        // One second after FadeToBlack, the vignette material's _Fade reads 0. Input is then
        // blocked and allowed again through the sequence's own calls.
        sequence.FadeToBlack();
        EngineHost.Run(1f);
        Assert.Equal(0f, GameManager.instance.Vignette.GetComponent<MeshRenderer>().sharedMaterial.GetFloat("_Fade"));
        sequence.DisallowInGameInput();
        Assert.False(GameMaster.instance.IsAllowedInGameInput());
        sequence.AllowInGameInput();
        Assert.True(GameMaster.instance.IsAllowedInGameInput());

        // Two seconds pass first, so LevelCompleteTime is over 2 once TriggerEndSequenceLogic has
        // run. The robot is back in WaitingForMagnet, and EndSequenceResults then brings up the
        // results screen.
        EngineHost.Run(2f);
        sequence.TriggerEndSequenceLogic();
        Assert.Equal(PlayerScript.State.WaitingForMagnet, robot.PlayerState);
        Assert.True(GameManager.instance.LevelCompleteTime > 2f);
        sequence.EndSequenceResults();
        Assert.NotNull(EngineHost.Find("ResultsScreen(Clone)"));
    }
}
