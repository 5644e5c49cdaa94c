/*
 * Checks the presentation layer: rider palettes and wheelie amounts, rider and flag frames, the
 * ramp's stretch, the police vehicle's camera-facing texture, the finish clip and post-race lines,
 * the course and police stage data, the letterboxed viewport and the exit prompt. Component tests
 * build a bare GameObject through Make, call Initialize, drive Step or the setters, and read back
 * frame or texture names. The clip test instead runs a whole race through the Play helpers.
 */
using System.Linq;
using UnityEngine;
using Xunit;

/// Rider poses and palettes, flags, ramps, police vehicle views, the finish clip, comments and the data files.
public class VisualTests
{
    static T Make<T>() where T : Component
    {
        var item = new GameObject("Visual");
        item.AddComponent<SpriteRenderer>();
        // The SpriteRenderer is added before the component under test, and the tests later read
        // its flipX, sprite and property block.
        return item.AddComponent<T>();
    }

    [Fact]
    public void PalettesAreQuantisedAndRivalsCycle()
    {
        var look = RashRiderAppearance.Make(new Color32(219, 0, 0, 255), Color.white);
        // A red of 219 gives a mid shade whose red channel is exactly 4/7.
        Assert.Equal(4f / 7f, look.BikeMid.r, 5);
        // Rival index 15 wraps back to the palette of index 0, and index -3 gives the same palette
        // as 3.
        Assert.Equal(RashRiderAppearance.ForRival(0), RashRiderAppearance.ForRival(15));
        Assert.Equal(RashRiderAppearance.ForRival(3), RashRiderAppearance.ForRival(-3));
        Assert.Equal(new Color32(0, 109, 73, 255), (Color32)RashRiderAppearance.ForPlayer(0, 2).BikeMid);
        // The wheelie amount is 0 at 0 and at 60, 1 at 30, and 0.5 at 4.
        Assert.Equal((0f, 0f, 1f, .5f), (RashWheelie.Amount(0), RashWheelie.Amount(60), RashWheelie.Amount(30), RashWheelie.Amount(4)));
    }

    [Fact]
    public void PosesFollowStunLeanPoliceArtAndTyres()
    {
        EngineHost.Reset(System.IO.Path.GetTempFileName());
        var rider = Make<RashRiderAnimation>();
        rider.Initialize();
        var pixels = rider.gameObject.AddComponent<RashRiderPixels>();
        pixels.Initialize(false);
        pixels.Step(.5f, 40, true);
        // Half a second at speed 40 moves the tyre phase to 2, and the tyre band is written to the
        // renderer's property block.
        Assert.Equal(2, pixels.TirePhase);
        var block = new MaterialPropertyBlock();
        rider.GetComponent<SpriteRenderer>().GetPropertyBlock(block);
        Assert.Equal(new Vector4(8, 0, 16, 6), block.GetVector("_TireBand"));
        rider.SetStunned(3);
        Assert.Equal("stun_01", rider.CurrentFrame);
        // A stun of 3 shows stun_01, and one of 2.8 already shows stun_02.
        rider.SetStunned(2.8f);
        Assert.Equal("stun_02", rider.CurrentFrame);
        rider.SetStunned(0);
        // A lean to the left of -0.6 uses lean_static with the sprite flipped.
        rider.SetLean(-.6f);
        Assert.Equal("lean_static", rider.CurrentFrame);
        Assert.True(rider.GetComponent<SpriteRenderer>().flipX);
        rider.OverrideIdle("police_idle");
        // After OverrideIdle with police art, the lean frames take the police_ prefix, and a club
        // swing first shows police_ready.
        rider.SetLean(.5f);
        Assert.Equal("police_lean_medium", rider.CurrentFrame);
        rider.PlayWeapon(RashWeapon.Club, false);
        Assert.Equal("police_ready", rider.GetComponent<SpriteRenderer>().sprite.name);
        rider.SetCelebrating(true, .4f);
        Assert.Equal("celebrate_low", rider.CurrentFrame);
    }

    [Fact]
    public void ClipCutOffByACrashDoesNotResumeAfterTheRemount()
    {
        var game = Play.Race();
        Play.Run(1, KeyCode.S);
        Play.Tap(KeyCode.D);
        Assert.Equal("punch", game.RiderAnimations[0].AttackKind);
        // The crash cuts the punch clip short. Once PlayerDown is back to zero and one more frame
        // has run, the attack kind must be idle rather than a resumed punch.
        game.Race.CrashPlayer(null);
        Play.Until(() => game.Race.PlayerDown == 0, 15);
        Play.Run(1 / 60f);
        Assert.Equal("idle", game.RiderAnimations[0].AttackKind);
    }

    [Fact]
    public void FlagDropsAndWavesAndRampStretches()
    {
        EngineHost.Reset(System.IO.Path.GetTempFileName());
        var flag = Make<RashFlagAnimation>();
        flag.Initialize();
        // A 0.2 s step with the drop flag shows flag_01, a zero step without it shows flag_02, and
        // the third argument switches to the wave frames.
        flag.Step(.2f, true);
        Assert.Equal("flag_01", flag.CurrentFrame);
        flag.Step(0, false);
        Assert.Equal("flag_02", flag.CurrentFrame);
        flag.Step(.1f, true, true);
        Assert.Equal("flag_wave_00", flag.CurrentFrame);
        var ramp = Make<RashRampVisual>();
        ramp.Initialize();
        ramp.Launch();
        // At 0.1125 s into the launch the ramp is stretched to 1.14 in height and narrowed to
        // 0.972. After another 0.4 s it stops at a height scale of 1.
        ramp.Step(.1125f);
        Assert.Equal(1.14f, ramp.transform.localScale.y, 4);
        Assert.Equal(.972f, ramp.transform.localScale.x, 4);
        ramp.Step(.4f);
        Assert.False(ramp.Animating);
        Assert.Equal(1f, ramp.transform.localScale.y);
    }

    [Fact]
    public void PoliceVehicleViewFollowsTheCamera()
    {
        EngineHost.Reset(System.IO.Path.GetTempFileName());
        var root = new GameObject("Vehicle").transform;
        var view = Make<RashPoliceVehicleVisual>();
        view.Initialize(root);
        view.SetType(1, 0);
        var camera = new GameObject("Camera").AddComponent<Camera>();
        camera.transform.position = new Vector3(0, 2, -20);
        // With the camera at z -20 the vehicle shows rear_0. Moving the camera to x 20 gives
        // rear_3, and moving it to (6, 2, 20) gives front_1.
        view.Prepare(camera);
        Assert.Equal("type1_rear_0_0", view.CurrentTexture);
        camera.transform.position = new Vector3(20, 2, 0);
        view.Prepare(camera);
        Assert.Equal("type1_rear_3_0", view.CurrentTexture);
        camera.transform.position = new Vector3(6, 2, 20);
        view.Prepare(camera);
        Assert.Equal("type1_front_1_0", view.CurrentTexture);
    }

    [Fact]
    public void FinishClipRunsOutAndCommentsFitTheOutcome()
    {
        EngineHost.Reset(System.IO.Path.GetTempFileName());
        var scene = new GameObject("Finish").AddComponent<RashFinishScene>();
        scene.Begin(RashFinishScene.Outcome.Wreck);
        // The wreck clip has 3 frames over 1.5 s. At 1.2 s it shows frame_02, and it completes at
        // 1.5 s, while LevelClear is complete as soon as it begins.
        Assert.Equal((3, 1.5f), (scene.FrameCount, scene.Duration));
        Assert.NotNull(scene.Effects);
        scene.Step(1.2f);
        Assert.Equal("frame_02", scene.CurrentFrame.name);
        Assert.False(scene.Complete);
        scene.Step(.3f);
        Assert.True(scene.Complete);
        scene.Begin(RashFinishScene.Outcome.LevelClear);
        Assert.True(scene.Complete);
        Assert.Equal("THE COPS GOT YOU.", RashPostRaceDialogue.Select("Japan", "Arrest", 3).lines[0]);
        Assert.Equal("hostile_adviser", RashPostRaceDialogue.Select("BRAZIL", "Lose", 1, 1).outcome);
        // Select returns null when no line fits, as it does for BRAZIL Lose with a third argument
        // of 2.
        Assert.Null(RashPostRaceDialogue.Select("BRAZIL", "Lose", 2, 1));
    }

    [Fact]
    public void EveryCourseAndPoliceStageLoads()
    {
        // All 7 countries and 5 levels must select correctly, and each must have a finish distance
        // equal to the converted native finish, to two places, and at least one police event.
        for (int country = 0; country < 7; country++)
            for (int level = 1; level <= 5; level++) {
                RashCourse.Select(country, level);
                Assert.Equal((country, level), (RashCourse.CountryIndex, RashCourse.Level));
                Assert.Equal(RashCourse.FinishDistance, RashCourse.Distance(RashCourse.Data.nativeFinish), 2);
                Assert.NotEmpty(RashPoliceVehicles.Rules(country, level).events);
            }
    }

    [Fact]
    public void ViewportAndExitPromptRules()
    {
        var r = RashDisplay.Viewport(1920, 1200);
        // A 1920 × 1200 screen is letterboxed to 1920 × 1080, with 60 pixels left above and below.
        Assert.Equal((0f, 60f, 1920f, 1080f), (r.x, r.y, r.width, r.height));
        var prompt = new RashExitPrompt();
        // Input on a closed prompt returns false. Once the prompt is open, the third flag closes
        // it without exiting, and the second flag exits only with a choice of -1, not 0.
        Assert.False(prompt.Input(1, true, false));
        prompt.Open();
        Assert.False(prompt.Input(1, false, true));
        Assert.False(prompt.Visible);
        prompt.Open();
        Assert.False(prompt.Input(0, true, false));
        prompt.Open();
        Assert.True(prompt.Input(-1, true, false));
    }
}
