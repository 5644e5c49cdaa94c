/*
 * Exercises the police side of a race: the patrol rider run by RashPolice, and the helicopter and
 * patrol car run by RashPoliceVehicles. The unit tests build a race through Running, which resets
 * the engine host against a fresh temp file, selects course 0 level 2, steps three seconds with no
 * input and moves every rival to distance -500 so that only the police meet the player. The
 * level-two and pursuit tests instead boot the whole game with the Play helpers, choose a stage by
 * key taps and advance time with Until and Run while S is held.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;
using static Play;

/// The police rider and the police cars and helicopter.
public class PoliceTests
{
    static RashRaceState Running()
    {
        EngineHost.Reset(System.IO.Path.GetTempFileName());
        RashCourse.Select(0, 2);
        var race = new RashRaceState(RashBikeCatalog.Build(0, 0), 1, new RashLifetimeStats());
        // RaceRulesTests asserts that this same three-second step leaves the race in Running, so
        // the police tests start from a live race.
        race.Step(3f, false, false, 0, false);
        foreach (var rival in race.Rivals) rival.Distance = -500;
        return race;
    }

    [Fact]
    public void PatrolCoversTheCourseWithoutLongGaps()
    {
        EngineHost.Reset(System.IO.Path.GetTempFileName());
        var police = new RashPolice();
        police.ConfigureCoursePatrol(2, 20000);
        // Starting previous at 18 makes the first patrol point land between 18 and 18 + 4828.032.
        // Each later point must be no earlier than the one before it and no more than 4828.032
        // past it.
        float previous = 18;
        foreach (float point in police.PatrolPoints) { Assert.InRange(point - previous, 0, 4828.032f); previous = point; }
        Assert.Equal(1, police.EncounterChance);
        // The trigger is checked at its edges: with 90 and a last argument of 1, a progress of 16
        // + 164 fires but 16 + 170 does not, and 59 with 0 does not fire.
        Assert.True(RashPolice.NativeProgressTrigger(90, 16 + 164, 1));
        Assert.False(RashPolice.NativeProgressTrigger(90, 16 + 170, 1));
        Assert.False(RashPolice.NativeProgressTrigger(59, 0, 1));
    }

    [Fact]
    public void HitsKnockTheRiderDownAndAFrontCrashPutsItOutOfAction()
    {
        var race = Running();
        var police = new RashPolice(new[] { 100f }, 1);
        police.Reset();
        // One step of 0.1 s with a third argument of 30 is enough to bring this rider into play.
        police.Step(.1f, race, 30);
        Assert.True(police.Active);
        // HitCooldown is cleared before each club hit so that none of the three is skipped. The
        // three hits together give exactly one fall and add three to hitsLanded.
        for (int i = 0; i < 3; i++) { police.Rider.HitCooldown = 0; police.Hit(race, RashStrike.Weapon, RashWeapon.Club); }
        Assert.Equal(1, police.Rider.Falls);
        Assert.Equal(3, race.LifetimeStats.hitsLanded);
        // At 60 steps a second, 600 steps allow up to ten seconds for the rider to get back up,
        // and the loop stops as soon as Down reaches zero.
        for (int i = 0; i < 600 && police.Rider.Down > 0; i++) police.Step(1f / 60, race, 0);
        Assert.Equal(0, police.Rider.Down);
        // CrashGrace is zeroed so the over-roof crash takes effect straight after the rider has
        // got back up.
        police.Rider.CrashGrace = 0;
        police.CrashVehicle(race, RashCrashFlight.OverRoof(30), true);
        Assert.True(police.Rider.OutOfAction);
        // Even after ten more seconds the out-of-action rider must still be Prone, so it never
        // goes through the getting-up phases again.
        for (int i = 0; i < 600; i++) police.Step(1f / 60, race, 0);
        Assert.Equal(RashRaceState.Recovery.Prone, police.Rider.RecoveryState);
    }

    [Fact]
    public void HelicopterDivesStrikesAndReboundsFromAStrike()
    {
        var race = Running();
        var vehicles = new RashPoliceVehicles();
        // Reset is given a draw function. The queue returns 0 and then 1, and a third call would
        // throw, because Dequeue on an empty Queue throws InvalidOperationException.
        var draws = new Queue<float>(new[] { 0f, 1f });
        vehicles.Reset(0, 2, RashCourse.UnitsPerNative, RashCourse.Data.nativeStart, () => draws.Dequeue());
        Assert.Equal(1, vehicles.SelectedCount);
        // RashCourse.Distance converts native position 30 into course units. One frame from there
        // must bring in the helicopter at height 8.
        race.PlayerDistance = RashCourse.Distance(30);
        vehicles.Step(1f / 60, race, 20, 45);
        Assert.True(vehicles.Helicopter && vehicles.Height == 8);
        // Each frame the player is moved onto the vehicle's distance, which keeps the target under
        // the helicopter. Up to 300 frames, or five seconds, are allowed for the dive to begin.
        for (int i = 0; i < 300 && !vehicles.Striking; i++) { race.PlayerDistance = vehicles.Car.Distance; vehicles.Step(1f / 60, race, 20, 45); }
        Assert.True(vehicles.Striking);
        // After Rebound, a single frame must leave the helicopter higher than it was, so the dive
        // has turned back upward.
        vehicles.Rebound();
        float height = vehicles.Height;
        vehicles.Step(1f / 60, race, 20, 45);
        Assert.True(vehicles.Height > height);
    }

    static RashGame LevelTwoRace()
    {
        var game = Boot();
        // Three Up taps, one Right, three Down and then Return choose the level-two stage. The
        // tests rely on this key sequence landing on that menu entry.
        Tap(KeyCode.UpArrow); Tap(KeyCode.UpArrow); Tap(KeyCode.UpArrow); Tap(KeyCode.RightArrow);
        Tap(KeyCode.DownArrow); Tap(KeyCode.DownArrow); Tap(KeyCode.DownArrow); Tap(KeyCode.Return);
        // Without traffic only the police can knock the rider off.
        game.Traffic.Cars.Clear(); game.CrossTraffic.Cars.Clear();
        return game;
    }

    [Fact]
    public void HelicopterThenPoliceCarComeOnALevelTwoStage()
    {
        var game = LevelTwoRace();
        // With no traffic, the first fall on this stage must come from the helicopter, which is
        // still in its strike when the fall is seen.
        Until(() => game.Race.PlayerFalls > 0, 30, KeyCode.S);
        Assert.True(game.PoliceVehicles.Helicopter && game.PoliceVehicles.Striking);
        Until(() => game.PoliceVehicles.GroundVehicleActive, 30, KeyCode.S);
        // The ground vehicle that follows the helicopter is the second spawn of the stage.
        Assert.Equal(2, game.PoliceVehicles.SpawnCount);
    }

    [Fact]
    public void DiveKnocksOffARiderWithinTheHelicoptersReach()
    {
        var game = LevelTwoRace();
        Until(() => game.PoliceVehicles.Striking, 30, KeyCode.S);
        // The player is put 7.5 units ahead of the diving helicopter. One frame later that must
        // count as a fall, so 7.5 lies within the dive's reach.
        game.Race.PlayerDistance = game.PoliceVehicles.Car.Distance + 7.5f;
        Run(1 / 60f, KeyCode.S);
        Assert.Equal(1, game.Race.PlayerFalls);
    }

    [Fact]
    public void NativePursuitRiderAppearsOnTrafficWithoutCrashing()
    {
        var game = Boot();
        // JAPAN 1, where oncoming cars pass on the right.
        for (int i = 0; i < 4; i++) Tap(KeyCode.UpArrow);
        for (int i = 0; i < 3; i++) Tap(KeyCode.RightArrow);
        for (int i = 0; i < 4; i++) Tap(KeyCode.DownArrow);
        Tap(KeyCode.Return);
        // The player first rides past distance 40 holding S and then holds A until nearly 60 s
        // have elapsed. After that, the pursuit spawn is expected within one more second.
        Until(() => game.Race.PlayerDistance > 40, 10, KeyCode.S);
        Until(() => game.Race.Elapsed > 59.9f, 60, KeyCode.A);
        // An oncoming car stands where the pursuit rider appears, behind and beside the player.
        var car = game.Traffic.Cars[1];
        // Setting PreviousDistance equal to Distance and Speed to 0 leaves the car motionless, so
        // no swept movement is seen. The car is 1.65 lanes to the player's side.
        car.Distance = car.PreviousDistance = 0; car.Lane = game.Race.PlayerLane + 1.65f; car.Speed = 0;
        Until(() => game.PoliceRider.NativePursuitSpawned, 1, KeyCode.S);
        Run(.5f, KeyCode.S);
        // Half a second after spawning beside the parked car, the rider must have no falls and
        // must be chasing.
        Assert.Equal(0, game.PoliceRider.Rider.Falls);
        Assert.True(game.PoliceRider.Chasing);
    }

    [Fact]
    public void OilCanStrikeMakesThePoliceRiderSlide()
    {
        var race = Running();
        var police = new RashPolice(new[] { 100f }, 1);
        police.Reset();
        police.Step(.1f, race, 30);
        // The rider is level with the player and 1.2 to the right, which is where a strike to side
        // 1 reaches.
        police.Rider.Distance = race.PlayerDistance; police.Rider.Lane = race.PlayerLane + 1.2f;
        race.Inventory.HeldWeapon = RashWeapon.OilCan;
        // Strike is passed the police as a possible target. With an oil can held, the hit lowers
        // the police rider's grip below 1.
        Assert.True(race.Strike(RashStrike.Weapon, 1, police));
        Assert.True(police.Rider.Hazards.Grip < 1);
    }

    [Fact]
    public void PoliceCarWrecksInTrafficAndRivalsSwerve()
    {
        var race = Running();
        var vehicles = new RashPoliceVehicles();
        // With level 1 and every draw returning 0, the first step must make the ground vehicle
        // active.
        vehicles.Reset(0, 1, RashCourse.UnitsPerNative, RashCourse.Data.nativeStart, () => 0);
        race.PlayerDistance = RashCourse.Distance(40) - 30;
        vehicles.Step(1f / 60, race, 0, 45);
        Assert.True(vehicles.GroundVehicleActive);
        var rival = race.Rivals[0];
        // The rival is put 10 units behind the car, in the car's lane, at speed 30, so the car
        // blocks its path.
        rival.Distance = vehicles.Car.Distance - 10; rival.Lane = rival.TargetLane = vehicles.Car.Lane; rival.Speed = 30;
        vehicles.PlanAvoidance(race);
        // PlanAvoidance sends the rival to lane 2.8 or -2.8, always the sign opposite the car's
        // lane. A car in a positive lane sends the rival to -2.8.
        Assert.Equal(vehicles.Car.Lane > 0 ? -2.8f : 2.8f, rival.TargetLane);
        var traffic = new RashTraffic();
        // This RashTraffic is never stepped, so the loop moves the car by hand at 30 per second.
        // PreviousDistance is set first so that the swept contact check sees each frame's
        // movement.
        var car = new RashTraffic.Car { Lane = vehicles.Car.Lane, Distance = vehicles.Car.Distance - 20, Speed = 30 };
        traffic.Cars.Add(car);
        int contacts = 0;
        for (int i = 0; i < 120 && contacts == 0; i++) {
            vehicles.Step(1f / 60, race, 0, 45);
            car.PreviousDistance = car.Distance; car.Distance += car.Speed / 60;
            // The loop stops on the first frame that reports a contact, and it gives up after 120
            // frames, or two seconds.
            contacts = vehicles.ResolveTraffic(traffic, new RashCrossTraffic(), race.PlayerDistance);
        }
        Assert.Equal(1, contacts);
        Assert.True(car.Wrecked && vehicles.Car.Wrecked);
        // The wrecked car stops dead, but its former speed of 30 is kept in FacingSpeed.
        Assert.Equal((0f, 30f), (car.Speed, car.FacingSpeed));
    }
}
