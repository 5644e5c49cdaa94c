using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Controls;
using KeyCode = UnityEngine.KeyCode;

/// <summary>First-use hardware identity for a USB controller. Physical positions are stored, not Road Rash names.</summary>
public sealed class RashControllerInput
{
    /// <summary>
    /// Stores control paths relative to the device, plus the unit vectors the movement control
    /// reported while right and up were held. The defaults assume the control already reads right
    /// as +x and up as +y.
    /// </summary>
    [Serializable]
    public class Profile
    {
        public string brake, gas, attack, start, movement;
        public Vector2 right = Vector2.right, up = Vector2.up;
    }

    /// <summary>
    /// If any of these keys is pressed or held in a frame, Poll switches to the keyboard source and
    /// blocks a switch back to the controller in that same frame.
    /// </summary>
    static readonly KeyCode[] KeyboardActions =
    {
        KeyCode.A, KeyCode.S, KeyCode.D, KeyCode.LeftArrow, KeyCode.RightArrow, KeyCode.UpArrow, KeyCode.DownArrow,
        KeyCode.Return, KeyCode.KeypadEnter, KeyCode.Escape, KeyCode.P, KeyCode.R, KeyCode.F1, KeyCode.F2, KeyCode.F4, KeyCode.F5
    };

    public bool KeyboardActive { get; private set; } = true;
    /// <summary>
    /// The extra actions below are exposed only while a standard gamepad is the active source and
    /// setup is not running; otherwise each of them reads false.
    /// </summary>
    public bool ModernLayout => !KeyboardActive && active is Gamepad && !SetupActive;
    public bool KickPressed => ModernLayout && kick;
    public bool UpperAttackPressed => ModernLayout && upper;
    public bool UpperAttackHeld => ModernLayout && upperHeld;
    public bool NitroPressed => ModernLayout && nitro;
    public bool GesturePressed => ModernLayout && gesture;
    public bool HornPressed => ModernLayout && horn;
    public bool ArtTogglePressed => ModernLayout && artToggle;
    /// <summary>
    /// Keyboard A and Enter always count here, even while a controller is active; controller select
    /// counts only once the controller is the active source.
    /// </summary>
    public bool SelectPressed => KeyboardDown(KeyCode.A) || KeyboardDown(KeyCode.Return) || KeyboardDown(KeyCode.KeypadEnter) ||
        (!KeyboardActive && menuSelect);
    public bool BackPressed => KeyboardDown(KeyCode.D) || KeyboardDown(KeyCode.Escape) || (!KeyboardActive && menuBack);
    /// <summary>
    /// A gamepad whose layout contains "Dual" or whose manufacturer matches the vendor string gets
    /// one family, and any other gamepad gets a second. A non-gamepad controller gets a third. The
    /// `?? ""` covers a missing manufacturer.
    /// </summary>
    public RashInputFamily PromptFamily => KeyboardActive || active == null ? RashInputFamily.Keyboard :
        active is Gamepad ? active.layout.IndexOf("Dual", StringComparison.OrdinalIgnoreCase) >= 0 ||
            (active.description.manufacturer ?? "").IndexOf("Sony", StringComparison.OrdinalIgnoreCase) >= 0 ?
            RashInputFamily.PlayStation : RashInputFamily.Xbox : RashInputFamily.Genesis;
    public RashInputPrompts Prompts => new RashInputPrompts(PromptFamily);
    /// <summary>
    /// Returns the active device only while it is a gamepad that is still added; otherwise it falls
    /// back to Gamepad.current, which may be null or a different pad.
    /// </summary>
    public Gamepad ActiveGamepad => active as Gamepad is { added: true } ? (Gamepad)active : Gamepad.current;

    /// <summary>
    /// Only the keys in KeyboardActions are mapped; any other key returns null, so callers fall
    /// back to the legacy Input query alone.
    /// </summary>
    static KeyControl KeyboardKey(KeyCode key)
    {
        var keyboard = Keyboard.current;
        if (keyboard == null) return null;
        switch (key)
        {
            case KeyCode.A: return keyboard.aKey; case KeyCode.S: return keyboard.sKey; case KeyCode.D: return keyboard.dKey; case KeyCode.P: return keyboard.pKey;
            case KeyCode.R: return keyboard.rKey; case KeyCode.LeftArrow: return keyboard.leftArrowKey; case KeyCode.RightArrow: return keyboard.rightArrowKey;
            case KeyCode.UpArrow: return keyboard.upArrowKey; case KeyCode.DownArrow: return keyboard.downArrowKey; case KeyCode.Return: return keyboard.enterKey;
            case KeyCode.KeypadEnter: return keyboard.numpadEnterKey; case KeyCode.Escape: return keyboard.escapeKey; case KeyCode.F1: return keyboard.f1Key;
            case KeyCode.F2: return keyboard.f2Key; case KeyCode.F4: return keyboard.f4Key; case KeyCode.F5: return keyboard.f5Key; default: return null;
        }
    }
    /// <summary>
    /// Checks both the legacy input manager and the Input System, so a key registers under either
    /// backend.
    /// </summary>
    static bool KeyboardHeld(KeyCode key) => Input.GetKey(key) || KeyboardKey(key)?.isPressed == true;
    /// <summary>
    /// Both Enter keys read as not pressed while RashDisplay.SuppressMenuEnter is set.
    /// </summary>
    static bool KeyboardDown(KeyCode key) => ((key == KeyCode.Return || key == KeyCode.KeypadEnter) && RashDisplay.SuppressMenuEnter) ? false :
        (Input.GetKeyDown(key) || KeyboardKey(key)?.wasPressedThisFrame == true);

    /// <summary>
    /// `active` is the device read for play, and `setupDevice` is the one being configured.
    /// </summary>
    InputDevice active, setupDevice;
    Profile setup;
    /// <summary>
    /// Setup step 0–5: brake, gas, attack, start, right, up.
    /// </summary>
    int phase;
    /// <summary>
    /// `released` makes setup wait for a neutral device between steps, so one press cannot fill two
    /// steps. `consume` makes Poll ignore the device after setup until it goes neutral.
    /// </summary>
    bool released, consume, previousConnected;
    /// <summary>
    /// `previousDirections` holds last frame's padMovement and feeds the direction edges and
    /// activity checks.
    /// </summary>
    Vector2 padMovement, previousDirections;
    bool gas, brake, attack, menuSelect, menuBack, kick, upper, upperHeld, nitro, gesture, horn, artToggle;
    readonly Dictionary<int, Profile> profiles = new Dictionary<int, Profile>();
    /// <summary>
    /// Holds the unscaled time at which a held left, right, up or down direction may emit its next
    /// edge.
    /// </summary>
    readonly float[] repeatAt = new float[4];
    readonly HashSet<KeyCode> edges = new HashSet<KeyCode>();
    public bool SetupActive { get; private set; }
    public bool Disconnected { get; private set; }
    public int SetupPhase => phase;
    public string DeviceName => setupDevice?.displayName ?? active?.displayName ?? "USB CONTROLLER";
    /// <summary>
    /// The phase is clamped, so phase 6 after completion still indexes the last prompt.
    /// </summary>
    public string SetupPrompt => new[] { "PRESS A FOR BRAKE", "PRESS B FOR ACCELERATE", "PRESS C FOR ATTACK", "PRESS START", "HOLD RIGHT", "HOLD UP" }[Mathf.Clamp(phase, 0, 5)];
    /// <summary>
    /// Opposite keys cancel: holding right, left and up gives (0, 1).
    /// </summary>
    public Vector2 Movement => KeyboardActive ? new Vector2((KeyboardHeld(KeyCode.RightArrow) ? 1 : 0) - (KeyboardHeld(KeyCode.LeftArrow) ? 1 : 0),
        (KeyboardHeld(KeyCode.UpArrow) ? 1 : 0) - (KeyboardHeld(KeyCode.DownArrow) ? 1 : 0)) : padMovement;
    /// <summary>
    /// The controller only maps S to gas, A to brake and D to attack.
    /// </summary>
    public bool Held(KeyCode key) => KeyboardHeld(key) || (!KeyboardActive && ((key == KeyCode.S && gas) || (key == KeyCode.A && brake) || (key == KeyCode.D && attack)));
    public bool Down(KeyCode key) => KeyboardDown(key) || (!KeyboardActive && edges.Contains(key));
    /// <summary>
    /// Accepts gamepads, joysticks, and HID devices that expose at least one non-noisy 2D control.
    /// </summary>
    static bool Candidate(InputDevice d)
    {
        if (!d.added || !d.enabled || d is Keyboard || d is Mouse || d is Pen || d is Touchscreen) return false;
        return d is Gamepad || d is Joystick || (d.description.interfaceName == "HID" && FindMovement(d) != null);
    }
    /// <summary>
    /// On a gamepad this picks the d-pad when it is deflected past 0.1 squared, otherwise the left
    /// stick. Elsewhere it picks the most deflected 2D control. The comparison is strict, so with
    /// nothing deflected the first control found wins.
    /// </summary>
    static Vector2Control FindMovement(InputDevice d)
    {
        if (d is Gamepad g) return g.dpad.ReadValue().sqrMagnitude > 0.1f ? g.dpad : g.leftStick;
        Vector2Control best = null; float bestMagnitude = -1f;
        foreach (var c in d.allControls)
            if (c is Vector2Control v && !c.noisy && (v.ReadValue().sqrMagnitude > bestMagnitude))
            { best = v; bestMagnitude = v.ReadValue().sqrMagnitude; }
        return best;
    }
    /// <summary>
    /// Skips synthetic and noisy buttons and d-pad sub-buttons, so a d-pad direction is never
    /// recorded as a button.
    /// </summary>
    static ButtonControl Pressed(InputDevice d)
    {
        foreach (var c in d.allControls)
            if (c is ButtonControl button && !button.synthetic && !button.noisy && !(button.parent is DpadControl) && button.wasPressedThisFrame) return button;
        return null;
    }
    /// <summary>
    /// D-pad buttons count here. The axis threshold of 0.1 squared is about 0.32 in magnitude.
    /// </summary>
    static bool Neutral(InputDevice d)
    {
        foreach (var c in d.allControls)
            if (c is ButtonControl button && !button.synthetic && !button.noisy && button.isPressed) return false;
        var axis = FindMovement(d);
        return axis == null || axis.ReadValue().sqrMagnitude < 0.1f;
    }
    /// <summary>
    /// Strips the device path and its slash, so "/MyPad/button3" becomes "button3" and a profile
    /// fits any instance of the device.
    /// </summary>
    static string Relative(InputControl c) => c.path.Substring(c.device.path.Length + 1);
    /// <summary>
    /// Identical models share one key: a 64-character uppercase hex SHA-256 digest of the
    /// description fields, with a prefix.
    /// </summary>
    static string ProfileKey(InputDevice d)
    {
        string identity = d.description.interfaceName + "|" + d.description.manufacturer + "|" + d.description.product + "|" + d.description.capabilities;
        using (SHA256 sha = SHA256.Create()) return "RASH_PAD_" + BitConverter.ToString(sha.ComputeHash(Encoding.UTF8.GetBytes(identity))).Replace("-", "");
    }
    /// <summary>
    /// A missing profile is cached as null, so PlayerPrefs is read once per device id; PollSetup
    /// overwrites the entry when setup finishes.
    /// </summary>
    Profile Saved(InputDevice d)
    {
        if (profiles.TryGetValue(d.deviceId, out var saved)) return saved;
        string json = PlayerPrefs.GetString(ProfileKey(d), "");
        saved = string.IsNullOrEmpty(json) ? null : JsonUtility.FromJson<Profile>(json);
        profiles[d.deviceId] = saved;
        return saved;
    }
    static ButtonControl Button(InputDevice d, string path) => string.IsNullOrEmpty(path) ? null : d.TryGetChildControl<ButtonControl>(path);

    /// <summary>
    /// A null device means the first candidate that presses a button is adopted.
    /// </summary>
    public void BeginSetup(InputDevice device = null)
    {
        SetupActive = true; phase = 0; setup = new Profile(); setupDevice = device; released = false; padMovement = Vector2.zero;
        gas = brake = attack = false; edges.Clear();
    }

    /// <summary>
    /// The partial profile is discarded and nothing is saved. `consume` keeps the held controller
    /// silent until it goes neutral.
    /// </summary>
    public void CancelSetup() { SetupActive = false; consume = true; }

    void PollSetup()
    {
        if (KeyboardDown(KeyCode.Escape)) { CancelSetup(); return; }
        // If the device is unplugged mid-setup, setup restarts from brake and accepts any device.
        if (setupDevice != null && !setupDevice.added) { setupDevice = null; phase = 0; setup = new Profile(); released = false; }
        if (setupDevice == null)
            foreach (var d in InputSystem.devices)
                if (Candidate(d) && Pressed(d) != null) { setupDevice = d; setup.brake = Relative(Pressed(d)); phase = 1; released = false; return; }
        if (setupDevice == null) return;
        if (!released) { if (Neutral(setupDevice)) released = true; return; }
        if (phase < 4)
        {
            var pressed = Pressed(setupDevice);
            if (pressed == null) return;
            string path = Relative(pressed);
            // Rejects a button already assigned, so the four roles get distinct buttons.
            if (path == setup.brake || path == setup.gas || path == setup.attack || path == setup.start) return;
            if (phase == 0) setup.brake = path; else if (phase == 1) setup.gas = path; else if (phase == 2) setup.attack = path; else setup.start = path;
        }
        else
        {
            var axis = FindMovement(setupDevice);
            if (axis == null) return;
            Vector2 value = axis.ReadValue();
            // Needs a deflection of at least about 0.71 in magnitude.
            if (value.sqrMagnitude < 0.5f) return;
            if (phase == 4) { setup.movement = Relative(axis); setup.right = value.normalized; }
            else if (Relative(axis) != setup.movement || Mathf.Abs(Vector2.Dot(value.normalized, setup.right)) > 0.3f) return;
            else setup.up = value.normalized;
        }
        phase++; released = false;
        // Saves and caches the profile and makes the device active. `consume` stops the still-held
        // up input from acting as movement.
        if (phase >= 6)
        {
            PlayerPrefs.SetString(ProfileKey(setupDevice), JsonUtility.ToJson(setup)); PlayerPrefs.Save();
            profiles[setupDevice.deviceId] = setup; active = setupDevice; SetupActive = false; consume = true;
            previousDirections = Vector2.zero;
        }
    }

    /// <summary>
    /// Must run once per frame before any query. offerGenericSetup lets a profileless non-gamepad
    /// start setup by pressing a button. menuMode maps A and D edges to select and back, and it
    /// suppresses the gas edge and the extra gamepad actions.
    /// </summary>
    public void Poll(bool offerGenericSetup = false, bool menuMode = false)
    {
        edges.Clear(); gas = brake = attack = menuSelect = menuBack = kick = upper = upperHeld = nitro = gesture = horn = artToggle = false;
        padMovement = Vector2.zero; Disconnected = false;
        if (SetupActive) { PollSetup(); return; }

        bool keyboard = false;
        foreach (KeyCode key in KeyboardActions)
            if (KeyboardDown(key) || KeyboardHeld(key)) { keyboard = true; break; }
        if (keyboard) KeyboardActive = true;

        // Disconnected is true only for the one poll in which a device connected last poll has
        // vanished and the keyboard is not active.
        if (active != null && (!active.added || !active.enabled)) { Disconnected = previousConnected && !KeyboardActive; active = null; previousDirections = Vector2.zero; }
        foreach (var d in InputSystem.devices)
        {
            if (!Candidate(d)) continue;
            var axis = FindMovement(d);
            bool activity = Pressed(d) != null || (axis != null && axis.ReadValue().sqrMagnitude > 0.15f);
            // A candidate is taken when none is active or when it shows activity; with several
            // active, the last in device order wins.
            if (active == null || activity) active = d;
            // The return skips the rest of this frame's polling.
            if (offerGenericSetup && !keyboard && !(d is Gamepad) && Saved(d) == null && Pressed(d) != null) { BeginSetup(d); return; }
        }
        previousConnected = active != null; if (active == null) return;

        if (consume) { if (Neutral(active)) consume = false; return; }

        Profile profile = Saved(active);
        ButtonControl gasButton, brakeButton, attackButton, startButton;
        // Movement is projected onto the recorded axes. If right read (0,-1) and up read (1,0),
        // then a reading of (0,-1) gives x = 1 and y = 0, which is right.
        if (profile != null)
        {
            gasButton = Button(active, profile.gas); brakeButton = Button(active, profile.brake); attackButton = Button(active, profile.attack); startButton = Button(active, profile.start);
            Vector2 local = active.TryGetChildControl<Vector2Control>(profile.movement)?.ReadValue() ?? Vector2.zero;
            padMovement = new Vector2(Vector2.Dot(local, profile.right), Vector2.Dot(local, profile.up));
        }
        else if (active is Gamepad pad)
        {
            gasButton = pad.rightTrigger; brakeButton = pad.leftTrigger; attackButton = pad.buttonEast; startButton = pad.startButton;
            padMovement = pad.dpad.ReadValue().sqrMagnitude > 0.1f ? pad.dpad.ReadValue() : pad.leftStick.ReadValue();
        }
        else return;
        padMovement = Vector2.ClampMagnitude(padMovement, 1f);
        // A dead zone of 0.2 applied after clamping to unit length.
        if (padMovement.magnitude < 0.2f) padMovement = Vector2.zero;
        // Gamepads use their south and east buttons for menus; profiled non-gamepads use brake and
        // attack.
        var select = (active as Gamepad)?.buttonSouth ?? brakeButton;
        var back = (active as Gamepad)?.buttonEast ?? attackButton;
        menuSelect = (select != null && select.wasPressedThisFrame) || (startButton != null && startButton.wasPressedThisFrame);
        menuBack = back != null && back.wasPressedThisFrame;
        bool physicalPress = false;
        if (active is Gamepad modern)
        {
            physicalPress = modern.buttonSouth.wasPressedThisFrame || modern.buttonNorth.wasPressedThisFrame || modern.buttonWest.wasPressedThisFrame ||
                modern.leftShoulder.wasPressedThisFrame || modern.rightShoulder.wasPressedThisFrame || modern.selectButton.wasPressedThisFrame;
            artToggle = modern.selectButton.wasPressedThisFrame;
            if (!menuMode)
            {
                kick = modern.buttonSouth.wasPressedThisFrame; upper = modern.buttonNorth.wasPressedThisFrame;
                upperHeld = modern.buttonNorth.isPressed; nitro = modern.buttonWest.wasPressedThisFrame;
                gesture = modern.leftShoulder.wasPressedThisFrame; horn = modern.rightShoulder.wasPressedThisFrame;
            }
        }
        // Movement counts as activity only beyond 0.25 magnitude and when it changed by more than
        // 0.25 since last frame, so a resting drifting stick does not take focus.
        bool controllerActivity = menuSelect || menuBack ||
            (gasButton != null && gasButton.wasPressedThisFrame) ||
            (brakeButton != null && brakeButton.wasPressedThisFrame) ||
            (attackButton != null && attackButton.wasPressedThisFrame) ||
            (startButton != null && startButton.wasPressedThisFrame) ||
            physicalPress ||
            (padMovement.sqrMagnitude > 0.0625f && (padMovement - previousDirections).sqrMagnitude > 0.0625f);
        if (!keyboard && controllerActivity) KeyboardActive = false;
        gas = gasButton != null && gasButton.isPressed; brake = brakeButton != null && brakeButton.isPressed; attack = attackButton != null && attackButton.isPressed;
        if (!menuMode && gasButton != null && gasButton.wasPressedThisFrame) edges.Add(KeyCode.S);
        if (menuMode ? menuSelect : (brakeButton != null && brakeButton.wasPressedThisFrame)) edges.Add(KeyCode.A);
        if (menuMode ? menuBack : (attackButton != null && attackButton.wasPressedThisFrame)) edges.Add(KeyCode.D);
        if (startButton != null && startButton.wasPressedThisFrame) edges.Add(KeyCode.Return);
        // The order is left, right, up, down, matching `directions`; a positive value means
        // deflected that way.
        float[] values = { -padMovement.x, padMovement.x, padMovement.y, -padMovement.y };
        float[] previous = { -previousDirections.x, previousDirections.x, previousDirections.y, -previousDirections.y };
        KeyCode[] directions = { KeyCode.LeftArrow, KeyCode.RightArrow, KeyCode.UpArrow, KeyCode.DownArrow };
        for (int i = 0; i < 4; i++)
            if (values[i] > 0.55f)
            {
                bool first = previous[i] <= 0.55f;
                // The first crossing of 0.55 emits at once and the next edge comes 0.35 s later,
                // then every 0.12 s. Held from t=0, edges fire near 0, 0.35, 0.47 and 0.59,
                // limited by frame timing.
                if (first || Time.unscaledTime >= repeatAt[i]) { edges.Add(directions[i]); repeatAt[i] = Time.unscaledTime + (first ? 0.35f : 0.12f); }
            }
        previousDirections = padMovement;
    }
}
