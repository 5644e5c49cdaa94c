/*
 * Plays the whole game through Play's helpers. Each test boots RashGame afresh and drives it with
 * held keys, connected devices and sixtieth-of-a-second frames. Tests reach into the race,
 * traffic, police and garage objects to set up a case, such as parking a car in the player's lane.
 * They then check what the player would meet: modes, animation frame names, drawn labels and
 * textures, logs, prefs kept across a reboot, and the bytes sent to a DualSense.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.DualShock;
using Xunit;
using static Play;

/// One test a job, through the game as its start joins it.
public class GameTests
{
    [Fact]
    public void RaceIsRiddenFromTheMenuToTheFinish()
    {
        var game = Race();
        // Fourteen rivals plus the player make fifteen riders, which is the range allowed for the
        // place below.
        Assert.Equal(14, game.Race.Rivals.Length);
        // A double tap of gas burns a nitro charge.
        Tap(KeyCode.S); Tap(KeyCode.S);
        Assert.True(game.Nitro.Remaining > 0);
        bool wheelie = false, jumped = false;
        Until(() => {
            wheelie |= game.RiderAnimations[0].CurrentFrame.StartsWith("wheelie");
            jumped |= game.RiderAnimations[0].CurrentFrame == "airborne_tucked";
            return game.Current == RashGame.Mode.Finish;
        }, 60, KeyCode.S);
        Assert.True(wheelie && jumped);
        Assert.Equal(RashRaceState.Ending.Finished, game.Race.Result);
        Assert.InRange(game.Race.Place, 1, 15);
        // The garage starts at 1000, so after the race the cash is 1000 plus the prize for the
        // place reached.
        Assert.Equal(1000 + RashBikeCatalog.Prize(game.Race.Place, 1), game.Garage.Cash);
    }

    [Fact]
    public void CrashIntoTrafficAndGetBackOn()
    {
        var game = Race();
        Run(2, KeyCode.S);
        var car = game.Traffic.Cars[0];
        // The car is placed 8 units ahead in the player's lane with zero speed, so holding gas
        // runs the player into it.
        car.Distance = car.PreviousDistance = game.Race.PlayerDistance + 8;
        car.Lane = game.Race.PlayerLane; car.Speed = 0;
        Run(.5f, KeyCode.S);
        Assert.Equal(1, game.Race.PlayerFalls);
        Assert.NotEqual(RashRaceState.Recovery.None, game.Race.PlayerRecovery);
        Assert.True(game.Race.PlayerCoast.Started);
        Until(() => game.Race.PlayerDown == 0, 15);
        Assert.Equal(34, game.Race.BikeDamage);
        Run(1, KeyCode.S);
        Assert.True(game.Race.PlayerSpeed > 5);
    }

    [Fact]
    public void PunchLandsOnTheRivalAlongside()
    {
        var game = Race();
        Run(1, KeyCode.S);
        var rival = game.Race.Rivals[3];
        // The rival is level with the player and 1.2 lanes off to one side.
        rival.Distance = game.Race.PlayerDistance; rival.Lane = game.Race.PlayerLane - 1.2f;
        Tap(KeyCode.D);
        // Balance starts from 100, so one unarmed punch takes off exactly its strike damage.
        Assert.Equal(100 - RashCombat.StrikeDamage(RashStrike.Punch, RashWeapon.None), rival.Balance);
        Assert.Equal(1, game.Race.LifetimeStats.hitsLanded);
        Assert.Equal("punch", game.RiderAnimations[0].AttackKind);
    }

    [Fact]
    public void StoppedBesideThePoliceRiderIsBustedAndFined()
    {
        var game = Race();
        // No police car this race, so only the police rider stops the player.
        game.PoliceVehicles.Reset(0, 1, RashCourse.UnitsPerNative, RashCourse.Data.nativeStart, () => 1);
        Until(() => game.PoliceRider.Chasing, 40, KeyCode.S);
        // Holding A while the police rider chases ends the race busted, and cash falls from 1000
        // to 800.
        Until(() => game.Current == RashGame.Mode.Finish, 20, KeyCode.A);
        Assert.Equal(RashRaceState.Ending.Busted, game.Race.Result);
        Assert.Equal(RashFinishScene.Outcome.Arrest, game.FinishScene.Category);
        Assert.Equal("FINE", game.Receipt.Label);
        Assert.Equal(800, game.Garage.Cash);
    }

    [Fact]
    public void PoliceCarComesOnTheCourseAndIsDrawn()
    {
        var game = Race();
        Until(() => game.PoliceVehicles.GroundVehicleActive, 20, KeyCode.S);
        Run(.1f, KeyCode.S);
        var view = EngineHost.FindAll<RashPoliceVehicleVisual>().Single();
        Assert.StartsWith("type1_", view.CurrentTexture);
        Assert.Equal(1, game.PoliceVehicles.SpawnCount);
    }

    [Fact]
    public void BikeBoughtInTheMenuIsKeptForTheNextRun()
    {
        string prefs = System.IO.Path.GetTempFileName();
        // Deleting the temp file makes the game start without a save.
        System.IO.File.Delete(prefs);
        var game = Boot(prefs);
        Tap(KeyCode.UpArrow); Tap(KeyCode.UpArrow);
        Tap(KeyCode.Return);
        Assert.Equal(1, game.Garage.OwnedBike);
        Assert.Equal(1000 + 500 - RashBikeCatalog.Get(1).price, game.Garage.Cash);
        // Booting again on the same prefs file reloads the bought bike and the cash.
        game = Boot(prefs);
        Assert.Equal(1, game.Garage.OwnedBike);
        Assert.Equal(1000 + 500 - RashBikeCatalog.Get(1).price, game.Garage.Cash);
    }

    [Fact]
    public void FinishClipThenReceiptWithComment()
    {
        var game = Race();
        game.Race.BustPlayer();
        Until(() => game.Current == RashGame.Mode.Finish, 3);
        Run(.1f);
        // Being busted gives a three-frame finish clip, shown with its continue prompt before the
        // receipt.
        Assert.Equal(3, game.FinishScene.FrameCount);
        Assert.Contains("ENTER / ESC - CONTINUE", GUI.Labels);
        Assert.Contains(game.FinishScene.CurrentFrame, GUI.Textures);
        Until(() => game.Current == RashGame.Mode.Receipt, 2);
        Run(.1f);
        Assert.Contains(GUI.Labels, l => l.Contains("THE COPS GOT YOU."));
        Tap(KeyCode.Return);
        Assert.Equal(RashGame.Mode.Menu, game.Current);
    }

    [Fact]
    public void GenericControllerSetupIsSavedAndDrivesTheBike()
    {
        string prefs = System.IO.Path.GetTempFileName();
        System.IO.File.Delete(prefs);
        var game = Boot(prefs);
        var pad = new Joystick();
        EngineHost.Connect(pad);
        // Each press holds the control for a tenth of a second and then releases it for another
        // tenth.
        void Press(string control, float x = 1, float y = 0) { EngineHost.SetControl(pad, control, new Vector2(x, y)); Run(.1f); EngineHost.ReleaseControls(pad); Run(.1f); }
        Press("button3");
        Assert.True(game.Controls.SetupActive);
        Run(.1f);
        Assert.Contains("PRESS A FOR BRAKE", GUI.Labels);
        // The second button3 press becomes the brake that the prompt asks for. The stick is
        // pressed first along x and then along y.
        Press("button3"); Press("trigger"); Press("button4"); Press("button5"); Press("stick"); Press("stick", 0, 1);
        Assert.False(game.Controls.SetupActive);
        game = Boot(prefs);
        pad = new Joystick();
        EngineHost.Connect(pad);
        // With the reloaded binding, one button5 press starts the race from the menu.
        Press("button5");
        Assert.Equal(RashGame.Mode.Race, game.Current);
        Assert.Equal("A / C - CONTINUE", game.Controls.Prompts.Continue);
        Run(3.1f);
        EngineHost.SetControl(pad, "trigger", Vector2.right);
        Run(1);
        // A second on the trigger lifts the speed above 5, so the trigger works as gas.
        Assert.True(game.Race.PlayerSpeed > 5);
    }

    [Fact]
    public void DualSenseGetsTheUsbReportRumbleAndLight()
    {
        var game = Boot();
        // The capabilities JSON gives an output report size of 48 bytes, which the game logs when
        // the USB report is ready.
        var pad = new DualSenseGamepadHID { description = new InputDeviceDescription { capabilities = "{\"outputReportSize\":48}" } };
        EngineHost.Connect(pad);
        Run(.1f);
        Assert.Contains("RASH_DUALSENSE_USB_READY: DualSense Wireless Controller, output bytes 48", Logs);
        Assert.Equal(2, pad.Commands[0][47]);
        EngineHost.SetControl(pad, "buttonSouth", Vector2.right);
        Run(3.2f);
        // Full stamina shows green.
        Assert.Equal(new byte[] { 0, 255, 0 }, pad.Commands.Last().Skip(53).Take(3));
        game.Race.CrashPlayer(null);
        Run(.1f);
        // After a crash, bytes 11 and 12 of the latest report are nonzero and the light turns red.
        Assert.True(pad.Commands.Last()[11] > 0 && pad.Commands.Last()[12] > 0);
        Assert.Equal(new byte[] { 255, 0, 0 }, pad.Commands.Last().Skip(53).Take(3));
    }

    [Fact]
    public void WindowShortcutsAndCursor()
    {
        var game = Boot();
        Run(.1f);
        Assert.False(Cursor.visible);
        // Alt is held alone for a tenth of a second, then Return joins it, then both are released.
        Run(.1f, KeyCode.LeftAlt); Run(.1f, KeyCode.LeftAlt, KeyCode.Return); Run(.1f);
        Assert.True(Screen.fullScreen);
        Assert.Contains("RASH_DISPLAY_MODE: FULLSCREEN", Logs);
        // The Enter of the chord does not start the race.
        Assert.Equal(RashGame.Mode.Menu, game.Current);
        // F6 goes back to a window at the default 1280 by 720.
        Tap(KeyCode.F6);
        Assert.False(Screen.fullScreen);
        Assert.Equal((1280, 720), (Screen.width, Screen.height));
        // Losing focus or quitting shows the cursor, and regaining focus hides it again after a
        // frame.
        EngineHost.Focus(false);
        Assert.True(Cursor.visible);
        EngineHost.Focus(true);
        Run(.1f);
        Assert.False(Cursor.visible);
        EngineHost.Quit();
        Assert.True(Cursor.visible);
    }

    [Fact]
    public void ExitPromptPausesTheRaceAndQuitsFromTheMenu()
    {
        var game = Race();
        Tap(KeyCode.Escape);
        Assert.True(game.Paused);
        float elapsed = game.Race.Elapsed;
        // While the game is paused, a second of held gas leaves the race clock unchanged.
        Run(1, KeyCode.S);
        Assert.Equal(elapsed, game.Race.Elapsed);
        // On the exit prompt during a race, Right then Return goes back to the menu. In the menu,
        // a plain Return does not quit, while Left then Return does.
        Tap(KeyCode.RightArrow); Tap(KeyCode.Return);
        Assert.Equal(RashGame.Mode.Menu, game.Current);
        Tap(KeyCode.Escape);
        Tap(KeyCode.Return);
        Assert.False(Application.QuitRequested);
        Tap(KeyCode.Escape); Tap(KeyCode.LeftArrow); Tap(KeyCode.Return);
        Assert.True(Application.QuitRequested);
    }

    [Fact]
    public void RidersFlagsAndCrashAreDrawn()
    {
        var game = Boot();
        Tap(KeyCode.Return);
        Run(.5f);
        var flags = EngineHost.FindAll<RashFlagAnimation>().ToArray();
        // Flag 1 waves during the countdown, and flag 0 shows flag_02 once the race runs.
        Assert.StartsWith("flag_wave", flags[1].CurrentFrame);
        Until(() => game.Race.State == RashRaceState.Phase.Running, 4);
        Run(.1f);
        Assert.Equal("flag_02", flags[0].CurrentFrame);
        // Index 0 is the player's rider, and index 15, after fourteen more, is the police rider.
        Assert.True(game.RiderAnimations[15].IsPolice);
        Assert.True(game.RiderAnimations[1].GetComponent<RashRiderPixels>().HasCustomAppearance);
        // The cockpit camera shows the bottom 360/1120 band of the race camera's view.
        var cutout = EngineHost.FindAll<Camera>().Single(c => c.name == "Cockpit cutout camera").projectionMatrix;
        // Subtracting the two checks gives m11 × 720/1120 = 2, so m11 = 1120/360 ≈ 3.11 and m13 =
        // m11 − 1 ≈ 2.11.
        Assert.Equal(-1f, cutout.m13 - cutout.m11, 4);
        Assert.Equal(1f, cutout.m13 - cutout.m11 * 400f / 1120f, 4);
        Run(1, KeyCode.S, KeyCode.RightArrow);
        // Holding Right makes the rider lean.
        Assert.Equal("lean_static", game.RiderAnimations[0].CurrentFrame);
        // A dazed crash flight throws the rider, and then the recovery passes through Dazed with
        // the daze drawn.
        game.Race.CrashPlayer(new RashCrashFlight { Offset = new Vector2(0, 4), Height = 2, Dazed = true });
        Run(.1f);
        Assert.StartsWith("throw_0", game.RiderAnimations[0].CurrentFrame);
        Until(() => game.Race.PlayerRecovery == RashRaceState.Recovery.Dazed, 5);
        Run(.1f);
        Assert.True(game.RiderRecoveries[0].DazeVisible);
    }
}
