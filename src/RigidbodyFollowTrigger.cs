using UnityEngine;

/// <summary>
/// Pulls the kinematic follower toward every tagged target inside the trigger, adding one pull per
/// target.
/// </summary>
[RequireComponent(typeof(SphereCollider))]
[RequireComponent(typeof(Rigidbody))]
public class RigidbodyFollowTrigger : FollowTrigger<Rigidbody> {

    public float moveSpeed;
    public float rotateSpeed;
    public bool scaleSpeedWithDistance;

    // Methods
    protected override void UpdateFollow()
    {
        Vector3 direction = Vector3.zero;
        
        for (int i = followTargets.Count-1; i >= 0; i--)  // Reverse for in case removing from list
        {
            if (followTargets[i] == null)  // Was this target destroyed?
            {
                followTargets.RemoveAt(i);
                continue;
            }
            
            float adjMoveSpeed = moveSpeed;
            float adjRotateSpeed = rotateSpeed;
            
            Vector3 r = followTargets[i].position - transform.position;
            
            if (scaleSpeedWithDistance)
            {
                float distance = r.magnitude;
                // Distance 0 gives a multiplier of 1 and the radius or beyond gives 0; radius 10 at
                // distance 4 gives 0.6. The radius is the collider's local value.
                float spdMult = Mathf.Max(0, 1 - distance / sphereCollider.radius);  // Scale linearly from 0 to 1
                adjMoveSpeed *= spdMult;
                adjRotateSpeed *= spdMult;
            }

            // r is not normalized, so the pull grows with distance: 4 units away with moveSpeed 2
            // gives 8, before the clamp below.
            direction += r * adjMoveSpeed;
            
            Quaternion rotation = Quaternion.LookRotation(r);
            // Each target overwrites the rotation, so with several targets only the last one
            // processed, index 0, takes effect.
            follower.transform.rotation = 
                Quaternion.RotateTowards(transform.rotation, rotation, adjRotateSpeed * Time.deltaTime);
        }
        
        if (direction != Vector3.zero)
        {
            // The total speed never exceeds moveSpeed units per second, however many targets pull.
            direction = Vector3.ClampMagnitude(direction, moveSpeed);
            follower.MovePosition(transform.position + (direction * Time.deltaTime));
        }
        
        follower.velocity = Vector3.zero;  // Don't let anybody move our kinematic rigidbody!
    }
}
