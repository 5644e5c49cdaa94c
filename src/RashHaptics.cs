/*
 * Callers queue rumble with Pulse or Impact. Step, called each frame with the current pad, counts
 * the pulse down, exposes the motor levels and light color in effect, and sends them through the
 * output writer. Send skips a write that matches the last successful one, except that a set light
 * color is rewritten every 0.75 s. A failed or throwing write clears the sent flag, so the next
 * Step retries. Switching or losing the pad zeroes the old device's motors and light.
 */
using System;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.DualShock;

/// Gamepad rumble and DualSense light-bar output. The strongest pending pulse
/// wins; output is only resent when it changes or the light needs refreshing.
public sealed class RashHaptics
{
    private float remaining;
    private float low, high;

    public void Pulse(float lowMotor, float highMotor, float duration)
    {
        // Keeps the stronger of the pending and the new pulse on each motor.
        low = Mathf.Max(low, Mathf.Clamp01(lowMotor));
        high = Mathf.Max(high, Mathf.Clamp01(highMotor));
        // Durations are held within 0.02 to 0.35 s, and a shorter new pulse does not cut a longer
        // pending one.
        remaining = Mathf.Max(remaining,
            Mathf.Clamp(duration, 0.02f, 0.35f));
    }

    public void Impact(float lowMotor, float highMotor, float duration)
    {
        // Pulse caps the scaled strengths at 1, so 0.9 becomes 1.0.
        Pulse(lowMotor * 1.25f, highMotor * 1.25f, duration * 1.15f);
    }

    private Gamepad device;
    private bool sent;
    private float sentLow, sentHigh;
    private Color? sentColor;
    private float refresh;
    private readonly Func<Gamepad, float, float, Color?, bool> output;
    public Color? LightColor { get; private set; }

    public RashHaptics(Func<Gamepad, float, float, Color?, bool> writer = null)
    {
        // With no writer given, the hardware path drives the pad directly.
        output = writer ?? HardwareOutput;
    }
    private readonly RashDualSenseOutput dualSenseOutput = new RashDualSenseOutput(null);

    public bool Active { get { return remaining > 0f && device != null; } }

    public float Low { get; private set; }
    public float High { get; private set; }

    public void Step(Gamepad pad, float dt, bool allowed, Color? lightColor = null)
    {
        if (device != pad)
        {
            ClearDevice();
            device = pad;
        }
        if (pad == null || !pad.added) { Release(); return; }
        // When rumble is not allowed, the pending pulse is dropped, so output falls to zero on
        // this step.
        if (!allowed) low = high = remaining = 0f;
        remaining = Mathf.Max(0f, remaining - Mathf.Max(0f, dt));
        Low = remaining > 0f ? low : 0f;
        High = remaining > 0f ? high : 0f;
        LightColor = pad is DualSenseGamepadHID && lightColor.HasValue
            ? (Color)(Color32)lightColor.Value : null;
        refresh += Mathf.Max(0f, dt);
        Send(Low, High, LightColor);
        // Once a pulse expires, the strengths reset so a later pulse is not raised by an old
        // maximum.
        if (remaining == 0f) { low = high = 0f; }
    }

    public void Stop()
    {
        High = Low = low = high = remaining = 0f;
        Send(0f, 0f, LightColor);
    }

    public void Release()
    {
        ClearDevice();
        High = Low = low = high = remaining = 0f;
    }

    private void ClearDevice()
    {
        if (device != null && device.added)
            try { output(device, 0f, 0f, LightColor.HasValue ? Color.black : null); }
            catch (InvalidOperationException) { }
        device = null;
        LightColor = null;
        sent = false;
        refresh = 0f;
        dualSenseOutput.Forget();
    }

    private void Send(float lowMotor, float highMotor,
                      Color? color)
    {
        if (device == null || !device.added) return;
        if (sent && (!color.HasValue || refresh < 0.75f)
            && Mathf.Approximately(sentLow, lowMotor)
            && Mathf.Approximately(sentHigh, highMotor)
            && Nullable.Equals(sentColor, color)) return;
        bool written = false;
        try { written = output(device, lowMotor, highMotor, color); }
        catch (InvalidOperationException) { }
        if (written)
        {
            sent = true;
            refresh = 0f;
            sentLow = lowMotor;
            sentHigh = highMotor;
            sentColor = color;
        }
        else sent = false;
    }

    private bool HardwareOutput(Gamepad pad, float lowMotor, float highMotor,
                                Color? color)
    {
        if (pad is DualSenseGamepadHID sense && color.HasValue)
            return dualSenseOutput.Send(sense, lowMotor, highMotor, color.Value);
        pad.SetMotorSpeeds(lowMotor, highMotor);
        return true;
    }
}
