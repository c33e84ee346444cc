using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The example's one scene, built in code from the project's components with their fields set
/// before the first frame, as a scene file would hold them.
/// </summary>
public class DemoScene
{
    public PlayerActor player;
    public Transform head;
    public FallState fallState;
    public GroundState groundState;
    public JumpState jumpState;
    public PlayerCamera playerCamera;
    public PlayerCameraState cameraState;
    public TeleportInteraction artifact;
    public QuitInteraction exit;
    public ActivateOnTimer countdown;
    public GameObject bridge, barrier;
    public Actor npc;
    public ActorFollowTrigger npcFollowTrigger;
    public RigidbodyFollowTrigger pulledBody;

    public static DemoScene Build()
    {
        // Every GameObject made below registers itself with Engine when it is created, so the
        // reset comes first.
        Engine.Reset();
        DemoScene scene = new DemoScene();
        // The floor's top is at y 0. The block's top is at y 1 (center 0.5, height 1).
        Box("Floor", new Vector3(0, -0.5f, 0), new Vector3(60, 1, 60));
        Box("Block", new Vector3(0, 0.5f, 0), new Vector3(4, 1, 4));

        // The player starts a little above the block and falls in.
        GameObject player = new GameObject("Player") { tag = "Player" };
        player.transform.position = new Vector3(0, 1.5f, 0);
        scene.player = player.AddComponent<PlayerActor>();
        // With the default capsule height of 2, a center of 1 puts the capsule's bottom at the
        // transform. The feet therefore start 0.5 above the block's top.
        player.GetComponent<CapsuleCollider>().center = new Vector3(0, 1, 0);
        // Eye height is 1.6 above the feet, which is y 2.6 once standing on the block.
        scene.head = Child<Transform>("Head", player.transform, new Vector3(0, 1.6f, 0));
        player.GetComponent<Motor>().head = scene.head;
        Interactor interactor = player.GetComponent<Interactor>();
        interactor.origin = scene.head;
        interactor.promptText = new GameObject("Prompt Text").AddComponent<Text>();

        scene.fallState = Child<FallState>("Fall", player.transform, Vector3.zero);
        scene.groundState = Child<GroundState>("Ground", player.transform, Vector3.zero);
        scene.jumpState = Child<JumpState>("Jump", player.transform, Vector3.zero);
        scene.fallState.groundState = scene.groundState;
        scene.groundState.jumpState = scene.jumpState;
        scene.jumpState.groundState = scene.groundState;
        // The player spawns in the air, so its first state is Fall.
        scene.player.startingState = scene.fallState;

        // As a child of the head, the camera moves and turns with it.
        scene.playerCamera = Child<PlayerCamera>("Camera", scene.head, Vector3.zero);
        scene.playerCamera.camera = scene.playerCamera.gameObject.AddComponent<Camera>();
        scene.playerCamera.player = scene.player;
        scene.cameraState = Child<PlayerCameraState>("Look", scene.playerCamera.transform, Vector3.zero);
        scene.playerCamera.startingState = scene.cameraState;
        scene.player.playerCamera = scene.playerCamera;

        // The artifact floats in front of the player's eyes where it lands on the block.
        scene.artifact = Box("Artifact", new Vector3(0, 2.6f, 1.5f), new Vector3(0.5f, 0.5f, 0.5f)).AddComponent<TeleportInteraction>();
        scene.artifact.destination = new GameObject("Artifact Destination").transform;
        // The destination is on the floor. The player's capsule center there, (10, 1, 0), is about
        // 5.7 from the NPC at (14, 0, 4), inside its follow trigger's radius of 8.
        scene.artifact.destination.position = new Vector3(10, 0, 0);
        // The exit stands to the left of the destination.
        scene.exit = Box("Exit", new Vector3(8.5f, 1.6f, 0), new Vector3(0.5f, 1, 2)).AddComponent<QuitInteraction>();

        scene.bridge = new GameObject("Bridge");
        // It starts inactive so the status line shows when the countdown activates it.
        scene.bridge.SetActive(false);
        scene.barrier = new GameObject("Barrier");
        scene.countdown = new GameObject("Countdown").AddComponent<ActivateOnTimer>();
        scene.countdown.time = 3;
        scene.countdown.isCountdown = true;
        scene.countdown.timerText = new GameObject("Timer Text").AddComponent<Text>();
        scene.countdown.activateGameObjects = new[] { scene.bridge };
        scene.countdown.deactivateGameObjects = new[] { scene.barrier };

        GameObject npc = new GameObject("NPC");
        npc.transform.position = new Vector3(14, 0, 4);
        scene.npc = npc.AddComponent<Actor>();
        npc.GetComponent<CapsuleCollider>().center = new Vector3(0, 1, 0);
        scene.npcFollowTrigger = Child<ActorFollowTrigger>("NPC Follow Trigger", npc.transform, Vector3.zero);
        scene.npcFollowTrigger.follower = scene.npc;
        scene.npcFollowTrigger.stopDistance = 2;
        scene.npcFollowTrigger.GetComponent<SphereCollider>().radius = 8;
        // UpdateTriggers only reports to spheres marked as triggers.
        scene.npcFollowTrigger.GetComponent<SphereCollider>().isTrigger = true;
        scene.npcFollowTrigger.GetComponent<Rigidbody>().isKinematic = true;

        // Its collider and Rigidbody are left as added, so Start sets them right and says so.
        GameObject body = new GameObject("Pulled Body");
        body.transform.position = new Vector3(-4, 1, 6);
        scene.pulledBody = body.AddComponent<RigidbodyFollowTrigger>();
        scene.pulledBody.follower = body.GetComponent<Rigidbody>();
        // The player's starting capsule center, (0, 2.5, 0), is about 7.4 from the body at (-4, 1,
        // 6), inside this radius.
        scene.pulledBody.GetComponent<SphereCollider>().radius = 15;
        scene.pulledBody.moveSpeed = 2;
        scene.pulledBody.rotateSpeed = 90;
        return scene;
    }

    /// <summary>
    /// Every box is a solid collider on layer 0, so it is hit by raycasts whose mask includes bit
    /// 0.
    /// </summary>
    public static GameObject Box(string name, Vector3 position, Vector3 size)
    {
        GameObject box = new GameObject(name);
        box.transform.position = position;
        box.AddComponent<BoxCollider>().size = size;
        return box;
    }

    static T Child<T>(string name, Transform parent, Vector3 localPosition) where T : Component
    {
        GameObject child = new GameObject(name);
        // SetParent keeps the world position, so the local offset has to be set after it.
        child.transform.SetParent(parent);
        child.transform.localPosition = localPosition;
        // GetComponent is tried first because every GameObject already has a Transform, so
        // Child<Transform> returns that one instead of adding another.
        return child.GetComponent<T>() ?? child.AddComponent<T>();
    }
}
