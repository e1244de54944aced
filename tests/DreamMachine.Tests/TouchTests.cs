/*
 * Drives the robot and the level's handles through simulated touches: holding still stops the
 * robot, a one-frame tap on it turns it round, and dragging across a handle turns a lever or works
 * a pump. The helpers build on each other: Handle wires a handle to a non-looping animation
 * action, Drag sweeps a touch across it frame by frame, and AssertSlowedByPressing runs the same
 * pressure checks whether force comes from native touches or from the HUD pressure control. Touch
 * positions come from ScreenPoint on world positions.
 */
using UnityEngine;
using Xunit;

// Touch controls
public class TouchTests : Game
{
    /// <summary>
    /// A fixed screen point, used for holds that are not meant to land on the robot or a handle.
    /// </summary>
    static readonly Vector2 Corner = new Vector2(10, 10);

    /// <summary>
    /// Loads level one through the full boot path, dismisses the intro screen and returns the robot
    /// once it has landed.
    /// </summary>
    static PlayerScript LevelOne()
    {
        Boot();
        StartLevel(Scenes.LevelOne);
        GameMaster.instance.HideIntroScreen();
        return Landed();
    }

    /// <summary>
    /// The touch lasts exactly one frame down and one frame up.
    /// </summary>
    static void Tap(Vector2 position)
    {
        EngineHost.TouchDown(position);
        EngineHost.Step();
        EngineHost.TouchUp();
        EngineHost.Step();
    }

    [Fact]
    public void HoldingStopsTheRobotATapTurnsItAndADragTurnsTheCog()
    {
        PlayerScript robot = LevelOne();
        // A second of play first, so the robot is already walking when the hold begins.
        EngineHost.Run(1.0f);

        EngineHost.TouchDown(Corner);
        // The 0.1 seconds after the touch goes down let the stop take hold before the position is
        // sampled; over the next full second the robot must not move at all.
        EngineHost.Run(0.1f);
        Vector3 held = robot.transform.position;
        EngineHost.Run(1.0f);
        Assert.Equal(held, robot.transform.position);
        EngineHost.TouchUp();
        EngineHost.Run(0.2f);
        Assert.NotEqual(held, robot.transform.position);

        // Tapping the robot's own screen position reverses its facing exactly.
        Vector3 before = robot.transform.forward;
        Tap(ScreenPoint(robot.transform.position));
        Assert.Equal(-before, robot.transform.forward);

        // Half a turn of the cog is expected to bring the bridge to about (2, 0, 3), and the
        // interaction must be over once the drag ends.
        TurnHalfRound("Cog");
        Assert.Equal(180f, EngineHost.Find("Cog").transform.localRotation.eulerAngles.y, 1);
        Near(new Vector3(2, 0, 3), EngineHost.Find("Bridge").transform.position);
        Assert.False(GameManager.instance.IsInteracting());
    }

    [Fact]
    public void ATapTurnsTheLinkedRobotToo()
    {
        // Two parallel rows of four blocks, at x 0 and x 3; the robot at the origin is linked to
        // an inverted robot named Buddy on the other row.
        PlayLevel(level =>
        {
            for (int z = 0; z < 4; z++)
            {
                Scenes.Block(level, new Vector3(0, 0, z));
                Scenes.Block(level, new Vector3(3, 0, z));
            }
            PlayerScript buddy = Scenes.Robot(level, new Vector3(3, 0, 0));
            buddy.name = "Buddy";
            buddy.InvertedPlayer = true;
            Scenes.Robot(level, Vector3.zero).LinkedPlayer = buddy;
        });
        PlayerScript robot = Landed();
        PlayerScript buddy = Find<PlayerScript>("Buddy");
        // Waits until the robot has walked past z 0.5, so it faces north along its row when
        // tapped.
        Assert.True(Until(() => robot.transform.position.z > 0.5f, 3));

        Vector3 buddyBefore = buddy.transform.forward;

        Tap(ScreenPoint(robot.transform.position));

        // The tapped robot now faces south, and Buddy turns from whatever facing it had to the
        // opposite one.
        Assert.Equal(new Vector3(0, 0, -1), robot.transform.forward);
        Assert.Equal(-buddyBefore, buddy.transform.forward);
    }

    /// <summary>
    /// Builds a handle of the given type at position, wired to a non-looping Anim action on an
    /// object named name plus Gate; the action does not stop robots, the handle moves along x only
    /// and turns up to 90 degrees.
    /// </summary>
    static InteractLevelObject Handle(Transform level, string name, InteractLevelObject.MovableType type, Vector3 position)
    {
        ActionLevelObject action = Scenes.Action(Scenes.Make(name + "Gate", level), ActionLevelObject.ActionType.Anim);
        action.Loops = false;
        action.StopCharacters = false;
        InteractLevelObject handle = Scenes.Cog(name, level, position, 90, action);
        handle.MoveType = type;
        handle.AllowMove = new Vector3(1, 0, 0);
        handle.MaxRotation = 90;
        return handle;
    }

    /// <summary>
    /// Presses on the handle's screen point, then moves the touch step further along screen x each
    /// frame for ten frames (100 to the right by default, 100 to the left with -10), releases, and
    /// runs a second so the handle can settle.
    /// </summary>
    static void Drag(string name, int step = 10)
    {
        Vector3 handle = EngineHost.Find(name).transform.position;
        EngineHost.TouchDown(ScreenPoint(handle));
        EngineHost.Step();
        for (int i = 1; i <= 10; i++)
        {
            EngineHost.TouchMove(ScreenPoint(handle, step * i, 0));
            EngineHost.Step();
        }
        EngineHost.TouchUp();
        EngineHost.Run(1.0f);
    }

    [Fact]
    public void ALeverFollowsADragEitherWayAndAPumpCountsItsStrokes()
    {
        PlayLevel(level =>
        {
            Scenes.Block(level, Vector3.zero);
            Handle(level, "Lever", InteractLevelObject.MovableType.Lever, new Vector3(3, 0, 0));
            // Turned the other way, and with no handle sound
            InteractLevelObject backLever = Handle(level, "BackLever", InteractLevelObject.MovableType.Lever, new Vector3(-3, 0, 0));
            backLever.MaxRotation = -90;
            backLever.SFXTurnHandle = null;
            Handle(level, "Pump", InteractLevelObject.MovableType.Pump, new Vector3(0, 0, 3));
            Scenes.Robot(level, Vector3.zero);
        });
        Landed();

        Drag("Lever");
        // Quaternion.Angle is unsigned, so both levers read 90 degrees from rest, the back lever
        // by being dragged the other way with MaxRotation -90; each gate animation has run to its
        // end.
        Assert.Equal(90f, Quaternion.Angle(Quaternion.identity, EngineHost.Find("Lever").transform.localRotation), 1);
        Assert.Equal(1f, Find<Animation>("LeverGate")["LeverGateAnim"].normalizedTime, 3);
        Drag("BackLever", -10);
        Assert.Equal(90f, Quaternion.Angle(Quaternion.identity, EngineHost.Find("BackLever").transform.localRotation), 1);
        Assert.Equal(1f, Find<Animation>("BackLeverGate")["BackLeverGateAnim"].normalizedTime, 3);

        // One full drag counts as one pump stroke and plays the gate animation nearly to its end.
        Drag("Pump");
        InteractLevelObject pump = Find<InteractLevelObject>("Pump");
        Assert.Equal(1, pump.PumpCount);
        Assert.True(Find<Animation>("PumpGate")["PumpGateAnim"].normalizedTime > 0.9f);
        // The pump handle goes back up for the next stroke
        Assert.Equal(0f, Quaternion.Angle(Quaternion.identity, pump.transform.localRotation), 1);
    }

    [Fact]
    public void ANonLoopingActionStopsTheHandleAtItsLimit()
    {
        PlayLevel(level =>
        {
            Scenes.Block(level, Vector3.zero);
            InteractLevelObject lever = Handle(level, "Lever", InteractLevelObject.MovableType.Lever, new Vector3(3, 0, 0));
            // With SnapRotation 36 and AnimScale 0.1 on the action, 0.1 of 360 degrees is 36.
            lever.MaxRotation = 0;
            lever.SnapRotation = 36;
            lever.ActionObjects[0].AnimScale = 0.1f;
            Scenes.Robot(level, Vector3.zero);
        });
        Landed();

        Drag("Lever");
        // 0.1 of a turn is the whole of the action
        Assert.Equal(36f, Quaternion.Angle(Quaternion.identity, EngineHost.Find("Lever").transform.localRotation), 0);
        // A second drag in the same direction leaves the lever at 36 degrees, held at the limit of
        // the finished action.
        Drag("Lever");
        Assert.Equal(36f, Quaternion.Angle(Quaternion.identity, EngineHost.Find("Lever").transform.localRotation), 0);
    }

    // Pressed hard the robot stops; pressed lighter it walks at the share of the force let go
    static void AssertSlowedByPressing(PlayerScript robot, System.Action<float> pressFor, System.Action lighter)
    {
        // Half a second at full force leaves the robot Scared, which is how it stands still here.
        pressFor(0.5f);
        Assert.Equal(PlayerScript.State.Scared, robot.PlayerState);
        lighter();
        // At half force for 0.2 seconds the robot walks with WalkSpeed 0.5; over the next 0.2
        // seconds it covers 0.2 × 0.5 of robot speed, so a speed of 2 gives 0.2 units, checked to
        // two decimal places.
        pressFor(0.2f);
        Assert.Equal(PlayerScript.State.Walking, robot.PlayerState);
        Assert.Equal(0.5f, robot.GetComponent<Animator>().GetFloat("WalkSpeed"), 3);
        Vector3 from = robot.transform.position;
        pressFor(0.2f);
        Assert.Equal(0.2f * 0.5f * GameMaster.instance.GetRobotSpeed(), Vector3.Distance(from, robot.transform.position), 2);
    }

    /// <summary>
    /// Six blocks along z with one robot; returns it once past z 0.5, so it is mid-walk when
    /// pressing begins.
    /// </summary>
    static PlayerScript Row()
    {
        PlayLevel(level =>
        {
            for (int z = 0; z < 6; z++)
            {
                Scenes.Block(level, new Vector3(0, 0, z));
            }
            Scenes.Robot(level, Vector3.zero);
        });
        PlayerScript robot = Landed();
        Assert.True(Until(() => robot.transform.position.z > 0.5f, 3));
        return robot;
    }

    [Fact]
    public void PressingLighterOnA3DTouchScreenSlowsTheRobot()
    {
        ForceTouchPlugin.DeviceHasNativeTouch = true;
        PlayerScript robot = Row();
        float force = 1.0f;

        // Each frame of pressing resends a native touch at Corner; the closure reads force every
        // frame, so setting it to 0.5 in the lighter action changes the very next touch. The loop
        // runs seconds divided by FrameTime frames, rounded up.
        AssertSlowedByPressing(robot, seconds =>
        {
            for (int i = 0; i < seconds / EngineHost.FrameTime; i++)
            {
                ForceTouchPlugin.SetNativeTouches(new NativeTouch { id = 1, pos = Corner, force = force });
                EngineHost.Step();
            }
        }, () => force = 0.5f);
    }

    [Fact]
    public void LoweringTheHUDPressureWhileHoldingSlowsTheRobot()
    {
        PlayerScript robot = Row();
        UIController hud = Find<UIController>("InGameHUD(Clone)");
        // Full pressure is set and a frame stepped before the touch goes down; the touch then
        // stays down throughout, while pressFor only runs time and lighter drops the HUD pressure
        // to 0.5.
        hud.PressureChanged(1.0f);
        EngineHost.Step();
        EngineHost.TouchDown(Corner);

        AssertSlowedByPressing(robot, EngineHost.Run, () => hud.PressureChanged(0.5f));
    }
}
