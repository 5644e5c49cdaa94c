/*
 * Simulates one race from a three-second countdown to its ending. Every rider, including the
 * player and the police record, shares one Rival record type. Step advances the player from gas,
 * brake and steer input, then each rival along a random lane plan, then the place and the finish.
 * Strikes, crashes and bumps come in through public calls. Throw starts a fall, and Recover walks
 * a downed rider through the recovery phases until it is riding again with a short crash grace.
 * The race can end by finishing, by a bust from the police, or by the player's bike exploding at
 * full damage.
 */
using System;
using UnityEngine;

/// Hits landed over the whole session, counted by every race it is handed to.
[Serializable]
public sealed class RashLifetimeStats
{
    /// <summary>
    /// Strike and RashPolice.Hit each add one per landed hit. No count is kept when no stats object
    /// is given.
    /// </summary>
    public int hitsLanded;
}

/// <summary>
/// One race on the selected course: the player and fourteen rivals from the start line to the
/// finish, with crashes, recovery on foot, fighting, places and how the race ended.
/// </summary>
public sealed class RashRaceState
{
    /// <summary>
    /// The phase only moves forward. The countdown reaching zero starts Running, and End sets
    /// Ended.
    /// </summary>
    public enum Phase { Countdown, Running, Ended }
    /// <summary>
    /// Riding is the mounted state of every rider, so it is the same value as None: no recovery
    /// under way.
    /// </summary>
    public enum Recovery { None, Riding = None, Thrown, Exploding, Prone, GettingUp, Dazed, Returning, Pickup }
    public enum Ending { None, Finished, Busted, Wrecked }

    /// <summary>
    /// One record shape serves the player, each rival and the police rider, so the same crash,
    /// shove and recovery code applies to all.
    /// </summary>
    public sealed class Rival
    {
        public string Name;
        public RashWeapon Weapon;
        /// <summary>
        /// Down is set to 1 by Throw and back to 0 at pickup, so any value above zero means off the
        /// bike. FinishTime stays -1 until the rider finishes.
        /// </summary>
        public float Distance, Lane, Speed, TargetLane, DecisionTime, Down, FinishTime = -1, Balance = 100;
        public bool Finished, OutOfAction, AttackStarted;
        public int Falls;
        public Recovery RecoveryState;
        public float RecoveryTime, RecoveryPhaseTime, ThrowHeight;
        public Vector2 ThrowOrigin, FootPosition, BikePosition;
        public float HitCooldown, CrashGrace, Reaction, AttackWindup, AttackCooldown, Recoil, Stun;
        public RashWeapon StunWeapon;
        public float ShoveRecovery, KickSlideTime, BodyShoveCooldown, HitSide, RunOverCooldown;
        public readonly RashCoastingBike Coast = new RashCoastingBike();
        public readonly RashRiderHazards Hazards = new RashRiderHazards();
        /// <summary>
        /// The landing point of the current throw and whether recovery passes through Dazed. Both
        /// are set by Throw and read by Recover.
        /// </summary>
        internal Vector2 throwTarget;
        internal bool dazed;
        /// <summary>
        /// Cruising speed the rival eases toward.
        /// </summary>
        internal float pace;
    }

    public const float MetresPerMph = 0.44704f, StartLine = 18f;
    /// <summary>
    /// The durations are in seconds. Reach is the along-course strike range.
    /// </summary>
    private const float Reach = 3.2f, CountdownTime = 3f, ThrownTime = 1f, ProneTime = 1f, GettingUpTime = .5f, DazedTime = 1.5f,
        PickupTime = .8f, ExplodingTime = 1.2f, RunSpeed = 7f, CrashDamage = 34f;

    private readonly Rival player = new Rival { Name = "PLAYER" };
    private readonly RashBikeCatalog.Stats stats;
    private readonly float crashDamageScale, finish;
    /// <summary>
    /// Blocks the player's next Strike until the last weapon swing has run.
    /// </summary>
    private float swingCooldown;

    public Phase State { get; private set; }
    public Ending Result { get; private set; }
    public float Countdown { get; private set; } = CountdownTime;
    public float Elapsed { get; private set; }
    public int Place { get; private set; } = 15;
    public readonly Rival[] Rivals;
    public readonly RashInventory Inventory = new RashInventory();
    public RashLifetimeStats LifetimeStats;
    public float Stamina { get; private set; } = 100;
    public float BikeDamage { get; private set; }
    public int Bumps { get; private set; }
    public int HitsTaken { get; private set; }
    /// <summary>
    /// Steers the player on foot during Returning. A near-zero vector runs straight to the bike.
    /// </summary>
    public Vector2 WalkInput;

    public float PlayerDistance { get => player.Distance; set => player.Distance = value; }
    public float PlayerLane => player.Lane;
    public float PlayerSpeed { get => player.Speed; set => player.Speed = value; }
    public float PlayerDown => player.Down;
    public float PlayerStun => player.Stun;
    public RashWeapon PlayerStunWeapon => player.StunWeapon;
    public int PlayerFalls => player.Falls;
    public Recovery PlayerRecovery => player.RecoveryState;
    public float RecoveryTime => player.RecoveryTime;
    public float RecoveryPhaseTime => player.RecoveryPhaseTime;
    public float PlayerThrowHeight => player.ThrowHeight;
    public RashCoastingBike PlayerCoast => player.Coast;
    public Vector2 FootPosition => player.FootPosition;
    public Vector2 BikePosition => player.BikePosition;

    public RashRaceState(RashBikeCatalog.Stats stats, float crashDamageScale = 1f, RashLifetimeStats lifetime = null)
    {
        this.stats = stats;
        this.crashDamageScale = crashDamageScale;
        LifetimeStats = lifetime;
        finish = RashCourse.FinishDistance;
        player.Distance = StartLine;
        // One rival per name, each taking the weapon loadout at the same index.
        Rivals = new Rival[RashCombat.Names.Length];
        for (int i = 0; i < Rivals.Length; i++) {
            // Fifteen grid slots 1.57 apart, the player in the middle one, so no two riders
            // overlap on the line.
            int slot = i < 7 ? i : i + 1;
            // For example, i = 7 maps to slot 8 and lane 1.571. Slot 7, lane 0, is left to the
            // player.
            float lane = -11f + slot * 22f / 14f;
            Rivals[i] = new Rival {
                Name = RashCombat.Names[i], Weapon = RashCombat.Loadouts[i], Distance = StartLine, Lane = lane,
                TargetLane = lane, AttackCooldown = 2f, DecisionTime = 1f + i * .2f,
                pace = (37f + i % 7 * 1.3f + (RashCourse.Level - 1) * 1.5f)
            };
            Rivals[i].FootPosition = Rivals[i].BikePosition = new Vector2(lane, StartLine);
        }
    }

    /// <summary>
    /// The countdown step returns early. After it, the player and every rival still move once
    /// Ended, coasting down, but place and finish are only checked while Running.
    /// </summary>
    public void Step(float dt, bool gas, bool brake, float steer, bool boosting)
    {
        if (State == Phase.Countdown) {
            Countdown = Mathf.Max(0f, Countdown - dt);
            if (Countdown == 0f) State = Phase.Running;
            return;
        }
        if (State == Phase.Running) Elapsed += dt;
        swingCooldown = Mathf.Max(0f, swingCooldown - dt);
        StepPlayer(dt, gas, brake, steer, boosting);
        foreach (Rival rival in Rivals) StepRival(rival, dt);
        if (State != Phase.Running) return;
        UpdatePlace();
        // The player must be on the bike to finish.
        if (player.Down == 0f && player.Distance >= finish) End(Ending.Finished);
    }

    private void StepPlayer(float dt, bool gas, bool brake, float steer, bool boosting)
    {
        Cooldowns(player, dt);
        if (player.Down > 0f) { Recover(player, dt, WalkInput); return; }
        // Once the race is over the player rolls to a stop at 8 per second.
        if (State != Phase.Running) { player.Speed = Mathf.MoveTowards(player.Speed, 0f, 8f * dt); player.Distance += player.Speed * dt; return; }
        Stamina = Mathf.Min(100f, Stamina + RashCombat.StaminaRecoveryPerSecond * dt);
        bool stunned = player.Stun > 0f;
        float mph = player.Speed / MetresPerMph;
        // A nitro burn lifts the top speed by a quarter and adds to the pull.
        float top = stats.MaxSpeed * (boosting ? 1.25f : 1f);
        // Braking sheds 60 mph/s and coasting 6. Gas adds acceleration but never lifts speed past
        // max(current, top). For example, top 120, speed 119, acceleration 10 and dt 0.2 gives
        // min(120, 121) = 120.
        if (brake) mph = Mathf.MoveTowards(mph, 0f, 60f * dt);
        else if (gas && !stunned) mph = Mathf.Min(Mathf.Max(mph, top), mph + (stats.Acceleration(mph) + (boosting ? 25f : 0f)) * dt);
        else mph = Mathf.MoveTowards(mph, 0f, 6f * dt);
        // Past the top speed, as when a burn ends, the bike eases back down.
        if (mph > top) mph = Mathf.MoveTowards(mph, top, 20f * dt);
        player.Speed = mph * MetresPerMph;
        // Steering reaches full strength only from 5 m/s, so a stopped bike cannot steer.
        float grip = Mathf.Min(1f, player.Speed / 5f);
        float lane = player.Lane + player.Hazards.Step(dt, player.Speed);
        if (!stunned) lane += steer * 9f * stats.Steering * grip * player.Hazards.Grip * dt;
        // Curves push outward with the square of the speed, more on a bike that slips.
        lane -= RashCourse.Curvature(player.Distance) * player.Speed * player.Speed * stats.Slip * .3f * dt;
        player.Lane = Mathf.Clamp(lane, -17f, 17f);
        StepShove(player, dt);
        player.Distance += player.Speed * dt;
    }

    private void StepRival(Rival rival, float dt)
    {
        Cooldowns(rival, dt);
        if (rival.Down > 0f) { StepAuxiliaryRecovery(rival, dt); return; }
        if (State == Phase.Countdown) return;
        // Finished riders ease off and roll on; stunned riders lose speed.
        float target = rival.Finished ? 20f : rival.Stun > 0f ? rival.pace * .5f : rival.pace;
        rival.Speed = Mathf.MoveTowards(rival.Speed, target, 8f * dt);
        rival.Distance += rival.Speed * dt;
        rival.DecisionTime -= dt;
        // Each rival picks a new random lane in -7..7 every 1.5 to 4 s, with staggered first
        // decisions.
        if (rival.DecisionTime <= 0f) {
            rival.TargetLane = UnityEngine.Random.Range(-7f, 7f);
            rival.DecisionTime = UnityEngine.Random.Range(1.5f, 4f);
        }
        rival.Lane = Mathf.Clamp(rival.Lane + rival.Hazards.Step(dt, rival.Speed), -17f, 17f);
        bool wasShoved = Mathf.Abs(rival.Recoil) > .001f || rival.ShoveRecovery > 0f;
        StepShove(rival, dt);
        if (!wasShoved && rival.Stun == 0f)
            rival.Lane = Mathf.MoveTowards(rival.Lane, rival.TargetLane, dt * 3f * rival.Hazards.Grip);
        // Foot and bike stay together while riding. Throw and Recover separate them.
        rival.FootPosition = rival.BikePosition = new Vector2(rival.Lane, rival.Distance);
        // A rival finishes only while Running and records the elapsed time.
        if (!rival.Finished && rival.Distance >= finish && State == Phase.Running) { rival.Finished = true; rival.FinishTime = Elapsed; }
        if (State != Phase.Running || rival.Finished) { rival.AttackWindup = 0f; return; }
        // Rivals beside the player wind up and strike as the police rider does.
        bool close = Mathf.Abs(rival.Distance - player.Distance) < Reach && Mathf.Abs(rival.Lane - player.Lane) < 2.3f;
        if (rival.Stun > 0f) rival.AttackWindup = 0f;
        else if (rival.AttackWindup > 0f) {
            rival.AttackWindup = Mathf.Max(0f, rival.AttackWindup - dt);
            if (rival.AttackWindup == 0f && close) StrikePlayer(rival);
        }
        // Only a rival riding beside the player, not one being passed, starts a swing.
        else if (close && Mathf.Abs(rival.Speed - player.Speed) < 6f && rival.AttackCooldown == 0f && rival.Reaction == 0f && player.Down == 0f) {
            rival.AttackStarted = true;
            rival.AttackWindup = RashCombat.WeaponImpactTime;
            // The next swing comes after a random 3 to 5 s.
            rival.AttackCooldown = UnityEngine.Random.Range(3f, 5f);
        }
    }

    /// <summary>
    /// Clearing AttackStarted here makes it true for just the step that started a swing.
    /// </summary>
    private static void Cooldowns(Rival rider, float dt)
    {
        rider.AttackStarted = false;
        rider.HitCooldown = Mathf.Max(0f, rider.HitCooldown - dt);
        rider.CrashGrace = Mathf.Max(0f, rider.CrashGrace - dt);
        rider.Reaction = Mathf.Max(0f, rider.Reaction - dt);
        rider.AttackCooldown = Mathf.Max(0f, rider.AttackCooldown - dt);
        rider.Stun = Mathf.Max(0f, rider.Stun - dt);
        rider.RunOverCooldown = Mathf.Max(0f, rider.RunOverCooldown - dt);
    }

    private void UpdatePlace()
    {
        int ahead = 0;
        foreach (Rival rival in Rivals)
            if (rival.Finished || rival.Distance > player.Distance) ahead++;
        // Finished rivals always rank ahead. Rivals level with the player do not. For example,
        // three ahead gives place 4.
        Place = 1 + ahead;
    }

    /// <summary>
    /// The first ending wins, and later calls change nothing.
    /// </summary>
    private void End(Ending how)
    {
        if (State == Phase.Ended) return;
        State = Phase.Ended;
        Result = how;
    }

    /// <summary>
    /// Ignored while the player is down, since lane then follows the bike position.
    /// </summary>
    public void DisplacePlayer(float delta)
    {
        if (player.Down > 0f) return;
        player.Lane = Mathf.Clamp(player.Lane + delta, -17f, 17f);
    }

    /// <summary>
    /// Only the sign is kept. It sets the sideways direction of a plain fall.
    /// </summary>
    public void RegisterBump(float side) { Bumps++; player.HitSide = Mathf.Sign(side); }

    /// <summary>
    /// A bust counts only while Running.
    /// </summary>
    public void BustPlayer() { if (State == Phase.Running) End(Ending.Busted); }

    /// <summary>
    /// The player's strike to one side: it lands on the nearest rival in reach there, or on the
    /// police rider when that one is nearer. False while the last swing is still under way.
    /// </summary>
    public bool Strike(RashStrike strike, float side, RashPolice police = null)
    {
        // Returns false when the player cannot swing. Otherwise the weapon's swing time is charged
        // even if nothing is hit.
        if (State != Phase.Running || player.Down > 0f || player.Stun > 0f || swingCooldown > 0f) return false;
        // Only a weapon strike uses the held weapon. Other strikes count as bare.
        RashWeapon weapon = strike == RashStrike.Weapon ? Inventory.HeldWeapon : RashWeapon.None;
        swingCooldown = RashCombat.WeaponSwingDuration(weapon);
        Rival target = null;
        float nearest = Reach;
        foreach (Rival rival in Rivals)
            if (InReach(rival, side) && Mathf.Abs(rival.Distance - player.Distance) < nearest)
            { target = rival; nearest = Mathf.Abs(rival.Distance - player.Distance); }
        // The police rider takes the hit only when it is strictly nearer than the nearest rival in
        // reach, or within Reach when no rival is.
        if (police != null && police.Active && InReach(police.Rider, side) &&
            Mathf.Abs(police.Rider.Distance - player.Distance) < nearest) {
            // Oil is applied to the police rider only when its hit cooldown allows the hit to
            // land.
            if (weapon == RashWeapon.OilCan && police.Rider.HitCooldown == 0f) police.Rider.Hazards.Oil(side);
            police.Hit(this, strike, weapon);
            if (strike == RashStrike.Weapon) Inventory.Use(weapon);
            return true;
        }
        // A miss, or a target still in hit cooldown, still uses up the swing and returns true.
        if (target == null || target.HitCooldown > 0f) return true;
        if (LifetimeStats != null) LifetimeStats.hitsLanded++;
        target.Balance = Mathf.Max(0f, target.Balance - RashCombat.StrikeDamage(strike, weapon));
        target.HitCooldown = .65f; target.Reaction = .55f; target.HitSide = side;
        if (strike == RashStrike.Kick) ShoveRider(target, side);
        if (RashCombat.Stuns(weapon)) { target.Stun = 3f; target.StunWeapon = weapon; }
        if (weapon == RashWeapon.OilCan) target.Hazards.Oil(side);
        if (strike == RashStrike.Weapon) Inventory.Use(weapon);
        // A strike that lands just after the target began its own swing takes its weapon.
        if (target.AttackWindup > 0f && RashCombat.WeaponImpactTime - target.AttackWindup <= RashCombat.StealWindow &&
            target.Weapon != RashWeapon.None) { Inventory.HeldWeapon = target.Weapon; target.Weapon = RashWeapon.None; }
        // Any hit that lands cancels the target's windup, whether or not its weapon is taken.
        target.AttackWindup = 0f;
        if (target.Balance == 0f) CrashAuxiliaryRider(target, null, true);
        return true;
    }

    /// <summary>
    /// `across` is the lateral gap measured toward `side`. For example, player lane 0 and rival
    /// lane 1.5 is in reach on side 1 (1.5) but not on side -1 (-1.5).
    /// </summary>
    private bool InReach(Rival rider, float side)
    {
        float across = (rider.Lane - player.Lane) * side;
        return rider.Down == 0f && !rider.Finished && Mathf.Abs(rider.Distance - player.Distance) < Reach &&
               across > .2f && across < 2.6f;
    }

    /// <summary>
    /// Lets RashPolice land its swing through the same code as the rivals.
    /// </summary>
    public void StrikePlayerFromPolice(Rival rider) { StrikePlayer(rider); }

    private void StrikePlayer(Rival rider)
    {
        if (State != Phase.Running || player.Down > 0f) return;
        HitsTaken++;
        // The player is marked as hit from the rider's side. This sets the oil push and the
        // direction of any fall that follows.
        player.HitSide = player.Lane >= rider.Lane ? 1f : -1f;
        Stamina = Mathf.Max(0f, Stamina - RashCombat.StrikeDamage(RashStrike.Weapon, rider.Weapon));
        if (RashCombat.Stuns(rider.Weapon)) { player.Stun = 3f; player.StunWeapon = rider.Weapon; }
        if (rider.Weapon == RashWeapon.OilCan) player.Hazards.Oil(player.HitSide);
        // Stamina at zero throws the player. CrashPlayer still refuses during crash grace.
        if (Stamina == 0f) CrashPlayer(null);
    }

    /// <summary>
    /// Throws the player off: a flight from a vehicle, or null for a plain fall. Each crash
    /// damages the bike, and at full damage it explodes and the race ends wrecked.
    /// </summary>
    public void CrashPlayer(RashCrashFlight flight)
    {
        // Nothing happens outside Running, while already down, or in the 1.5 s grace after pickup.
        if (State != Phase.Running || player.Down > 0f || player.CrashGrace > 0f) return;
        // At a damage scale of 1 each crash adds 34, so the third reaches 102, is capped at 100,
        // and the bike explodes.
        BikeDamage = Mathf.Min(100f, BikeDamage + CrashDamage * crashDamageScale);
        Throw(player, flight ?? PlainFall(player.Speed, player.HitSide));
        // Exploding replaces the Thrown state Throw just set. Recover then ends the race as
        // Wrecked after the burst.
        if (BikeDamage >= 100f) player.RecoveryState = Recovery.Exploding;
    }

    public void CrashAuxiliaryRider(Rival rider, RashCrashFlight flight, bool knockedOff)
    {
        // A rider just back on the bike is spared vehicle crashes, not a knock-off.
        if (rider.Down > 0f || (!knockedOff && rider.CrashGrace > 0f)) return;
        // A knock-off falls toward the rider's HitSide. A vehicle crash without a flight falls
        // straight ahead.
        Throw(rider, flight ?? PlainFall(rider.Speed, knockedOff ? rider.HitSide : 0f));
    }

    private static RashCrashFlight PlainFall(float speed, float side)
    {
        // For example, at speed 20 the rider lands 5 ahead and 1.5 to the side, from height 1.6.
        // Speeds of 10 or less use height 0.6.
        return new RashCrashFlight {
            Offset = new Vector2(side * 1.5f, Mathf.Clamp(speed * .25f, 1f, 10f)),
            Height = speed > 10f ? 1.6f : .6f, Dazed = false
        };
    }

    private static void Throw(Rival rider, RashCrashFlight flight)
    {
        rider.Falls++;
        rider.Down = 1f;
        // The throw starts from the bike's position, and the bike stays there unless it coasts.
        rider.ThrowOrigin = rider.FootPosition = rider.BikePosition = new Vector2(rider.Lane, rider.Distance);
        rider.throwTarget = rider.ThrowOrigin + flight.Offset;
        rider.ThrowHeight = flight.Height;
        rider.dazed = flight.Dazed;
        // A bike going fast enough rolls on without its rider; a slow one drops where it is.
        if (rider.Speed > 5f) rider.Coast.Start(rider.Speed * .6f, flight.Offset.x >= 0f ? 1f : -1f);
        else rider.Coast.Reset();
        rider.Speed = rider.Stun = rider.AttackWindup = rider.Recoil = rider.ShoveRecovery = 0f;
        rider.Hazards.Reset();
        rider.RecoveryState = Recovery.Thrown;
        rider.RecoveryTime = rider.RecoveryPhaseTime = 0f;
    }

    /// <summary>
    /// Rivals and the police run straight back to their bike, with no walk input.
    /// </summary>
    public void StepAuxiliaryRecovery(Rival rider, float dt) { Recover(rider, dt, Vector2.zero); }

    /// <summary>
    /// Thrown, prone, getting up, dazed when the flight says so, running back to the bike (steered
    /// by walk, else straight to it), picking it up, riding again.
    /// </summary>
    private void Recover(Rival rider, float dt, Vector2 walk)
    {
        // RecoveryTime runs for the whole fall. RecoveryPhaseTime restarts at each phase through
        // Next.
        rider.RecoveryTime += dt;
        rider.RecoveryPhaseTime += dt;
        // Lane and Distance follow the bike while down, so place, reach and pursuit all measure
        // the bike, not the body.
        if (rider.Coast.Active) rider.BikePosition += new Vector2(0f, rider.Coast.Step(dt));
        rider.Lane = rider.BikePosition.x;
        rider.Distance = rider.BikePosition.y;
        float t = rider.RecoveryPhaseTime;
        switch (rider.RecoveryState) {
            case Recovery.Thrown:
            case Recovery.Exploding:
                // The body moves in a straight line to the landing point over 1 s.
                float flown = Mathf.Clamp01(t / ThrownTime);
                rider.FootPosition = rider.ThrowOrigin + (rider.throwTarget - rider.ThrowOrigin) * flown;
                // Exploding never leads to Prone. It ends the race after its 1.2 s.
                if (rider.RecoveryState == Recovery.Exploding) { if (t >= ExplodingTime) End(Ending.Wrecked); }
                else if (t >= ThrownTime) Next(rider, Recovery.Prone);
                break;
            case Recovery.Prone:
                // A police rider put out of action stays down.
                if (t >= ProneTime && !rider.OutOfAction) Next(rider, Recovery.GettingUp);
                break;
            case Recovery.GettingUp:
                if (t >= GettingUpTime) Next(rider, rider.dazed ? Recovery.Dazed : Recovery.Returning);
                break;
            case Recovery.Dazed:
                if (t >= DazedTime) Next(rider, Recovery.Returning);
                break;
            case Recovery.Returning:
                Vector2 toBike = rider.BikePosition - rider.FootPosition;
                Vector2 direction = walk.sqrMagnitude > .001f ? walk.normalized : toBike.normalized;
                // The step is capped at the distance left, so the runner never overshoots the
                // bike.
                rider.FootPosition += direction * Mathf.Min(RunSpeed * dt, toBike.magnitude);
                // Pickup starts within 1.2 of the bike, and only once it has stopped coasting.
                if ((rider.BikePosition - rider.FootPosition).magnitude < 1.2f && !rider.Coast.Active) Next(rider, Recovery.Pickup);
                break;
            case Recovery.Pickup:
                // After the 0.8 s pickup the rider rides again from rest with full balance and 1.5
                // s of crash grace. The player also gets full stamina.
                if (t < PickupTime) break;
                rider.RecoveryState = Recovery.Riding;
                rider.Down = rider.RecoveryTime = rider.RecoveryPhaseTime = rider.Speed = 0f;
                rider.FootPosition = rider.BikePosition;
                rider.TargetLane = rider.Lane;
                rider.Balance = 100f;
                rider.CrashGrace = 1.5f;
                rider.Coast.Reset();
                if (rider == player) Stamina = 100f;
                break;
        }
    }

    /// <summary>
    /// Only the phase timer restarts. RecoveryTime keeps counting.
    /// </summary>
    private static void Next(Rival rider, Recovery phase)
    {
        rider.RecoveryState = phase;
        rider.RecoveryPhaseTime = 0f;
    }

    /// <summary>
    /// A kick's recoil of 9 holds for 0.25 s, about 2.25 lanes. It then fades at 14 per second, for
    /// about 2.9 more lanes.
    /// </summary>
    public static void StepShove(Rival rider, float dt)
    {
        rider.BodyShoveCooldown = Mathf.Max(0f, rider.BodyShoveCooldown - dt);
        rider.ShoveRecovery = Mathf.Max(0f, rider.ShoveRecovery - dt);
        rider.Lane = Mathf.Clamp(rider.Lane + rider.Recoil * dt, -17f, 17f);
        // A kicked rider slides at full recoil for the slide time, then the recoil dies away.
        if (rider.KickSlideTime > 0f) rider.KickSlideTime = Mathf.Max(0f, rider.KickSlideTime - dt);
        else rider.Recoil = Mathf.MoveTowards(rider.Recoil, 0f, 14f * dt);
    }

    /// <summary>
    /// `side` gives the push direction. The target lane moves 2.5 that way, so the rider does not
    /// steer straight back.
    /// </summary>
    public static void ShoveRider(Rival rider, float side)
    {
        rider.Recoil = side * 9f;
        rider.KickSlideTime = .25f;
        rider.ShoveRecovery = .7f;
        rider.HitSide = side;
        rider.TargetLane = Mathf.Clamp(rider.Lane + side * 2.5f, -17f, 17f);
    }
}
