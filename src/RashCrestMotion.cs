/*
 * Decides whether a rider stays on the road surface or flies off a crest, and reports height above
 * the road. While grounded, each Step copies the road height. A launch happens only when speed,
 * upward slope and downward curvature all pass thresholds. Airborne steps integrate the rider
 * under Gravity until it meets the road again. The elevation function defaults to
 * RashCourse.Elevation.
 */
using System;
using UnityEngine;

public sealed class RashCrestMotion
{
    public const float Gravity = 24f;
    private float worldHeight, velocity, lastDistance, cooldown;
    private bool initialized;
    public bool Airborne { get; private set; }
    public float Height { get; private set; }

    public void Reset()
    { initialized = Airborne = false; Height = velocity = cooldown = 0f; }

    public static RashCrestMotion[] Create(int count)
    {
        var result = new RashCrestMotion[count];
        for (int i = 0; i < count; i++) result[i] = new RashCrestMotion();
        return result;
    }

    public void Step(float dt, float from, float to, float speed,
                     bool enabled, Func<float, float> elevation = null)
    {
        // Disabled steps clear all state, so re-enabling starts grounded.
        if (!enabled) { Reset(); return; }
        if (dt <= 0f) return;
        Func<float, float> elevationAt = elevation ?? RashCourse.Elevation;
        float oldY = elevationAt(from), newY = elevationAt(to);
        // First use, or a jump of more than 6 units since the last step, resets and re-seats the
        // rider on the road.
        if (!initialized || Mathf.Abs(lastDistance - from) > 6f) {
            Reset();
            initialized = true;
            worldHeight = oldY;
        }
        cooldown = Mathf.Max(0f, cooldown - dt);
        lastDistance = to;
        if (!Airborne) {
            worldHeight = oldY;
            // Slope is a backward difference over 6 units. Curve is a central second difference
            // over ±8 units, divided by 8².
            float slope = (oldY - elevationAt(from - 6f)) / 6f;
            float curve = (elevationAt(from + 8f) - 2f * oldY +
                           elevationAt(from - 8f)) / 64f;
            velocity = slope * speed;
            // curve × speed² is the vertical acceleration along the crest. At speed 30 it needs
            // curve below -0.028. The first ballistic step must also stay above the road ahead.
            bool launch = cooldown <= 0f && speed >= 26f && slope >= .025f &&
                          curve * speed * speed < -25.199999f && worldHeight +
                          velocity * dt - .5f * Gravity * dt * dt > newY + 1e-3f;
            if (!launch) { worldHeight = newY; Height = 0f; return; }
            Airborne = true;
        }
        worldHeight += velocity * dt - .5f * Gravity * dt * dt;
        velocity -= Gravity * dt;
        Height = Mathf.Max(0f, worldHeight - newY);
        // On landing, a 0.25 s cooldown blocks an immediate relaunch.
        if (worldHeight <= newY) { Airborne = false; Height = 0f; worldHeight = newY; cooldown = .25f; }
    }
}
