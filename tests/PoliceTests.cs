using System.Collections.Generic;
using UnityEngine;
using Xunit;

/// The police rider and the police cars and helicopter.
public class PoliceTests
{
    static RashRaceState Running()
    {
        EngineHost.Reset(System.IO.Path.GetTempFileName());
        RashCourse.Select(0, 2);
        var race = new RashRaceState(RashBikeCatalog.Build(0, 0), 1, new RashLifetimeStats());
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
        float previous = 18;
        foreach (float point in police.PatrolPoints) { Assert.InRange(point - previous, 0, 4828.032f); previous = point; }
        Assert.Equal(1, police.EncounterChance);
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
        police.Step(.1f, race, 30);
        Assert.True(police.Active);
        for (int i = 0; i < 3; i++) { police.Rider.HitCooldown = 0; police.Hit(race, RashStrike.Weapon, RashWeapon.Club); }
        Assert.Equal(1, police.Rider.Falls);
        Assert.Equal(3, race.LifetimeStats.hitsLanded);
        for (int i = 0; i < 600 && police.Rider.Down > 0; i++) police.Step(1f / 60, race, 0);
        Assert.Equal(0, police.Rider.Down);
        police.Rider.CrashGrace = 0;
        police.CrashVehicle(race, RashCrashFlight.OverRoof(30), true);
        Assert.True(police.Rider.OutOfAction);
        for (int i = 0; i < 600; i++) police.Step(1f / 60, race, 0);
        Assert.Equal(RashRaceState.Recovery.Prone, police.Rider.RecoveryState);
    }

    [Fact]
    public void HelicopterDivesStrikesAndReboundsFromAStrike()
    {
        var race = Running();
        var vehicles = new RashPoliceVehicles();
        var draws = new Queue<float>(new[] { 1f, 0f });
        vehicles.Reset(0, 2, RashCourse.UnitsPerNative, RashCourse.Data.nativeStart, () => draws.Dequeue());
        Assert.Equal(1, vehicles.SelectedCount);
        race.PlayerDistance = RashCourse.Distance(70);
        vehicles.Step(1f / 60, race, 20, 45);
        Assert.True(vehicles.Helicopter && vehicles.Height == 8);
        for (int i = 0; i < 300 && !vehicles.Striking; i++) { race.PlayerDistance = vehicles.Car.Distance; vehicles.Step(1f / 60, race, 20, 45); }
        Assert.True(vehicles.Striking);
        vehicles.Rebound();
        float height = vehicles.Height;
        vehicles.Step(1f / 60, race, 20, 45);
        Assert.True(vehicles.Height > height);
    }

    [Fact]
    public void PoliceCarWrecksInTrafficAndRivalsSwerve()
    {
        var race = Running();
        var vehicles = new RashPoliceVehicles();
        vehicles.Reset(0, 1, RashCourse.UnitsPerNative, RashCourse.Data.nativeStart, () => 0);
        race.PlayerDistance = RashCourse.Distance(40) - 30;
        vehicles.Step(1f / 60, race, 0, 45);
        Assert.True(vehicles.GroundVehicleActive);
        var rival = race.Rivals[0];
        rival.Distance = vehicles.Car.Distance - 10; rival.Lane = rival.TargetLane = vehicles.Car.Lane; rival.Speed = 30;
        vehicles.PlanAvoidance(race);
        Assert.Equal(vehicles.Car.Lane > 0 ? -2.8f : 2.8f, rival.TargetLane);
        var traffic = new RashTraffic();
        var car = new RashTraffic.Car { Lane = vehicles.Car.Lane, Distance = vehicles.Car.Distance - 20, Speed = 30 };
        traffic.Cars.Add(car);
        int contacts = 0;
        for (int i = 0; i < 120 && contacts == 0; i++) {
            vehicles.Step(1f / 60, race, 0, 45);
            car.PreviousDistance = car.Distance; car.Distance += car.Speed / 60;
            contacts = vehicles.ResolveTraffic(traffic, new RashCrossTraffic(), race.PlayerDistance);
        }
        Assert.Equal(1, contacts);
        Assert.True(car.Wrecked && vehicles.Car.Wrecked);
        Assert.Equal((0f, 30f), (car.Speed, car.FacingSpeed));
    }
}
