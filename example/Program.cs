using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

/// <summary>
/// Plays the example's scene from typed lines: a frame count, then the keys held (KeyCode names)
/// and MouseX=v MouseY=v. After each line, one status line.
/// </summary>
public static class Program
{
    public static void Main()
    {
        DemoScene scene = DemoScene.Build();
        int frame = 0;
        string line;
        // The loop ends at the end of input or once Application.Quit has been called.
        while (!Application.quitRequested && (line = Console.ReadLine()) != null)
        {
            if (line.Trim().Length == 0)
                continue;
            if (!TryRead(line, out int frames))
            {
                Console.WriteLine("Can't read \"" + line + "\": give a frame count, then KeyCode names and MouseX=v MouseY=v.");
                continue;
            }
            // Quit is checked before each frame, so no frame runs after it, and frame counts only
            // the frames that ran.
            for (int i = 0; i < frames && !Application.quitRequested; i++, frame++)
                Engine.RunFrame();
            Console.WriteLine(Status(scene, frame));
        }
        if (Application.quitRequested)
            Console.WriteLine("Application.Quit was called: the example ends.");
    }

    /// <summary>Reads one line and, when all of it can be read, hands its keys and mouse axes to Input.</summary>
    static bool TryRead(string line, out int frames)
    {
        // A null separator splits on any whitespace. The line is not blank, so words[0] exists.
        string[] words = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
        List<KeyCode> keys = new List<KeyCode>();
        float mouseX = 0, mouseY = 0;
        // NumberStyles.None takes digits only, so a sign fails. A count of 0 just prints the
        // status again.
        if (!int.TryParse(words[0], NumberStyles.None, CultureInfo.InvariantCulture, out frames))
            return false;
        for (int i = 1; i < words.Length; i++)
        {
            // Float with the invariant culture accepts a sign, a point and an exponent, as in -1.5
            // or 2e-1.
            NumberStyles number = NumberStyles.Float;
            bool read = true;
            if (words[i].StartsWith("MouseX="))
                read = float.TryParse(words[i].Substring(7), number, CultureInfo.InvariantCulture, out mouseX);
            else if (words[i].StartsWith("MouseY="))
                read = float.TryParse(words[i].Substring(7), number, CultureInfo.InvariantCulture, out mouseY);
            else if (Enum.IsDefined(typeof(KeyCode), words[i]))
                keys.Add(Enum.Parse<KeyCode>(words[i]));
            else
                read = false;
            if (!read)
                return false;
        }
        // Input is set only once the whole line has been read, so a rejected line leaves the
        // previous keys and mouse in place. Axes that are not given are 0.
        Input.SetKeys(keys.ToArray());
        Input.SetMouse(mouseX, mouseY);
        return true;
    }

    static string Status(DemoScene scene, int frame)
    {
        return string.Format(CultureInfo.InvariantCulture,
            "frame {0} | player {1} yaw {2:F1} pitch {3:F1} | {4} | prompt \"{5}\" alpha {6:F2} | timer \"{7}\" Bridge {8} Barrier {9} | NPC {10} | body {11}",
            frame, scene.player.transform.position, scene.player.transform.eulerAngles.y,
            Mathf.DeltaAngle(0, scene.head.localEulerAngles.x), scene.player.CurrentState.GetType().Name,
            scene.player.Interactor.promptText.text, scene.player.Interactor.promptText.GetAlpha(),
            scene.countdown.timerText.text, scene.bridge.activeSelf ? "active" : "inactive",
            scene.barrier.activeSelf ? "active" : "inactive", scene.npc.transform.position, scene.pulledBody.transform.position);
    }
}
