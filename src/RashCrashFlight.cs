/*
 * Picks crash-flight presets for collisions with traffic. Each preset is a lateral and along-road
 * offset plus a height, with a flag for whether the rider is dazed. Highway compares where the
 * player was against the car's position at the contact fraction. It returns an over-the-roof
 * flight for side hits, a head-on flight for oncoming cars, or null otherwise. HighwayFront and
 * CrossingFront apply the same geometry to decide whether a hit struck a car's front.
 */
using UnityEngine;

public sealed class RashCrashFlight
{
    public Vector2 Offset;
    public float Height;
    public bool Dazed;

    public static RashCrashFlight HeadOn(float speed)
    {
        // The rider is thrown back by 0.32 × speed, kept between 12 and 24. For example, speed 50
        // gives -16.
        return new RashCrashFlight {
            Offset = new Vector2(1.5f, -Mathf.Clamp(speed * .32f, 12f, 24f)),
            Height = 2.2f, Dazed = true
        };
    }

    public static RashCrashFlight OverRoof(float speed)
    {
        return new RashCrashFlight {
            Offset = new Vector2(1.5f, Mathf.Clamp(speed * .28f, 12f, 22f)),
            Height = 4.6f, Dazed = false
        };
    }

    public static RashCrashFlight Highway(RashTraffic.Car car, float speed, float beforeZ,
                                          float beforeLane, float hitZ, float hitLane,
                                          float contact)
    {
        // Car position interpolated at the contact fraction of the step. The result is the
        // player's along-road offset from that position.
        float beforeRear = hitZ - Mathf.Lerp(car.PreviousDistance, car.Distance, contact);
        // A hit counts as a side hit when the player was more than 2.09 lanes off the car and
        // within 4.18 along the road.
        bool nearSide = Mathf.Abs(beforeLane - car.Lane) > 2.09f &&
                        Mathf.Abs(beforeRear) < 4.18f;
        if (nearSide) return OverRoof(speed);
        // A non-side hit on a car with non-negative speed yields no flight. For an oncoming car,
        // the closing speed is used: 40 - (-30) gives 70.
        return car.Speed >= 0f ? null : HeadOn(speed - car.Speed);
    }

    public static bool HighwayFront(RashTraffic.Car car, float beforeLane,
                                    float hitZ, float contact)
    {
        float beforeRear = hitZ - Mathf.Lerp(car.PreviousDistance, car.Distance, contact);
        // A front hit is a non-side hit where the player's offset points the same way the car
        // faces.
        return !(Mathf.Abs(beforeLane - car.Lane) > 2.09f &&
                 Mathf.Abs(beforeRear) < 4.18f) &&
               beforeRear * (car.FacingSpeed < 0f ? -1f : 1f) > 0f;
    }

    public static bool CrossingFront(RashCrossTraffic.Car car, float hitLane,
                                      float contact)
    {
        float beforeLane = Mathf.Lerp(car.PreviousLane, car.Lane, contact);
        // Counts as the car's front when the hit lane lies at least 4.18 ahead of the car's
        // interpolated lane in its direction of travel.
        return (hitLane - beforeLane) * car.Direction >= 4.18f;
    }
}
