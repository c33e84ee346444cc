using UnityEngine;

/// <summary>
/// Counts up by Time.deltaTime on each Update call until it reaches its time.
/// </summary>
public class Timer {

    float time;
    float elapsedTime;

    public Timer() {}

    public Timer(float time)
    {
        this.time = time;
    }

    public bool IsFinished
    {
        get { return elapsedTime >= time; }
    }

    public float ElapsedTime
    {
        get { return elapsedTime; }
    }

    public float RemainingTime
    {
        get { return Mathf.Max(time - elapsedTime, 0); }
    }

    public void Update()
    {
        elapsedTime += Time.deltaTime;
    }
}
