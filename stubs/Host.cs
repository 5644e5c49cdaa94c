// Stand-in for the Unity engine: the host API with which the example and the tests play the engine's part.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Controls;
using UnityEngine.InputSystem.LowLevel;

namespace UnityEngine
{
    public static class EngineHost
    {
        static readonly List<KeyCode> keyEvents = new List<KeyCode>();

        // Forgets every object, device, key and setting, as a new start of the player would.
        public static void Reset(string prefsFile)
        {
            foreach (var c in Lifecycle.live.ToArray()) if (c) Object.Destroy(c.gameObject);
            Lifecycle.live.Clear(); Camera.all.Clear(); Camera.onPreCull = null;
            InputSystem.InputSystem.list.Clear(); Gamepad.current = null;
            Input.held.Clear(); Input.previous.Clear(); keyEvents.Clear();
            GUI.Labels.Clear(); GUI.Textures.Clear();
            Time.deltaTime = Time.unscaledTime = Time.realtimeSinceStartup = 0;
            Screen.SetResolution(1280, 720, FullScreenMode.Windowed);
            Application.isFocused = true; Application.QuitRequested = false; Application.runInBackground = false;
            Cursor.visible = true; Cursor.lockState = CursorLockMode.None;
            Random.InitState(1);
            PlayerPrefs.FilePath = prefsFile; PlayerPrefs.Reload();
            Connect(Keyboard.current = new Keyboard());
        }

        // Runs the [RuntimeInitializeOnLoadMethod] methods of an assembly, those before the scene load first.
        public static void Boot(Assembly game)
        {
            var methods = game.GetTypes().SelectMany(t => t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
                .Select(m => (m, a: m.GetCustomAttribute<RuntimeInitializeOnLoadMethodAttribute>())).Where(p => p.a != null).ToList();
            foreach (var p in methods.Where(p => p.a.loadType == RuntimeInitializeLoadType.BeforeSceneLoad)) p.m.Invoke(null, null);
            foreach (var p in methods.Where(p => p.a.loadType == RuntimeInitializeLoadType.AfterSceneLoad)) p.m.Invoke(null, null);
        }

        // One frame: Update, LateUpdate, each enabled camera's pre-cull, then OnGUI for each key event and a repaint.
        public static void Frame(float dt)
        {
            Time.deltaTime = dt;
            Time.unscaledTime += dt; Time.realtimeSinceStartup += dt;
            Lifecycle.Broadcast("Update");
            Lifecycle.Broadcast("LateUpdate");
            foreach (var camera in Camera.all.ToArray())
                if (camera && camera.enabled && camera.gameObject.activeInHierarchy) Camera.onPreCull?.Invoke(camera);
            foreach (KeyCode key in keyEvents)
            {
                Event.current = new Event { type = EventType.KeyDown, keyCode = key, alt = Input.held.Contains(KeyCode.LeftAlt) || Input.held.Contains(KeyCode.RightAlt) };
                Lifecycle.Broadcast("OnGUI");
            }
            keyEvents.Clear();
            GUI.Labels.Clear(); GUI.Textures.Clear();
            Event.current = new Event { type = EventType.Repaint };
            Lifecycle.Broadcast("OnGUI");
            Event.current = null;
            // What was read this frame becomes the previous state of the next.
            Input.previous.Clear(); Input.previous.UnionWith(Input.held);
            foreach (var device in InputSystem.InputSystem.list)
                foreach (var control in device.allControls)
                    if (control is ButtonControl b) b.previous = b.value;
        }

        // Holds exactly these keys; a change is sent to the keyboard's event listeners.
        public static void HoldKeys(IEnumerable<KeyCode> keys)
        {
            var wanted = new HashSet<KeyCode>(keys);
            if (wanted.SetEquals(Input.held)) return;
            keyEvents.AddRange(wanted.Where(k => !Input.held.Contains(k)));
            Input.held.Clear(); Input.held.UnionWith(wanted);
            InputSystem.InputSystem.Raise(new InputEventPtr(new HashSet<KeyCode>(wanted)), Keyboard.current);
        }

        public static void Connect(InputDevice device)
        {
            device.added = true;
            InputSystem.InputSystem.list.Add(device);
            if (device is Gamepad pad) Gamepad.current = pad;
        }

        public static void Disconnect(InputDevice device)
        {
            device.added = false;
            InputSystem.InputSystem.list.Remove(device);
            if (Gamepad.current == device) Gamepad.current = InputSystem.InputSystem.list.OfType<Gamepad>().LastOrDefault();
        }

        // Sets a control by its path below the device: a button to pressed or not, a stick or d-pad to a direction.
        public static void SetControl(InputDevice device, string path, Vector2 value)
        {
            var control = device.TryGetChildControl<InputControl>(path) ?? throw new ArgumentException("no control " + path + " on " + device.name);
            if (control is DpadControl dpad)
            {
                dpad.right.value = Mathf.Max(0, value.x); dpad.left.value = Mathf.Max(0, -value.x);
                dpad.up.value = Mathf.Max(0, value.y); dpad.down.value = Mathf.Max(0, -value.y);
            }
            else if (control is Vector2Control v) v.value = value;
            else if (control is ButtonControl b) b.value = value.x;
        }

        // Lets go of every button and stick of a device.
        public static void ReleaseControls(InputDevice device)
        {
            foreach (var control in device.allControls)
                if (control is ButtonControl b) b.value = 0; else if (control is Vector2Control v) v.value = Vector2.zero;
        }

        public static void Focus(bool focused)
        {
            Application.isFocused = focused;
            Lifecycle.Broadcast("OnApplicationFocus", focused);
        }

        public static void Quit() { Lifecycle.Broadcast("OnApplicationQuit"); }

        public static IEnumerable<T> FindAll<T>() where T : Component => Lifecycle.live.OfType<T>().Where(c => c);
    }
}
