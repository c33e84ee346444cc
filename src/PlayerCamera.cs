/*
 * Camera-side counterpart of the player's state machine, built from PlayerCameraState components.
 * Awake sets the static instance and picks the starting state, and Start enters it. Update passes
 * input to the current state while CanControl is true, and LateUpdate updates the state after
 * every Update of the frame. Unlike PlayerActor, transitions keep no previous state and raise no
 * event.
 */
using UnityEngine;

public class PlayerCamera : MonoBehaviour {

    static PlayerCamera instance;
    
    // Settings
    public Camera camera;
    public PlayerActor player;
    
    public PlayerCameraState startingState;
    PlayerCameraState currentState;
    
    bool canControl = true;

    // Methods
    public static PlayerCamera Instance
    {
        get { return instance; }
    }

    public Camera Camera
    {
        get { return camera; }
    }

    public bool CanControl
    {
        get { return canControl; }
        set { canControl = value; }
    }

    void Awake()
    {
        instance = this;
        
        if (startingState == null)
        {
            Debug.Log("No starting PlayerCameraState defined in PlayerController " + name + "! Using first PlayerCameraState found in children...");
            // Fallback: the first PlayerCameraState found on this object or its children.
            startingState = GetComponentInChildren<PlayerCameraState>();
        }
        currentState = startingState;
    }

    void Start()
    {
        if (currentState != null)
            currentState.EnterState();
        else
            Debug.LogError("PlayerCamera " + name + " cannot function without a starting PlayerCameraState!");
    }

    void Update()
    {
        if (canControl)
            ProcessInput();
    }
    
    void LateUpdate()
    {
        // Runs regardless of CanControl, so the camera keeps updating while input is disabled.
        currentState.UpdateState();
    }

    void ProcessInput()
    {
        currentState.ProcessInput();
    }

    public void TransitionToState(PlayerCameraState state)
    {
        if (currentState != null)
            currentState.ExitState();

        currentState = state;
        
        currentState.EnterState();
    }
    
    public void ProcessAnimationEvent(string animationEvent)
    {
        currentState.ProcessAnimationEvent(animationEvent);
    }
    
    public T FindState<T>() where T : PlayerCameraState
    {
        T s = transform.GetComponentInChildren<T>();
        if (s == null)
            Debug.LogError("An instance of " + typeof(T) + " is needed and does not exist as a child of " + name + "!");
        return s;
    }
}
