/*
 * Player movement state while airborne after a jump: it waits for the motor's Grounded event to
 * report landing and then switches to groundState.
 */
using UnityEngine;

public class JumpState : MoveState
{

    // Settings
    public GroundState groundState;
    
    public float jumpSpeed = 30;
    
    // Methods
    protected override void OnEnterState()
    {
        base.OnEnterState();

        player.Motor.Grounded += OnGrounded;
    }

    protected override void OnExitState()
    {
        base.OnExitState();

        player.Motor.Grounded -= OnGrounded;
    }

    protected override void OnProcessInput()
    {
        // Keeps the base input handling and adds none of its own.
        base.OnProcessInput();

    }

    void OnGrounded(bool isGrounded)
    {
        if (isGrounded)
            player.TransitionToState(groundState);
    }
}
