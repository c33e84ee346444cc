/*
 * Player-controlled actor that runs a state machine of PlayerState components. Awake stores a
 * static instance, locks and hides the cursor, and picks the starting state, falling back to the
 * first one found in its children; Start then enters it. Each Update feeds input to the current
 * state only while CanControl is true, but always updates it. TransitionToState exits the old
 * state, remembers it as previous, enters the new one and raises StateChanged. The actor also
 * forwards animation events to the current state and can place itself at a spawn point.
 */
using System;
using UnityEngine;

[RequireComponent(typeof(Interactor))]
[RequireComponent(typeof(Motor))]
public class PlayerActor : Actor {
    
    static PlayerActor instance;
    
    public PlayerState startingState;
    PlayerState previousState;
    PlayerState currentState;
    
    public PlayerCamera playerCamera;
	
	Interactor interactor;

	bool canControl = true;

	public event Action<PlayerState> StateChanged;

    // Methods
	public static PlayerActor Instance
	{
		get { return instance; }
	}

    public bool CanControl
    {
		get { return canControl; }
		set { canControl = value; }
	}
    
    public PlayerState PreviousState
    {
        get { return previousState; }
    }
    
    public PlayerState CurrentState
	{
		get { return currentState; }
	}

	public Interactor Interactor
    {
	    get { return interactor; }
    }
	
    protected override void Awake()
    {
        base.Awake();
        
        // Whichever PlayerActor wakes last becomes the static Instance.
        instance = this; 
        
        interactor = GetComponent<Interactor>();
        
        Cursor.lockState = CursorLockMode.Locked;
        Cursor.visible = false;

        if (startingState == null)
        {
            Debug.Log("No starting PlayerState defined in PlayerController " + name + "! Using first PlayerState found in children...");
            startingState = GetComponentInChildren<PlayerState>();
        }
        currentState = startingState;
    }

    void Start()
    {
        if (currentState != null)
            currentState.EnterState();
        else
            Debug.LogError("PlayerController " + name + " cannot function without a starting PlayerState!");
    }

    void Update() 
    {
        if (canControl)
            ProcessInput();

        // Runs even while control is disabled, so states keep updating without input.
        currentState.UpdateState();
    }

    void ProcessInput() 
    {
        currentState.ProcessInput();
    }

    public void TransitionToState(PlayerState state)
    {
        if (currentState != null)
            currentState.ExitState();
        
        // The outgoing state is recorded before it is replaced, so PreviousState is null after the
        // first transition from no state.
        previousState = currentState;
        
        currentState = state;
        // The new state is entered before StateChanged fires, so listeners see it already active.
        currentState.EnterState();

        if (StateChanged != null)
            StateChanged(currentState);
    }
    
    public void ProcessAnimationEvent(string animationEvent)
    {
        currentState.ProcessAnimationEvent(animationEvent);
    }
    
    public T FindState<T>() where T : PlayerState
    {
        // Returns the first match on this object or its children, or null with an error logged
        // when there is none.
        T s = transform.GetComponentInChildren<T>();
        if (s == null)
            Debug.LogError("An instance of " + typeof(T) + " is needed and does not exist as a child of " + name + "!");
        return s;
    }

    public void Spawn(Transform spawnPoint)
    {
        Spawn(spawnPoint.position, spawnPoint.rotation);
    }
    
    public void Spawn(Vector3 position, Quaternion rotation)
    {
        transform.position = position;
        transform.rotation = rotation;
    }
}
