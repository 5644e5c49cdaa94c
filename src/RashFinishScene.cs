/*
 * Plays one end-of-race clip at a time. Begin picks a clip entry from a JSON library for an
 * outcome, loads its sorted texture frames and an optional effects sound, and resets the clock.
 * Step advances that clock and stops the audio once Duration is reached, while CurrentFrame and
 * Draw map the clock to a frame on screen. Begin calls Clear first, so only one clip's resources
 * are held. The library is read on first use and is shared by VariantCount and Begin.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// Plays the end-of-race animation clips and their effects audio.
public sealed class RashFinishScene : MonoBehaviour
{
    /// <summary>
    /// Holds the last variant played for each outcome, so a random pick can avoid repeating it on
    /// the next Begin for that outcome.
    /// </summary>
    private readonly Dictionary<Outcome, int> previous = new Dictionary<Outcome, int>();

    public enum Outcome
    {
        Win,
        Lose,
        Wreck,
        Arrest,
        LevelClear
    }

    [Serializable]
    public class Clip
    {
        public string category;
        public string path;
        public int variant;
        public int frames;
        public float frameSeconds;
    }

    [Serializable]
    private class Library
    {
        public Clip[] clips;
    }

    private Library library;
    private Texture2D[] frames;
    private AudioSource effects;
    private Clip clip;
    private float elapsed;
    private bool audioPaused;

    private void Awake()
    {
        GameObject audioObject = new GameObject("Original cutscene effects");
        audioObject.transform.SetParent(transform, false);
        effects = audioObject.AddComponent<AudioSource>();
        effects.playOnAwake = false;
        effects.spatialBlend = 0f;
        effects.volume = 0.8f;
    }

    private void LoadLibrary()
    {
        if (library != null) return;
        TextAsset asset = Resources.Load<TextAsset>("RoadRash3/Scenes/Native/ending_clips");
        // A missing asset gives an empty clip list, so later lookups find no entries instead of
        // hitting a null library.
        library = asset ? JsonUtility.FromJson<Library>(asset.text) : new Library { clips = new Clip[0] };
    }

    public int VariantCount(Outcome category)
    {
        LoadLibrary();
        int count = 0;
        // An entry matches when its category string equals the enum name, such as "Wreck".
        foreach (Clip item in library.clips) if (item.category == category.ToString()) count++;
        return count;
    }

    public int FrameCount { get { return frames == null ? 0 : frames.Length; } }
    public float Duration { get { return clip == null ? 0f : FrameCount * clip.frameSeconds; } }
    public bool Complete { get { return elapsed >= Duration; } }
    public Outcome Category { get; private set; }
    public int Variant { get { return clip == null ? -1 : clip.variant; } }
    public AudioClip Effects { get { return effects ? effects.clip : null; } }

    public void Begin(bool won) { Begin(won ? Outcome.Win : Outcome.Lose); }

    public void Begin(Outcome category, int variant = -1)
    {
        Clear();
        LoadLibrary();
        Category = category;
        List<Clip> choices = new List<Clip>();
        foreach (Clip item in library.clips) if (item.category == category.ToString()) choices.Add(item);
        // With no entry for the outcome, clip stays null after Clear, so Duration is 0 and
        // Complete is true at once.
        if (choices.Count == 0) return;
        // A negative variant asks for a random pick; a requested variant that is not found falls
        // back to the first matching entry.
        if (variant < 0)
        {
            // Example: with variants 0, 1 and 2 and variant 1 played last, the pick is from 0 and
            // 2; if only variant 1 exists, the filter is empty and the full list is used.
            int excluded = previous.TryGetValue(category, out int last) ? last : -1;
            List<Clip> alternatives = choices.FindAll(item => item.variant != excluded);
            if (alternatives.Count == 0) alternatives = choices;
            clip = alternatives[UnityEngine.Random.Range(0, alternatives.Count)];
        }
        else clip = choices.Find(item => item.variant == variant) ?? choices[0];
        previous[category] = clip.variant;
        frames = Resources.LoadAll<Texture2D>(clip.path);
        // Frames are put in ordinal name order, so playback order depends only on the asset names.
        Array.Sort(frames, (a, b) => string.CompareOrdinal(a.name, b.name));
        foreach (Texture2D frame in frames) frame.filterMode = FilterMode.Point;
        effects.clip = Resources.Load<AudioClip>(clip.path + "/effects");
        if (effects.clip) effects.Play();
        elapsed = 0f;
    }

    public void Step(float dt)
    {
        elapsed += Mathf.Max(0f, dt);
        // Audio is cut when the frame clock reaches Duration, even if the sound runs longer.
        if (Complete && effects) effects.Stop();
    }

    public void SetPaused(bool value)
    {
        if (audioPaused == value) return;
        audioPaused = value;
        if (value) effects.Pause(); else effects.UnPause();
    }

    public void Clear()
    {
        if (effects)
        {
            effects.Stop();
            // The clip is detached from the source before it is unloaded.
            if (effects.clip) { AudioClip old = effects.clip; effects.clip = null; Resources.UnloadAsset(old); }
        }
        if (frames != null) foreach (Texture2D frame in frames) if (frame) Resources.UnloadAsset(frame);
        frames = null;
        clip = null;
        elapsed = 0f;
        audioPaused = false;
    }

    public Texture2D CurrentFrame
    {
        get
        {
            if (FrameCount == 0) return null;
            // The index is elapsed time divided by frame time, held on the last frame. With 12
            // frames of 0.1 s, 0.35 s gives frame 3 and 5 s gives frame 11.
            return frames[Mathf.Min(FrameCount - 1, (int)(elapsed / clip.frameSeconds))];
        }
    }

    public void Draw(float width, float height, string continueHint = "ENTER / ESC - CONTINUE")
    {
        GUI.DrawTexture(new Rect(0, 0, width, height), Texture2D.blackTexture);
        if (CurrentFrame)
            GUI.DrawTexture(new Rect(0, 0, width, height), CurrentFrame, ScaleMode.StretchToFill);
        // The hint sits in the middle 40% of the width near the bottom. Its font scales with
        // height, so 720 gives 18, with 12 as the floor.
        GUI.Label(new Rect(width * 0.30f, height * 0.92f, width * 0.40f, height * 0.06f), continueHint,
            new GUIStyle(GUI.skin.label)
                { alignment = TextAnchor.MiddleCenter, fontSize = Mathf.Max(12, (int)(height * 0.026f)),
                  normal = { textColor = Color.white } });
    }
}
