/*
 * Runs the police encounters for one race. Reset loads the stage rules from a JSON resource and
 * keeps each configured event with the stage's chance. Step then consumes those events in order as
 * the player nears them, and spawns at most one ground car or helicopter at a time. It steers that
 * vehicle toward the player and builds up arrest time while the two are in contact. PlanAvoidance
 * and ResolveTraffic let the active ground car move rivals aside and crash with highway and cross
 * traffic. RashPoliceVehicleVisual picks a directional, animated sprite for the vehicle before
 * each camera renders.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// One race's police sequence. It owns the random event selection, queue order,
/// approach/departure of the active vehicle and the helicopter's dive state.
public sealed class RashPoliceVehicles
{
    /// <summary>
    /// nativeDistance is in the track's native units, and WorldDistance converts it.
    /// </summary>
    [Serializable] public sealed class Event { public float nativeDistance; public bool helicopter; }
    [Serializable] public sealed class Stage
    {
        /// <summary>
        /// Fields counted in ticks are divided by 60 in Step to get seconds.
        /// </summary>
        public int country, level, carType, helicopterTicks, diveDelayTicks, diveSpeed;
        public float nativeFinish, chance, diveRange;
        public Event[] events;
    }
    [Serializable] private sealed class Library { public Stage[] stages; }
    private static Library library;
    /// <summary>
    /// The library is parsed once and then cached; Array.Find returns null when no stage matches
    /// this country and level.
    /// </summary>
    public static Stage Rules(int country, int level)
    {
        if (library == null) library = JsonUtility.FromJson<Library>(Resources.Load<TextAsset>("RoadRash3/Police/rules").text);
        return Array.Find(library.stages, s => s.country == country && s.level == level);
    }

    public Stage Configuration { get; private set; }
    public readonly RashTraffic.Car Car = new RashTraffic.Car();
    public bool Active { get; private set; }
    public bool Helicopter { get; private set; }
    public bool Chasing { get; private set; }
    public bool Departing { get; private set; }
    public bool GroundVehicleActive => Active && !Helicopter;
    public bool Pursuing => Active && Chasing && !Departing && !Car.Wrecked;
    /// <summary>
    /// Type 18 marks the helicopter, and RashPoliceVehicleVisual.Helicopter tests for the same
    /// value.
    /// </summary>
    public int Type => Helicopter ? 18 : Configuration.carType;
    public int SpawnCount { get; private set; }
    public int SkippedBusy { get; private set; }
    public int SelectedCount => selected.Count;
    public float Height { get; private set; }
    public float ArrestProgress { get; private set; }
    public float Age { get; private set; }

    // The helicopter strikes while diving or climbing back, below 3.2 units.
    public bool Striking => Active && Helicopter && !Departing &&
        (divePhase == 2 || divePhase == 3) && Height < 3.2f;

    /// <summary>
    /// side is -1 in left-traffic countries, which mirrors the spawn lane and the departure lane.
    /// </summary>
    private float units, start, side, diveTimer, departureAge;
    private readonly List<Event> selected = new List<Event>();
    private int next, divePhase;

    /// <summary>
    /// Each event is kept independently when random() is below chance, and configuration order is
    /// preserved; passing random lets a caller make the roll repeatable.
    /// </summary>
    public void Reset(int country, int level, float unitsPerNative, float nativeStart,
        Func<float> random = null)
    {
        Configuration = Rules(country, level); units = Mathf.Max(0.001f, unitsPerNative);
        start = nativeStart; side = RashCountryCatalog.Get(country).leftTraffic ? -1 : 1;
        selected.Clear(); random = random ?? (() => UnityEngine.Random.value);
        foreach (Event e in Configuration.events) if (random() < Configuration.chance) selected.Add(e);
        next = 0; SpawnCount = SkippedBusy = divePhase = 0;
        Active = Helicopter = Chasing = Departing = false; Age = diveTimer = departureAge = 0;
        ArrestProgress = Height = 0; Car.Distance = Car.PreviousDistance = Car.Speed = Car.Lane = 0;
        Car.Respawned = Car.Wrecked = false;
    }
    /// <summary>
    /// Example: nativeDistance 100, start 40, units 2 gives 18 + 60 * 2 = 138.
    /// </summary>
    public float WorldDistance(Event e) => 18 + (e.nativeDistance - start) * units;

    // The queue remains ordered; events reached while a vehicle is active are skipped.
    public void Step(float dt, RashRaceState race, float playerSpeed, float playerTopSpeed)
    {
        // PreviousDistance is saved before any movement so that ResolveTraffic can sweep the car's
        // path over this step.
        dt = Mathf.Max(0, dt); Car.PreviousDistance = Car.Distance; Car.Respawned = false;
        // Outside the Running phase an active vehicle coasts at its current speed, and a
        // helicopter climbs toward height 12.
        if (race.State != RashRaceState.Phase.Running) { if (Active) { Car.Distance += Car.Speed * dt; if (Helicopter) Height = Mathf.MoveTowards(Height, 12, dt * 5); } return; }
        // An event is pulled once it lies less than 31 * units ahead of the player; next only
        // grows, so each event is handled at most once.
        while (next < selected.Count && WorldDistance(selected[next]) - race.PlayerDistance < 31 * units)
        {
            Event e = selected[next++];
            // An event reached while a vehicle is already active is counted and dropped; it is not
            // deferred.
            if (Active) SkippedBusy++;
            else if (race.PlayerDistance - WorldDistance(e) <= 31 * units)
            {
                // A helicopter chases from the moment it spawns, while a ground car waits in place
                // until the gap check below.
                Active = true; Helicopter = e.helicopter; Chasing = Helicopter; Departing = false;
                ArrestProgress = departureAge = diveTimer = Age = 0; divePhase = 0;
                Car.PreviousDistance = Car.Distance = WorldDistance(e); Car.Lane = side * 10.234375f;
                // Respawned makes ResolveTraffic ignore the car on its spawn step.
                Car.Speed = 0; Car.Wrecked = false; Car.Respawned = true; Car.NativeType = Type;
                Height = Helicopter ? 8 : 0; SpawnCount++;
            }
        }
        if (!Active) return;

        Age += dt;
        // A wreck stays on the road until the player is more than 190 past it.
        if (Car.Wrecked) { Chasing = false; Car.Speed = 0; if (race.PlayerDistance - Car.Distance > 190) Retire(); return; }
        // While the player is down, the vehicle targets the rider's foot position instead of the
        // bike.
        float target = race.PlayerDown > 0 ? race.FootPosition.y : race.PlayerDistance;
        float lane = race.PlayerDown > 0 ? race.FootPosition.x : race.PlayerLane;
        float gap = target - Car.Distance;
        // The chase starts once the vehicle is less than 50 ahead of its target or behind it.
        if (!Chasing && gap > -50) Chasing = true;
        if (!Chasing) return;

        if (Helicopter)
        {
            // With no configured diveRange the trigger distance falls back to 2.4 world units.
            float range = Configuration.diveRange > 0 ? Configuration.diveRange * units : 2.4f;
            // divePhase 0 hovers, 1 waits diveDelayTicks, 2 descends to 2, and 3 climbs back to 8
            // before returning to 0; a new dive can only start before helicopterTicks have
            // elapsed.
            if (divePhase == 0 && Mathf.Abs(gap) < range && Age < Configuration.helicopterTicks / 60f)
            { divePhase = 1; diveTimer = Configuration.diveDelayTicks / 60f; }
            if (divePhase == 1) { diveTimer -= dt; if (diveTimer <= 0) divePhase = 2; }
            // Example: diveSpeed 2 gives 7.5 units per second, and diveSpeed 0 is raised to 1,
            // giving 3.75.
            float rate = Mathf.Max(1, Configuration.diveSpeed) * 3.75f;
            if (divePhase == 2) { Height = Mathf.MoveTowards(Height, 2, dt * rate); if (Height <= 2) divePhase = 3; }
            else if (divePhase == 3) { Height = Mathf.MoveTowards(Height, 8, dt * rate); if (Height >= 8) divePhase = 0; }
            // Departure only begins from phase 0, so a dive in progress always finishes first.
            if (Age >= Configuration.helicopterTicks / 60f && divePhase == 0) Departing = true;
            if (Departing)
            {
                departureAge += dt; Height = Mathf.MoveTowards(Height, 14, dt * 5);
                lane = side * 23.46875f; if (departureAge >= 3) { Retire(); return; }
            }
            // Example while chasing: playerSpeed 30 and gap 10 give 30 + 15 = 45, clamped to the
            // range -20 to 85.
            float desired = Departing ? playerSpeed + 25 : Mathf.Clamp(playerSpeed + gap * 1.5f, -20, 85);
            Car.Speed = Mathf.MoveTowards(Car.Speed, desired, dt * 28); Car.Lane = Mathf.MoveTowards(Car.Lane, lane, dt * 3.5f);
        }
        else
        {
            float topSpeed = 47.933884f;
            // Against a moving player, (gap + 5) is zero when the car is 5 ahead, so it settles
            // just in front; for example, gap -5 gives the player's own speed.
            float desired = race.PlayerDown > 0 || playerSpeed < 1.5f
                ? Mathf.Clamp(gap * 2, -24, topSpeed)
                : Mathf.Clamp(playerSpeed + (gap + 5) * 1.2f, 0, topSpeed);
            // Within 7 of a stopped or downed player the car brakes to a halt instead of
            // oscillating around them.
            if (Mathf.Abs(gap) < 7 && (race.PlayerDown > 0 || playerSpeed < 1.5f)) desired = 0;
            Car.Speed = Mathf.MoveTowards(Car.Speed, desired, dt * 35);
            Car.Lane = Mathf.MoveTowards(Car.Lane, Mathf.Clamp(lane, -6.9609375f, 6.9609375f), dt * 3.5f);
            // The car retires once it falls 200 behind the player or gets 400 ahead.
            if (race.PlayerDistance - Car.Distance > 200 || Car.Distance - race.PlayerDistance > 400)
            { Retire(); return; }
        }
        Car.Distance += Car.Speed * dt;
        // Contact needs both a longitudinal gap under 9 (helicopter) or 12 (car) and a lateral gap
        // under 5.5.
        bool contact = Mathf.Abs(Car.Distance - target) < (Helicopter ? 9 : 12f) &&
            Mathf.Abs(Car.Lane - lane) < 5.5f;
        bool canBust = race.PlayerDown > 0 || playerSpeed < 1.5f;
        // Progress rises by dt during a valid contact and otherwise decays twice as fast; 1.5 s of
        // contact is undone after 0.75 s apart.
        ArrestProgress = contact && canBust && !Departing ? ArrestProgress + dt
            : Mathf.Max(0, ArrestProgress - dt * 2);
        if (ArrestProgress >= 2) race.BustPlayer();
    }

    /// <summary>
    /// Helicopter and Car.Distance are left as they are, and the next spawn overwrites them.
    /// </summary>
    private void Retire() { Active = Chasing = Departing = false; Car.Speed = 0; ArrestProgress = 0; }
    /// <summary>
    /// Cuts a descent short so the helicopter starts climbing at once.
    /// </summary>
    public void Rebound() { if (Helicopter && divePhase == 2) divePhase = 3; }
    /// <summary>
    /// A rival is affected if it is upright, unfinished and not recovering from a shove, and if it
    /// is behind the car within max(25, twice its closing speed) and within 3.09 lanes. It is sent
    /// to the side opposite the car; rival speed 50 against a car speed of 20 gives a 60-unit
    /// window.
    /// </summary>
    public void PlanAvoidance(RashRaceState race)
    {
        if (!GroundVehicleActive) return;
        foreach (RashRaceState.Rival rival in race.Rivals)
        {
            float forward = Car.Distance - rival.Distance;
            if (rival.Down == 0 && !rival.Finished && rival.ShoveRecovery <= 0 && forward > 0 &&
                forward < Mathf.Max(25f, (rival.Speed - Car.Speed) * 2) &&
                Mathf.Abs(rival.TargetLane - Car.Lane) < 3.09f)
            { rival.TargetLane = Car.Lane > 0f ? -2.8f : 2.8f; rival.DecisionTime = Mathf.Max(rival.DecisionTime, .2f); }
        }
    }
    /// <summary>
    /// Returns the number of crashes within 120 of the player; both vehicles are wrecked on every
    /// hit.
    /// </summary>
    public int ResolveTraffic(RashTraffic highway, RashCrossTraffic cross, float playerDistance)
    {
        if (!GroundVehicleActive || Car.Respawned) return 0;
        int contacts = 0;
        foreach (RashTraffic.Car other in highway.Cars)
        {
            if (other.Respawned || (Car.Wrecked && other.Wrecked)) continue;
            // Relative positions at the previous and current step are swept against half-extents
            // of 4.18 across and 8.36 along.
            if (Contact(new Vector2(Car.Lane - other.Lane, Car.PreviousDistance - other.PreviousDistance),
                new Vector2(Car.Lane - other.Lane, Car.Distance - other.Distance),
                new Vector2(4.18f, 8.36f)))
            { Wreck(Car); Wreck(other); if (Mathf.Abs(Car.Distance - playerDistance) < 120) contacts++; }
        }
        foreach (RashCrossTraffic.Car other in cross.Cars)
        {
            if (!other.Active || (Car.Wrecked && other.Wrecked)) continue;
            float collisionDepth = 6.2699995f;
            // Cross cars use their previous lane but current distance for the start point, with a
            // square half-extent.
            if (Contact(new Vector2(Car.Lane - other.PreviousLane, Car.PreviousDistance - other.Distance),
                new Vector2(Car.Lane - other.Lane, Car.Distance - other.Distance),
                Vector2.one * collisionDepth))
            {
                Wreck(Car); other.Wrecked = true; if (Mathf.Abs(Car.Distance - playerDistance) < 120) contacts++;
            }
        }
        return contacts;
    }

    /// <summary>
    /// PreCrashSpeed is only recorded on the first wreck, so a repeat hit keeps the original speed.
    /// </summary>
    private static void Wreck(RashTraffic.Car car)
    { if (!car.Wrecked) car.PreCrashSpeed = car.Speed; car.Speed = 0; car.Wrecked = true; }

    /// <summary>
    /// A slab test: it checks whether the segment from start to end, for t in [0,1], enters the
    /// origin-centred box of half-size extent. Example: start (0,20), end (0,0), extent
    /// (4.18,8.36). Axis 0 is static and inside; axis 1 gives a = 1.418 and b = 0.582, so enter
    /// 0.582 is at most exit 1, which is a hit.
    /// </summary>
    private static bool Contact(Vector2 start, Vector2 end, Vector2 extent)
    {
        float enter = 0, exit = 1;
        for (int axis = 0; axis < 2; axis++)
        {
            float delta = end[axis] - start[axis];
            // With no motion on an axis, the segment can only overlap if it is already inside on
            // that axis.
            if (Mathf.Abs(delta) < 0.00001f)
            { if (Mathf.Abs(start[axis]) > extent[axis]) return false; continue; }
            float a = (-extent[axis] - start[axis]) / delta;
            float b = (extent[axis] - start[axis]) / delta;
            enter = Mathf.Max(enter, Mathf.Min(a, b));
            exit = Mathf.Min(exit, Mathf.Max(a, b));
            if (enter > exit) return false;
        }
        return true;
    }
}

public sealed class RashPoliceVehicleVisual : MonoBehaviour
{
    /// <summary>
    /// Indexed by rear (0) or front (1) view, angle bucket 0 to 3, and animation frame.
    /// </summary>
    private readonly Sprite[,,] views = new Sprite[2, 4, 2];
    private SpriteRenderer image; private Transform vehicle; private int country = -1, type = -1;
    private float age;
    public bool Helicopter => type == 18;
    public string CurrentTexture => image && image.sprite ? image.sprite.texture.name : "";
    public void Initialize(Transform root) { vehicle = root; image = GetComponent<SpriteRenderer>(); }
    /// <summary>
    /// Textures are only reloaded when the type or country changes, and the old sprites are
    /// destroyed first.
    /// </summary>
    public void SetType(int value, int stageCountry)
    {
        if (type == value && country == stageCountry) return;
        type = value; country = stageCountry;
        string prefix = "RoadRash3/Police/" + RashCountryCatalog.Get(country).key +
            "/type" + type;
        for (int side = 0; side < 2; side++)
        {
            string name = side == 0 ? "rear" : "front";
            // Pixels per unit come from the first view's width, so that sprite spans 5.5 units for
            // the helicopter or 4.18 for a car.
            float quarter = Resources.Load<Texture2D>(prefix + "_" + name + "_0_0").width / (Helicopter ? 5.5f : 4.18f);
            for (int angle = 0; angle < 4; angle++)
            for (int frame = 0; frame < 2; frame++)
            {
                if (views[side, angle, frame]) Destroy(views[side, angle, frame]);
                Texture2D texture = Resources.Load<Texture2D>(prefix + "_" + name + "_" + angle + "_" + frame);
                texture.filterMode = FilterMode.Point;
                // The ground car's side view (angle 3) is scaled so its width spans the car's
                // length of 8.36.
                float units = !Helicopter && angle == 3 ? texture.width / 8.36f : quarter;
                views[side, angle, frame] = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height),
                    new Vector2(0.5f, 0), units);
            }
        }
        image.sprite = views[0, 0, 0];
    }

    public void Step(float dt, bool visible) { age += Mathf.Max(0, dt); if (image) image.enabled = visible; }
    /// <summary>
    /// Hooking onPreCull lets every camera orient the sprite for its own viewpoint.
    /// </summary>
    private void OnEnable() { Camera.onPreCull += Prepare; }
    private void OnDisable() { Camera.onPreCull -= Prepare; }
    public void Prepare(Camera camera)
    {
        if (!image || !image.sprite || !vehicle || !camera) return;
        Vector3 outward = camera.transform.position - vehicle.position; outward.y = 0; outward.Normalize();
        float longitudinal = Vector3.Dot(vehicle.forward, outward);
        float lateral = Vector3.Dot(vehicle.right, outward);
        // The angle is 0° head-on or tail-on and 90° broadside; lateral 1 and longitudinal 1 give
        // 45°, which is bucket 2.
        float side = Mathf.Abs(Mathf.Atan2(lateral, Mathf.Abs(longitudinal)) * Mathf.Rad2Deg);
        int angle = side > 70 ? 3 : side > 40 ? 2 : side > 12 ? 1 : 0;
        // Frames alternate at 12 Hz for the helicopter and 5 Hz for a car.
        int frame = Mathf.FloorToInt(age * (Helicopter ? 12 : 5)) % 2;
        // A car's side view always comes from the rear set; otherwise the front set is used when
        // the camera is ahead of the vehicle.
        image.sprite = views[!Helicopter && angle == 3 ? 0 : longitudinal > 0 ? 1 : 0, angle, frame];
        image.flipX = !Helicopter && angle == 3
            ? Vector3.Dot(vehicle.forward, camera.transform.right) < 0 : lateral < 0;
        // A car sprite is pushed toward the camera by half its projected footprint, while the
        // helicopter stays centred.
        transform.position = vehicle.position + outward * (Helicopter ? 0 :
            (Mathf.Abs(longitudinal) * 8.36f + Mathf.Abs(lateral) * 4.18f) * .5f);
        transform.rotation = Quaternion.Euler(0, camera.transform.eulerAngles.y, 0);
    }
    private void OnDestroy() { foreach (Sprite sprite in views) if (sprite) Destroy(sprite); }
}
