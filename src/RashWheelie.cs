/*
 * Scales wheelie strength with speed: zero at 0 mph or below and at 60 mph or above, rising over
 * the first 8 mph and falling over the last 12. For example, 30 mph gives 1.
 */
using UnityEngine;

public static class RashWheelie
{
    public static float Amount(float mph)
    {
        if (mph <= 0f || mph >= 60f) return 0f;
        return Mathf.SmoothStep(0f, 1f, mph / 8f) *
               Mathf.SmoothStep(0f, 1f, (60f - mph) / 12f);
    }
}
