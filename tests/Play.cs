using System;
using System.IO;
using UnityEngine;
using Xunit;

// The engine's scene and input are one for the whole process.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Plays the example's scene as its host does.</summary>
static class Play
{
    /// <summary>Runs frames with these keys held.</summary>
    public static void Frames(int count, params KeyCode[] keys)
    {
        Input.SetKeys(keys);
        for (int i = 0; i < count; i++)
            Engine.RunFrame();
    }

    /// <summary>What the action writes to the console (Debug.Log).</summary>
    public static string Logged(Action action)
    {
        TextWriter console = Console.Out;
        StringWriter log = new StringWriter();
        Console.SetOut(log);
        try
        {
            action();
        }
        finally
        {
            Console.SetOut(console);
        }
        return log.ToString();
    }

    public static float Pitch(Transform head)
    {
        return Mathf.DeltaAngle(0, head.localEulerAngles.x);
    }
}
