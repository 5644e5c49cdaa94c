/*
 * Checks the helpers that traffic relies on: the swept hit test against highway cars and junction
 * crossers, how highway cars are laid out and respawned, how a crash flight is chosen from the way
 * a rider meets a car, the riderless coasting bike, and oil grip. Most tests call a static helper
 * or a single object directly. The two layout tests first reset the engine host and select a
 * course so that Configure has a course to place cars on.
 */
using UnityEngine;
using Xunit;

/// Highway and junction traffic, crash flights, the coasting bike and oil.
public class TrafficTests
{
    [Fact]
    public void HitTimeFindsTheFirstTouchOfTheCarBox()
    {
        var car = new RashTraffic.Car { Distance = 100, PreviousDistance = 100 };
        // The car stays at 100 while the sweep runs from 90 to 100, so contact is expected at (10
        // - 4.18) / 10, about 0.582, of the sweep.
        Assert.True(RashTraffic.HitTime(car, 90, 0, 100, 0, out float contact));
        Assert.Equal((10 - 4.18f) / 10, contact, 4);
        // The same sweep with both lane arguments at 2.2 misses the car.
        Assert.False(RashTraffic.HitTime(car, 90, 2.2f, 100, 2.2f, out _));
        // An oncoming car closes the gap from its side too.
        car = new RashTraffic.Car { PreviousDistance = 110, Distance = 100 };
        // The car moves from 110 to 100 while the sweep runs from 95 to 96. The gap starts at 15
        // and closes by 11 in all, so contact is at (15 - 4.18) / 11, about 0.984.
        Assert.True(RashTraffic.HitTime(car, 95, 0, 96, 0, out contact));
        Assert.Equal((15 - 4.18f) / 11, contact, 4);
        var crossing = new RashCrossTraffic.Car { Active = true, Distance = 50, PreviousLane = -6, Lane = -1 };
        // The crosser moves from lane -6 to -1 at distance 50, and the sweep from 45 to 55 meets
        // it. Once it is inactive, it is ignored.
        Assert.True(RashCrossTraffic.Hits(crossing, 45, 0, 55, 0));
        crossing.Active = false;
        Assert.False(RashCrossTraffic.Hits(crossing, 45, 0, 55, 0));
    }

    [Fact]
    public void CarsKeepToTheirSideAndRespawnAheadButWrecksStay()
    {
        EngineHost.Reset(System.IO.Path.GetTempFileName());
        RashCourse.Select(2, 1);
        var traffic = new RashTraffic();
        traffic.Configure();
        // Left-hand traffic: own-direction cars on the left, oncoming on the right.
        foreach (var car in traffic.Cars) Assert.Equal(car.Speed > 0, car.Lane < 0);
        traffic.Cars[0].Wrecked = true;
        float wreck = traffic.Cars[0].Distance;
        // A wreck stays put: one second with the player at 18 leaves it where it was.
        traffic.Step(1, 18);
        Assert.Equal(wreck, traffic.Cars[0].Distance);
        // With the player jumped to 2000, every car, the wreck included, must respawn beyond 2000
        // and away from junctions.
        traffic.Step(.1f, 2000);
        foreach (var car in traffic.Cars) {
            Assert.True(car.Respawned && car.Distance > 2000);
            Assert.False(RashCourse.NearIntersection(car.Distance));
        }
    }

    [Fact]
    public void WreckPlacedAgainAheadDrivesAtItsOldSpeed()
    {
        EngineHost.Reset(System.IO.Path.GetTempFileName());
        RashCourse.Select(0, 5);
        var traffic = new RashTraffic();
        traffic.Configure();
        var car = traffic.Cars[0];
        // Left as the police car leaves a car it crashed into.
        car.PreCrashSpeed = car.Speed; car.Speed = 0; car.Wrecked = true;
        float player = car.Distance + 100;
        // With the player 100 past the wreck, one step respawns it ahead of the player, clears
        // Wrecked and restores PreCrashSpeed.
        traffic.Step(.1f, player);
        Assert.True(car.Respawned && car.Distance > player && !car.Wrecked);
        Assert.Equal(car.PreCrashSpeed, car.Speed);
        float placed = car.Distance;
        traffic.Step(.1f, player);
        // A second step must move the respawned car forward from where it was placed.
        Assert.True(car.Distance > placed);
    }

    [Fact]
    public void HighwayFlightDependsOnHowTheRiderMeetsTheCar()
    {
        var own = new RashTraffic.Car { Distance = 100, PreviousDistance = 100, Speed = 20, Lane = 0 };
        // A rider sweeping from 90 to 96 toward an own-direction car at 100 gets no flight.
        // Meeting the car at 99 while moving between lanes 3 and 1.5 gives a flight of height 4.6.
        Assert.Null(RashCrashFlight.Highway(own, 40, 90, 0, 96, 0, .5f));
        Assert.Equal(4.6f, RashCrashFlight.Highway(own, 40, 99, 3, 99, 1.5f, .5f).Height);
        var oncoming = new RashTraffic.Car { Distance = 100, PreviousDistance = 100, Speed = -20 };
        // The same sweep against an oncoming car gives a dazed head-on flight whose y offset is
        // -60 × 0.32 = -19.2.
        var headOn = RashCrashFlight.Highway(oncoming, 40, 90, 0, 96, 0, .5f);
        Assert.True(headOn.Dazed);
        Assert.Equal(-60 * .32f, headOn.Offset.y, 3);
        Assert.True(RashCrashFlight.HighwayFront(oncoming, 0, 96, .5f));
        Assert.False(RashCrashFlight.HighwayFront(own, 0, 96, .5f));
        var crossing = new RashCrossTraffic.Car { Direction = 1, PreviousLane = -10, Lane = -6 };
        // A crosser moving from lane -10 to -6 counts as a front hit at lane -1 but not at lane
        // -8.
        Assert.True(RashCrashFlight.CrossingFront(crossing, -1, 1));
        Assert.False(RashCrashFlight.CrossingFront(crossing, -8, 1));
    }

    [Fact]
    public void CoastingBikeRollsOnFallsAndComesToRest()
    {
        var bike = new RashCoastingBike();
        bike.Start(24, -1);
        float rolled = 0;
        // The loop sums the distance returned by each step until the bike stops, with a cap of ten
        // seconds.
        for (int i = 0; i < 600 && bike.Active; i++) rolled += bike.Step(1f / 60);
        Assert.False(bike.Active);
        Assert.True(bike.Started);
        Assert.Equal((1f, -90f), (bike.Fall, bike.Roll));
        // The bike ends with Fall 1 and Roll -90, and its total travel rounds to 24.
        Assert.Equal(24f * 24 / 24, rolled, 0);
        bike.Reset();
        Assert.False(bike.Started);
    }

    [Fact]
    public void OilSlideFadesAndGripComesBack()
    {
        var hazards = new RashRiderHazards();
        // Without oil, Step returns 0. After Oil(-1) it returns a negative value and grip drops
        // below 0.4, and two more seconds bring back 0 and a grip of 1.
        Assert.Equal(0, hazards.Step(.1f, 30));
        hazards.Oil(-1);
        Assert.True(hazards.Step(.1f, 30) < 0);
        Assert.True(hazards.Grip < .4f);
        for (int i = 0; i < 20; i++) hazards.Step(.1f, 30);
        Assert.Equal((0f, 1f), (hazards.Step(.1f, 30), hazards.Grip));
    }
}
