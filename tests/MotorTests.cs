/*
 * Checks the Motor: grounded waypoints and paths through a NavMeshAgent, turning body and head
 * toward points, rotations and tracked targets, orienting to velocity, turning by hand with
 * clamping, eased and instant stops, gravity and landing, and slopes. Most tests use the NPC's
 * motor with its follow trigger off; the rotation tests use the player with control off, after 40
 * frames to land.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class MotorTests
{
    // The NPC stands on the floor at (14, 0, 4), its follow trigger off so that only the test drives it.
    static Motor NpcMotor(out DemoScene scene, bool withNavMeshAgent = false)
    {
        scene = DemoScene.Build();
        if (withNavMeshAgent)
            scene.npc.gameObject.AddComponent<NavMeshAgent>();
        scene.npcFollowTrigger.enabled = false;
        Play.Frames(1);
        return scene.npc.Motor;
    }

    static float Planar(Vector3 a, Vector3 b)
    {
        return new Vector2(a.x - b.x, a.z - b.z).magnitude;
    }

    [Fact]
    public void WalksGroundedWaypointsInOrderAndStopsOnTheLast()
    {
        Motor motor = NpcMotor(out DemoScene scene);
        Transform first = new GameObject("First").transform, last = new GameObject("Last").transform;
        first.position = new Vector3(14, 3, 8);
        last.position = new Vector3(10, 3, 8);
        int arrivals = 0;
        motor.ArrivedAtWaypoint += () => arrivals++;
        // The waypoints are given at y 3 and are expected back at y 0, on the floor beneath them.
        motor.MoveToWaypoint(new[] { first, last }, 4, 10, true);
        Assert.Equal(new[] { new Vector3(14, 0, 8), new Vector3(10, 0, 8) }, motor.Waypoints);

        float closestToFirst = float.MaxValue, speedNearLast = 0;
        for (int i = 0; i < 200; i++)
        {
            Play.Frames(1);
            Vector3 at = scene.npc.transform.position;
            closestToFirst = Mathf.Min(closestToFirst, Planar(at, first.position));
            if (Planar(at, last.position) < 0.5f)
                speedNearLast = Mathf.Max(speedNearLast, motor.PlanarVelocity.magnitude);
        }
        Assert.True(closestToFirst <= 0.2f);
        Assert.InRange(speedNearLast, 0.1f, 1.1f);
        // The last waypoint is reached within its precise buffer, not the 0.2 of the others.
        Assert.True(Planar(scene.npc.transform.position, last.position) <= 0.075f);
        // Two waypoints, but only a single ArrivedAtWaypoint raise is expected, and afterwards the
        // motor holds no path.
        Assert.Equal(1, arrivals);
        Assert.False(motor.IsMoving);
        Assert.Null(motor.Waypoints);
    }

    [Fact]
    public void PathGoesThroughTheNavMeshAgentWhenThereIsOne()
    {
        Motor withAgent = NpcMotor(out DemoScene scene, true);
        // With the agent, the path starts at the NPC's position and ends on the ground point under
        // (10, 2, 8). NavMesh.CalculatePath returns its source and target as the two corners.
        Assert.Equal(new[] { scene.npc.transform.position, new Vector3(10, 0, 8) }, withAgent.GetPathToWaypoint(new Vector3(10, 2, 8)));
        Assert.Equal(new[] { new Vector3(10, 0, 8) }, NpcMotor(out scene).GetPathToWaypoint(new Vector3(10, 2, 8)));
    }

    [Fact]
    public void WaypointWithNoGroundIsLoggedAndKept()
    {
        Motor motor = NpcMotor(out DemoScene scene);
        Vector3[] waypoints = { new Vector3(100, 5, 100) };
        // Off the navigation mesh there is no path to it, and the Motor is left as it was.
        Play.Logged(() => motor.MoveToWaypoint(waypoints, 4, 10, true));
        Assert.Null(motor.Waypoints);
        string log = Play.Logged(() => motor.MoveToWaypoint(waypoints));
        // Nothing lies under (100, 5, 100), so no path is found, and the overload with default
        // arguments logs the failure.
        Assert.Contains("Error: Actor NPC cannot find a suitable position for waypoint originally at position (100.00, 5.00, 100.00)!", log);
        Assert.Equal(new Vector3(100, 5, 100), waypoints[0]);
    }

    [Fact]
    public void RotatesBodyAndHeadToATargetPointOrRotation()
    {
        DemoScene scene = DemoScene.Build();
        scene.player.CanControl = false;
        Play.Frames(40);
        Motor motor = scene.player.Motor;
        int rotated = 0;
        motor.RotatedToTarget += () => rotated++;
        // The point is 1 to the right of the head and 1 above it. That gives a yaw of 90 degrees
        // and a pitch of 45 degrees up, which Unity writes as -45.
        motor.RotateToTarget(scene.head.position + new Vector3(1, 1, 0));
        Play.Frames(250);
        Assert.Equal(90, scene.player.transform.eulerAngles.y, 3);
        Assert.Equal(-45, Play.Pitch(scene.head), 3);
        motor.RotateToTarget(Quaternion.Euler(10, 200, 0));
        Play.Frames(250);
        Assert.Equal(200, scene.player.transform.eulerAngles.y, 3);
        Assert.Equal(10, Play.Pitch(scene.head), 3);
        Assert.Equal(2, rotated);

        // Tracking with stopTrackingTargetOnSight stops once body and head face the target.
        Transform target = new GameObject("Target").transform;
        target.position = scene.head.position + new Vector3(0, 0, -5);
        motor.TrackTarget(target, true);
        Play.Frames(250);
        target.position = scene.head.position + new Vector3(5, 0, 0);
        Play.Frames(50);
        // The yaw stays at 180, facing -z where the target first was, so the target's later move
        // to +x is ignored.
        Assert.Equal(180, scene.player.transform.eulerAngles.y, 0.2f);
    }

    [Fact]
    public void TracksATargetAndStopsOnSightWhenAsked()
    {
        Motor motor = NpcMotor(out DemoScene scene);
        Transform npc = scene.npc.transform;
        Transform target = new GameObject("Target").transform;
        target.position = new Vector3(14, 0, 10);
        List<Transform> tracked = new List<Transform>();
        motor.Tracking += tracked.Add;
        motor.TrackTarget(target);
        Play.Frames(250);
        // The target is 6 north of the NPC at (14, 0, 4), so the yaw settles at 0; DeltaAngle
        // folds 360 onto 0.
        Assert.Equal(0, Mathf.DeltaAngle(0, npc.eulerAngles.y), 0.2f);
        target.position = new Vector3(8, 0, 4);
        Play.Frames(250);
        Assert.Equal(270, npc.eulerAngles.y, 0.2f);
        Assert.Equal(new[] { target }, tracked);

        motor.TrackTarget(target, true);
        Play.Frames(10);
        target.position = new Vector3(20, 0, 4);
        // Ten frames are enough because the NPC already faces west. Tracking then ends on sight,
        // and the target's jump to the east no longer turns it.
        Play.Frames(250);
        Assert.Equal(270, npc.eulerAngles.y, 0.2f);
    }

    [Fact]
    public void OrientsToVelocityTurnedByAnAngleDirectionOrRotation()
    {
        Motor motor = NpcMotor(out DemoScene scene);
        motor.Move(Vector3.right);
        Play.Frames(250);
        Assert.Equal(90, scene.npc.transform.eulerAngles.y, 0.05f);
        // The angle is added to the velocity's heading: 90 + 90 = 180.
        motor.OrientToVelocity(90);
        Play.Frames(250);
        Assert.Equal(180, scene.npc.transform.eulerAngles.y, 0.05f);
        // A direction works the same way: -x lies 90 degrees left of forward, so 90 - 90 = 0.
        motor.OrientToVelocity(-Vector3.right);
        Play.Frames(250);
        Assert.Equal(0, Mathf.DeltaAngle(0, scene.npc.transform.eulerAngles.y), 0.05f);
        motor.OrientToVelocity(Quaternion.Euler(0, 45, 0));
        Play.Frames(250);
        Assert.Equal(135, scene.npc.transform.eulerAngles.y, 0.05f);
    }

    [Fact]
    public void RotateTurnsByHandAndClampRotationPushesBack()
    {
        DemoScene scene = DemoScene.Build();
        scene.player.CanControl = false;
        Play.Frames(40);
        Motor motor = scene.player.Motor;
        // Positive x turns right, and negative y pitches the head up, which shows as a negative
        // pitch.
        motor.Rotate(new Vector2(1, -1));
        Play.Frames(10);
        Assert.True(scene.player.transform.eulerAngles.y > 5);
        Assert.True(Play.Pitch(scene.head) < -5);

        motor.StopRotating(true);
        Play.Frames(1);
        float yaw = scene.player.transform.eulerAngles.y;
        motor.ClampRotation(20);
        motor.Rotate(new Vector2(1, 0));
        Play.Frames(50);
        // While turning, the yaw may pass the 20-degree clamp; it is over 30 after 50 frames.
        Assert.True(Mathf.DeltaAngle(yaw, scene.player.transform.eulerAngles.y) > 30);
        motor.StopRotating(true);
        Play.Frames(100);
        // Once stopped, the clamp pulls the body back to exactly 20 degrees from the recorded yaw.
        Assert.Equal(20, Mathf.DeltaAngle(yaw, scene.player.transform.eulerAngles.y), 0);

        motor.UnclampRotation();
        motor.Rotate(new Vector2(1, 0));
        Play.Frames(20);
        motor.StopRotating(true);
        Play.Frames(100);
        Assert.True(Mathf.DeltaAngle(yaw, scene.player.transform.eulerAngles.y) > 60);
    }

    [Fact]
    public void StopsEasedOrAtOnce()
    {
        Motor motor = NpcMotor(out DemoScene scene);
        motor.Move(Vector3.forward);
        motor.Rotate(new Vector2(1, 0));
        Play.Frames(50);
        Assert.Equal(motor.moveSpeed, motor.PlanarVelocity.magnitude, 3);
        motor.Stop();
        Play.Frames(1);
        // Stop eases: after one frame the speed has dropped by exactly moveAcceleration times
        // deltaTime, and the turn by rotateAcceleration times deltaTime.
        Assert.Equal(motor.moveSpeed - motor.moveAcceleration * Time.deltaTime, motor.PlanarVelocity.magnitude, 3);
        Assert.Equal(motor.rotateSpeed - motor.rotateAcceleration * Time.deltaTime, motor.RotateVelocity.x, 3);

        motor.StopMoving(true);
        motor.StopRotating(true);
        Play.Frames(1);
        Assert.Equal(Vector2.zero, motor.PlanarVelocity);
        Assert.Equal(Vector2.zero, motor.RotateVelocity);
        Assert.False(motor.IsMoving);
    }

    [Fact]
    public void FallsUnderGravityToTerminalVelocityAndSnapsOntoTheGround()
    {
        Motor motor = NpcMotor(out DemoScene scene);
        List<bool> grounded = new List<bool>();
        motor.Grounded += grounded.Add;
        motor.GravityModifier = 2;
        scene.npc.transform.position = new Vector3(14, 8, 4);
        Play.Frames(20);
        // Each frame adds gravity × GravityModifier × deltaTime of downward speed. After 20 frames
        // that is 20 steps, and the previous frame held 19.
        float fallSpeed = motor.gravity * 2 * Time.deltaTime;
        Assert.Equal(-20 * fallSpeed, motor.CurrentVelocity.y, 3);
        Assert.Equal(-19 * fallSpeed, motor.LastVelocity.y, 3);
        // 19 × 20 / 2 = 190 is the sum 1 + 2 + … + 19 of the earlier frames' steps, spread over
        // 30.
        Assert.Equal(-fallSpeed * (19 * 20 / 2) / 30, motor.AverageVelocity.y, 3);
        Assert.True(motor.IsMoving);
        Assert.False(motor.IsGrounded);
        Play.Frames(20);
        Assert.Equal(-motor.terminalVelocity, motor.CurrentVelocity.y, 3);

        Play.Frames(50);
        Assert.Equal(new[] { false, true }, grounded);
        Assert.Equal(0, scene.npc.transform.position.y, 4);
        Assert.True(motor.IsGrounded);
    }

    [Fact]
    public void RisingRaisesNoGroundedEventUntilTheLanding()
    {
        Motor motor = NpcMotor(out DemoScene scene);
        List<bool> grounded = new List<bool>();
        motor.Grounded += grounded.Add;
        motor.Jump(5);
        Play.Frames(5);
        Assert.False(motor.IsGrounded);
        // A jump raises no Grounded(false), unlike the fall above; the only raise comes at the
        // landing.
        Assert.Empty(grounded);
        Play.Frames(100);
        Assert.Equal(new[] { true }, grounded);
    }

    [Fact]
    public void WalksAlongASlopeButSteepGroundIsNoGround()
    {
        Motor motor = NpcMotor(out DemoScene scene);
        GameObject ramp = DemoScene.Box("Ramp", new Vector3(14, 0, 4), new Vector3(6, 1, 6));
        ramp.transform.rotation = Quaternion.Euler(-30, 0, 0);
        // The ramp is pitched back 30 degrees about x, so walking forward (+z) climbs it; normal
        // is its tilted up direction.
        Vector3 normal = ramp.transform.rotation * Vector3.up;
        scene.npc.transform.position = new Vector3(14, 2, 4);
        Play.Frames(50);
        // The NPC rests on the top face above the box center: 0.5, half the box's height, along a
        // normal tilted 30 degrees lies 0.5 / cos 30 ≈ 0.577 high.
        Assert.Equal(0.5f / System.MathF.Cos(30 * Mathf.Deg2Rad), scene.npc.transform.position.y, 3);
        Assert.Equal(0, Vector3.Dot(motor.TransformToGroundVector(Vector3.forward), normal), 4);

        motor.Move(Vector3.forward);
        Play.Frames(30);
        Assert.True(motor.CurrentVelocity.y > 1);
        Assert.Equal(0, Vector3.Dot(motor.CurrentVelocity, normal), 3);
        Assert.Equal(motor.CurrentVelocity.magnitude, motor.PlanarVelocity.magnitude, 3);

        // At 60 degrees the ramp is too steep to count as ground. Instead of resting 0.5 / cos 60
        // = 1 above the center, the NPC is expected on the floor at y 0.
        ramp.transform.rotation = Quaternion.Euler(-60, 0, 0);
        scene.npc.transform.position = new Vector3(14, 4, 4);
        motor.Stop(true);
        Play.Frames(100);
        Assert.Equal(0, scene.npc.transform.position.y, 4);
    }
}
