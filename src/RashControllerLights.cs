/*
 * Picks one lightbar cue per step from race state, by priority: crash, stun, nitro, police, then
 * stamina. Step advances a shared phase clock that drives the flashing cues. A rise in the fall
 * count starts a short red crash flash.
 */
using UnityEngine;

/// <summary>Converts gameplay pressure into the DualSense lightbar color.</summary>
public sealed class RashControllerLights
{
    public enum Cue { Neutral, Stamina, Police, Nitro, Stun, Crash }
    public static readonly Color Neutral = new Color(.03f, .15f, .65f);
    public Cue CurrentCue { get; private set; }
    public Color CurrentColor { get; private set; } = Neutral;

    float phase, crash;
    int falls;

    public static Color StaminaColor(float stamina)
    {
        // Stamina from 0 to 100 runs red to yellow to green; a stamina of 25 gives the midpoint
        // between red and yellow.
        float normalized = Mathf.Clamp01(stamina / 100f);
        return normalized < .5f
            ? Color.Lerp(Color.red, Color.yellow, normalized * 2f)
            : Color.Lerp(Color.yellow, Color.green, (normalized - .5f) * 2f);
    }

    public void Reset(int fallCount = 0)
    {
        phase = crash = 0f; falls = fallCount; CurrentCue = Cue.Neutral; CurrentColor = Neutral;
    }

    public void Step(float dt, bool racing, float stamina, bool chasing, bool stunned, bool boosting, int fallCount)
    {
        // The phase wraps every 60 s. A fall while racing shows red for 0.3 s, and a falling count
        // cancels the flash. Stun toggles every 0.125 s, police every 0.25 s, and nitro pulses
        // with a period of 2/3 s.
        dt = Mathf.Max(0f, dt); phase = (phase + dt) % 60f; crash = Mathf.Max(0f, crash - dt);
        if (fallCount < falls) crash = 0f;
        if (racing && fallCount > falls) crash = .3f;
        falls = fallCount;
        if (!racing) { crash = 0f; CurrentCue = Cue.Neutral; CurrentColor = Neutral; }
        else if (crash > 0f) { CurrentCue = Cue.Crash; CurrentColor = Color.red; }
        else if (stunned) { CurrentCue = Cue.Stun; CurrentColor = Mathf.FloorToInt(phase * 8f) % 2 == 0 ? new Color(.1f, .8f, 1f) : new Color(.02f, .04f, .18f); }
        else if (boosting) { CurrentCue = Cue.Nitro; CurrentColor = Color.Lerp(new Color(.05f, .25f, 1f), new Color(.5f, .05f, 1f), .5f + .5f * Mathf.Sin(phase * Mathf.PI * 3f)); }
        else if (chasing) { CurrentCue = Cue.Police; CurrentColor = Mathf.FloorToInt(phase * 4f) % 2 == 0 ? Color.red : Color.blue; }
        else { CurrentCue = Cue.Stamina; CurrentColor = StaminaColor(stamina); }
    }
}
