/*
 * Interaction that moves and turns the interacting object to match destination's position and
 * rotation, showing teleportPrompt as its prompt.
 */
using UnityEngine;

public class TeleportInteraction : Interaction {
    
    public Transform destination;
    public string teleportPrompt = "Use Artifact";
    
    // Methods
    public override string Prompt {
        get { return teleportPrompt; }
    }
    
    protected override void OnInteract(Interactor interactor)
    {
        interactor.transform.position = destination.position;
        interactor.transform.rotation = destination.rotation;
    }
}
