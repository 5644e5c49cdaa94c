/*
 * Runs cars that cross the road at every other junction listed in RashCourse.Intersections.
 * Configure reads the intersections and the country index, so it should run again after a new
 * course is selected. Step activates each car when the player comes within reach and slides it
 * sideways until it leaves the road. HitTime reuses RashTraffic's collision test by swapping the
 * road and lateral axes.
 */
using System.Collections.Generic;
using UnityEngine;

public sealed class RashCrossTraffic
{
    public sealed class Car
    {
        public float Distance,
                     Lane,
                     PreviousLane,
                     Direction,
                     TargetLane;
        public bool Active,
                    Passed,
                    Wrecked;
        public int NativeType,
                   Paint;
    }

    public readonly List<Car> Cars = new List<Car>();

    public RashCrossTraffic() { Configure(); }

    public void Configure()
    {
        Cars.Clear();
        // Only even junction indices get a car: 0, 2, 4 and so on.
        for (int i = 0; i < RashCourse.Intersections.Length; i++) {
            if (i % 2 != 0) continue;
            // For example, country 2 and i = 4 give type (28+6)%16 = 2, paint (12+4+2)%10 = 8,
            // direction 1 (i%4 = 0) and target lane -4 (i%3 = 1).
            Cars.Add(new Car {
                NativeType = (i * 7 + Mathf.Max(0, RashCourse.CountryIndex) * 3) % 16,
                Paint = (i * 3 + Mathf.Max(0, RashCourse.CountryIndex) * 2 + 2) % 10,
                Distance = RashCourse.Intersections[i],
                Direction = i % 4 == 0 ? 1f : -1f,
                TargetLane = i % 3 == 0 ? 0f : i % 3 == 1 ? -4f : 4f
            });
        }
        Reset();
    }

    public void Reset()
    {
        foreach (Car car in Cars) {
            // Each car starts 42 units out on the side it drives from, so direction 1 starts at
            // -42.
            car.Lane = car.PreviousLane = -car.Direction * 42f;
            car.Active = car.Passed = car.Wrecked = false;
        }
    }

    public void Step(float dt, float distance, float playerSpeed = 58f)
    {
        foreach (Car car in Cars) {
            car.PreviousLane = car.Lane;
            // The window is the time the car needs at 12 units/s to reach its target lane,
            // multiplied by player speed and clamped to 70 to 260. For example, |-42+4|/12 × 58 ≈
            // 184.
            float approach = Mathf.Clamp(Mathf.Abs(-car.Direction * 42f -
                             car.TargetLane) / 12f *
                             Mathf.Max(20f, playerSpeed), 70f, 260f);
            // Passed stops a car that has already crossed from being reactivated.
            if (!car.Passed && distance > car.Distance - approach &&
                distance < car.Distance + 30f) car.Active = true;
            if (car.Active && !car.Wrecked) {
                car.Lane += car.Direction * 12f * dt;
                // Once beyond 48 units from the centre, the car is finished and retired for good.
                if (Mathf.Abs(car.Lane) > 48f) {
                    car.Active = false;
                    car.Passed = true;
                }
            }
        }
    }

    public static bool Hits(Car car, float oldZ, float oldLane, float z, float lane)
    {
        return HitTime(car, oldZ, oldLane, z, lane, out _);
    }

    public static bool HitTime(Car car, float oldZ, float oldLane, float z,
                                float lane, out float contact)
    {
        contact = 0f;
        // Inactive cars never hit, and contact stays 0.
        if (!car.Active) return false;
        // The lateral motion becomes the along-track motion, and the junction distance becomes the
        // lane. The player's z and lane are passed swapped to match.
        var transposed = new RashTraffic.Car {
            PreviousDistance = car.PreviousLane, Distance = car.Lane, Lane = car.Distance
        };
        return RashTraffic.HitTime(transposed, oldLane, oldZ, lane, z, out contact);
    }
}
