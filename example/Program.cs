// Plays the engine's part: boots the game, runs an input script at 60 frames a second and prints
// what the game logs, draws and sends to devices.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.DualShock;

static class Program
{
    static float time;
    static InputDevice pad;
    static string lastScreen, lastLabels, lastRumble, lastLight, lastWindow, lastReport;
    static int reports, lastSecond = -1;

    static int Main(string[] args)
    {
        if (args.Length < 1) { Console.Error.WriteLine("usage: Example SCRIPT"); return 2; }
        EngineHost.Reset(Path.Combine(AppContext.BaseDirectory, "playerprefs.json"));
        Debug.Logged = line => Print("log: " + line);
        EngineHost.Boot(typeof(RashGame).Assembly);
        Watch();
        foreach (string raw in File.ReadAllLines(args[0]))
        {
            string line = raw.Split('#')[0].Trim();
            if (line.Length == 0) continue;
            string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (words[0] == "connect")
            {
                pad = words[1] == "dualsense" ? new DualSenseGamepadHID { description = Capabilities() } :
                      words[1] == "joystick" ? new Joystick() : (InputDevice)new Gamepad();
                EngineHost.Connect(pad);
                Print("device: connected " + pad.displayName);
            }
            else if (words[0] == "disconnect" && pad != null) { EngineHost.Disconnect(pad); Print("device: disconnected " + pad.displayName); }
            else if (words[0] == "focus") { EngineHost.Focus(words[1] == "on"); Print("focus: " + words[1]); }
            else Hold(float.Parse(words[0], CultureInfo.InvariantCulture), words.Skip(1));
            if (Application.QuitRequested) break;
        }
        EngineHost.Quit();
        Print("quit");
        return 0;
    }

    // DualSense's USB output report is 48 bytes.
    static InputDeviceDescription Capabilities() => new InputDeviceDescription
    {
        interfaceName = "HID", manufacturer = "Sony Interactive Entertainment", product = "DualSense Wireless Controller",
        capabilities = "{\"vendorId\":1356,\"productId\":3302,\"inputReportSize\":64,\"outputReportSize\":48}"
    };

    static void Hold(float seconds, IEnumerable<string> names)
    {
        var keys = new List<KeyCode>();
        if (pad != null) EngineHost.ReleaseControls(pad);
        foreach (string name in names)
        {
            if (name.StartsWith("pad/"))
            {
                if (pad == null) throw new InvalidOperationException("no device connected for " + name);
                string[] parts = name.Substring(4).Split('=');
                float[] v = parts.Length > 1 ? parts[1].Split(',').Select(x => float.Parse(x, CultureInfo.InvariantCulture)).ToArray() : new[] { 1f, 0f };
                EngineHost.SetControl(pad, parts[0], new Vector2(v[0], v.Length > 1 ? v[1] : 0));
            }
            else keys.Add(Enum.Parse<KeyCode>(name));
        }
        EngineHost.HoldKeys(keys);
        for (int frames = Mathf.RoundToInt(seconds * 60); frames > 0 && !Application.QuitRequested; frames--)
        {
            EngineHost.Frame(1f / 60f);
            time += 1f / 60f;
            Watch();
        }
    }

    static void Print(string text) { Console.WriteLine($"[{time,6:F2}] {text}"); }

    // Prints what changed: the screen's labels, rumble, the light bar, USB reports, the window and the cursor.
    static void Watch()
    {
        var game = EngineHost.FindAll<RashGame>().FirstOrDefault();
        string screen = game == null ? "" : game.Current + (game.ExitPrompt.Visible ? " prompt" : "") + (game.Controls.SetupActive ? " setup" : "") + (game.Paused ? " paused" : "");
        string labels = string.Join(" | ", GUI.Labels);
        int second = (int)time;
        if (labels.Length > 0 && labels != lastLabels && (screen != lastScreen || second != lastSecond))
        {
            Print("screen: " + labels);
            lastScreen = screen; lastLabels = labels; lastSecond = second;
        }
        if (pad is Gamepad gamepad)
        {
            string rumble = $"{gamepad.LowMotor:F2} {gamepad.HighMotor:F2}";
            if (rumble != lastRumble) { Print("rumble: " + rumble); lastRumble = rumble; }
        }
        if (pad is DualSenseGamepadHID sense && sense.LightBarColor.HasValue)
        {
            string light = ((Color32)sense.LightBarColor.Value).ToString();
            if (light != lastLight) { Print("light: " + light); lastLight = light; }
        }
        if (pad != null)
            for (; reports < pad.Commands.Count; reports++)
            {
                byte[] r = pad.Commands[reports];
                string report = $"{BitConverter.ToInt32(r, 4) - 8} bytes, id {r[8]}, motors {r[12]} {r[11]}, light {r[53]} {r[54]} {r[55]}, setup {r[47]}";
                if (report != lastReport) Print("usb report: " + report);
                lastReport = report;
            }
        string window = $"{Screen.width}x{Screen.height} {(Screen.fullScreen ? "fullscreen" : "windowed")}, cursor {(Cursor.visible ? "shown" : "hidden")}";
        if (window != lastWindow) { Print("window: " + window); lastWindow = window; }
    }
}
