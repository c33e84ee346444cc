/*
 * Checks the player and camera controllers: walking and looking with mouse and keys, jumping,
 * falling and stepping off the block, and the state machines. These pick a starting state, pass
 * input and animation events to the current state, and raise events on entering, leaving and
 * changing states. Two probe states count what they are sent, and StateChanges records the type
 * names of the states the player changes to.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class PlayerTests
{
    class ProbeState : PlayerState
    {
        public string animationEvent;
        public int inputs;

        protected override void OnProcessInput() { inputs++; }
        public override void ProcessAnimationEvent(string animationEvent) { this.animationEvent = animationEvent; }
    }

    class ProbeCameraState : PlayerCameraState
    {
        public int inputs, updates;

        protected override void OnProcessInput() { inputs++; }
        /// <summary>
        /// Updates are counted apart from input, since the camera keeps updating its state after
        /// control is taken away.
        /// </summary>
        protected override void OnUpdateState() { updates++; }
    }

    static DemoScene Landed()
    {
        DemoScene scene = DemoScene.Build();
        Play.Frames(40);
        return scene;
    }

    static List<string> StateChanges(PlayerActor player)
    {
        List<string> changes = new List<string>();
        player.StateChanged += state => changes.Add(state.GetType().Name);
        return changes;
    }

    [Fact]
    public void WalksWhereItFacesAndTurnsBodyAndHead()
    {
        DemoScene scene = Landed();
        Transform player = scene.player.transform;

        Input.SetMouse(1, 0);
        Play.Frames(20);
        Input.SetMouse(0, 0);
        Play.Frames(30);
        Assert.InRange(player.eulerAngles.y, 30, 150);

        Vector3 start = player.position;
        Play.Frames(20, KeyCode.W);
        Vector3 step = player.position - start;
        Assert.True(step.magnitude > 0.3f);
        // The walk must follow the body's forward within one degree and keep the player at height
        // 1 on the block.
        Assert.True(Vector3.Angle(step, player.forward) < 1);
        Assert.Equal(1, player.position.y, 3);

        // Moving the mouse up looks up, down to minHeadTurnDegree; down stops at maxHeadTurnDegree.
        Input.SetMouse(0, 1);
        Play.Frames(60);
        Assert.Equal(-90, Play.Pitch(scene.head), 2);
        Input.SetMouse(0, -1);
        // The limit is lowered to 30 before looking down, and the head stops there.
        scene.player.Motor.maxHeadTurnDegree = 30;
        Play.Frames(60);
        Assert.Equal(30, Play.Pitch(scene.head), 2);
    }

    [Fact]
    public void JumpsAndLandsAndStepsOffTheBlock()
    {
        DemoScene scene = Landed();
        List<string> changes = StateChanges(scene.player);

        Play.Frames(2, KeyCode.Space);
        // The rise is held to GroundState.jumpTerminalVelocity, not the Motor's own.
        Assert.Equal(scene.groundState.jumpTerminalVelocity, scene.player.Motor.VerticalVelocity);
        Play.Frames(80);
        // A jump and its landing show as exactly two state changes.
        Assert.Equal(new[] { "JumpState", "GroundState" }, changes);
        Assert.Equal(1, scene.player.transform.position.y, 3);

        changes.Clear();
        // Backing off the block's edge also goes through JumpState, not the fall state, before
        // landing on the floor at y 0.
        Play.Frames(60, KeyCode.S);
        Assert.Equal(new[] { "JumpState", "GroundState" }, changes);
        Assert.Equal(0, scene.player.transform.position.y, 3);
    }

    [Fact]
    public void FallsInAndHoldingSpaceWhileRisingKeepsTheJumpSpeed()
    {
        DemoScene scene = DemoScene.Build();
        List<string> changes = StateChanges(scene.player);
        // The scene starts in the fall state with the player above the block, and Space held while
        // falling does not jump.
        Play.Frames(5, KeyCode.Space);
        Assert.Same(scene.fallState, scene.player.CurrentState);
        Assert.True(scene.player.transform.position.y < 1.5f);

        // Forcing an upward speed makes the player rise, and with Space held the speed becomes the
        // fall state's jumpSpeed.
        scene.player.Motor.VerticalVelocity = 1;
        Play.Frames(5, KeyCode.Space);
        Assert.Equal(scene.fallState.jumpSpeed, scene.player.Motor.VerticalVelocity);

        Play.Frames(200);
        // Falling in raises only one change, the landing on GroundState.
        Assert.Equal(new[] { "GroundState" }, changes);
        Assert.Equal(1, scene.player.transform.position.y, 3);
    }

    [Fact]
    public void PlayerStateMachineEntersTransitionsAndForwardsInput()
    {
        DemoScene scene = DemoScene.Build();
        // The probe sits beside the fall state on its object and is made the starting state before
        // the first frame.
        ProbeState probe = scene.fallState.gameObject.AddComponent<ProbeState>();
        scene.player.startingState = probe;
        List<string> events = new List<string>();
        probe.Entered += () => events.Add("probe entered");
        probe.Exited += () => events.Add("probe exited");
        scene.groundState.Entered += () => events.Add("ground entered");
        List<string> changes = StateChanges(scene.player);

        Play.Frames(2);
        Assert.Same(scene.player, PlayerActor.Instance);
        Assert.Equal(CursorLockMode.Locked, Cursor.lockState);
        Assert.False(Cursor.visible);
        // Input reaches the current state once per frame while the player has control, and not at
        // all without it.
        Assert.Equal(2, probe.inputs);
        scene.player.CanControl = false;
        Play.Frames(2);
        Assert.Equal(2, probe.inputs);

        scene.player.ProcessAnimationEvent("step");
        Assert.Equal("step", probe.animationEvent);
        Assert.Same(probe, scene.player.FindState<ProbeState>());
        Assert.Same(scene.jumpState, scene.player.FindState<JumpState>());

        scene.player.TransitionToState(scene.groundState);
        // The old state's exit comes before the new state's entry.
        Assert.Equal(new[] { "probe entered", "probe exited", "ground entered" }, events);
        Assert.Same(probe, scene.player.PreviousState);
        // Entering the starting state raised Entered but no StateChanged, so only the transition
        // is recorded.
        Assert.Equal(new[] { "GroundState" }, changes);

        // Spawn moves and turns the player at once, without running a frame.
        scene.player.Spawn(new Vector3(5, 0, 5), Quaternion.Euler(0, 90, 0));
        Assert.Equal(new Vector3(5, 0, 5), scene.player.transform.position);
        Assert.Equal(90, scene.player.transform.eulerAngles.y, 3);
    }

    [Fact]
    public void CameraStateMachineEntersTransitionsAndForwardsInput()
    {
        DemoScene scene = DemoScene.Build();
        ProbeCameraState probe = scene.cameraState.gameObject.AddComponent<ProbeCameraState>();
        scene.playerCamera.startingState = probe;
        List<string> events = new List<string>();
        probe.Entered += () => events.Add("probe entered");
        probe.Exited += () => events.Add("probe exited");
        scene.cameraState.Entered += () => events.Add("look entered");

        Play.Frames(2);
        Assert.Same(scene.playerCamera, PlayerCamera.Instance);
        Assert.Same(scene.playerCamera.camera, scene.playerCamera.Camera);
        Assert.Equal(2, probe.inputs);
        scene.playerCamera.CanControl = false;
        Play.Frames(2);
        Assert.Equal(2, probe.inputs);
        // Updates go on without control: four frames bring four updates, while inputs stay at two.
        Assert.Equal(4, probe.updates);

        Assert.Same(probe, scene.playerCamera.FindState<ProbeCameraState>());
        scene.playerCamera.TransitionToState(scene.cameraState);
        Assert.Equal(new[] { "probe entered", "probe exited", "look entered" }, events);
    }

    [Fact]
    public void WithoutAStartingStateTheFirstChildStateIsTakenAndSaidSo()
    {
        DemoScene scene = DemoScene.Build();
        scene.player.startingState = null;
        scene.playerCamera.startingState = null;
        string log = Play.Logged(() => Play.Frames(1));
        Assert.Contains("No starting PlayerState defined in PlayerController Player!", log);
        Assert.Contains("No starting PlayerCameraState defined in PlayerController Camera!", log);
        // With no starting state, the first child state found is used, here the fall state, and
        // FindState<PlayerState>() returns the same one.
        Assert.Same(scene.fallState, scene.player.CurrentState);
        Assert.Same(scene.fallState, scene.player.FindState<PlayerState>());
        Assert.Same(scene.cameraState, scene.playerCamera.FindState<PlayerCameraState>());
    }

    [Fact]
    public void MissingStatesAreLoggedAsErrors()
    {
        DemoScene scene = DemoScene.Build();
        scene.player.startingState = null;
        foreach (PlayerState state in new PlayerState[] { scene.fallState, scene.groundState, scene.jumpState })
            state.gameObject.SetActive(false);
        // With every state inactive, no starting state is found, and the frame throws after the
        // error is logged. Logged wraps the throw, so the text is still captured.
        string log = Play.Logged(() => Assert.Throws<System.NullReferenceException>(() => Play.Frames(1)));
        Assert.Contains("Error: PlayerController Player cannot function without a starting PlayerState!", log);
        log = Play.Logged(() => scene.player.FindState<ProbeState>());
        // The nested type's name has the runtime's + separator between the outer and the inner
        // class.
        Assert.Contains("Error: An instance of PlayerTests+ProbeState is needed and does not exist as a child of Player!", log);
    }
}
