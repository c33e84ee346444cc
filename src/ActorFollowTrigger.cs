using UnityEngine;

/// <summary>
/// Makes the follower's Motor walk to the nearest tagged target inside the trigger. It stops once
/// the target is within stopDistance.
/// </summary>
[RequireComponent(typeof(SphereCollider))]
public class ActorFollowTrigger : FollowTrigger<Actor> {
    
    public float stopDistance;  // How close does the actor need to get?
    
    // Methods
    protected override void UpdateFollow()
    {
        Transform closestTarget = null;
        float closestDistance = 0;
        
        for (int i = followTargets.Count-1; i >= 0; i--)  // Reverse for in case removing from list
        {
            if (followTargets[i] == null)  // Was this target destroyed?
            {
                followTargets.RemoveAt(i);
                continue;
            }
            
            // Distance is measured from this trigger's position, not from the follower's.
            if (followTargets[i] == follower.transform)  // Ignore target if follower is also a target
                continue;

            // Find closest target
            float dist = (followTargets[i].position - transform.position).sqrMagnitude;
            // Squared distances are compared, which avoids a square root.
            if (closestTarget == null || dist < closestDistance)
            {
                closestTarget = followTargets[i];
                closestDistance = dist;
            }
        }

        // Hence stopDistance is squared: a stopDistance of 3 compares against 9. An empty list
        // also stops the motor.
        if (closestTarget != null && closestDistance > stopDistance * stopDistance)
            follower.Motor.MoveToWaypoint(closestTarget);
        else
            follower.Motor.Stop();
    }
}
