/*
 * Abstract base for player states: it finds the PlayerActor under its root in Awake. Public
 * EnterState, UpdateState, ExitState and ProcessInput wrap protected virtual hooks for subclasses,
 * with Entered and Exited raised after their hooks run.
 */
using System;
using UnityEngine;

public abstract class PlayerState : MonoBehaviour {
    
    protected PlayerActor player;
    
    public event Action Entered;
	public event Action Exited;

    // Methods
    protected virtual void Awake()
    {
        // Searches from the hierarchy root, so states may be children anywhere under the actor's
        // root.
        player = transform.root.GetComponentInChildren<PlayerActor>();
    }

    protected virtual void Start() { }

    public void TransitionOn()
    {
        // Lets a state switch itself on; the actor exits the current state and raises
        // StateChanged.
        player.TransitionToState(this);
    }

    public void EnterState()
    {
        OnEnterState();

        if (Entered != null)
            Entered();
    }

    protected virtual void OnEnterState() { }

    public void UpdateState()
    {
        OnUpdateState();
    }

    protected virtual void OnUpdateState() { }

    public void ExitState()
    {
        OnExitState();

        if (Exited != null)
            Exited();
    }

    protected virtual void OnExitState() { }

    public void ProcessInput()
    {
        OnProcessInput();
    }

    protected virtual void OnProcessInput() { }
    
    public virtual void ProcessAnimationEvent(string animationEvent) { }
}
