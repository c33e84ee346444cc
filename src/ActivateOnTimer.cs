/*
 * Runs a one-shot Timer each frame and can show its remaining or elapsed seconds in a Text. When
 * the timer finishes, it activates and deactivates the listed objects and then disables itself, so
 * Update stops and the trigger fires once.
 */
using UnityEngine;
using UnityEngine.UI;

public class ActivateOnTimer : MonoBehaviour {
    
    public float time;
    Timer timer;
    
    public GameObject[] activateGameObjects;
    public GameObject[] deactivateGameObjects;
    
    public bool isCountdown;
    public Text timerText;
    
    void Awake()
    {
        // Built in Awake, so time must be set beforehand; changing time later has no effect on the
        // running timer.
        timer = new Timer(time);
    }
    
    void Update()
    {
        if (!timer.IsFinished)
        {
            timer.Update();
            
            // Update timer text
            if (timerText != null)
            {
                float t = isCountdown ? timer.RemainingTime : timer.ElapsedTime;
                // Rounded to whole seconds, e.g. 2.6 remaining shows as 3.
                timerText.text = Mathf.Round(t).ToString();
            }
            
            // Trigger when timer is done
            if (timer.IsFinished)
            {
                for (int i = 0; i < activateGameObjects.Length; i++)
                    activateGameObjects[i].SetActive(true);
                
                for (int i = 0; i < deactivateGameObjects.Length; i++)
                    deactivateGameObjects[i].SetActive(false);
                
                enabled = false;
            }
        }
    }
}
