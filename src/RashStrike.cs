/// <summary>
/// Lists four strike kinds; Punch is value zero and so the default.
/// </summary>
public enum RashStrike
{
    Punch,
    Kick,
    Backhand,
    Weapon
}
