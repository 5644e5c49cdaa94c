/*
 * Draws a rider's crash and recovery on screen and runs the police rider who patrols the course
 * and chases the player. RashPlayerRecovery is set up once with Initialize, then handed a source
 * every frame: Present takes the player's race state and PresentRival takes one rider record. Each
 * camera's pre-cull then poses it again, turned to face that camera. RashPolice keeps a single
 * reused rider record. Reset prepares that record for a race, and each race step either spawns an
 * encounter or drives the chase. Combat, crashes and recovery go through RashRaceState, which also
 * ends the race with a bust.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.UI;
using UnityEngine.UI;

/// <summary>
/// Separates a crashed rider from the bike. It shows a separate fallen-bike sprite, three orbiting
/// daze birds and, if enabled, an explosion burst of pixel sprites. All of these are children of
/// this object.
/// </summary>
public sealed class RashPlayerRecovery : MonoBehaviour {
    private RashRiderAnimation riderAnimation;
    private SpriteRenderer body;
    private SpriteRenderer bike;
    private RashRiderPixels ownerPixels, bikePixels;
    private Sprite bikeSprite;
    /// <summary>
    /// Four crash frames, indexed 0 to 3. A texture that fails to load leaves its slot null, and
    /// the pose code then falls back to the fallen bike sprite.
    /// </summary>
    private readonly Sprite[] crashBikes = new Sprite[4];
    private readonly Sprite[] birdFrames = new Sprite[2];
    private Sprite pixelSprite;
    /// <summary>
    /// Both arrays start empty, so the loops over them and DazeVisible do nothing before Initialize
    /// runs.
    /// </summary>
    private SpriteRenderer[] sparks = new SpriteRenderer[0];
    private SpriteRenderer[] daze = new SpriteRenderer[0];
    private RashRaceState state;
    private RashRaceState.Rival rivalState;
    /// <summary>
    /// All three birds share one show flag, so the first bird stands for the whole set.
    /// </summary>
    public bool DazeVisible => daze.Length > 0 && daze[0] && daze[0].enabled;
    /// <summary>
    /// Pixels per unit are 64 / height, so 64 texture pixels span height units. With the default
    /// 3.8 that is about 16.84 px per unit, and an 80 px tall bike is about 4.75 units tall. The
    /// pivot sits 5% up from the bottom edge, so the sprite rests on its base.
    /// </summary>
    public void Initialize(RashRiderAnimation animator, float height = 3.8f, bool withExplosion = true) {
        riderAnimation = animator;
        body = animator.GetComponent<SpriteRenderer>();
        string pre = animator.IsPolice ? "police_" : "";
        var t = Resources.Load<Texture2D>("RoadRash3/Combat/" + pre + "bike_fallen");
        bikeSprite = Sprite.Create(t, new Rect(0, 0, 96, 80), new Vector2(.5f, .05f), 64 / height);
        for (int i = 0; i < crashBikes.Length; i++) { var c = Resources.Load<Texture2D>("RoadRash3/Combat/" + pre + "bike_crash_0" + i); if (c) crashBikes[i] = Sprite.Create(c, new Rect(0, 0, 96, 80), new Vector2(.5f, .05f), 64 / height); }
        bike = new GameObject("Separated fallen bike").AddComponent<SpriteRenderer>();
        bike.transform.SetParent(transform, false); bike.transform.localScale = RashRiderAnimation.Proportions; bike.sprite = bikeSprite; bike.enabled = false;
        ownerPixels = body.GetComponent<RashRiderPixels>();
        // The separated bike takes the owner's palette and look only when the rider body carries
        // RashRiderPixels.
        if (ownerPixels) { bikePixels = bike.gameObject.AddComponent<RashRiderPixels>(); bikePixels.Initialize(ownerPixels.OpponentPalette); bikePixels.CopyAppearanceFrom(ownerPixels); }
        pixelSprite = Sprite.Create(Texture2D.whiteTexture, new Rect(0, 0, 1, 1), new Vector2(.5f, .5f), 1);
        if (withExplosion) {
            // Only the 24 slots are made here. Their renderers are created further down, after the
            // birds, so without an explosion the spark loop creates nothing.
            sparks = new SpriteRenderer[24];
        }
        // Each bird sprite covers its whole texture at 28 px per unit.
        for (int i = 0; i < birdFrames.Length; i++) { var bird = Resources.Load<Texture2D>("RoadRash3/Combat/daze_bird_0" + i); birdFrames[i] = Sprite.Create(bird, new Rect(0, 0, bird.width, bird.height), new Vector2(.5f, .5f), 28); }
        daze = new SpriteRenderer[3];
        for (int i = 0; i < daze.Length; i++) { daze[i] = new GameObject("Dazed orbit " + i).AddComponent<SpriteRenderer>(); daze[i].sprite = birdFrames[0]; daze[i].transform.SetParent(transform, false); daze[i].enabled = false; }
        for (int i = 0; i < sparks.Length; i++) { sparks[i] = new GameObject("Bike burst pixel").AddComponent<SpriteRenderer>(); sparks[i].sprite = pixelSprite; sparks[i].transform.SetParent(transform, false); sparks[i].enabled = false; sparks[i].sortingOrder = 4; }
        // Prepare runs for every camera before it culls, so the bike and effects can face that
        // camera. OnDestroy removes the handler again.
        Camera.onPreCull += Prepare;
    }
    /// <summary>
    /// Setting one source clears the other. Prepare and PresentPose choose between the player and a
    /// rider only by which one is non-null.
    /// </summary>
    public void Present(RashRaceState race) {
        state = race; rivalState = null;
        PresentPose(race.PlayerRecovery, race.RecoveryTime, race.RecoveryPhaseTime);
    }
    public void PresentRival(RashRaceState.Rival rival) {
        rivalState = rival; state = null;
        PresentPose(rival.RecoveryState, rival.RecoveryTime, rival.RecoveryPhaseTime);
    }
    /// <summary>
    /// Called without a camera from Present, the running direction stays in course lane/distance
    /// terms. Prepare passes its camera so the direction is measured on screen.
    /// </summary>
    private void PresentPose(RashRaceState.Recovery phase, float t, float phaseTime, Camera camera = null) {
        if (!riderAnimation) { return; }
        // The look is copied again on every call, so the separated bike follows any change to the
        // owner's appearance.
        if (bikePixels) { bikePixels.CopyAppearanceFrom(ownerPixels); }
        bool active = phase != RashRaceState.Recovery.None;
        bool showScene = body.gameObject.activeInHierarchy;
        // The bike is hidden while riding and during Pickup, when the rider's own pickup frames
        // show it.
        bike.enabled = active && showScene && phase != RashRaceState.Recovery.Pickup;
        foreach (var spark in sparks) { spark.enabled = false; }
        for (int i = 0; i < daze.Length; i++) {
            // For the player the birds show only while the race is Running. A rider record shows
            // them whenever it is Dazed.
            bool show = showScene && phase == RashRaceState.Recovery.Dazed && (rivalState != null || (state != null && state.State == RashRaceState.Phase.Running));
            daze[i].enabled = show;
            if (show) {
                // The birds sit 120 degrees apart and orbit at 7 rad/s on an ellipse 0.62 wide and
                // 0.18 deep, bobbing 0.1 around height 3.75. Each bird alternates its two frames 8
                // times a second. Its sort order puts it in front of the body on the near half of
                // the orbit and behind it on the far half.
                float angle = phaseTime * 7 + i * Mathf.PI * 2 / 3;
                daze[i].transform.localPosition = new Vector3(Mathf.Cos(angle) * .62f, 3.75f + Mathf.Sin(angle) * .10f, Mathf.Sin(angle) * .18f);
                daze[i].sprite = birdFrames[(Mathf.FloorToInt(phaseTime * 8) + i) % 2];
                daze[i].flipX = Mathf.Sin(angle) < 0;
                daze[i].sortingOrder = body.sortingOrder + (Mathf.Sin(angle) > 0 ? 1 : -1);
            }
        }
        // Out of recovery, only the body's hop offset is cleared.
        if (!active) { riderAnimation.transform.localPosition = Vector3.zero; return; }
        bool airborne = phase == RashRaceState.Recovery.Thrown || phase == RashRaceState.Recovery.Exploding;
        // The body rises on a sine arc over the first `hang` share of the flight, then lies at
        // height 0. For example, with height 1.6, hang is 0.85, so the peak of 1.6 comes at a =
        // 0.425 and the body is down from a = 0.85.
        float a = airborne ? Mathf.Clamp01(phaseTime) : 0;
        float throwHeight = state != null ? state.PlayerThrowHeight : rivalState.ThrowHeight;
        float hang = throwHeight > 1 ? .85f : .5f;
        riderAnimation.transform.localPosition = Vector3.up * (airborne && a < hang ? Mathf.Sin(Mathf.PI * a / hang) * throwHeight : 0);
        RashCoastingBike coast = state != null ? state.PlayerCoast : rivalState.Coast;
        // A coasting bike picks its crash frame from the coast's fall fraction: Fall 0.5 gives
        // frame 2. A thrown bike that has not started coasting steps through the frames with
        // flight progress. Math.Min keeps the index at 3 when the fraction reaches 1.
        bike.sprite = !coast.Active
            ? (phase != RashRaceState.Recovery.Thrown || coast.Started ? bikeSprite : crashBikes[Mathf.Min(3, Mathf.FloorToInt(a * 4))] ?? bikeSprite)
            : crashBikes[Mathf.Min(3, Mathf.FloorToInt(coast.Fall * 4))] ?? bikeSprite;
        if (airborne) {
            // The six throw frames start at progress 0, 0.18, 0.5, 0.62, 0.76 and 0.88.
            int throwFrame = a < .18f ? 0 : a < .5f ? 1 : a < .62f ? 2 : a < .76f ? 3 : a < .88f ? 4 : 5;
            // The player's throw uses only frames 00 to 02. Once the race is no longer Running and
            // the flight is half over, it shows the static fallen pose instead. Rider records and
            // explosions use all six frames.
            if (state != null && phase == RashRaceState.Recovery.Thrown) {
                if (state.State != RashRaceState.Phase.Running && a >= .5f) { riderAnimation.ShowRecovery("fallen_static"); }
                else { riderAnimation.ShowRecovery("throw_0" + (a < .18f ? 0 : a < .5f ? 1 : 2)); }
            } else { riderAnimation.ShowRecovery("throw_0" + throwFrame); }
        }
        else if (phase == RashRaceState.Recovery.Prone) { riderAnimation.ShowRecovery("fallen_static"); }
        else if (phase == RashRaceState.Recovery.GettingUp) { riderAnimation.ShowRecovery(phaseTime < .15f ? "throw_04" : "throw_05"); }
        else if (phase == RashRaceState.Recovery.Dazed) { riderAnimation.ShowRecovery("run_01"); }
        else if (phase == RashRaceState.Recovery.Pickup) { riderAnimation.ShowRecovery(phaseTime < .4f ? "pickup_00" : "pickup_01"); }
        else {
            // This branch is the Returning phase, on foot. A steering player's walk input sets the
            // direction. Otherwise the rider heads straight at the bike.
            Vector2 foot = state != null ? state.FootPosition : rivalState.FootPosition;
            Vector2 move = state != null && state.WalkInput.sqrMagnitude > .001f ? state.WalkInput : ((state != null ? state.BikePosition : rivalState.BikePosition) - foot);
            float moveRight = move.x, moveForward = move.y;
            if (camera && move.sqrMagnitude > .001f) {
                // The move is measured between two course points and projected onto the camera's
                // right and forward axes. This makes the run frame match the screen direction on
                // curved stretches.
                Vector3 worldMove = RashCourse.Point(foot.y + move.y, foot.x + move.x) - RashCourse.Point(foot.y, foot.x);
                moveRight = Vector3.Dot(worldMove, camera.transform.right);
                moveForward = Vector3.Dot(worldMove, camera.transform.forward);
            }
            // Sideways wins only when it exceeds forward by 1.3 times. For example, right 2 and
            // forward 1 gives the side frames, flipped when moving left. Three frames cycle at 10
            // per second.
            string direction = Mathf.Abs(moveRight) > Mathf.Abs(moveForward) * 1.3f ? "side" : moveForward >= 0 ? "rear" : "front";
            riderAnimation.ShowRecovery("run_" + direction + "_0" + (Mathf.FloorToInt(t * 10) % 3), direction == "side" && moveRight < 0);
        }
        // The burst lasts 1.2 s. The bike shows for its first 20%, and the pixels vanish at 98%.
        if (phase == RashRaceState.Recovery.Exploding) {
            float p = Mathf.Clamp01(phaseTime / 1.2f); bike.enabled = showScene && p < .2f;
            Vector2 where = state != null ? state.BikePosition : rivalState.BikePosition;
            Vector3 at = RashCourse.Point(where.y, where.x);
            for (int i = 0; i < sparks.Length; i++) {
                var spark = sparks[i]; spark.enabled = showScene && p < .98f;
                // Each pixel's angle steps by 2.39996 rad from the last, spreading the 24 around
                // the circle. Positions are turned by this object's rotation around the bike's
                // course point.
                float angle = i * 2.39996f;
                spark.transform.position = at + transform.rotation * new Vector3(Mathf.Cos(angle) * p * 4, .8f + Mathf.Sin(angle) * p * 2 + Mathf.Sin(p * Mathf.PI) * 2, Mathf.Sin(angle) * p * 2);
                // Pixels shrink from 0.9 to 0.15, and every third one is 1.3 times larger. Even
                // pixels start yellow and odd ones orange-red, and all fade to a transparent dark
                // colour.
                spark.transform.localScale = Vector3.one * Mathf.Lerp(.9f, .15f, p) * (i % 3 == 0 ? 1.3f : 1);
                spark.color = Color.Lerp(i % 2 == 0 ? Color.yellow : new Color(1, .2f, 0), new Color(.2f, .15f, .15f, 0), p);
            }
        }
    }
    /// <summary>
    /// Runs per camera. It poses again with that camera, stands the bike on its course point turned
    /// to the camera's yaw and rolled by the coast, and turns the body to face the camera only
    /// during recovery. It also faces the birds and pixels straight at the camera.
    /// </summary>
    private void Prepare(Camera camera) {
        if (!bike || (state == null && rivalState == null)) { return; }
        if (state != null) { PresentPose(state.PlayerRecovery, state.RecoveryTime, state.RecoveryPhaseTime, camera); }
        else { PresentPose(rivalState.RecoveryState, rivalState.RecoveryTime, rivalState.RecoveryPhaseTime, camera); }
        Vector2 where = state != null ? state.BikePosition : rivalState.BikePosition;
        RashCoastingBike coast = state != null ? state.PlayerCoast : rivalState.Coast;
        bike.transform.position = RashCourse.Point(where.y, where.x);
        bike.transform.rotation = Quaternion.Euler(0, camera.transform.eulerAngles.y, coast.Active ? coast.Roll : 0);
        if ((state != null ? state.PlayerRecovery : rivalState.RecoveryState) != RashRaceState.Recovery.None) { body.transform.rotation = Quaternion.Euler(0, camera.transform.eulerAngles.y, 0); }
        foreach (var spark in sparks) { spark.transform.rotation = camera.transform.rotation; }
        foreach (var orbit in daze) { orbit.transform.rotation = camera.transform.rotation; }
    }
    /// <summary>
    /// Camera.onPreCull is static, so the handler is removed here. The sprites this component
    /// created are destroyed.
    /// </summary>
    private void OnDestroy() {
        Camera.onPreCull -= Prepare;
        if (bikeSprite) { Destroy(bikeSprite); }
        if (pixelSprite) { Destroy(pixelSprite); }
        foreach (var frame in birdFrames) if (frame) { Destroy(frame); }
        foreach (var frame in crashBikes) if (frame) { Destroy(frame); }
    }
}

/// <summary>
/// Runs one police rider across three kinds of encounter. A patrol encounter parks the rider at a
/// patrol point and chases when the player arrives. A native pursuit spawns behind a player who is
/// slower than the stage's benchmark. A straggler pursuit spawns behind a player left far at the
/// back.
/// </summary>
public sealed class RashPolice {
    /// <summary>
    /// Straggler pursuit needs 45 s of racing and a gap of at least 350 to every rival.
    /// </summary>
    public const float StragglerGrace = 45, StragglerGap = 350;
    /// <summary>
    /// Below this speed the player counts as stopped. A stopped player can be arrested and is
    /// approached from behind rather than from the side.
    /// </summary>
    private const float StopSpeed = 1;
    public float[] PatrolPoints { get; private set; }
    public float EncounterChance { get; private set; }
    public bool EncounterEnabled { get; private set; }
    public bool NativePursuitEnabled { get; private set; }
    public bool NativePursuitSpawned { get; private set; }
    public bool StragglerPursuitSpawned { get; private set; }
    /// <summary>
    /// Needs Running, 45 s elapsed, place 15 and a player distance of at least 118. The gap is
    /// measured to the nearest rival, so every rival must be 350 or more ahead. With no rivals the
    /// gap stays infinite and the trigger fires.
    /// </summary>
    public static bool StragglerTrigger(RashRaceState race) {
        if (race.State != RashRaceState.Phase.Running || race.Elapsed < StragglerGrace || race.Place != 15 || race.PlayerDistance < 118) { return false; }
        float gap = float.PositiveInfinity; foreach (var other in race.Rivals) { gap = Mathf.Min(gap, other.Distance - race.PlayerDistance); } return gap >= StragglerGap;
    }
    /// <summary>
    /// A single record is reused for every encounter. Reset and each spawn rewrite its fields.
    /// </summary>
    public readonly RashRaceState.Rival Rider = new RashRaceState.Rival { Name = "GALLEGO", Weapon = RashWeapon.Club };
    private bool nativeEncounter;
    public int StageLevel { get; private set; } = 1;
    private float encounterOrigin;
    /// <summary>
    /// Index of the next patrol point still ahead of the player.
    /// </summary>
    private int patrol;
    private bool courseSchedule;
    /// <summary>
    /// patrolSide puts the parked rider on the road side that matches traffic: -1 for left-hand
    /// countries. attackSide is the side of the player the rider rides on.
    /// </summary>
    private float patrolSide = 1, attackSide = 1, chaseTime;
    /// <summary>
    /// A null array means no patrol points and native pursuit on. A given array turns native
    /// pursuit off.
    /// </summary>
    public RashPolice(float[] patrolPoints = null, float encounterChance = 0) { ConfigureEncounters(patrolPoints ?? new float[0], encounterChance, patrolPoints == null); }
    /// <summary>
    /// The array is cloned, so later changes to the caller's array have no effect.
    /// </summary>
    public void ConfigureEncounters(float[] patrolPoints, float encounterChance, bool nativePursuit = false) { courseSchedule = false; PatrolPoints = (float[])patrolPoints.Clone(); EncounterChance = Mathf.Clamp01(encounterChance); NativePursuitEnabled = nativePursuit; }
    public void ConfigureCoursePatrol(int country, float finish) {
        // Points handed in through ConfigureEncounters are kept. A course schedule, or an empty
        // list, is built again.
        if (PatrolPoints.Length > 0 && !courseSchedule) { return; } courseSchedule = true;
        const float PatrolInterval = 4828.032f, PatrolKeepOut = 18;
        // One point falls at a random spot between 42% and 70% of the finish. Then each
        // 4828.032-long stretch from 18 that still has no point gets its midpoint.
        var points = new List<float> { Mathf.Lerp(finish * .42f, finish * .7f, UnityEngine.Random.value) };
        for (float begin = PatrolKeepOut; begin < finish; begin += PatrolInterval) {
            float end = Mathf.Min(finish, begin + PatrolInterval);
            if (!points.Exists(z => z >= begin && z < end)) { points.Add((begin + end) / 2); }
        }
        points.Sort();
        float previous = PatrolKeepOut;
        // Midpoints are inserted until no two neighbours are more than the interval apart. For
        // example, points 10000 and 16916.112 get 13458.056 between them. The i-- checks the new
        // point against the next one.
        for (int i = 0; i < points.Count; i++) { if (points[i] - previous > PatrolInterval) { points.Insert(i, (previous + points[i]) / 2); i--; } else previous = points[i]; }
        PatrolPoints = points.ToArray(); EncounterChance = 1; NativePursuitEnabled = true;
        patrolSide = RashCountryCatalog.Get(country).leftTraffic ? -1 : 1;
    }
    /// <summary>
    /// Level is held to 1..5, matching the five benchmarks.
    /// </summary>
    public void SetStageLevel(int level) { StageLevel = Mathf.Clamp(level, 1, 5); }
    public static readonly int[] NativeBenchmarks = { 6000, 8000, 9000, 10000, 11000 };
    public static bool NativeProgressTrigger(float elapsed, float nativeDistance, int level = 1) {
        if (elapsed < 60) { return false; }
        float pursuitStart = 16;
        // Fires when the benchmark times (elapsed*60 - 3600) reaches the distance past 16 times
        // 65536. For example, at level 1 and 70 s the left side is 6000*600 = 3,600,000. The
        // pursuit therefore fires if the player has gone no more than about 54.9 native units past
        // 16.
        return NativeBenchmarks[Mathf.Clamp(level, 1, 5) - 1] * (elapsed * 60 - 3600) >= Mathf.Max(0, nativeDistance - pursuitStart) * 65536;
    }
    public bool Active { get; private set; }
    public bool Chasing { get; private set; }
    public float ArrestProgress { get; private set; }
    private bool passingRider;
    public void Reset() {
        // The chance is rolled once per Reset. A chance of 1 always enables encounters, and 0
        // never does.
        EncounterEnabled = PatrolPoints.Length > 0 && (EncounterChance >= 1 || (EncounterChance > 0 && UnityEngine.Random.value < EncounterChance));
        StragglerPursuitSpawned = NativePursuitSpawned = nativeEncounter = false; encounterOrigin = 0; Rider.Coast.Reset(); Rider.Hazards.Reset(); patrol = 0; Chasing = Active = false; ArrestProgress = chaseTime = 0; attackSide = 1; passingRider = false;
        Rider.Weapon = RashWeapon.Club;
        Rider.Distance = PatrolPoints.Length > 0 ? PatrolPoints[0] : 0;
        // Lane 8.459375 on patrolSide is the roadside spot where a patrol rider waits.
        Rider.Lane = 8.459375f * patrolSide; Rider.Speed = Rider.Down = 0; Rider.TargetLane = Rider.Lane; Rider.Balance = 100; Rider.RecoveryState = RashRaceState.Recovery.Riding; Rider.OutOfAction = false; Rider.FinishTime = -1; Rider.Falls = 0;
        Rider.HitCooldown = Rider.CrashGrace = Rider.Reaction = Rider.RecoveryTime = Rider.RecoveryPhaseTime = 0;
        Rider.AttackWindup = Rider.Recoil = Rider.Stun = Rider.ShoveRecovery = Rider.KickSlideTime = 0;
        Rider.AttackCooldown = 2; Rider.AttackStarted = false;
        Rider.FootPosition = Rider.BikePosition = new Vector2(Rider.Lane, Rider.Distance); Rider.ThrowOrigin = Rider.FootPosition; Rider.RunOverCooldown = 0;
    }
    /// <summary>
    /// Must be called each race step. AttackStarted is cleared first, so it is true for only the
    /// step that starts a swing.
    /// </summary>
    public void Step(float dt, RashRaceState race, float playerSpeed, List<RashTraffic.Car> traffic = null, RashTraffic.Car special = null) {
        Rider.AttackStarted = false;
        if (race.State != RashRaceState.Phase.Running) { return; }
        if (!Active) {
            const float Window = 180;
            // Patrol points the player has passed by more than 160 are skipped.
            while (patrol < PatrolPoints.Length && race.PlayerDistance > PatrolPoints[patrol] + 160) { patrol++; }
            float unitsPerNative = RashCourse.UnitsPerNative > 0 ? RashCourse.UnitsPerNative : 4.836826f;
            // Converts course distance to native units. For example, 500 with 4.836826 per unit
            // and a start of 8 gives about 8 + 482/4.8368 = 107.7.
            float nativeDistance = (RashCourse.Data != null ? RashCourse.Data.nativeStart : 8) + (race.PlayerDistance - 18) / unitsPerNative;
            bool nativeTriggered = NativePursuitEnabled && !NativePursuitSpawned && NativeProgressTrigger(race.Elapsed, nativeDistance, StageLevel);
            bool stragglerTriggered = NativePursuitEnabled && !StragglerPursuitSpawned && StragglerTrigger(race);
            if (nativeTriggered || stragglerTriggered) {
                if (nativeTriggered) { NativePursuitSpawned = true; } else { StragglerPursuitSpawned = true; }
                nativeEncounter = true;
                Active = Chasing = true; attackSide = 1;
                // A native pursuit appears 16 native units behind the player (about 77.4 at the
                // default scale), a straggler pursuit 90 behind. Each kind fires at most once per
                // Reset.
                Rider.Distance = Mathf.Max(0, race.PlayerDistance - (nativeTriggered ? 16 * unitsPerNative : 90));
                Rider.Lane = Mathf.Clamp(race.PlayerLane + 1.65f, -6.534375f, 6.534375f);
                // A native rider starts at a fixed native speed. A straggler rider starts 8 faster
                // than the player, held to 20..72.
                Rider.Speed = nativeTriggered ? 7.3242188f * unitsPerNative : Mathf.Clamp(playerSpeed + 8, 20, 72);
            }
            else if (EncounterEnabled && patrol < PatrolPoints.Length && race.PlayerDistance >= PatrolPoints[patrol] - Window) {
                nativeEncounter = false;
                // A patrol rider waits still at its point from 180 before it and only chases once
                // the player nears, which is handled below.
                Active = true; Rider.Distance = PatrolPoints[patrol]; Rider.Lane = 8.459375f * patrolSide; Rider.Speed = 0;
            }
            else { return; }
            // Every spawn clears combat state and grants 1.5 s of crash grace.
            encounterOrigin = Rider.Distance; Rider.Down = Rider.Stun = Rider.HitCooldown = Rider.Reaction = Rider.Recoil = Rider.ShoveRecovery = Rider.KickSlideTime = 0; Rider.StunWeapon = RashWeapon.None; Rider.Balance = 100; Rider.AttackWindup = 0; Rider.AttackCooldown = 2; Rider.Coast.Reset(); Rider.Hazards.Reset(); Rider.RecoveryState = RashRaceState.Recovery.Riding; Rider.OutOfAction = false; Rider.CrashGrace = 1.5f; Rider.FootPosition = Rider.BikePosition = new Vector2(Rider.Lane, Rider.Distance);
        }
        Rider.CrashGrace = Mathf.Max(0, Rider.CrashGrace - dt); Rider.HitCooldown = Mathf.Max(0, Rider.HitCooldown - dt); Rider.RunOverCooldown = Mathf.Max(0, Rider.RunOverCooldown - dt); Rider.AttackCooldown = Mathf.Max(0, Rider.AttackCooldown - dt); Rider.Stun = Mathf.Max(0, Rider.Stun - dt); Rider.Reaction = Mathf.Max(0, Rider.Reaction - dt);
        // While down, the rider only recovers and no arrest builds. Once the player is 180 ahead,
        // a patrol encounter moves on to the next point. A native or straggler encounter just
        // ends.
        if (Rider.Down > 0) {
            if (Rider.OutOfAction) { Chasing = false; }
            race.StepAuxiliaryRecovery(Rider, dt); ArrestProgress = 0;
            if (race.PlayerDistance - Rider.Distance > 180) { if (!nativeEncounter) { patrol++; } Active = Chasing = false; chaseTime = 0; }
            return;
        }
        // A parked patrol rider waits until the player is within 32 of it. It then attacks from
        // whichever side it already sits on.
        if (!Chasing && race.PlayerDistance > Rider.Distance - 32) { Chasing = true; attackSide = Rider.Lane >= race.PlayerLane ? 1 : -1; }
        if (!Chasing) { return; }
        chaseTime += dt;
        // `relative` estimates how far behind the player's position, less 0.5, the rider will be
        // after this step.
        float gap = race.PlayerDistance - Rider.Distance, relative = race.PlayerDistance - .5f - (Rider.Distance + playerSpeed * dt);
        // The rider matches the player's speed plus twice that gap, held to -18..14, then 0..72.
        // For example, player speed 30, 10 behind and dt 0.02 gives relative 8.9, which gives +14
        // and a target of 44.
        float target = Mathf.Clamp(playerSpeed + Mathf.Clamp(relative * 2, -18, 14), 0, 72);
        // With the player down or stopped, the rider slows as it closes: three times the gap, at
        // most 50.
        if (race.PlayerDown > 0 || playerSpeed < StopSpeed) { target = Mathf.Clamp(gap * 3, 0, 50); }
        // It brakes at 55/s and accelerates at 30/s.
        Rider.Speed = Mathf.MoveTowards(Rider.Speed, target, dt * (target < Rider.Speed ? 55 : 30));
        float beforeStep = Rider.Distance;
        Rider.Distance += Rider.Speed * dt;
        const float DownRange = 4, LurkRange = 1.5f;
        // Near a downed or stopped player it holds still within 4. A step that would cross the
        // point 1.5 behind the player stops exactly there.
        if (race.PlayerDown > 0 || playerSpeed < StopSpeed) {
            if (Mathf.Abs(beforeStep - race.PlayerDistance) < DownRange) { Rider.Distance = beforeStep; Rider.Speed = 0; }
            else if (beforeStep <= race.PlayerDistance - LurkRange && Rider.Distance >= race.PlayerDistance - LurkRange) { Rider.Distance = race.PlayerDistance - LurkRange; Rider.Speed = 0; }
        }
        // A player near either road edge is attacked from the inner side.
        if (race.PlayerLane > 4.5f) { attackSide = -1; }
        else if (race.PlayerLane < -4.5f) { attackSide = 1; }
        // The rider rides 1.55 to the attack side, or directly in line when the player is down or
        // stopped.
        float wanted = race.PlayerLane + (race.PlayerDown > 0 || playerSpeed < StopSpeed ? 0 : attackSide * 1.55f), outside = race.PlayerLane - attackSide * 1.55f;
        // A rival within 4 ahead or behind and 1.5 across the wanted lane makes the rider switch
        // sides, if the other side is free.
        if (OccupiedByRider(wanted, race) && !OccupiedByRider(outside, race)) { attackSide = -attackSide; wanted = outside; passingRider = true; }
        // Traffic is checked only while the player rides. It tries the other side first, then the
        // centre lane 0, and otherwise keeps the blocked lane.
        if (traffic != null && race.PlayerDown == 0 && playerSpeed >= StopSpeed && !ClearLane(wanted, traffic, special)) {
            float switched = race.PlayerLane - attackSide * 1.55f;
            if (ClearLane(switched, traffic, special)) { attackSide = -attackSide; wanted = switched; }
            else if (ClearLane(0, traffic, special)) { wanted = 0; }
        }
        Rider.TargetLane = wanted;
        // Hazard drift is applied every step. Steering toward the wanted lane at 4 per second,
        // scaled by grip, is skipped while the rider is shoved or stunned.
        Rider.Lane = Mathf.Clamp(Rider.Lane + Rider.Hazards.Step(dt, Rider.Speed), -17, 17);
        bool wasShoved = Mathf.Abs(Rider.Recoil) > .001f || Rider.ShoveRecovery > 0; RashRaceState.StepShove(Rider, dt);
        if (!wasShoved && Rider.Stun == 0) { Rider.Lane = Mathf.MoveTowards(Rider.Lane, wanted, dt * 4 * Rider.Hazards.Grip); }
        if (passingRider && Mathf.Abs(Rider.Lane - wanted) < .2f) { passingRider = false; }
        // Contact (within 4 along, 2 across) feeds the arrest. The weapon range (3.2 along, 2.3
        // across) starts and lands swings.
        bool applyContact = Mathf.Abs(Rider.Distance - race.PlayerDistance) < 4 && Mathf.Abs(Rider.Lane - race.PlayerLane) < 2;
        bool weaponIsClose = Mathf.Abs(Rider.Distance - race.PlayerDistance) < 3.2f && Mathf.Abs(Rider.Lane - race.PlayerLane) < 2.3f;
        if (Rider.Stun > 0) { Rider.AttackWindup = 0; }
        else if (Rider.AttackWindup > 0) { Rider.AttackWindup = Mathf.Max(0, Rider.AttackWindup - dt); if (Rider.AttackWindup == 0 & weaponIsClose) { race.StrikePlayerFromPolice(Rider); } }
        else if (weaponIsClose && Rider.AttackCooldown == 0 && race.PlayerDown == 0) { Rider.AttackStarted = true; Rider.AttackWindup = 0.41666666f; Rider.AttackCooldown = 6; }
        // Arrest builds at 1 per second while touching a downed or stopped player, and falls at 2
        // per second otherwise. For example, 1.5 s stopped then 0.5 s riding leaves 0.5. At 2 the
        // player is busted.
        ArrestProgress = applyContact && (race.PlayerDown > 0 || playerSpeed < StopSpeed) ? ArrestProgress + dt : Mathf.Max(0, ArrestProgress - dt * 2);
        if (ArrestProgress >= 2) { race.BustPlayer(); }
        // The rider gives up after 20 s of chase once 180 behind, or when the player is 1200 past
        // the encounter's start and more than 70 ahead.
        if ((gap > 180 && chaseTime > 20) || (race.PlayerDistance > encounterOrigin + 1200 && gap > 70)) { if (!nativeEncounter) { patrol++; } Active = Chasing = false; ArrestProgress = chaseTime = 0; }
    }
    /// <summary>
    /// Only rivals that are up and unfinished, within 4 of the police rider's distance and 1.5 of
    /// the lane, count.
    /// </summary>
    private bool OccupiedByRider(float lane, RashRaceState race) { const float RiderHeadwayMargin = 4, RiderBufferWidth = 1.5f; foreach (var rival in race.Rivals) { if (rival.Down == 0 && !rival.Finished && Mathf.Abs(rival.Distance - Rider.Distance) < RiderHeadwayMargin && Mathf.Abs(rival.Lane - lane) < RiderBufferWidth) { return true; } } return false; }
    /// <summary>
    /// Only a front impact that actually knocks the rider off puts it out of action. Recovery then
    /// keeps it prone, and Step stops the chase.
    /// </summary>
    public void CrashVehicle(RashRaceState race, RashCrashFlight flight, bool frontImpact) { bool wasDown = Rider.Down > 0; race.CrashAuxiliaryRider(Rider, flight, false); if (!wasDown && Rider.Down > 0 && frontImpact) { Rider.OutOfAction = true; Chasing = false; ArrestProgress = 0; Rider.AttackStarted = false; } }
    private bool ClearLane(float lane, List<RashTraffic.Car> traffic, RashTraffic.Car special) { foreach (var car in traffic) if (!ClearCar(lane, car)) return false; return special == null || ClearCar(lane, special); }
    /// <summary>
    /// A car blocks the lane from 6 behind the rider up to a horizon ahead equal to the closing
    /// speed, held to 12..45, when it is within 2.79 across.
    /// </summary>
    private bool ClearCar(float lane, RashTraffic.Car car) { float gap = car.Distance - Rider.Distance, horizon = Mathf.Clamp(Rider.Speed - car.Speed, 12, StragglerGrace); return !(gap > -6 && gap < horizon && Mathf.Abs(car.Lane - lane) < 2.79f); }
    /// <summary>
    /// Ignored while inactive, down or inside the 0.65 s hit cooldown. A hit forces the chase,
    /// clears arrest, cancels the windup and delays the next swing by at least 1.2 s.
    /// </summary>
    public void Hit(RashRaceState race, RashStrike strike, RashWeapon weapon) {
        if (!Active || Rider.Down > 0 || Rider.HitCooldown > 0) { return; }
        if (race.LifetimeStats != null) { race.LifetimeStats.hitsLanded++; }
        Rider.Balance = Mathf.Max(0, Rider.Balance - RashCombat.StrikeDamage(strike, weapon)); Rider.HitCooldown = .65f; Chasing = true; ArrestProgress = 0;
        Rider.AttackWindup = 0; Rider.AttackCooldown = Mathf.Max(Rider.AttackCooldown, 1.2f); Rider.Reaction = .55f;
        // A kick shoves the rider away from the player's lane.
        if (strike == RashStrike.Kick) { RashRaceState.ShoveRider(Rider, Rider.Lane < race.PlayerLane ? -1 : 1); }
        if (RashCombat.Stuns(weapon)) { Rider.Stun = 3; Rider.StunWeapon = weapon; }
        // Zero balance knocks the rider off. This passes knockedOff, which ignores crash grace.
        if (Rider.Balance == 0) { race.CrashAuxiliaryRider(Rider, null, true); }
    }
}
