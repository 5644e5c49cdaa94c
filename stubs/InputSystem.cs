// Stand-in for Unity's Input System package: devices and controls that read the state the host sets, and recorded output.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using UnityEngine.InputSystem.Controls;
using UnityEngine.InputSystem.LowLevel;

namespace UnityEngine.InputSystem
{
    public struct InputDeviceDescription
    {
        public string interfaceName, manufacturer, product, capabilities;
    }

    public class InputControl
    {
        internal readonly List<InputControl> children = new List<InputControl>();
        internal string name { get; set; }
        public InputDevice device { get; internal set; }
        public InputControl parent { get; internal set; }
        public bool noisy { get; internal set; }
        public bool synthetic { get; internal set; }
        public string path => (parent != null ? parent.path : "") + "/" + name;

        internal T Add<T>(T child, string childName) where T : InputControl
        {
            child.name = childName; child.parent = this; child.device = device ?? this as InputDevice;
            children.Add(child);
            return child;
        }
    }

    public class InputDevice : InputControl
    {
        static int nextId = 1;
        /// <summary>
        /// Each device takes its id from a counter when it is constructed, whether or not it is
        /// ever connected, whereas the Input System gives a device its id when the device is added
        /// to the system.
        /// </summary>
        public int deviceId { get; } = nextId++;
        public bool added { get; internal set; }
        public bool enabled { get; internal set; } = true;
        public string layout { get; internal set; }
        public string displayName { get; internal set; }
        public InputDeviceDescription description { get; set; }
        public readonly List<byte[]> Commands = new List<byte[]>();

        public IReadOnlyList<InputControl> allControls
        {
            get
            {
                var all = new List<InputControl>();
                void Walk(InputControl c) { foreach (var child in c.children) { all.Add(child); Walk(child); } }
                Walk(this);
                return all;
            }
        }

        /// <summary>
        /// Each part of the path is matched exactly and case-sensitively against child names, with
        /// no wildcards, unlike the Input System, which matches control paths case-insensitively.
        /// </summary>
        public TControl TryGetChildControl<TControl>(string childPath) where TControl : InputControl
        {
            InputControl c = this;
            foreach (string part in childPath.Split('/'))
                c = c?.children.Find(x => x.name == part);
            return c as TControl;
        }

        public long ExecuteCommand<TCommand>(ref TCommand command) where TCommand : struct, IInputDeviceCommandInfo
        {
            // A removed device takes no commands.
            if (!added) return -1;
            Commands.Add(MemoryMarshal.AsBytes(MemoryMarshal.CreateSpan(ref command, 1)).ToArray());
            return 0;
        }
    }

    public sealed class Keyboard : InputDevice
    {
        readonly Dictionary<KeyCode, KeyControl> keys = new Dictionary<KeyCode, KeyControl>();
        public static Keyboard current { get; internal set; }

        public Keyboard()
        {
            name = layout = displayName = "Keyboard";
            // Each key control is named by its KeyCode name, such as "A" or "Return", unlike the
            // Input System, whose keyboard names its keys in lower case, such as "a" or "enter".
            foreach (KeyCode code in Enum.GetValues(typeof(KeyCode)))
                if (code != KeyCode.None) keys[code] = Add(new KeyControl { keyCode = code }, code.ToString());
        }

        public KeyControl aKey => keys[KeyCode.A];
        public KeyControl sKey => keys[KeyCode.S];
        public KeyControl dKey => keys[KeyCode.D];
        public KeyControl pKey => keys[KeyCode.P];
        public KeyControl rKey => keys[KeyCode.R];
        public KeyControl leftArrowKey => keys[KeyCode.LeftArrow];
        public KeyControl rightArrowKey => keys[KeyCode.RightArrow];
        public KeyControl upArrowKey => keys[KeyCode.UpArrow];
        public KeyControl downArrowKey => keys[KeyCode.DownArrow];
        public KeyControl enterKey => keys[KeyCode.Return];
        public KeyControl numpadEnterKey => keys[KeyCode.KeypadEnter];
        public KeyControl escapeKey => keys[KeyCode.Escape];
        public KeyControl leftAltKey => keys[KeyCode.LeftAlt];
        public KeyControl rightAltKey => keys[KeyCode.RightAlt];
        public KeyControl f1Key => keys[KeyCode.F1];
        public KeyControl f2Key => keys[KeyCode.F2];
        public KeyControl f4Key => keys[KeyCode.F4];
        public KeyControl f5Key => keys[KeyCode.F5];
        public KeyControl f6Key => keys[KeyCode.F6];
    }

    /// <summary>
    /// These devices have no controls in this stub, unlike the Input System's mouse, pen and
    /// touchscreen, which have controls such as a position.
    /// </summary>
    public sealed class Mouse : InputDevice { }
    public sealed class Pen : InputDevice { }
    public sealed class Touchscreen : InputDevice { }

    public class Gamepad : InputDevice
    {
        public static Gamepad current { get; internal set; }
        public ButtonControl buttonSouth { get; }
        public ButtonControl buttonEast { get; }
        public ButtonControl buttonWest { get; }
        public ButtonControl buttonNorth { get; }
        public ButtonControl leftShoulder { get; }
        public ButtonControl rightShoulder { get; }
        public ButtonControl leftTrigger { get; }
        public ButtonControl rightTrigger { get; }
        public ButtonControl startButton { get; }
        public ButtonControl selectButton { get; }
        public DpadControl dpad { get; }
        public StickControl leftStick { get; }
        public float LowMotor { get; private set; }
        public float HighMotor { get; private set; }

        /// <summary>
        /// Only these buttons, the d-pad and the left stick are built, unlike the Input System's
        /// gamepad, which also has a right stick and stick buttons.
        /// </summary>
        public Gamepad()
        {
            name = layout = displayName = "Gamepad";
            buttonSouth = Add(new ButtonControl(), "buttonSouth"); buttonEast = Add(new ButtonControl(), "buttonEast");
            buttonWest = Add(new ButtonControl(), "buttonWest"); buttonNorth = Add(new ButtonControl(), "buttonNorth");
            leftShoulder = Add(new ButtonControl(), "leftShoulder"); rightShoulder = Add(new ButtonControl(), "rightShoulder");
            leftTrigger = Add(new ButtonControl(), "leftTrigger"); rightTrigger = Add(new ButtonControl(), "rightTrigger");
            startButton = Add(new ButtonControl(), "start"); selectButton = Add(new ButtonControl(), "select");
            dpad = Add(new DpadControl(), "dpad"); dpad.Build();
            leftStick = Add(new StickControl(), "leftStick");
        }

        /// <summary>
        /// The speeds are only stored for reading back, unlike the Input System, where this call
        /// sends a rumble command to the device.
        /// </summary>
        public virtual void SetMotorSpeeds(float low, float high) { LowMotor = low; HighMotor = high; }
    }

    // A generic HID controller: a trigger, numbered buttons, a stick and a hat switch.
    public sealed class Joystick : InputDevice
    {
        public Joystick()
        {
            name = layout = "Joystick"; displayName = "USB Joystick";
            description = new InputDeviceDescription { interfaceName = "HID", manufacturer = "Generic", product = "USB Joystick" };
            Add(new ButtonControl(), "trigger");
            for (int i = 2; i <= 6; i++) Add(new ButtonControl(), "button" + i);
            Add(new StickControl(), "stick");
            Add(new DpadControl(), "hat").Build();
        }
    }

    public static class InputSystem
    {
        internal static readonly List<InputDevice> list = new List<InputDevice>();
        public static IReadOnlyList<InputDevice> devices => list;
        public static event Action<InputEventPtr, InputDevice> onEvent;
        internal static void Raise(InputEventPtr evt, InputDevice device) { onEvent?.Invoke(evt, device); }
    }
}

namespace UnityEngine.InputSystem.Controls
{
    public class ButtonControl : InputControl
    {
        internal float value, previous;
        internal virtual float ReadValue() => value;
        public bool isPressed => ReadValue() >= .5f;
        public bool wasPressedThisFrame => isPressed && previousValue < .5f;
        internal virtual float previousValue => previous;
        public float ReadValueFromEvent(InputEventPtr evt) => evt.Read(this);
    }

    // Keys read the keys the host holds, shared with the legacy input manager.
    public sealed class KeyControl : ButtonControl
    {
        internal KeyCode keyCode;
        internal override float ReadValue() => Input.held.Contains(keyCode) ? 1f : 0f;
        internal override float previousValue => Input.previous.Contains(keyCode) ? 1f : 0f;
    }

    public class Vector2Control : InputControl
    {
        internal Vector2 value;
        public virtual Vector2 ReadValue() => value;
    }

    public sealed class StickControl : Vector2Control { }

    public sealed class DpadControl : Vector2Control
    {
        internal ButtonControl up { get; private set; }
        internal ButtonControl down { get; private set; }
        internal ButtonControl left { get; private set; }
        internal ButtonControl right { get; private set; }

        internal void Build()
        {
            up = Add(new ButtonControl(), "up"); down = Add(new ButtonControl(), "down");
            left = Add(new ButtonControl(), "left"); right = Add(new ButtonControl(), "right");
        }

        public override Vector2 ReadValue() => new Vector2(right.ReadValue() - left.ReadValue(), up.ReadValue() - down.ReadValue());
    }
}

namespace UnityEngine.InputSystem.DualShock
{
    public sealed class DualSenseGamepadHID : Gamepad
    {
        public Color? LightBarColor { get; private set; }

        public DualSenseGamepadHID()
        {
            name = layout = "DualSenseGamepadHID"; displayName = "DualSense Wireless Controller";
            description = new InputDeviceDescription { interfaceName = "HID", manufacturer = "Sony Interactive Entertainment", product = "DualSense Wireless Controller" };
        }

        public bool SetMotorSpeedsAndLightBarColor(float low, float high, Color color)
        {
            if (!added) return false;
            SetMotorSpeeds(low, high);
            LightBarColor = color;
            return true;
        }
    }
}

namespace UnityEngine.InputSystem.Utilities
{
    public struct FourCC
    {
        internal int code;
        public FourCC(char a, char b, char c, char d) { code = a << 24 | b << 16 | c << 8 | d; }
    }
}

namespace UnityEngine.InputSystem.LowLevel
{
    using UnityEngine.InputSystem.Utilities;

    public interface IInputEventTypeInfo { FourCC typeStatic { get; } }
    public interface IInputDeviceCommandInfo { FourCC typeStatic { get; } }

    public struct StateEvent : IInputEventTypeInfo
    {
        public FourCC typeStatic => new FourCC('S', 'T', 'A', 'T');
    }

    // An event carries the keys that were down when it was sent.
    public struct InputEventPtr
    {
        readonly HashSet<KeyCode> keys;
        internal InputEventPtr(HashSet<KeyCode> keys) { this.keys = keys; }
        /// <summary>
        /// Only StateEvent is recognised, and only when the event carries a key set, unlike the
        /// Input System, whose events point at raw event memory.
        /// </summary>
        public bool IsA<TOtherEvent>() where TOtherEvent : struct, IInputEventTypeInfo => typeof(TOtherEvent) == typeof(StateEvent) && keys != null;
        internal float Read(ButtonControl control) => control is KeyControl key && keys.Contains(key.keyCode) ? 1f : 0f;
    }

    [StructLayout(LayoutKind.Explicit, Size = 8)]
    public struct InputDeviceCommand
    {
        [FieldOffset(0)] internal FourCC type;
        [FieldOffset(4)] internal int sizeInBytes;
        public InputDeviceCommand(FourCC type, int sizeInBytes = 8) { this.type = type; this.sizeInBytes = sizeInBytes; }
    }
}

namespace UnityEngine.InputSystem.UI
{
    // Only keeps the namespace that the game's scripts name.
    internal sealed class InputSystemUIInputModule : MonoBehaviour { }
}
