/*
 * When this component is destroyed, it switches on every object in the first array and switches
 * off every object in the second.
 */
using UnityEngine;

public class ActivateOnDestroy : MonoBehaviour {
    
    public GameObject[] activateGameObjects;
    public GameObject[] deactivateGameObjects;
    
    void OnDestroy()
    {
        for (int i = 0; i < activateGameObjects.Length; i++)
            activateGameObjects[i].SetActive(true);
        
        for (int i = 0; i < deactivateGameObjects.Length; i++)
            deactivateGameObjects[i].SetActive(false);
    }
}
