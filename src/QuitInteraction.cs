/*
 * Interaction whose prompt is quitPrompt and which quits the application when used.
 */
using UnityEngine;

public class QuitInteraction : Interaction {
    
    public string quitPrompt = "Escape";
    
    // Methods
    public override string Prompt {
        get { return quitPrompt; }
    }
    
    protected override void OnInteract(Interactor interactor)
    {
        Application.Quit();
    }
}
