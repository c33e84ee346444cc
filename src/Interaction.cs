using UnityEngine;

/// <summary>
/// Something an Interactor can aim at: it shows Prompt and is used through Interact.
/// </summary>
public abstract class Interaction : MonoBehaviour {

    public abstract string Prompt { get; }

    public void Interact(Interactor interactor)
    {
        OnInteract(interactor);
    }

    protected abstract void OnInteract(Interactor interactor);
}
