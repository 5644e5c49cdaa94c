/*
 * Handles fullscreen toggling and 16:9 letterboxing. A raw Input System event hook queues
 * Alt+Enter chords. ConsumeFullscreenChord merges that queue with polled checks from both input
 * APIs. On a toggle, it suppresses menu Enter for 0.6 s so the same press does not also confirm a
 * menu. FullscreenShortcut also accepts F6 and switches mode. LayoutNow fits the attached
 * RectTransform to the centred 16:9 area every LateUpdate.
 */
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Controls;
using UnityEngine.InputSystem.LowLevel;

public sealed class RashDisplay : MonoBehaviour
{
    private static bool queued;
    private static bool enterHeld;
    private static Keyboard eventKeyboard;
    private static float suppressEnterUntil;
    public static bool SuppressMenuEnter => Time.realtimeSinceStartup < suppressEnterUntil ||
                                            AltHeld;
    private static bool AltHeld =>
        Input.GetKey(KeyCode.LeftAlt) || Input.GetKey(KeyCode.RightAlt) ||
        (Keyboard.current != null && (Keyboard.current.leftAltKey.isPressed ||
                                      Keyboard.current.rightAltKey.isPressed));

    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
    public static void InitializeShortcut()
    {
        // Clears static state and removes the handler before adding it, so repeated calls leave a
        // single subscription.
        queued = enterHeld = false;
        suppressEnterUntil = 0f;
        eventKeyboard = null;
        InputSystem.onEvent -= KeyboardEvent;
        InputSystem.onEvent += KeyboardEvent;
    }

    private static void KeyboardEvent(InputEventPtr evt, InputDevice device)
    {
        if (!(device is Keyboard keyboard) || !evt.IsA<StateEvent>()) return;
        // A different keyboard device resets the held flag, so Enter held on one device cannot
        // block a chord on another.
        if (eventKeyboard != keyboard) { eventKeyboard = keyboard; enterHeld = false; }
        bool alt = keyboard.leftAltKey.ReadValueFromEvent(evt) > .5f ||
                   keyboard.rightAltKey.ReadValueFromEvent(evt) > .5f;
        bool enter = keyboard.enterKey.ReadValueFromEvent(evt) > .5f ||
                     keyboard.numpadEnterKey.ReadValueFromEvent(evt) > .5f;
        // Queues only on Enter's up-to-down edge with Alt down. Further events while Enter stays
        // held do not queue again.
        if (alt && enter && !enterHeld) queued = true;
        enterHeld = enter;
    }

    public static bool ConsumeFullscreenChord()
    {
        // && binds tighter than ||, so only the legacy Input check needs AltHeld. The queued chord
        // or the new-API shortcut toggles on its own.
        bool toggle = queued || ShortcutPressed(Keyboard.current) || AltHeld &&
                      (Input.GetKeyDown(KeyCode.Return) ||
                       Input.GetKeyDown(KeyCode.KeypadEnter));
        // Clearing the queue makes each chord toggle once.
        queued = false;
        if (toggle) suppressEnterUntil = Time.realtimeSinceStartup + .6f;
        return toggle;
    }

    public static void ConsumeGuiShortcut(Event evt)
    {
        if (evt == null || (evt.type != EventType.KeyDown && evt.type != EventType.KeyUp) ||
            (evt.keyCode != KeyCode.Return && evt.keyCode != KeyCode.KeypadEnter)) return;
        // GUI Alt+Enter is swallowed and starts the suppression window. Plain Enter is swallowed
        // while suppression lasts.
        if (evt.alt) { suppressEnterUntil = Time.realtimeSinceStartup + .6f; evt.Use(); return; }
        if (SuppressMenuEnter) evt.Use();
    }

    public static Rect Viewport(float width, float height)
    {
        // 1920×1200 gives 1920×1080 at y offset 60. 1000×1000 gives 1000×562.5 at y offset 218.75.
        float w = Mathf.Min(width, height * 16f / 9f), h = w * 9f / 16f;
        return new Rect((width - w) * .5f, (height - h) * .5f, w, h);
    }

    public void LayoutNow()
    {
        var rt = (RectTransform)transform;
        Rect r = Viewport(Screen.width, Screen.height);
        // Anchors are fractions of the screen, so zero offsets make the rect fill exactly the
        // viewport.
        rt.anchorMin = new Vector2(r.x / Screen.width, r.y / Screen.height);
        rt.anchorMax = new Vector2(r.xMax / Screen.width, r.yMax / Screen.height);
        rt.offsetMin = rt.offsetMax = Vector2.zero;
    }

    private void LateUpdate() { LayoutNow(); }

    public static bool ShortcutPressed(Keyboard k)
    {
        // Alt may be held or pressed this frame, but Enter must be pressed this frame.
        return k != null && (k.leftAltKey.isPressed || k.rightAltKey.isPressed ||
                             k.leftAltKey.wasPressedThisFrame ||
                             k.rightAltKey.wasPressedThisFrame) &&
               (k.enterKey.wasPressedThisFrame || k.numpadEnterKey.wasPressedThisFrame);
    }

    public static bool FullscreenShortcut()
    {
        if (!ConsumeFullscreenChord() && !Input.GetKeyDown(KeyCode.F6) &&
            Keyboard.current?.f6Key.wasPressedThisFrame != true) return false;
        ToggleFullscreen();
        return true;
    }

    public static void ToggleFullscreen()
    {
        Debug.Log("RASH_DISPLAY_MODE: " + (Screen.fullScreen ? "WINDOWED" : "FULLSCREEN"));
        if (Screen.fullScreen)
        {
            // The windowed height is 80% of the display height, capped at 720. A 1080 display
            // gives 1280×720, and a 768 display gives 1092×614.
            int h = Mathf.Min(720, Mathf.FloorToInt(Screen.currentResolution.height * .8f));
            Screen.SetResolution(Mathf.RoundToInt(h * 16f / 9f), h,
                                 FullScreenMode.Windowed);
        }
        else Screen.SetResolution(Screen.currentResolution.width,
                                  Screen.currentResolution.height,
                                  FullScreenMode.FullScreenWindow);
    }
}
