using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(Rigidbody))]  // This will work best with a kinematic Rigidbody working as an NPC's controller
[RequireComponent(typeof(SphereCollider))]  // This functions as a basic "pull" field: that is, whatever enters the radius of the collider will move towards it
public abstract class FollowTrigger<T> : MonoBehaviour {
    
    // Settings
    public T follower;
    
    public string followTargetTag = "Player";
    /// <summary>
    /// Filled and emptied by trigger events. A destroyed target's entry compares equal to null, so
    /// subclasses remove such entries while iterating.
    /// </summary>
    protected List<Transform> followTargets = new List<Transform>();
    
    // Components
    protected SphereCollider sphereCollider;

    // Methods
    void Start()
    {
        sphereCollider = GetComponent<SphereCollider>();
        // Wrong settings are corrected at runtime and logged instead of stopping the component.
        if (!sphereCollider.isTrigger)
        {
            Debug.Log(name + " needs to have its collider set as a trigger for Follow to work!");
            sphereCollider.isTrigger = true;
        }
        
        if (!GetComponent<Rigidbody>().isKinematic)
        {
            Debug.Log(name + " needs to have its Rigidbody set as kinematic for Follow to work!");
            GetComponent<Rigidbody>().isKinematic = true;
        }
    }
    
    void Update()
    {
        UpdateFollow();
    }
    
    protected abstract void UpdateFollow();

    /// <summary>
    /// Only colliders whose tag exactly matches followTargetTag are tracked.
    /// </summary>
    void OnTriggerEnter(Collider collider)
    {
        if (collider.tag == followTargetTag)
            followTargets.Add(collider.transform);
    }

    void OnTriggerExit(Collider collider)
    {
        if (collider.tag == followTargetTag)
            followTargets.Remove(collider.transform);
    }
}
