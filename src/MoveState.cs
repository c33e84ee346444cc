using UnityEngine;

/// <summary>
/// Base for the player's movement states: the movement axes walk the Motor in the player's facing
/// and the mouse turns the body (x) and tilts the head (y).
/// </summary>
public abstract class MoveState : PlayerState
{
    protected override void OnProcessInput()
    {
        base.OnProcessInput();

        Vector3 direction = player.transform.right * Input.GetAxis("Horizontal") + player.transform.forward * Input.GetAxis("Vertical");
        player.Motor.Move(direction);

        // Moving the mouse up looks up, which is a negative head pitch.
        player.Motor.Rotate(new Vector2(Input.GetAxis("Mouse X"), -Input.GetAxis("Mouse Y")));
    }
}
