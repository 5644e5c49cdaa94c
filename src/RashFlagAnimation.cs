/*
 * Shows a flag sprite from frame lists named in a JSON clip. Initialize builds sprites for the
 * main and wave lists, then ResetPose shows the first main frame. Each Step loops the main frames,
 * loops the wave frames while finishing, or holds the last main frame. CurrentFrame reports the
 * name of the frame shown, and the sprites made here are destroyed with the component.
 */
using System;
using UnityEngine;

/// Plays the flag-drop clip and returns to frame one on reset.
public sealed class RashFlagAnimation : MonoBehaviour
{
    [Serializable]
    public class Clip
    {
        public string[] frames;
        public string[] waveFrames;
        public float frameDuration;
        public float pixelsPerUnit;
        public float pivotX;
        public float pivotY;
    }

    private Clip clip;
    private Sprite[] frames;
    private Sprite[] waveFrames;
    private bool finishing;
    private SpriteRenderer image;
    private float elapsed;
    public string CurrentFrame { get; private set; }

    public void Initialize()
    {
        image = GetComponent<SpriteRenderer>();
        TextAsset text = Resources.Load<TextAsset>("RoadRash3/Flags/flag_clips");
        if (!text) return;
        clip = JsonUtility.FromJson<Clip>(text.text);
        frames = new Sprite[clip.frames.Length];
        for (int index = 0; index < frames.Length; index++)
        {
            Texture2D texture = Resources.Load<Texture2D>("RoadRash3/Flags/" + clip.frames[index]);
            frames[index] = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height),
                new Vector2(clip.pivotX, clip.pivotY), clip.pixelsPerUnit);
        }
        // A missing wave list becomes an empty array, so Step can test its length without a null
        // check.
        waveFrames = new Sprite[clip.waveFrames == null ? 0 : clip.waveFrames.Length];
        for (int index = 0; index < waveFrames.Length; index++)
        {
            Texture2D texture = Resources.Load<Texture2D>("RoadRash3/Flags/" + clip.waveFrames[index]);
            waveFrames[index] = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height),
                new Vector2(clip.pivotX, clip.pivotY), clip.pixelsPerUnit);
        }
        ResetPose();
    }

    public void ResetPose()
    {
        elapsed = 0f;
        finishing = false;
        Show(0);
    }

    public void Step(float dt, bool wave, bool finish = false)
    {
        if (frames == null || frames.Length == 0) return;
        // Switching into or out of finishing restarts the clock, so the new loop begins at its
        // first frame.
        if (finishing != finish) { elapsed = 0f; finishing = finish; }
        // Without wave, the last main frame is held and the clock does not advance.
        if (wave && finish && waveFrames.Length > 0)
        {
            elapsed += dt;
            // Example: with a frame time of 0.1 s, 4 frames and 0.45 s elapsed, the floor is 4,
            // which wraps to frame 0.
            int index = Mathf.FloorToInt(elapsed / clip.frameDuration) % waveFrames.Length;
            image.sprite = waveFrames[index];
            CurrentFrame = clip.waveFrames[index];
        }
        else if (wave)
        {
            elapsed += dt;
            Show(Mathf.FloorToInt(elapsed / clip.frameDuration) % frames.Length);
        }
        else Show(frames.Length - 1);
    }

    private void Show(int i)
    {
        // Before Initialize has loaded frames, ResetPose and Step show nothing.
        if (frames == null) return;
        image.sprite = frames[i];
        CurrentFrame = clip.frames[i];
    }

    private void OnDestroy()
    {
        // Only the created sprites are destroyed; the textures loaded from resources are left
        // alone.
        if (frames != null)
            foreach (Sprite frame in frames) if (frame) Destroy(frame);
        if (waveFrames != null)
            foreach (Sprite frame in waveFrames) if (frame) Destroy(frame);
    }
}
