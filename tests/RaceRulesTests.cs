/*
 * Covers RashRaceState's rules on a live race: crash flights and the recovery sequence, wrecks and
 * busts, strikes given and taken, place counting, rider contacts and crest launches. Running
 * resets the engine host to a temp file, selects course 0 level 1, builds the race with a chosen
 * crash-damage scale, steps three seconds and asserts the race is Running. The local Step advances
 * the race in 1/60 s frames with no input. Most tests then place one rival beside the player by
 * setting its distance and lane before they strike or step.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;
using Recovery = RashRaceState.Recovery;

/// The race's rules: crashes and recovery, the end of a race, strikes, places and contacts.
public class RaceRulesTests
{
    /// <summary>
    /// A crash at scale 1 deals 34 damage, and at 0.75 it deals 34 × 0.75 = 25.5. At scale 3 a
    /// single crash reaches full damage and explodes.
    /// </summary>
    static RashRaceState Running(float crashDamageScale = 1f)
    {
        EngineHost.Reset(System.IO.Path.GetTempFileName());
        RashCourse.Select(0, 1);
        var race = new RashRaceState(RashBikeCatalog.Build(0, 0), crashDamageScale, new RashLifetimeStats());
        race.Step(3f, false, false, 0, false);
        // The rivals wait far behind unless a test brings one alongside.
        foreach (var rival in race.Rivals) rival.Distance = -500;
        Assert.Equal(RashRaceState.Phase.Running, race.State);
        return race;
    }

    static void Step(RashRaceState race, float seconds)
    {
        // RoundToInt turns seconds into whole frames: 2.6 s becomes 156 frames, and 1.2 s becomes
        // 72.
        for (int i = Mathf.RoundToInt(seconds * 60); i > 0; i--) race.Step(1f / 60f, false, false, 0, false);
    }

    [Fact]
    public void CrashRunsThroughEveryPhaseBackToRiding()
    {
        var race = Running();
        race.PlayerSpeed = 30;
        race.CrashPlayer(new RashCrashFlight { Offset = new Vector2(1, 6), Height = 2, Dazed = true });
        Assert.Equal(1, race.PlayerFalls);
        // The flight's Height is passed through unchanged as PlayerThrowHeight, and the riderless
        // bike starts coasting.
        Assert.Equal(2, race.PlayerThrowHeight);
        Assert.True(race.PlayerCoast.Active);
        var seen = new List<Recovery> { race.PlayerRecovery };
        // A recovery state is added to the list only when it changes, which records the order of
        // the phases. The loop ends when PlayerDown reaches zero, with a cap of 1200 frames, or 20
        // s.
        for (int i = 0; i < 1200 && race.PlayerDown > 0; i++) {
            race.Step(1f / 60f, false, false, 0, false);
            if (seen[seen.Count - 1] != race.PlayerRecovery) seen.Add(race.PlayerRecovery);
        }
        Assert.Equal(new[] { Recovery.Thrown, Recovery.Prone, Recovery.GettingUp, Recovery.Dazed, Recovery.Returning, Recovery.Pickup, Recovery.None }, seen);
        // After Pickup the player's distance equals the bike's y position, so the rider rejoins
        // where the bike stopped.
        Assert.Equal(race.BikePosition.y, race.PlayerDistance);
        Assert.Equal(34, race.BikeDamage);
        // Just back on the bike, the rider is spared another crash.
        race.CrashPlayer(null);
        Assert.Equal(1, race.PlayerFalls);
    }

    [Fact]
    public void WalkInputSteersTheRunBackToTheBike()
    {
        var race = Running();
        race.CrashPlayer(new RashCrashFlight { Offset = new Vector2(0, -8), Height = 1 });
        // For this flight, 156 frames are enough to reach the Returning phase.
        Step(race, 2.6f);
        Assert.Equal(Recovery.Returning, race.PlayerRecovery);
        float lane = race.FootPosition.x;
        race.WalkInput = new Vector2(-1, 0);
        // Thirty frames of walking with x input -1 must move the foot position more than 3 units
        // toward negative x.
        Step(race, .5f);
        Assert.True(race.FootPosition.x < lane - 3);
    }

    [Fact]
    public void CrashAtFullDamageExplodesAndWrecksTheRace()
    {
        var race = Running(3f);
        race.CrashPlayer(null);
        Assert.Equal(Recovery.Exploding, race.PlayerRecovery);
        // Once the bike is Exploding, 1.3 s is enough for the race to end as Wrecked.
        Step(race, 1.3f);
        Assert.Equal(RashRaceState.Ending.Wrecked, race.Result);
        // Armour takes a quarter off each crash.
        race = Running(.75f);
        race.CrashPlayer(null);
        Assert.Equal(25.5f, race.BikeDamage);
    }

    [Fact]
    public void BustEndsOnlyARunningRace()
    {
        RashCourse.Select(0, 1);
        // A race that has never been stepped is still in Countdown, and BustPlayer leaves it
        // there.
        var race = new RashRaceState(RashBikeCatalog.Build(0, 0));
        race.BustPlayer();
        Assert.Equal(RashRaceState.Phase.Countdown, race.State);
        race = Running();
        race.BustPlayer();
        Assert.Equal(RashRaceState.Ending.Busted, race.Result);
        Assert.Equal(RashRaceState.Phase.Ended, race.State);
    }

    [Fact]
    public void WeaponStrikeDamagesStunsAndStealsWithinTheWindow()
    {
        var race = Running();
        var rival = race.Rivals[1];
        // The rival is 1 ahead and 1.5 to the right, which is within reach of a strike to side 1.
        rival.Distance = race.PlayerDistance + 1; rival.Lane = race.PlayerLane + 1.5f;
        // A windup 0.05 short of the impact time falls inside the window in which a strike takes
        // the rival's weapon.
        rival.AttackWindup = RashCombat.WeaponImpactTime - .05f;
        race.Inventory.HeldWeapon = RashWeapon.CattleProd;
        Assert.True(race.Strike(RashStrike.Weapon, 1));
        // Balance starts at 100, so a prod hit takes off exactly RashCombat.Damage for the cattle
        // prod.
        Assert.Equal(100 - RashCombat.Damage(RashWeapon.CattleProd), rival.Balance);
        Assert.Equal((3f, RashWeapon.CattleProd), (rival.Stun, rival.StunWeapon));
        // The rival's weapon passes to the player: the player now holds a club, and the rival
        // holds nothing.
        Assert.Equal(RashWeapon.Club, race.Inventory.HeldWeapon);
        Assert.Equal(RashWeapon.None, rival.Weapon);
        Assert.Equal(1, race.LifetimeStats.hitsLanded);
        // No new swing until the last one is over.
        Assert.False(race.Strike(RashStrike.Punch, 1));
        // Waiting out the prod's swing plus 0.05 s lets the next strike start.
        Step(race, RashCombat.WeaponSwingDuration(RashWeapon.CattleProd) + .05f);
        // A strike late in the target's swing takes nothing.
        var late = race.Rivals[6];
        late.Distance = race.PlayerDistance; late.Lane = race.PlayerLane - 1.5f;
        // A windup 0.3 before impact is outside the window, so the punch to the left lands but the
        // rival keeps its chain.
        late.AttackWindup = RashCombat.WeaponImpactTime - .3f;
        Assert.True(race.Strike(RashStrike.Punch, -1));
        Assert.Equal(RashWeapon.Chain, late.Weapon);
    }

    [Fact]
    public void KickShovesOilSlidesAndZeroBalanceKnocksOff()
    {
        var race = Running();
        var rival = race.Rivals[2];
        rival.Distance = race.PlayerDistance; rival.Lane = race.PlayerLane + 1.5f;
        race.Strike(RashStrike.Kick, 1);
        // From a starting balance of 100, a kick takes off 44 and sets the rival recoiling.
        Assert.Equal(56, rival.Balance);
        Assert.True(rival.Recoil > 0);
        Step(race, 1.2f);
        // HitCooldown is cleared before each later strike so that the earlier hit does not block
        // it.
        rival.Distance = race.PlayerDistance; rival.Lane = race.PlayerLane + 1.5f; rival.HitCooldown = 0;
        race.Inventory.HeldWeapon = RashWeapon.OilCan;
        race.Strike(RashStrike.Weapon, 1);
        // Oil leaves the balance at 56 and lowers the rival's grip instead.
        Assert.Equal(56, rival.Balance);
        Assert.True(rival.Hazards.Grip < 1);
        Step(race, 1.2f);
        // With balance set to 20, a punch is enough to knock the rival off, so it falls and enters
        // Thrown.
        rival.Distance = race.PlayerDistance; rival.Lane = race.PlayerLane + 1.5f; rival.HitCooldown = 0; rival.Balance = 20;
        race.Strike(RashStrike.Punch, 1);
        Assert.Equal((1, Recovery.Thrown), (rival.Falls, rival.RecoveryState));
    }

    [Fact]
    public void RivalsStrikeBackUntilThePlayerIsKnockedOff()
    {
        var race = Running();
        var rival = race.Rivals[0];
        // Each round puts rival 0 alongside at the player's speed of 37 with its cooldown cleared,
        // then runs half a second. The loop ends once the player is down, after at most eight
        // rounds.
        for (int i = 0; i < 8 && race.PlayerDown == 0; i++) {
            rival.Distance = race.PlayerDistance; rival.Lane = race.PlayerLane + 1.5f;
            rival.Speed = race.PlayerSpeed = 37; rival.AttackCooldown = 0;
            Step(race, .5f);
            // After the first round, a single rival hit has taken between 30 and 31.25 from the
            // stamina of 100.
            if (i == 0) Assert.InRange(race.Stamina, 100 - 31.25f, 100 - 30f);
        }
        // Four hits are taken in all before the one fall.
        Assert.Equal(4, race.HitsTaken);
        Assert.Equal(1, race.PlayerFalls);
        var police = new RashPolice();
        race = Running();
        race.StrikePlayerFromPolice(police.Rider);
        // A single police strike takes 40.625 from a fresh race's stamina of 100.
        Assert.Equal(100 - 40.625f, race.Stamina);
    }

    [Fact]
    public void PlaceCountsRidersAheadAndFreezesAtTheFinish()
    {
        var race = Running();
        // Five rivals 50 ahead leave the player in sixth place once the race is stepped.
        for (int i = 0; i < 5; i++) race.Rivals[i].Distance = race.PlayerDistance + 50;
        race.Step(.01f, false, false, 0, false);
        Assert.Equal(6, race.Place);
        for (int i = 0; i < 5; i++) race.Rivals[i].Distance = RashCourse.FinishDistance + 10;
        race.PlayerDistance = RashCourse.FinishDistance - .1f;
        race.PlayerSpeed = 40;
        // Crossing the finish with those five already past it ends the race as Finished in sixth.
        // Moving every rival on afterwards must leave the place unchanged.
        race.Step(.1f, true, false, 0, false);
        Assert.Equal((RashRaceState.Ending.Finished, 6), (race.Result, race.Place));
        foreach (var rival in race.Rivals) rival.Distance += 100;
        race.Step(.1f, true, false, 0, false);
        Assert.Equal(6, race.Place);
    }

    [Fact]
    public void ContactsPushOverlappingRidersApartButNotAirborneOnes()
    {
        var race = Running();
        var police = new RashPolice();
        var rival = race.Rivals[0];
        rival.Distance = race.PlayerDistance; rival.Lane = race.PlayerLane + .5f;
        // While the player is airborne the 0.5 overlap is left as it is, to three decimal places.
        RashRiderContacts.Resolve(race, police, playerAirborne: true);
        Assert.Equal(.5f, rival.Lane - race.PlayerLane, 3);
        // On the ground the same overlap pushes the two riders at least 1.549 apart and counts one
        // bump.
        RashRiderContacts.Resolve(race, police);
        Assert.True(rival.Lane - race.PlayerLane >= 1.549f);
        Assert.Equal(1, race.Bumps);
    }

    [Fact]
    public void CrestLaunchesAFastRiderOnly()
    {
        // Tent is a ground height that peaks at 10 at distance 100 and falls 0.2 per unit on
        // either side, so it is 6 at 80 and at 120.
        float Tent(float d) => 10 - Mathf.Abs(d - 100) * .2f;
        foreach (float speed in new[] { 40f, 20f }) {
            var motion = new RashCrestMotion();
            bool flew = false, landed = false;
            // Each frame covers speed/60 units, which is 2/3 at speed 40 and 1/3 at speed 20, from
            // distance 80 up to 200.
            for (float d = 80; d < 200; d += speed / 60) {
                motion.Step(1f / 60, d, d + speed / 60, speed, true, Tent);
                flew |= motion.Airborne && motion.Height > 0;
                landed |= flew && !motion.Airborne;
            }
            // Only the run at 40 must both leave the ground and land again. The run at 20 must not
            // do both.
            Assert.Equal(speed > 26, flew && landed);
        }
    }
}
