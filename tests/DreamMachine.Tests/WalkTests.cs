/*
 * Follows the robot across small levels built block by block and checks where it goes: how it
 * turns at corners and dead ends, how lifts, conveyors and teleports move it, how buttons and
 * pressure pads fire their actions, and how spikes, a shield and losing sight of it play out.
 * Positions are compared with Near and facings with unit vectors; Until takes a condition and a
 * time limit and returns whether it came true, so most checks both wait and assert. Row and
 * SpikedRow are shared level builders handed to PlayLevel, and Landed picks the robot up.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

// The robot walks the level
public class WalkTests : Game
{
    /// <summary>
    /// The four compass facings on the ground plane, with north as +z.
    /// </summary>
    static readonly Vector3 North = new Vector3(0, 0, 1), South = new Vector3(0, 0, -1), East = new Vector3(1, 0, 0), West = new Vector3(-1, 0, 0);

    /// <summary>
    /// Lays length blocks along +z, from z 0 to length - 1 at x 0; a robot dropped at the origin
    /// walks north along them.
    /// </summary>
    static void Row(Transform level, int length)
    {
        for (int z = 0; z < length; z++)
        {
            Scenes.Block(level, new Vector3(0, 0, z));
        }
    }

    [Fact]
    public void TheRobotIsDroppedWalksTurnsAndIsLiftedOutAtTheExit()
    {
        Boot();
        StartLevel(Scenes.LevelOne);
        GameMaster.instance.HideIntroScreen();
        // A level may have no vignette to fade with
        GameManager.instance.Vignette = null;
        // The bridge is down, as the cog would leave it
        Find<ActionLevelObject>("BridgePivot").SetProgress(0.5f);
        // The robot waits for the magnet until it is set down; Landed returns it once on the
        // ground, half a unit above the block at the origin.
        PlayerScript robot = Find<PlayerScript>("Robot");
        Assert.Equal(PlayerScript.State.WaitingForMagnet, robot.PlayerState);

        robot = Landed();
        Near(new Vector3(0, 0.5f, 0), robot.transform.position);
        // It walks north to (0, 0.5, 3), turns east and stops at (3, 0.5, 3) waiting for the
        // magnet again; by then the level complete time is past 4 seconds.
        Assert.True(Until(() => robot.transform.forward != North, 5));
        Near(new Vector3(0, 0.5f, 3), robot.transform.position);
        Assert.Equal(East, robot.transform.forward);
        Assert.True(Until(() => robot.PlayerState == PlayerScript.State.WaitingForMagnet, 4));
        Near(new Vector3(3, 0.5f, 3), robot.transform.position);
        Assert.True(GameManager.instance.LevelCompleteTime > 4.0f);

        // The magnet takes the robot as a child of a transform named Attach before the scene
        // switches.
        Assert.True(Until(() => robot.transform.parent.name == "Attach", 6));
        // Level one is not scored: the magnet flies off and the next level loads
        Assert.True(Until(() => SceneManager.GetActiveScene().name == "Level2", 6));
    }

    [Fact]
    public void AtADeadEndTheRobotTriesLeftThenRightThenBack()
    {
        PlayLevel(level =>
        {
            // A T-junction: the row runs to z 1, where side blocks lie at x -1 and x 1.
            Row(level, 2);
            Scenes.Block(level, new Vector3(-1, 0, 1));
            Scenes.Block(level, new Vector3(1, 0, 1));
            Scenes.Robot(level, Vector3.zero);
        });
        PlayerScript robot = Landed();

        // At the end of the stem the robot turns west first, to the left of north.
        Assert.True(Until(() => robot.transform.forward != North, 3));
        Assert.Equal(West, robot.transform.forward);
        // From the left arm the only way is back
        Assert.True(Until(() => robot.transform.forward != West, 3));
        Assert.Equal(East, robot.transform.forward);
        // The second turn happens at the end of the left arm, at (-1, 0.5, 1).
        Near(new Vector3(-1, 0.5f, 1), robot.transform.position);
    }

    [Fact]
    public void ALiftCarriesTheRobotUpAndReturnsOnceItsWaitIsOver()
    {
        PlayLevel(level =>
        {
            Row(level, 2);
            LiftLevelObject slowLift = Scenes.Block(level, new Vector3(0, 0, 2), "Lift").gameObject.AddComponent<LiftLevelObject>();
            slowLift.LiftHeight = 2;
            // Four seconds up, one at the top, and only the robot's ride counts as its one shot
            slowLift.MoveSpeed = 0.25f;
            slowLift.ReturnTime = 1;
            slowLift.Returning = true;
            slowLift.OneShot = true;
            Scenes.Block(level, new Vector3(0, 2, 3));
            Scenes.Robot(level, Vector3.zero);
        });
        PlayerScript robot = Landed();
        LiftLevelObject lift = Find<LiftLevelObject>("Lift");

        // The lift starts once the robot is on it and stops at its top, 2 up, with the robot half
        // a unit above it.
        Assert.True(Until(() => lift.IsMoving(), 4));
        Assert.True(Until(() => !lift.IsMoving(), 5));
        Near(new Vector3(0, 2, 2), lift.transform.position);
        Near(new Vector3(0, 2.5f, 2), robot.transform.position);
        // The robot walks off north onto the upper block at y 2, keeping a height of 2.5; within
        // the one second of ReturnTime the lift sets off again, back down to y 0.
        Assert.True(Until(() => robot.transform.position.z > 2.5f, 2));
        Assert.Equal(2.5f, robot.transform.position.y, 3);
        Assert.True(Until(() => lift.IsMoving(), 1));
        Assert.True(Until(() => !lift.IsMoving(), 5));
        Near(new Vector3(0, 0, 2), lift.transform.position);
    }

    [Fact]
    public void AConveyorTurnsTheRobotTheWayItCarriesIt()
    {
        PlayLevel(level =>
        {
            Row(level, 2);
            // Its belt runs to the robot's left
            LevelObject conveyor = Scenes.Block(level, new Vector3(0, 0, 2), "Conveyor");
            conveyor.IsConveyor = true;
            // Turning the block 90 degrees about y sets the belt's direction; the robot is
            // expected to leave it westward onto the blocks at x -1 and x -2, facing west.
            conveyor.transform.localRotation = Quaternion.Euler(new Vector3(0, 90, 0));
            Scenes.Block(level, new Vector3(-1, 0, 2));
            Scenes.Block(level, new Vector3(-2, 0, 2));
            // A robot with no shadow to fade
            Scenes.Robot(level, Vector3.zero).Shadow = null;
        });
        PlayerScript robot = Landed();

        Assert.True(Until(() => robot.transform.position.x < -0.5f, 4));
        Assert.Equal(West, robot.transform.forward);
    }

    [Fact]
    public void AButtonFiresItsActionAndTheRobotWaitsForIt()
    {
        PlayLevel(level =>
        {
            Row(level, 3);
            GameObject door = Scenes.Make("Door", level, new Vector3(3, 0, 3));
            // The button is the second block of the row, and its action plays an Anim on Door.
            TriggerLevelObject button = Scenes.Block(level, new Vector3(0, 0, 1), "Button").gameObject.AddComponent<TriggerLevelObject>();
            button.ActivateWhenTurnedOn = Scenes.Action(door, ActionLevelObject.ActionType.Anim);
            button.ButtonMesh = Scenes.Make("ButtonMesh", button.transform, new Vector3(0, 0.55f, 0));
            Scenes.Robot(level, Vector3.zero);
        });
        PlayerScript robot = Landed();
        Animation door = Find<Animation>("Door");

        // When the door animation starts the button mesh is hidden; a frame later the robot is
        // Scared, standing still while the action plays, and a frame after the animation ends it
        // walks again.
        Assert.True(Until(() => door.IsPlaying("DoorAnim"), 3));
        Assert.False(EngineHost.Find("ButtonMesh").activeSelf);
        EngineHost.Step();
        Assert.Equal(PlayerScript.State.Scared, robot.PlayerState);
        Assert.True(Until(() => !door.IsPlaying("DoorAnim"), 2));
        EngineHost.Step();
        Assert.Equal(PlayerScript.State.Walking, robot.PlayerState);
    }

    [Fact]
    public void AButtonForTwoRobotsCountsEachArrival()
    {
        PlayLevel(level =>
        {
            Row(level, 3);
            TriggerLevelObject button = Scenes.Block(level, new Vector3(0, 0, 1), "Button").gameObject.AddComponent<TriggerLevelObject>();
            // Two arrivals are needed yet only one robot is placed, so the robot's crossing back
            // supplies the second count.
            button.ActivateTriggerCount = 2;
            button.ActivateWhenTurnedOn = Scenes.Action(Scenes.Make("Door", level), ActionLevelObject.ActionType.Anim);
            Scenes.Robot(level, Vector3.zero);
        });
        PlayerScript robot = Landed();
        Animation door = Find<Animation>("Door");

        // Over the button once to the dead end: still off; back onto it: the second arrival turns it on
        Assert.True(Until(() => robot.transform.position.z > 1.95f, 3));
        // Past z 1.95 the robot stands on the last block and the door has still not moved; it then
        // starts as the robot, back on the button, is within 0.05 of its centre.
        Assert.False(door.IsPlaying("DoorAnim"));
        Assert.True(Until(() => door.IsPlaying("DoorAnim"), 3));
        Near(new Vector3(0, 0.5f, 1), robot.transform.position, 0.05f);
    }

    [Fact]
    public void APressurePadLetsGoAQuarterSecondAfterTheRobotLeaves()
    {
        PlayLevel(level =>
        {
            Row(level, 4);
            TriggerLevelObject pad = Scenes.Block(level, new Vector3(0, 0, 1), "Pad").gameObject.AddComponent<TriggerLevelObject>();
            // As a pressure pad it lets go once the robot leaves; the gate does not stop the robot
            // and its clip lasts 0.1 seconds.
            pad.Type = TriggerLevelObject.TriggerType.PressurePad;
            ActionLevelObject gate = Scenes.Action(Scenes.Make("Gate", level), ActionLevelObject.ActionType.Anim);
            gate.StopCharacters = false;
            gate.GetComponent<Animation>().clip.length = 0.1f;
            pad.ActivateWhenTurnedOn = gate;
            Scenes.Robot(level, Vector3.zero);
        });
        PlayerScript robot = Landed();
        AnimationState gate = Find<Animation>("Gate")["GateAnim"];

        // On the pad, and at once off it towards the next block; the gate goes back after the delay
        Assert.True(Until(() => Find<Animation>("Gate").IsPlaying("GateAnim"), 3));
        Near(new Vector3(0, 0.5f, 1), robot.transform.position, 0.05f);
        // At 0.2 seconds the gate still plays forward and by 0.3 it runs in reverse, so the
        // release falls between the two.
        EngineHost.Run(0.2f);
        Assert.True(gate.speed > 0);
        EngineHost.Run(0.1f);
        Assert.True(gate.speed < 0);
    }

    [Fact]
    public void ATeleportMovesTheRobot()
    {
        PlayLevel(level =>
        {
            Row(level, 2);
            // The teleport is the second block of the row; its target is an object at (3, 0.5, 0),
            // above the start of a second two-block row at x 3.
            TeleportLevelObject teleport = Scenes.Block(level, new Vector3(0, 0, 1)).gameObject.AddComponent<TeleportLevelObject>();
            Scenes.Block(level, new Vector3(3, 0, 0));
            Scenes.Block(level, new Vector3(3, 0, 1));
            teleport.TeleportTo = Scenes.Make("Arrival", level, new Vector3(3, 0.5f, 0));
            Scenes.Robot(level, Vector3.zero);
        });
        PlayerScript robot = Landed();

        // The robot is put into Teleporting at the target, walks again within a second, then
        // carries on north along the row at x 3.
        Assert.True(Until(() => robot.PlayerState == PlayerScript.State.Teleporting, 3));
        Near(new Vector3(3, 0.5f, 0), robot.transform.position);
        Assert.True(Until(() => robot.PlayerState == PlayerScript.State.Walking, 1));
        Assert.True(Until(() => robot.transform.position.z > 0.5f, 2));
        Assert.Equal(3.0f, robot.transform.position.x, 3);
    }

    // A row of three blocks with spikes on the last, the robot on the first
    static void SpikedRow(Transform level)
    {
        // The spike trigger is a 0.8 box at the robot's height over the last block, so the robot
        // walks into it on its third block.
        Row(level, 3);
        GameObject kill = Scenes.Make("Spikes", level, new Vector3(0, 0.5f, 2));
        BoxCollider box = kill.AddComponent<BoxCollider>();
        box.isTrigger = true;
        box.size = new Vector3(0.8f, 0.8f, 0.8f);
        kill.AddComponent<KillLevelObject>();
        Scenes.Robot(level, Vector3.zero);
    }

    [Fact]
    public void AKillObjectKillsTheRobotAndTheLevelReloads()
    {
        PlayLevel(SpikedRow);
        PlayerScript robot = Landed();

        // The robot dies and its explode object shows; the robot object still exists at 1.9
        // seconds and is gone by 2.1, where Unity's bool conversion on a destroyed object gives
        // false. The robot of the reloaded level waits for its magnet.
        Assert.True(Until(() => robot.PlayerState == PlayerScript.State.Dead, 4));
        Assert.True(robot.PlayerExplodeObj.gameObject.activeSelf);
        EngineHost.Run(1.9f);
        Assert.True(robot);
        EngineHost.Run(0.2f);
        Assert.False(robot);
        Assert.Equal(PlayerScript.State.WaitingForMagnet, Find<PlayerScript>("Robot").PlayerState);
    }

    [Fact]
    public void AShieldSavesTheRobotOnce()
    {
        PlayLevel(SpikedRow);
        // Enough points for the speed and the shield upgrades, read as the level loads
        SaveLoad.instance.AddPoints(150);
        // One step is run after the reload, before Landed looks for the new robot.
        GameMaster.instance.ReloadCurrentScene();
        EngineHost.Step();
        PlayerScript robot = Landed();

        // The shield shows as the robot meets the spikes and it keeps walking, turning back south
        // within a second; on its return it dies, still past z 1.
        Assert.True(Until(() => robot.Shield.activeSelf, 3));
        Assert.Equal(PlayerScript.State.Walking, robot.PlayerState);
        Assert.True(Until(() => robot.transform.forward == South, 1));
        // Back at the spikes, with no shield left
        Assert.True(Until(() => robot.PlayerState == PlayerScript.State.Dead, 6));
        Assert.True(robot.transform.position.z > 1);
    }

    [Fact]
    public void ARobotOutOfSightForThreeSecondsBringsUpTheCantMoveText()
    {
        PlayLevel(level =>
        {
            Row(level, 3);
            Scenes.Robot(level, Vector3.zero);
        });
        Landed();
        Transform rig = GameManager.instance.transform;
        // GameManager's transform carries the view; its rotation is saved so it can be put back.
        Quaternion view = rig.rotation;

        // The camera looking up from under the level
        rig.rotation = Quaternion.Euler(new Vector3(-30, 45, 0));
        // Nothing at 2.9 seconds and the message up by 3.1, so the text appears around three
        // seconds out of sight; turning back brings the robot into view and the text is gone
        // within 0.1 seconds.
        EngineHost.Run(2.9f);
        Assert.Null(EngineHost.Find("InfoText(Clone)"));
        EngineHost.Run(0.2f);
        Assert.Equal("The robot is out of sight. Turn the level so you can see it!", Find<UnityEngine.UI.Text>("Message").text);

        rig.rotation = view;
        EngineHost.Run(0.1f);
        Assert.Null(EngineHost.Find("InfoText(Clone)"));
    }
}
