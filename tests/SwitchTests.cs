using UnityEngine;
using UnityEngine.UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class SwitchTests
{
    [Fact]
    public void TimedSwitchCountsDownAndSwitchesOnce()
    {
        Engine.Reset();
        GameObject on = new GameObject("On"), off = new GameObject("Off");
        on.SetActive(false);
        ActivateOnTimer timer = new GameObject("Timer").AddComponent<ActivateOnTimer>();
        timer.time = 1;
        timer.isCountdown = true;
        timer.timerText = new GameObject("Text").AddComponent<Text>();
        timer.activateGameObjects = new[] { on };
        timer.deactivateGameObjects = new[] { off };

        for (int i = 0; i < 25; i++)
            Engine.RunFrame();
        Assert.Equal("0", timer.timerText.text);
        Assert.False(on.activeSelf);

        for (int i = 0; i < 26; i++)
            Engine.RunFrame();
        Assert.True(on.activeSelf);
        Assert.False(off.activeSelf);
        Assert.False(timer.enabled);
    }
}
