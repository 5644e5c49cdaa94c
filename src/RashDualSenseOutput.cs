/*
 * Drives rumble and light bar color on a DualSense pad. Send reads the output report size from the
 * device's capabilities JSON. If the JSON is missing, unparsable or the size is out of range, it
 * falls back to the Input System's SetMotorSpeedsAndLightBarColor. Otherwise SendUsb builds a raw
 * HID output command and passes it to the injected writer or to ExecuteCommand. The first
 * successful raw send to a pad carries setup flags and returns false. The field initialized
 * remembers which device id received it, and Forget clears it.
 */
using System;
using System.Runtime.InteropServices;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.DualShock;
using UnityEngine.InputSystem.LowLevel;
using UnityEngine.InputSystem.Utilities;

public sealed class RashDualSenseOutput
{
    private readonly Func<DualSenseGamepadHID, UsbReport, long> writer;
    /// <summary>
    /// Holds the deviceId of the pad that last received the setup report, or -1 when none has.
    /// </summary>
    private int initialized = -1;

    [Serializable]
    public sealed class Descriptor
    {
        public int vendorId;
        public int productId;
        public int inputReportSize;
        public int outputReportSize;
    }

    /// <summary>
    /// An 8-byte command header is followed by the report bytes. 72 bytes fit the header plus a
    /// 64-byte report.
    /// </summary>
    [StructLayout(LayoutKind.Explicit, Size = 72)]
    public struct UsbReport : IInputDeviceCommandInfo
    {
        [FieldOffset(0)] public InputDeviceCommand Header;
        [FieldOffset(8)] public byte ReportId;
        [FieldOffset(9)] public byte MotorFlags;
        [FieldOffset(10)] public byte ColorFlags;
        [FieldOffset(11)] public byte High;
        [FieldOffset(12)] public byte Low;
        [FieldOffset(47)] public byte SetupFlags;
        [FieldOffset(50)] public byte LightSetup;
        [FieldOffset(53)] public byte Red;
        [FieldOffset(54)] public byte Green;
        [FieldOffset(55)] public byte Blue;
        public FourCC typeStatic => new FourCC('H', 'I', 'D', 'O');

        public static UsbReport Create(int size, float low, float high, Color color,
                                       bool initialize)
        {
            var c32 = (Color32)color;
            return new UsbReport {
                Header = new InputDeviceCommand(new FourCC('H', 'I', 'D', 'O'),
                                                8 + Mathf.Clamp(size, 48, 64)),
                ReportId = 2,
                MotorFlags = 3,
                ColorFlags = 4,
                Low = (byte)Mathf.RoundToInt(Mathf.Clamp01(low) * 255f),
                High = (byte)Mathf.RoundToInt(Mathf.Clamp01(high) * 255f),
                SetupFlags = (byte)(initialize ? 2 : 0),
                LightSetup = (byte)(initialize ? 2 : 0),
                Red = c32.r, Green = c32.g, Blue = c32.b
            };
        }
    }

    public RashDualSenseOutput(
        Func<DualSenseGamepadHID, UsbReport, long> reportWriter = null)
    { writer = reportWriter; }

    public bool Send(DualSenseGamepadHID pad, float low, float high, Color color)
    {
        Descriptor info = null;
        // A parse failure leaves info null, which selects the fallback path.
        try { info = JsonUtility.FromJson<Descriptor>(pad.description.capabilities); }
        catch (ArgumentException) {}
        if (info == null || info.outputReportSize <= 0 || info.outputReportSize > 64)
            return pad.SetMotorSpeedsAndLightBarColor(low, high, color);
        return SendUsb(pad, info.outputReportSize, low, high, color);
    }

    public bool SendUsb(DualSenseGamepadHID pad, int reportSize, float low, float high,
                        Color color)
    {
        // A pad whose id differs from the last initialized one gets the setup flags again.
        bool first = initialized != pad.deviceId;
        var report = UsbReport.Create(reportSize, low, high, color, first);
        bool sent;
        if (writer != null)
            sent = writer(pad, report) >= 0;
        else
            sent = pad.ExecuteCommand(ref report) >= 0;
        if (sent && first)
        {
            initialized = pad.deviceId;
            Debug.Log("RASH_DUALSENSE_USB_READY: " + pad.displayName +
                      ", output bytes " + reportSize);
            // The setup send reports false even when it went out, so callers see true only from
            // later sends.
            return false;
        }
        return sent;
    }

    /// <summary>
    /// Makes the next raw send carry the setup flags again.
    /// </summary>
    public void Forget() { initialized = -1; }
}
