/*
 * Exercises the controller output classes without the game. RashHaptics mixes pulses and sends
 * them through a given delegate, RashDualSenseOutput writes raw reports to a DualSense when its
 * capabilities allow, and RashControllerLights picks a light bar cue.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.DualShock;
using Xunit;

/// Rumble, the DualSense report and the light bar's cues.
public class OutputTests
{
    [Fact]
    public void StrongestPulseWinsAndOutputIsSentOnlyOnChange()
    {
        EngineHost.Reset(System.IO.Path.GetTempFileName());
        var pad = new Gamepad();
        EngineHost.Connect(pad);
        var sent = new List<(float, float)>();
        // The delegate records each low and high pair it is asked to send and reports success.
        var haptics = new RashHaptics((p, low, high, color) => { sent.Add((low, high)); return true; });
        haptics.Pulse(.2f, .9f, .1f);
        haptics.Impact(.6f, .1f, .5f);
        haptics.Step(pad, .1f, true);
        // The high motor takes the pulse's .9. The low .75 must come from the impact, since the
        // pulse asks for only .2.
        Assert.Equal((.75f, .9f), sent[0]);
        haptics.Step(pad, .1f, true);
        // An unchanged mix sends nothing.
        Assert.Single(sent);
        haptics.Step(pad, .2f, true);
        Assert.Equal((0f, 0f), sent[1]);
        haptics.Pulse(1, 1, 1);
        // With the last argument false, even a new full pulse is not sent.
        haptics.Step(pad, .01f, false);
        Assert.Equal(2, sent.Count);
    }

    [Fact]
    public void DualSenseReportArmsOnceAndFallsBackWithoutCapabilities()
    {
        EngineHost.Reset(System.IO.Path.GetTempFileName());
        var pad = new DualSenseGamepadHID { description = new InputDeviceDescription { capabilities = "{\"outputReportSize\":48}" } };
        EngineHost.Connect(pad);
        var output = new RashDualSenseOutput();
        Assert.False(output.Send(pad, .5f, 1, Color.red));
        // The first send returns false and the second returns true, and the second is the report
        // checked below.
        Assert.True(output.Send(pad, .5f, 1, Color.red));
        byte[] report = pad.Commands[1];
        Assert.Equal((2, 0, 255, 128, 255), (report[8], report[47], report[11], report[12], report[53]));
        output.Forget();
        output.Send(pad, 0, 0, Color.blue);
        // After Forget, the next report carries 2 at index 47 again, where the previous report had
        // 0.
        Assert.Equal(2, pad.Commands[2][47]);
        foreach (string capabilities in new[] { "{broken", "{\"outputReportSize\":78}" }) {
            pad = new DualSenseGamepadHID { description = new InputDeviceDescription { capabilities = capabilities } };
            EngineHost.Connect(pad);
            // Broken capabilities or a size of 78 fall back to the pad's light bar colour and send
            // no report.
            Assert.True(output.Send(pad, .5f, 1, Color.green));
            Assert.Equal(Color.green, pad.LightBarColor);
            Assert.Empty(pad.Commands);
        }
    }

    [Fact]
    public void LightBarShowsTheStrongestCue()
    {
        Assert.Equal((Color.red, Color.yellow, Color.green), (RashControllerLights.StaminaColor(-5), RashControllerLights.StaminaColor(50), RashControllerLights.StaminaColor(100)));
        var lights = new RashControllerLights();
        lights.Step(.1f, true, 100, true, true, true, 1);
        Assert.Equal(RashControllerLights.Cue.Crash, lights.CurrentCue);
        // Crash outranks Stun while both are set, and once Crash has lapsed Stun shows.
        lights.Step(.4f, true, 100, true, true, true, 1);
        Assert.Equal(RashControllerLights.Cue.Stun, lights.CurrentCue);
        lights.Step(.1f, true, 100, true, false, false, 1);
        Assert.Equal(RashControllerLights.Cue.Police, lights.CurrentCue);
        // With the second argument false, the cue and colour are neutral whatever else is set.
        lights.Step(.1f, false, 100, true, true, true, 2);
        Assert.Equal((RashControllerLights.Cue.Neutral, RashControllerLights.Neutral), (lights.CurrentCue, lights.CurrentColor));
    }
}
