/*
 * Player movement state for falling: while active it listens to the motor's Grounded event and
 * switches to groundState on landing. Holding Space while still moving upward resets vertical
 * speed to jumpSpeed.
 */
using UnityEngine;

public class FallState : MoveState
{
    // Settings
    public GroundState groundState;
    
    public float jumpSpeed = 30;

    // Methods
    protected override void OnEnterState()
    {
        base.OnEnterState();

        // Removed again in OnExitState, so only the active state reacts to landing.
        player.Motor.Grounded += OnGrounded;
    }

    protected override void OnExitState()
    {
        base.OnExitState();

        player.Motor.Grounded -= OnGrounded;
    }

    protected override void OnProcessInput()
    {
        base.OnProcessInput();

        // If we have a coyote jump
        if (Input.GetKey(KeyCode.Space) && player.Motor.VerticalVelocity > 0)
        {
            player.Motor.VerticalVelocity = jumpSpeed;
        }
    }

    void OnGrounded(bool isGrounded)
    {
        if (isGrounded)
            player.TransitionToState(groundState);
    }
}
