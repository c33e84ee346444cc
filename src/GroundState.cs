/*
 * Player movement state for standing on ground. Pressing Space starts a jump through the motor
 * using this state's speed, gravity and terminal velocity, then switches to jumpState; losing
 * ground also switches to jumpState.
 */
using UnityEngine;

public class GroundState : MoveState
{

    // Settings
    public JumpState jumpState;

    public float jumpSpeed = 30;
    public float jumpGravity = 40;
    public float jumpTerminalVelocity = 20;
    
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
        base.OnProcessInput();

        if (Input.GetKeyDown(KeyCode.Space) && jumpState != null)
        {
            // The motor jump starts before the transition, so jumpState is entered while already
            // moving upward.
            player.Motor.Jump(jumpSpeed, jumpGravity, jumpTerminalVelocity);
            player.TransitionToState(jumpState);
            return;
        }
    }

    void OnGrounded(bool isGrounded)
    {
        if (!isGrounded)
            player.TransitionToState(jumpState);
    }
}
