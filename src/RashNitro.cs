using UnityEngine;

/// Nitro charges: a double tap of the nitro button while on the gas burns one
/// charge for five seconds; braking or leaving the ride cancels the burn.
public sealed class RashNitro
{
    public int Charges { get; private set; }
    public float Remaining { get; private set; }
    public bool Started { get; private set; }
    private float clock;
    /// <summary>
    /// -100 puts the last tap far in the past so the first tap cannot count as a double tap.
    /// </summary>
    private float lastTap = -100f;

    public void Reset(int charges)
    {
        Charges = charges;
        Remaining = clock = 0f;
        lastTap = -100f;
        Started = false;
    }

    public void Step(float dt, bool pressed, bool gas, bool brake, bool riding,
                     bool direct = false, bool doubleTap = true)
    {
        clock += Mathf.Max(0f, dt);
        Started = false;
        Remaining = Mathf.Max(0f, Remaining - dt);
        // Braking or leaving the ride ends the burn and forgets a pending first tap.
        if (!riding || brake) { Remaining = 0f; lastTap = -100f; return; }
        // Direct mode burns a charge as soon as gas is held and no burn is running, with no tap.
        if (direct && gas && Remaining <= 0f && Charges > 0)
        {
            Charges--;
            Remaining = 5f;
            Started = true;
            lastTap = -100f;
            return;
        }
        if (!doubleTap) { lastTap = -100f; return; }
        if (!pressed || !gas || Remaining > 0f) return;
        // A second tap within 0.30 s of the first burns a charge; otherwise this tap becomes the
        // new first.
        if (clock - lastTap <= 0.30f && Charges > 0)
        {
            Charges--;
            Remaining = 5f;
            Started = true;
            lastTap = -100f;
        }
        else lastTap = clock;
    }
}
