/*
 * Drives RashControllerInput through EngineHost, without the game. It checks which controller
 * family the prompts name, how gamepad controls become race keys, when a lost device is reported,
 * and how setup of a generic joystick takes buttons and is cancelled. Each test resets the engine
 * with a fresh prefs file before it connects its device. The last test boots the whole game to see
 * how Escape is shared between setup and the exit prompt.
 */
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.DualShock;
using Xunit;

/// Keyboard, gamepads and a generic controller's setup.
public class ControlsTests
{
    static RashControllerInput Input(InputDevice device)
    {
        EngineHost.Reset(System.IO.Path.GetTempFileName());
        EngineHost.Connect(device);
        return new RashControllerInput();
    }

    /// <summary>
    /// Each frame polls first and then advances the engine by a sixtieth of a second, so the poll
    /// sees the controls set before the call.
    /// </summary>
    static void Frame(RashControllerInput input, bool setup = false) { input.Poll(setup, true); EngineHost.Frame(1f / 60); }

    [Fact]
    public void PromptsFollowTheControllerInUse()
    {
        foreach (var (pad, family, hint) in new (Gamepad, RashInputFamily, string)[] {
            (new Gamepad(), RashInputFamily.Xbox, "A / B - CONTINUE"),
            (new DualSenseGamepadHID(), RashInputFamily.PlayStation, "CROSS / CIRCLE - CONTINUE") }) {
            var input = Input(pad);
            // Before any pad press, the prompts name the keyboard keys.
            Assert.Equal("ENTER / ESC - CONTINUE", input.Prompts.Continue);
            EngineHost.SetControl(pad, "buttonSouth", Vector2.right);
            Frame(input);
            Assert.Equal(family, input.PromptFamily);
            Assert.Equal(hint, input.Prompts.Continue);
            Assert.True(input.SelectPressed);
            // A single keyboard key gives the prompts back to the keyboard.
            EngineHost.HoldKeys(new[] { KeyCode.LeftArrow });
            Frame(input);
            Assert.Equal(RashInputFamily.Keyboard, input.PromptFamily);
        }
    }

    [Fact]
    public void GamepadDrivesTheRaceKeysAndItsLossIsReported()
    {
        var pad = new Gamepad();
        var input = Input(pad);
        EngineHost.SetControl(pad, "rightTrigger", Vector2.right);
        // A stick deflection of 0.1 gives no movement.
        EngineHost.SetControl(pad, "leftStick", new Vector2(.1f, 0));
        input.Poll();
        Assert.True(input.Held(KeyCode.S));
        Assert.Equal(Vector2.zero, input.Movement);
        EngineHost.Disconnect(pad);
        // The loss is reported on the first poll after the disconnect and cleared on the next
        // poll.
        input.Poll();
        Assert.True(input.Disconnected);
        input.Poll();
        Assert.False(input.Disconnected);
    }

    [Fact]
    public void SetupTakesEachButtonOnceAndEscapeCancels()
    {
        var stick = new Joystick();
        var input = Input(stick);
        // Each press takes two setup frames: one with the control held and one after it is
        // released.
        void Press(string control, float x = 1, float y = 0)
        {
            EngineHost.SetControl(stick, control, new Vector2(x, y)); Frame(input, true);
            EngineHost.ReleaseControls(stick); Frame(input, true);
        }
        Press("trigger");
        Assert.True(input.SetupActive);
        // Pressing the same button a second time moves setup to phase 1.
        Press("trigger");
        Assert.Equal(1, input.SetupPhase);
        // The brake button can't be taken again for the gas.
        Press("trigger");
        Assert.Equal(1, input.SetupPhase);
        Press("button2");
        Assert.Equal("PRESS C FOR ATTACK", input.SetupPrompt);
        EngineHost.HoldKeys(new[] { KeyCode.Escape });
        Frame(input, true);
        Assert.False(input.SetupActive);
        // A cancelled setup leaves no saved pad key.
        Assert.False(PlayerPrefs.HasKey("RASH_PAD_" ));
    }

    [Fact]
    public void EscapeThatCancelsASetupOnlyCancelsItAndThePromptOffersNoSetup()
    {
        var game = Play.Boot();
        var stick = new Joystick();
        EngineHost.Connect(stick);
        EngineHost.SetControl(stick, "button3", Vector2.right); Play.Run(.1f);
        EngineHost.ReleaseControls(stick); Play.Run(.1f);
        Assert.True(game.Controls.SetupActive);
        Play.Tap(KeyCode.Escape);
        Assert.False(game.Controls.SetupActive || game.ExitPrompt.Visible);
        Play.Tap(KeyCode.Escape);
        EngineHost.SetControl(stick, "button3", Vector2.right); Play.Run(.1f);
        Assert.True(game.ExitPrompt.Visible);
        Assert.False(game.Controls.SetupActive);
    }
}
