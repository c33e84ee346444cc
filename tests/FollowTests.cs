/*
 * Checks following: an NPC walks to the nearest object tagged "Player" inside its trigger sphere
 * and stops near it, and a pulled body is drawn toward the player at a set speed and turn rate.
 * Each test builds a fresh DemoScene, changes objects or settings, advances the engine with
 * Play.Frames and asserts on positions, rotations, motor state or logged text. Play.cs turns off
 * test parallelization, so these tests run one at a time on the shared engine.
 */
using UnityEngine;
using Xunit;

public class FollowTests
{
    // The player, landed on the block, is put at (10, 0, 0), inside the NPC's trigger sphere.
    static DemoScene PlayerNearTheNpc()
    {
        DemoScene scene = DemoScene.Build();
        // Forty frames give the player time to fall onto the block before Spawn moves it.
        Play.Frames(40);
        scene.player.Spawn(new Vector3(10, 0, 0), Quaternion.identity);
        return scene;
    }

    static float NpcDistanceTo(DemoScene scene, Vector3 target)
    {
        return Vector3.Distance(scene.npc.transform.position, target);
    }

    [Fact]
    public void NpcWalksToThePlayerAndStopsNearIt()
    {
        DemoScene scene = PlayerNearTheNpc();
        Play.Frames(150);
        // Arrival means standing between 0.5 and the trigger's stopDistance from the player, with
        // the motor no longer moving.
        Assert.InRange(NpcDistanceTo(scene, scene.player.transform.position), 0.5f, scene.npcFollowTrigger.stopDistance);
        Assert.False(scene.npc.Motor.IsMoving);

        // With its target gone from the sphere, the NPC is stopped where it is.
        scene.player.Spawn(new Vector3(-10, 0, 0), Quaternion.identity);
        // An explicit waypoint order comes after the target has left, yet 50 frames later the
        // motor is still expected to be idle.
        scene.npc.Motor.MoveToWaypoint(new Vector3(20, 0, 10));
        Play.Frames(50);
        Assert.False(scene.npc.Motor.IsMoving);
    }

    [Fact]
    public void NearestTargetWinsAndDestroyedTargetsAreDropped()
    {
        DemoScene scene = PlayerNearTheNpc();
        GameObject decoy = DemoScene.Box("Decoy", new Vector3(14, 0.5f, 1), new Vector3(1, 1, 1));
        // With this tag the decoy becomes a second target, and the test expects it, as the nearer
        // one, to draw the NPC to within 2 of the ground point under it.
        decoy.tag = "Player";
        Play.Frames(60);
        Assert.True(NpcDistanceTo(scene, new Vector3(14, 0, 1)) < 2);

        Object.Destroy(decoy);
        Play.Frames(150);
        Assert.True(NpcDistanceTo(scene, scene.player.transform.position) < 2);
    }

    [Fact]
    public void FollowerIsNotItsOwnTarget()
    {
        DemoScene scene = DemoScene.Build();
        // With the NPC itself tagged "Player", the test expects it to pass over itself and still
        // walk to the player.
        scene.npc.tag = "Player";
        Play.Frames(1);
        scene.player.Spawn(new Vector3(10, 0, 0), Quaternion.identity);
        Play.Frames(150);
        Assert.True(NpcDistanceTo(scene, scene.player.transform.position) < 2);
    }

    [Fact]
    public void BodyIsPulledAtMostMoveSpeedAndTurnedAtRotateSpeed()
    {
        DemoScene scene = DemoScene.Build();
        Transform body = scene.pulledBody.transform;
        Play.Frames(1);
        Vector3 start = body.position;
        Vector3 toPlayer = scene.player.transform.position - start;
        Play.Frames(1);
        Vector3 step = body.position - start;
        // Precision 4 means four decimal places, so the step must be exactly moveSpeed times one
        // frame's deltaTime.
        Assert.Equal(scene.pulledBody.moveSpeed * Time.deltaTime, step.magnitude, 4);
        Assert.True(Vector3.Angle(step, toPlayer) < 1);
        // The angle is doubled because it is measured from identity across both frames, each
        // turning by rotateSpeed.
        Assert.Equal(2 * scene.pulledBody.rotateSpeed * Time.deltaTime, Quaternion.Angle(Quaternion.identity, body.rotation), 2);
    }

    [Fact]
    public void PullScalesDownWithDistance()
    {
        DemoScene scene = DemoScene.Build();
        scene.pulledBody.scaleSpeedWithDistance = true;
        Transform body = scene.pulledBody.transform;
        body.position = new Vector3(0, 1, 0.5f);
        scene.player.transform.position = new Vector3(0, 1, 0);
        Play.Frames(1);
        // 0.5 away in a sphere of radius 15: the pull is 0.5 x moveSpeed x (1 - 0.5 / 15).
        float speed = 0.5f * scene.pulledBody.moveSpeed * (1 - 0.5f / 15);
        Assert.Equal(0.5f - speed * Time.deltaTime, body.position.z, 4);

        // At the sphere's edge, with the player's feet just beyond the radius, nothing pushes it away.
        body.position = scene.player.transform.position + new Vector3(0, 1, 14.99f);
        Vector3 edge = body.position;
        Play.Frames(1);
        Assert.Equal(edge, body.position);
    }

    [Fact]
    public void FollowTriggerIsSetRightOnStartAndSaysSo()
    {
        DemoScene scene = DemoScene.Build();
        string log = Play.Logged(() => Play.Frames(1));
        Assert.Contains("Pulled Body needs to have its collider set as a trigger for Follow to work!", log);
        Assert.Contains("Pulled Body needs to have its Rigidbody set as kinematic for Follow to work!", log);
        Assert.DoesNotContain("NPC Follow Trigger needs", log);
        Assert.True(scene.pulledBody.GetComponent<SphereCollider>().isTrigger);
        Assert.True(scene.pulledBody.GetComponent<Rigidbody>().isKinematic);

        // The sphere is found among the object's other colliders.
        GameObject crate = DemoScene.Box("Crate", new Vector3(-10, 0.5f, -10), new Vector3(1, 1, 1));
        crate.AddComponent<RigidbodyFollowTrigger>().follower = crate.GetComponent<Rigidbody>();
        Play.Frames(1);
        Assert.True(crate.GetComponent<SphereCollider>().isTrigger);
    }
}
