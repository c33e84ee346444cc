/*
 * Checks interaction and switches: an aimed prompt fades in and out, Mouse1 teleports the player
 * to the artifact's destination, a countdown and a destroy hook turn objects on and off, and
 * Program.Main plays a typed script to its quit. Each test builds a DemoScene, runs frames that
 * sometimes hold keys, and reads back text, alpha, positions and active flags.
 */
using System;
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class InteractionTests
{
    // The player lands on the block facing the artifact.
    static DemoScene Landed()
    {
        DemoScene scene = DemoScene.Build();
        Play.Frames(40);
        return scene;
    }

    [Fact]
    public void AimedPromptFadesInAndTheKeyInteracts()
    {
        DemoScene scene = Landed();
        Text prompt = scene.player.Interactor.promptText;
        Assert.Equal("Use Artifact", prompt.text);
        Play.Frames(20);
        Assert.Equal(1, prompt.GetAlpha());

        Play.Frames(1, KeyCode.Mouse1);
        Assert.Equal(scene.artifact.destination.position, scene.player.transform.position);
        // The frame after an interaction does nothing, not even the fade.
        Play.Frames(1);
        Assert.Equal(1, prompt.GetAlpha());
        Play.Frames(1);
        // Alpha falls from 1 to 0.96 in one frame, so the fade drops it by 0.04 a frame in this
        // run.
        Assert.Equal(0.96f, prompt.GetAlpha(), 4);
    }

    [Fact]
    public void PromptFadesOutWhenTheAimLeavesOrInteractingIsOff()
    {
        DemoScene scene = Landed();
        Text prompt = scene.player.Interactor.promptText;
        Play.Frames(20);
        // With interacting off, Mouse1 does nothing and the prompt fades: five frames of 0.04 take
        // it from 1 to 0.8.
        scene.player.Interactor.canInteract = false;
        Play.Frames(5, KeyCode.Mouse1);
        Assert.Equal(0.8f, prompt.GetAlpha(), 4);
        Assert.Equal(new Vector3(0, 1, 0), scene.player.transform.position);

        scene.player.Interactor.canInteract = true;
        Play.Frames(10);
        // Standing at (0, 1, -1) and facing +z takes the aim off the artifact, and the same
        // five-frame fade to 0.8 is expected.
        scene.player.Spawn(new Vector3(0, 1, -1), Quaternion.identity);
        Play.Frames(5);
        Assert.Equal(0.8f, prompt.GetAlpha(), 4);
    }

    [Fact]
    public void NothingIsHitBeyondInteractDistanceOrOffInteractLayers()
    {
        DemoScene scene = DemoScene.Build();
        Interactor interactor = scene.player.GetComponent<Interactor>();
        interactor.interactDistance = 1;
        Play.Frames(40);
        Assert.Equal("", interactor.promptText.text);

        interactor.interactDistance = 2;
        // The mask leaves out layer 3 only. Moving the artifact onto that layer hides it from the
        // ray even within reach 2, so Mouse1 teleports nothing.
        interactor.interactLayers = ~(1 << 3);
        scene.artifact.gameObject.layer = 3;
        Play.Frames(1, KeyCode.Mouse1);
        Assert.Equal("", interactor.promptText.text);
        Assert.Equal(new Vector3(0, 1, 0), scene.player.transform.position);
    }

    [Fact]
    public void TeleportMovesAndTurnsTheInteractor()
    {
        DemoScene scene = Landed();
        scene.artifact.destination.rotation = Quaternion.Euler(0, 45, 0);
        Play.Frames(1, KeyCode.Mouse1);
        Assert.Equal(new Vector3(10, 0, 0), scene.player.transform.position);
        Assert.Equal(45, scene.player.transform.eulerAngles.y, 3);
    }

    [Fact]
    public void QuitAtTheExitEndsTheExampleRun()
    {
        TextReader typed = Console.In;
        // Console.In is swapped for this script, so Program.Main reads it as typed input.
        Console.SetIn(new StringReader("40\n1 Mouse1\n18 MouseX=-1\n18\n1 Mouse1\n10\n"));
        string output;
        try
        {
            output = Play.Logged(Program.Main);
        }
        finally
        {
            // The reader is restored in finally, so later tests never read the script, even if
            // Main throws.
            Console.SetIn(typed);
        }
        Assert.Contains("prompt \"Escape\"", output);
        Assert.EndsWith("Application.Quit was called: the example ends." + Environment.NewLine, output);
        Assert.DoesNotContain("frame 108", output);
    }

    [Fact]
    public void TimerCountsDownRoundingHalvesToEvenAndSwitchesOnce()
    {
        DemoScene scene = DemoScene.Build();
        Text timerText = scene.countdown.timerText;
        Play.Frames(25);
        Assert.Equal("2", timerText.text);

        Play.Frames(125);
        // After 150 frames the text reads 0 but the bridge is still off; the switch comes on the
        // following frame.
        Assert.Equal("0", timerText.text);
        Assert.False(scene.bridge.activeSelf);
        Play.Frames(1);
        Assert.True(scene.bridge.activeSelf);
        Assert.False(scene.barrier.activeSelf);
        Assert.False(scene.countdown.enabled);

        scene.barrier.SetActive(true);
        Play.Frames(10);
        Assert.True(scene.barrier.activeSelf);
    }

    [Fact]
    public void ElapsedTimerShowsTheTimeGone()
    {
        DemoScene scene = DemoScene.Build();
        scene.countdown.isCountdown = false;
        Play.Frames(75);
        Assert.Equal("1", scene.countdown.timerText.text);
    }

    [Fact]
    public void DestroyingTheHolderSwitches()
    {
        DemoScene scene = DemoScene.Build();
        ActivateOnDestroy onDestroy = scene.artifact.gameObject.AddComponent<ActivateOnDestroy>();
        onDestroy.activateGameObjects = new[] { scene.bridge };
        onDestroy.deactivateGameObjects = new[] { scene.barrier };
        Play.Frames(1);
        // Destroy takes effect later: the switch is not seen until the next frame has run.
        UnityEngine.Object.Destroy(scene.artifact.gameObject);
        Assert.False(scene.bridge.activeSelf);
        Play.Frames(1);
        Assert.True(scene.bridge.activeSelf);
        Assert.False(scene.barrier.activeSelf);
        // The comparison uses == so that null equality for destroyed objects decides the result,
        // not the raw reference.
        Assert.True(scene.artifact == null);
    }
}
