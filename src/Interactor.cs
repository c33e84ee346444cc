/*
 * Each frame casts a ray from origin along its forward axis, looking for an Interaction within
 * interactDistance on interactLayers. The prompt Text fades toward visible while one is targeted
 * and toward hidden otherwise. Pressing interactKey calls Interact on the target, and the
 * following frame returns early with no target.
 */
using UnityEngine;
using UnityEngine.UI;

public class Interactor : MonoBehaviour
{
    public Transform origin;
    Interaction currentInteraction;
    
    public Text promptText;
    /// <summary>
    /// Set after an interaction so that the next frame skips targeting, fading and input.
    /// </summary>
    bool wait;
    
    // Settings
    public bool canInteract = true;
    public KeyCode interactKey = KeyCode.Mouse1;
    public float interactDistance = 2;
    /// <summary>
    /// ~0 sets every bit, so by default every layer is hit.
    /// </summary>
    public LayerMask interactLayers = ~0;
    public float fadeRate = 2;
    
    void Start()
    {
        if (promptText != null)
            promptText.SetAlpha(0);
    }
    
    void Update()
    {
        Interaction lastInteraction = currentInteraction;
        // Cleared every frame, so a target is kept only while the ray keeps hitting it.
        currentInteraction = null;
        
        if (canInteract)
        {
            if (wait)
            {
                wait = false;
                return;
            }
            
            RaycastHit hit;
            if (Physics.Raycast(origin.position, origin.forward, out hit, interactDistance, interactLayers))
            {
                currentInteraction = hit.collider.GetComponent<Interaction>();
                
                if (currentInteraction != null)
                {
                    // Change prompt, if needed
                    if (promptText != null && lastInteraction != currentInteraction)
                    {
                        // The text is rewritten only when the target changes, not on every frame.
                        promptText.text = currentInteraction.Prompt;
                    }
                }
            }
        }
        
        // Display prompt, if any
        if (promptText != null)
        {
            float alpha = promptText.GetAlpha();
            // MoveTowards steps alpha by fadeRate per second; with fadeRate 2, a full fade from 0
            // to 1 takes half a second.
            if (canInteract && currentInteraction != null)
                alpha = Mathf.MoveTowards(alpha, 1, fadeRate * Time.deltaTime);
            else
                alpha = Mathf.MoveTowards(alpha, 0, fadeRate * Time.deltaTime);
            promptText.SetAlpha(alpha);
        }
            
        // Detect input
        if (canInteract && currentInteraction != null && Input.GetKeyDown(interactKey))
        {
            wait = true;
            currentInteraction.Interact(this);
        }
    }
}
