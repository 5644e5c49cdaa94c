/*
 * Animates a sprite rider. RashRampVisual squashes and stretches a transform during a short
 * launch, and RashRiderAnimation picks the texture frame its SpriteRenderer shows. Callers push
 * state through setters (lean, wheelie, ramp flight, stun, police reaction, celebration, down) and
 * start clips with Play, PlayReady or PlayWeapon. Step then draws by a fixed priority: down first,
 * then celebrating, stunned and police reaction, then the playing clip, or the lean pose when no
 * clip plays. Every frame name passes through LoadFrame, which remaps names for a police rider and
 * caches the sprites it creates. Initialize loads the renderer and clip libraries that the rest
 * reads.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// Initialize must run before Step or ResetPose, because scale starts as the zero vector and both
/// methods write it back to the transform.
/// </summary>
public sealed class RashRampVisual : MonoBehaviour {
    private Vector3 scale;
    private float time;

    public bool Animating => time > 0.0f;

    public void Initialize() => scale = transform.localScale;

    /// <summary>
    /// Starts a 0.45-second cycle, and calling it again mid-cycle restarts from the beginning.
    /// </summary>
    public void Launch() => time = 0.45f;

    public void Step(float dt) {
        time = Mathf.Max(0.0f, time - dt);
        // Stretch follows one full sine period over the 0.45 seconds. With 0.3375 s left, progress
        // is 0.25, the sine is 1 and stretch is 0.14, so height grows 14% while width shrinks
        // 2.8%. Past the halfway point the sign flips and the sprite squashes instead. Once time
        // reaches zero, stretch is zero and each Step rewrites the base scale.
        float stretch = time > 0.0f ? Mathf.Sin((0.45f - time) / 0.45f * Mathf.PI * 2.0f) * 0.14f : 0.0f;
        transform.localScale = new Vector3(scale.x * (1.0f - stretch * 0.2f), scale.y * (1.0f + stretch), scale.z);
    }

    public void ResetPose() {
        time = 0.0f;
        transform.localScale = scale;
    }
}

public sealed class RashRiderAnimation : MonoBehaviour {
    [Serializable]
    public class Frame { public string texture; public float duration; }
    [Serializable]
    public class Clip { public string name; public Frame[] frames; }
    /// <summary>
    /// These are the JSON shapes read by JsonUtility. A frame's duration is the seconds it stays on
    /// screen, and clips are found by name.
    /// </summary>
    [Serializable]
    public class Library { public string idle; public float pixelsPerUnit; public Clip[] clips; }

    public static readonly Vector3 Proportions = new Vector3(0.92f, 1.06f, 1f);
    /// <summary>
    /// Sprites are keyed by the texture path after police remapping, so several frame names that
    /// resolve to one path share one sprite. OnDestroy releases them.
    /// </summary>
    private readonly Dictionary<string, Sprite> sprites = new Dictionary<string, Sprite>();
    private SpriteRenderer image;
    private Library library;
    private Library nativeWeapons;
    private Library readyWeapons;
    private bool preparing;
    /// <summary>
    /// This is the weapon whose swing sound Step may fire, and the next field records whether the
    /// sound already fired in the current pass of the clip.
    /// </summary>
    private RashWeapon playingWeapon = RashWeapon.None;
    private bool swingSoundPlayed;
    private float sizeScale = 1.0f;
    private Clip current;
    private float elapsed;
    private bool down;
    private bool police;
    private float lean;
    private float policeReaction;
    private float wheelie;
    private float rampFlight;
    private float stunRemaining;
    private bool electricStun = true;
    private bool celebrating;
    /// <summary>
    /// Set only through SetCelebrating. Step reads it but never advances it, so the caller must
    /// keep passing the updated time.
    /// </summary>
    private float celebrationTime;

    public event Action<RashWeapon, bool> SwingSound;
    public bool IsPolice => police;
    public bool IsPlaying => current != null;
    public string AttackKind => current != null ? current.name : "idle";
    public string CurrentFrame { get; private set; }

    public void Initialize(float height = 3.8f) {
        // Sprites are built with pixelsPerUnit times sizeScale. A height of 7.6 gives 0.5, which
        // draws each sprite at twice the world size of the default 3.8.
        sizeScale = 3.8f / height;
        transform.localScale = Proportions;
        image = GetComponent<SpriteRenderer>();
        var text = Resources.Load<TextAsset>("RoadRash3/Combat/combat_clips");
        // Without the main library, Play, ShowLean and ResetPose's idle redraw all do nothing.
        if (text == null) return;
        library = JsonUtility.FromJson<Library>(text.text);
        var native = Resources.Load<TextAsset>("RoadRash3/Combat/weapon_clips");
        // The native weapon library is optional. When it is absent or lacks a clip, PlayWeapon
        // builds a club swing instead.
        if (native != null) nativeWeapons = JsonUtility.FromJson<Library>(native.text);
        readyWeapons = JsonUtility.FromJson<Library>(Resources.Load<TextAsset>("RoadRash3/Combat/prep_clips").text);
        ResetPose();
    }

    private Sprite LoadFrame(string name) {
        // For a police rider, club frames map by suffix: _00 becomes police_ready, _02 becomes
        // police_strike, and any other suffix becomes police_windup. The checks below remap
        // further names, and a non-police rider uses the name unchanged.
        string path = police && name.StartsWith("weapon_club_") ? name.EndsWith("_00") ? "police_ready" : name.EndsWith("_02") ? "police_strike" : "police_windup" : name;
        if (police && (name == "wheelie_00" || name == "wheelie_01" || name == "lean_static" || name == "airborne_tucked"))
            path = name == "lean_static" ? "police_lean_hard" : "police_ready";
        if (police && name == "pickup_00") path = "police_lean_hard";
        if (police && name == "pickup_01") path = "police_ready";
        if (police && name.StartsWith("stun_"))
            path = name == "stun_02" || name == "stun_05" ? "police_hit" : "police_ready";
        if (police && (name.StartsWith("throw_") || name.StartsWith("run_") || name == "fallen_static")) path = "police_" + name;
        // The cache is checked after remapping, so a police frame is reused under its police path.
        if (sprites.TryGetValue(path, out Sprite reusable)) return reusable;
        var texture = Resources.Load<Texture2D>("RoadRash3/Combat/" + path);
        if (texture == null) return null;
        texture.filterMode = FilterMode.Point;
        // The pivot sits at horizontal centre, four pixels above the bottom edge, and point
        // filtering keeps pixel edges hard.
        var sprite = Sprite.Create(texture, new Rect(0.0f, 0.0f, texture.width, texture.height), new Vector2(0.5f, 4.0f / texture.height), library.pixelsPerUnit * sizeScale, 0, SpriteMeshType.FullRect);
        sprites[path] = sprite;
        return sprite;
    }

    private void Show(string name) {
        var frame = LoadFrame(name);
        // A missing texture leaves both the previous sprite and CurrentFrame unchanged.
        if (frame == null) return;
        image.sprite = frame;
        CurrentFrame = name;
    }

    /// <summary>
    /// The ready and weapon state is cleared before the lookup. A name missing from the library
    /// therefore still stops swing sounds, while the current clip keeps playing.
    /// </summary>
    public void Play(string name, bool left) {
        preparing = false;
        playingWeapon = RashWeapon.None;
        if (library == null || library.clips == null) return;
        foreach (var clip in library.clips) {
            if (clip.name != name || clip.frames == null || clip.frames.Length == 0) continue;
            current = clip;
            elapsed = 0.0f;
            image.flipX = left;
            Show(clip.frames[0].texture);
            return;
        }
    }

    /// <summary>
    /// Each branch returns after drawing, so only the highest-priority state shows. Elapsed
    /// advances only while a clip plays.
    /// </summary>
    public void Step(float dt) {
        if (down) {
            Show("fallen_static");
            return;
        }
        if (celebrating) {
            // The frames alternate every 0.3 s. A time of 0.75 leaves 0.15 and shows the high
            // frame, while 0.95 leaves 0.35 and shows the low one.
            Show(celebrationTime % 0.6f < 0.3f ? "celebrate_high" : "celebrate_low");
            return;
        }
        if (stunRemaining > 0.0f) {
            ShowStun();
            return;
        }
        if (police && policeReaction > 0.0f) {
            image.flipX = false;
            // The flash switches on 1/18-second steps of the remaining time. For example, 0.5 s
            // left gives 9, which is odd, so police_idle shows.
            Show(Mathf.FloorToInt(policeReaction * 18.0f) % 2 == 0 ? "police_hit" : "police_idle");
            return;
        }
        if (current == null) {
            ShowLean();
            return;
        }
        elapsed += Mathf.Max(0.0f, dt);
        // A ready clip loops: elapsed wraps by the clip's total duration, and each wrap clears
        // swingSoundPlayed so the sound can fire again. The 0.001 floor keeps the modulus above
        // zero.
        if (preparing) {
            float total = 0.0f;
            foreach (var frame in current.frames) total += frame.duration;
            if (elapsed >= total) swingSoundPlayed = false;
            elapsed %= Mathf.Max(0.001f, total);
        }
        // && binds tighter than ||, so chain and nunchuks sound in both ready loops and swings,
        // while the mace sounds only in swings. The event fires once per pass, after 0.3667 s for
        // the mace or 0.3333 s for the others.
        if ((playingWeapon == RashWeapon.Chain || playingWeapon == RashWeapon.Nunchuks || playingWeapon == RashWeapon.Mace && !preparing) && !swingSoundPlayed && elapsed >= (playingWeapon == RashWeapon.Mace ? 0.36666667f : 0.33333334f)) {
            swingSoundPlayed = true;
            SwingSound?.Invoke(playingWeapon, preparing);
        }
        float frameEnd = 0.0f;
        // Frames are picked by cumulative end time. With the fallback crowbar durations the ends
        // are 0.1, 0.36, 0.48, 0.68 and 0.7334, so an elapsed time of 0.4 shows the third frame.
        foreach (var frame in current.frames) {
            frameEnd += frame.duration;
            if (elapsed >= frameEnd) continue;
            Show(frame.texture);
            return;
        }
        // Past the last frame, the clip ends through ResetPose, which also clears any lean, stun,
        // ramp flight, down and police reaction set by callers.
        ResetPose();
    }

    /// <summary>
    /// Returns to idle and clears every timed state except wheelie, the police flag and
    /// celebrationTime. Flip and the idle sprite are touched only once the renderer and library
    /// exist.
    /// </summary>
    public void ResetPose() {
        transform.localPosition = Vector3.zero;
        preparing = false;
        playingWeapon = RashWeapon.None;
        swingSoundPlayed = false;
        lean = 0.0f;
        rampFlight = 0.0f;
        down = false;
        policeReaction = 0.0f;
        stunRemaining = 0.0f;
        celebrating = false;
        current = null;
        elapsed = 0.0f;
        if (image != null) image.flipX = false;
        if (library != null && image != null) Show(library.idle);
    }

    public void SetPoliceReaction(float remaining) {
        policeReaction = Mathf.Max(0.0f, remaining);
        // For a police rider, a reaction cancels the playing clip so that Step shows the hit
        // flash.
        if (police && policeReaction > 0.0f) current = null;
    }

    public void SetLean(float amount) {
        lean = Mathf.Clamp(amount, -1.0f, 1.0f);
        if (current == null && !down) ShowLean();
    }

    /// <summary>
    /// With no clip playing, the pose is chosen in this order: stun, ramp flight, police lean above
    /// 0.12, any lean above 0.45, then wheelie or idle. A negative lean mirrors the sprite.
    /// </summary>
    private void ShowLean() {
        if (image == null || library == null) return;
        if (stunRemaining > 0.0f) {
            ShowStun();
            return;
        }
        if (rampFlight > 0.0f) {
            image.flipX = false;
            Show("airborne_tucked");
            return;
        }
        if (police && Mathf.Abs(lean) > 0.12f) {
            image.flipX = lean < 0.0f;
            Show(Mathf.Abs(lean) > 0.75f ? "police_lean_hard" : Mathf.Abs(lean) > 0.4f ? "police_lean_medium" : "police_lean_mild");
            return;
        }
        if (Mathf.Abs(lean) > 0.45f) {
            image.flipX = lean < 0.0f;
            Show("lean_static");
            return;
        }
        image.flipX = false;
        // A wheelie above 0.55 shows wheelie_01 and one above 0.08 shows wheelie_00. For police,
        // LoadFrame remaps both to police_ready.
        Show(wheelie > 0.08f ? wheelie > 0.55f ? "wheelie_01" : "wheelie_00" : library.idle);
    }

    public void SetRampFlight(float remaining) {
        rampFlight = remaining;
        // Flight interrupts only the gesture clip; every other clip keeps playing through it.
        if (remaining > 0.0f && current != null && current.name == "gesture") current = null;
        if (!down && current == null) ShowLean();
    }

    public void SetWheelie(float amount) {
        wheelie = amount;
        if (!down && current == null) ShowLean();
    }

    /// <summary>
    /// Draws a frame without changing any state, so the frame lasts only until Step or a setter
    /// redraws.
    /// </summary>
    public void ShowRecovery(string frame, bool flip = false) {
        if (image != null) image.flipX = flip;
        Show(frame);
    }

    public void SetCelebrating(bool active, float time) {
        celebrating = active;
        celebrationTime = time;
        if (!active) return;
        current = null;
        // Step checks down before celebrating, so down must be cleared here or the fallen frame
        // would win.
        down = false;
        stunRemaining = 0.0f;
        image.flipX = false;
        Show(time % 0.6f < 0.3f ? "celebrate_high" : "celebrate_low");
    }

    public void SetStunned(float remaining, bool electric = true) {
        // This is true only when the call ends a running stun, and that is the one case that
        // redraws the lean pose.
        bool wasStunned = stunRemaining > 0.0f && remaining <= 0.0f;
        stunRemaining = Mathf.Max(0.0f, remaining);
        electricStun = electric;
        // While the rider is down, the stun is recorded but not drawn, because Step shows the
        // fallen frame first.
        if (down) return;
        if (stunRemaining > 0.0f) {
            current = null;
            elapsed = 0.0f;
            image.flipX = false;
            ShowStun();
        } else if (wasStunned) ShowLean();
    }

    private void ShowStun() {
        // Elapsed counts up from a three-second start. Electric example: 2.8 s left gives elapsed
        // 0.2, and (0.2 − 0.12) × 60 / 7 floors to 0, so stun_02 shows. After that, the pulse
        // cycles 2, 3, 5, 4 every 7/60 s. A non-electric stun alternates stun_02 and stun_05 every
        // 1/6 s.
        float elapsed = Mathf.Max(0.0f, 3.0f - stunRemaining);
        string name;
        if (!electricStun)
            name = Mathf.FloorToInt(elapsed * 6.0f) % 2 == 0 ? "stun_02" : "stun_05";
        else if (elapsed < 0.12f)
            name = "stun_01";
        else {
            int[] pulse = { 2, 3, 5, 4 };
            name = "stun_0" + pulse[Mathf.FloorToInt((elapsed - 0.12f) * 60.0f / 7.0f) % 4];
        }
        Show(name);
    }

    /// <summary>
    /// Looks for a clip named prep_ plus the enum name, such as prep_Chain, and preparing makes
    /// Step loop it. When no clip matches, the current state is left untouched.
    /// </summary>
    public void PlayReady(RashWeapon weapon, bool left) {
        if (readyWeapons != null)
            foreach (var candidate in readyWeapons.clips) {
                if (candidate.name != "prep_" + weapon) continue;
                current = candidate;
                elapsed = 0.0f;
                preparing = true;
                playingWeapon = weapon;
                swingSoundPlayed = false;
                image.flipX = left;
                Show(candidate.frames[0].texture);
                return;
            }
    }

    public void PlayWeapon(RashWeapon weapon, bool left) {
        preparing = false;
        playingWeapon = weapon;
        swingSoundPlayed = false;
        if (nativeWeapons != null)
            foreach (var candidate in nativeWeapons.clips) {
                if (candidate.name != "weapon_" + weapon) continue;
                current = candidate;
                elapsed = 0.0f;
                // Native clips are mirrored the opposite way for a police rider; the built
                // fallback below is not.
                image.flipX = police ? !left : left;
                Show(candidate.frames[0].texture);
                return;
            }
        // With no native clip, a five-frame swing is built here from the club's frames: start,
        // wind-up, strike, back and start; only the timing changes by weapon.
        string[] frames;
        float[] durations;
        switch (weapon) {
            case RashWeapon.Crowbar:
                frames = new[] { "weapon_club_00", "weapon_club_01", "weapon_club_02", "weapon_club_01", "weapon_club_00" };
                durations = new[] { 0.1f, 0.26f, 0.12f, 0.2f, 0.0534f };
                break;
            case RashWeapon.Chain:
                frames = new[] { "weapon_club_00", "weapon_club_01", "weapon_club_02", "weapon_club_01", "weapon_club_00" };
                durations = new[] { 0.08f, 0.22f, 0.26f, 0.12f, 0.0534f };
                break;
            case RashWeapon.CattleProd:
                frames = new[] { "weapon_club_00", "weapon_club_01", "weapon_club_02", "weapon_club_01", "weapon_club_00" };
                durations = new[] { 0.1f, 0.22f, 0.28f, 0.08f, 0.0534f };
                break;
            default:
                frames = new[] { "weapon_club_00", "weapon_club_01", "weapon_club_02", "weapon_club_01", "weapon_club_00" };
                durations = new[] { 0.08f, 0.22f, 0.18f, 0.2f, 0.0534f };
                break;
        }
        var clipFrames = new Frame[frames.Length];
        for (int i = 0; i < clipFrames.Length; i++) clipFrames[i] = new Frame { texture = frames[i], duration = durations[i] };
        // The built clip is named like a native clip, so AttackKind reports the same string either
        // way. It lives only in current and is never added to a library.
        current = new Clip { name = "weapon_" + weapon, frames = clipFrames };
        elapsed = 0.0f;
        image.flipX = left;
        Show(frames[0]);
    }

    public bool HasNativeWeaponClip(RashWeapon weapon) {
        if (nativeWeapons != null)
            foreach (var clip in nativeWeapons.clips)
                if (clip.name == "weapon_" + weapon)
                    return true;
        return false;
    }

    public void OverrideIdle(string name) {
        // The police flag is set even without a library. It is set before ResetPose so that the
        // idle sprite is drawn through the police remapping.
        police = name == "police_idle";
        if (library == null) return;
        library.idle = name;
        ResetPose();
    }

    /// <summary>
    /// Going down drops the clip and the ready state. Clearing it resets the whole pose, but only
    /// when the rider was actually down.
    /// </summary>
    public void SetDown(bool value) {
        if (value) {
            preparing = false;
            down = true;
            current = null;
            Show("fallen_static");
        } else if (down) ResetPose();
    }

    private void OnDisable() {
        ResetPose();
    }

    /// <summary>
    /// Only sprites made by Sprite.Create are destroyed; textures loaded from Resources are left
    /// alone.
    /// </summary>
    private void OnDestroy() {
        foreach (var sprite in sprites.Values)
            if (sprite != null) Destroy(sprite);
    }
}
