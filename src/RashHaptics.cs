using UnityEngine.InputSystem;

/// Gamepad rumble and DualSense light-bar output. The strongest pending pulse
/// wins; output is only resent when it changes or the light needs refreshing.
public sealed class RashHaptics
{
    private float remaining;
    private float low, high;

    public void Pulse(float lowMotor, float highMotor, float duration)
    {
        // Keeps the stronger of the pending and the new pulse on each motor.
        low = UnityEngine.Mathf.Max(low, UnityEngine.Mathf.Clamp01(lowMotor));
        high = UnityEngine.Mathf.Max(high, UnityEngine.Mathf.Clamp01(highMotor));
        // Durations are held to 0.02 to 0.35 s, and the longer of pending and new is kept.
        remaining = UnityEngine.Mathf.Max(remaining,
            UnityEngine.Mathf.Clamp(duration, 0.02f, 0.35f));
    }

    public void Impact(float lowMotor, float highMotor, float duration)
    {
        // Impacts are 25% stronger and 15% longer, then clamped like any pulse.
        Pulse(lowMotor * 1.25f, highMotor * 1.25f, duration * 1.15f);
    }

    private Gamepad device;
    private bool sent;
    private float sentLow, sentHigh;
    private UnityEngine.Color? sentColor;
    private float refresh;
    private readonly System.Func<Gamepad, float, float, UnityEngine.Color?, bool> output;
    public UnityEngine.Color? LightColor { get; private set; }

    public RashHaptics(System.Func<Gamepad, float, float, UnityEngine.Color?, bool> writer = null)
    {
        output = writer ?? HardwareOutput;
    }
    private readonly RashDualSenseOutput dualSenseOutput = new RashDualSenseOutput(null);

    public bool Active { get { return remaining > 0f && device != null; } }

    public float Low { get; private set; }
    public float High { get; private set; }

    public void Step(Gamepad pad, float dt, bool allowed, UnityEngine.Color? lightColor = null)
    {
        if (device != pad)
        {
            ClearDevice();
            device = pad;
        }
        // A missing or removed pad drops all pending rumble.
        if (pad == null || !pad.added) { Release(); return; }
        if (!allowed) low = high = remaining = 0f;
        remaining = UnityEngine.Mathf.Max(0f, remaining - UnityEngine.Mathf.Max(0f, dt));
        Low = remaining > 0f ? low : 0f;
        High = remaining > 0f ? high : 0f;
        // The colour goes through Color32 so it matches what was last sent and does not force a
        // resend.
        LightColor = pad is UnityEngine.InputSystem.DualShock.DualSenseGamepadHID && lightColor.HasValue
            ? (UnityEngine.Color?)(UnityEngine.Color)(UnityEngine.Color32)lightColor.Value : null;
        refresh += UnityEngine.Mathf.Max(0f, dt);
        Send(Low, High, LightColor);
        // Pulse strengths are reset only once the pulse has run out, so a new pulse does not stack
        // on an old one.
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
        // Before a pad is dropped it is stopped and a light it showed is set to black; errors from
        // a pad going away are ignored.
        if (device != null && device.added)
            try { output(device, 0f, 0f, LightColor.HasValue ? (UnityEngine.Color?)UnityEngine.Color.black : null); }
            catch (System.InvalidOperationException) { }
        device = null;
        LightColor = null;
        sent = false;
        refresh = 0f;
        dualSenseOutput.Forget();
    }

    private void Send(float lowMotor, float highMotor,
                      UnityEngine.Color? color)
    {
        if (device == null || !device.added) return;
        // Output is resent only when it changes or, with a light colour, at least every 0.75 s to
        // keep the light alive.
        if (sent && (!color.HasValue || refresh < 0.75f)
            && UnityEngine.Mathf.Approximately(sentLow, lowMotor)
            && UnityEngine.Mathf.Approximately(sentHigh, highMotor)
            && System.Nullable.Equals(sentColor, color)) return;
        bool written = false;
        try { written = output(device, lowMotor, highMotor, color); }
        catch (System.InvalidOperationException) { }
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
                                UnityEngine.Color? color)
    {
        if (pad is UnityEngine.InputSystem.DualShock.DualSenseGamepadHID sense && color.HasValue)
            return dualSenseOutput.Send(sense, lowMotor, highMotor, color.Value);
        // Pads other than DualSense, or with no colour, get rumble only; the write counts as done.
        pad.SetMotorSpeeds(lowMotor, highMotor);
        return true;
    }
}
