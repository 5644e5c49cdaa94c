using UnityEngine;

/// The riderless bike after a crash: it rolls on from the crash speed, leans
/// over and falls, and lies still once it has stopped.
public sealed class RashCoastingBike
{
    public bool Active { get; private set; }
    /// <summary>
    /// Stays true after the bike has come to rest, until Reset.
    /// </summary>
    public bool Started { get; private set; }
    public float Fall { get; private set; }
    public float Roll { get; private set; }
    private float speed, side = 1f;

    public void Reset() { Active = Started = false; Fall = Roll = speed = 0f; }

    public void Start(float speed, float fallSide)
    {
        Active = Started = true;
        this.speed = Mathf.Max(0f, speed);
        Fall = Roll = 0f;
        side = fallSide < 0f ? -1f : 1f;
    }

    /// <summary>Returns how far the bike rolled on this step.</summary>
    public float Step(float dt)
    {
        if (!Active) return 0f;
        float moved = speed * dt;
        // Friction stops it at 12 per second; it is down after 0.8 s, on its side at 90 degrees.
        speed = Mathf.MoveTowards(speed, 0f, 12f * dt);
        Fall = Mathf.Min(1f, Fall + dt / .8f);
        Roll = side * 90f * Fall;
        if (speed == 0f && Fall >= 1f) Active = false;
        return moved;
    }
}

/// What the road does to a rider: oil from the oil can sends the bike sliding
/// sideways with little grip until it runs out.
public sealed class RashRiderHazards
{
    private const float OilTime = 1.6f;
    private float slide, side;

    public float Grip => 1f - .7f * Mathf.Clamp01(slide / OilTime);

    public void Reset() { slide = 0f; }

    public void Oil(float slideSide)
    {
        slide = OilTime;
        side = slideSide < 0f ? -1f : 1f;
    }

    /// <summary>Returns this step's sideways slide, which grows with speed and fades as the oil runs out.</summary>
    public float Step(float dt, float speed)
    {
        if (slide <= 0f) return 0f;
        float amount = side * Mathf.Min(Mathf.Abs(speed), 40f) * .1f * (slide / OilTime) * dt;
        slide = Mathf.Max(0f, slide - dt);
        return amount;
    }
}
