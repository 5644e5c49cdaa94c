using System.Collections.Generic;
using UnityEngine;

/// Highway traffic of the current course: own-direction cars on the side the
/// country drives on, oncoming cars on the other, kept around the player.
public sealed class RashTraffic
{
    public sealed class Car
    {
        public float PreviousDistance,
                     Distance,
                     Lane,
                     Speed,
                     PreCrashSpeed;
        public bool Respawned,
                    Wrecked;
        public int NativeType;
        /// <summary>
        /// The way the car faces: a wreck keeps facing the way it drove before the crash.
        /// </summary>
        public float FacingSpeed => Wrecked ? PreCrashSpeed : Speed;
    }

    /// <summary>
    /// Half the 4.18 width and half the 8.36 length of a car, the box a rider touches.
    /// </summary>
    private const float HalfWidth = 2.09f, HalfLength = 4.18f;
    private const float Behind = 80f, Ahead = 520f;

    public readonly List<Car> Cars = new List<Car>();

    public void Configure()
    {
        Cars.Clear();
        float side = RashCourse.CountryIndex >= 0 && RashCountryCatalog.Get(RashCourse.CountryIndex).leftTraffic ? -1f : 1f;
        for (int i = 0; i < 6; i++) {
            // Even cars drive the player's way on the country's side; odd cars come the other way
            // on the far side.
            bool oncoming = i % 2 != 0;
            Cars.Add(new Car {
                Lane = (oncoming ? -side : side) * (i % 4 < 2 ? 3.2f : 5.6f),
                Speed = oncoming ? -(18f + i) : 16f + i,
                NativeType = (i * 5 + Mathf.Max(0, RashCourse.CountryIndex)) % 16
            });
        }
        Reset(18f);
    }

    private void Reset(float playerDistance)
    {
        for (int i = 0; i < Cars.Count; i++) {
            Cars[i].Wrecked = false;
            Place(Cars[i], playerDistance + 160f + i * 70f);
        }
    }

    public void Step(float dt, float playerDistance)
    {
        foreach (Car car in Cars) {
            car.PreviousDistance = car.Distance;
            car.Respawned = false;
            // A wreck stays where it is until the player has left it behind.
            if (!car.Wrecked) car.Distance += car.Speed * dt;
            float gap = car.Distance - playerDistance;
            if (gap < -Behind || gap > Ahead) {
                // A wreck placed again drives on as it did before its crash.
                if (car.Wrecked) car.Speed = car.PreCrashSpeed;
                car.Wrecked = false;
                Place(car, playerDistance + Ahead - 60f - Random.Range(0f, 160f));
            }
        }
    }

    private static void Place(Car car, float distance)
    {
        // No car is placed on a junction, where the crossing cars drive.
        while (RashCourse.NearIntersection(distance, 24f)) distance += 30f;
        car.PreviousDistance = car.Distance = distance;
        car.Respawned = true;
    }

    public static bool HitTime(Car car, float oldZ, float oldLane, float z, float lane, out float contact)
    {
        // Sweeps the rider relative to the car, which moves from PreviousDistance to Distance over
        // the same step; contact is the first fraction of the step inside the box.
        float[] start = { oldLane - car.Lane, oldZ - car.PreviousDistance };
        float[] end = { lane - car.Lane, z - car.Distance };
        float[] extent = { HalfWidth, HalfLength };
        float enter = 0f, exit = 1f;
        contact = 0f;
        for (int axis = 0; axis < 2; axis++) {
            float delta = end[axis] - start[axis];
            if (Mathf.Abs(delta) < 0.00001f) {
                if (Mathf.Abs(start[axis]) > extent[axis]) return false;
                continue;
            }
            float a = (-extent[axis] - start[axis]) / delta, b = (extent[axis] - start[axis]) / delta;
            enter = Mathf.Max(enter, Mathf.Min(a, b));
            exit = Mathf.Min(exit, Mathf.Max(a, b));
            if (enter > exit) return false;
        }
        contact = enter;
        return true;
    }
}
