/// <summary>
/// Per-ride weapon state.
/// </summary>
public sealed class RashInventory
{
    RashWeapon held;
    int remaining;

    public RashWeapon HeldWeapon
    {
        get { return held; }
        set
        {
            held = value;
            // Limited weapons start with 10 uses and no weapon gets 0; every other weapon gets -1,
            // which Use never counts down, because it returns early for weapons that are not
            // limited.
            remaining = RashCombat.Limited(value) ? 10 : value == RashWeapon.None ? 0 : -1;
        }
    }

    public int RemainingUses { get { return remaining; } }

    /// <summary>
    /// Assigning through HeldWeapon first resets the count to its default. When tracked is false, a
    /// limited weapon keeps the full 10 uses.
    /// </summary>
    public void Restore(RashWeapon weapon, int uses, bool tracked)
    {
        HeldWeapon = weapon;
        // A saved count is clamped into 1..10, so a restored limited weapon always has at least
        // one strike left; for example, 0 becomes 1 and 15 becomes 10.
        if (tracked && RashCombat.Limited(weapon))
            remaining = UnityEngine.Mathf.Clamp(uses, 1, 10);
    }

    /// <summary>True on the strike that uses up a limited weapon.</summary>
    public bool Use(RashWeapon weapon)
    {
        // Strikes with a different weapon than the one held, or with an unlimited one, never spend
        // uses.
        if (held != weapon || !RashCombat.Limited(weapon)) return false;
        // Decrements before the test: with 1 use left the count drops to 0, so this strike empties
        // the weapon.
        if (--remaining > 0) return false;
        // Going through the setter also sets remaining to 0 for None.
        HeldWeapon = RashWeapon.None;
        return true;
    }
}

/// <summary>
/// Combat constants, rider tables and weapon damage.
/// </summary>
public static class RashCombat
{
    public const float StealWindow = 0.12f;
    public const float WeaponImpactTime = 10f / 24f;
    public const int WeaponCount = 8;
    public const int NativeMaxStamina = 2560;
    /// <summary>
    /// Q8 fixed point with 8 fractional bits, matching the &gt;&gt; 8 shifts in NativeWeaponDamage:
    /// 2048 is 8.0.
    /// </summary>
    public const int DefaultStrengthQ8 = 2048;
    public const float StaminaRecoveryPerSecond = 150f / 64f;

    /// <summary>
    /// Names and Loadouts both hold 14 entries, so the same index can be used in either array.
    /// </summary>
    public static readonly string[] Names =
    {
        "NATASHA", "BELLADONNA", "IKIRA", "SERGIO", "SCAB BOY", "BIFF", "PEARL",
        "SVEN", "JORG", "RHONDA", "AXLE", "ODIE", "LUCKY LUC", "SLIM"
    };

    public static readonly RashWeapon[] Loadouts = new RashWeapon[]
    {
        RashWeapon.None, RashWeapon.Club, RashWeapon.None, RashWeapon.Club, RashWeapon.Club,
        RashWeapon.None, RashWeapon.Chain, RashWeapon.Crowbar, RashWeapon.Chain,
        RashWeapon.None, RashWeapon.Chain, RashWeapon.Crowbar, RashWeapon.OilCan,
        RashWeapon.Club
    };

    public static bool FemaleVoice(string name)
    {
        // Exact, case-sensitive comparison; any other spelling returns false.
        return name == "NATASHA" || name == "BELLADONNA" || name == "PEARL" || name == "RHONDA";
    }

    public static bool Limited(RashWeapon weapon)
    {
        return weapon == RashWeapon.Mace || weapon == RashWeapon.CattleProd ||
               weapon == RashWeapon.OilCan;
    }

    public static bool Stuns(RashWeapon weapon)
    {
        return weapon == RashWeapon.Mace || weapon == RashWeapon.CattleProd;
    }

    public static float WeaponSwingDuration(RashWeapon weapon)
    {
        switch (weapon)
        {
            case RashWeapon.Mace:
            case RashWeapon.Nunchuks:
                return 50f / 60f;
            case RashWeapon.Chain:
                return 46f / 60f;
            case RashWeapon.OilCan:
                return 3f / 4f;
            default:
                return 67f / 60f;
        }
    }

    /// <summary>
    /// Damage in percent of the native stamina scale (hitMaximum = 2560),
    /// computed through the fixed-point chain:
    ///     v = (-a * strengthQ8) >> 8
    ///     damage = -((v * b) >> 8) * 4 * 100 / 2560
    /// </summary>
    public static float NativeWeaponDamage(int weaponId, int strengthQ8 = DefaultStrengthQ8)
    {
        int a, b;
        switch (weaponId)
        {
            case 1: a = 40; b = 208; break;
            case 2: a = 48; b = 176; break;
            case 3: a = 40; b = 256; break;
            case 4: a = 40; b = 0; break;
            case 5: a = 48; b = 256; break;
            case 6: a = 0; b = 0; break;
            case 7: a = 48; b = 128; break;
            default: a = 25; b = 256; break;
        }
        // Shift binds looser than multiply. For id 1 at default strength: -40*2048>>8 = -320,
        // -320*208>>8 = -260, and 260*400/2560 = 40.625. An arithmetic shift of a negative value
        // rounds toward negative infinity, so after negation any remainder rounds the damage up.
        // The default branch gives 31.25.
        return -((-a * strengthQ8 >> 8) * b >> 8) * 4 * 100f / NativeMaxStamina;
    }

    public static string WeaponName(RashWeapon weapon)
    {
        switch (weapon)
        {
            case RashWeapon.Club: return "BILLY CLUB";
            case RashWeapon.Chain: return "CHAIN";
            case RashWeapon.Crowbar: return "CROWBAR";
            case RashWeapon.CattleProd: return "CATTLE PROD";
            case RashWeapon.OilCan: return "OIL CAN";
            case RashWeapon.Nunchuks: return "NUNCHUCKS";
            case RashWeapon.Mace: return "MACE";
            default: return "NO WEAPON";
        }
    }

    public static float StrikeDamage(RashStrike strike, RashWeapon weapon)
    {
        // Kicks ignore the weapon, and backhands always deal club damage.
        if (strike == RashStrike.Kick) return 44f;
        return Damage(strike == RashStrike.Backhand ? RashWeapon.Club : weapon);
    }

    public static float Damage(RashWeapon weapon)
    {
        switch (weapon)
        {
            case RashWeapon.Club: return NativeWeaponDamage(1);
            case RashWeapon.Chain: return NativeWeaponDamage(2);
            case RashWeapon.Crowbar: return NativeWeaponDamage(3);
            case RashWeapon.CattleProd: return NativeWeaponDamage(7);
            // Oil can hits do no damage, and the Mace row below also yields 0 because its b is 0.
            case RashWeapon.OilCan: return 0f;
            case RashWeapon.Mace: return NativeWeaponDamage(4);
            case RashWeapon.Nunchuks: return NativeWeaponDamage(5);
            // None and any unlisted weapon fall to the default row.
            default: return NativeWeaponDamage(0);
        }
    }
}
