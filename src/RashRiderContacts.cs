/*
 * Two helpers for rider bodies. RashRiderAppearance turns bike and outfit colours into light, mid
 * and dark palettes. RashRiderContacts pushes overlapping riders apart sideways while a race is
 * running. Resolve treats each footprint as an ellipse over distance and lane. It checks the
 * player against every mounted, grounded rival and the active police rider, then checks every such
 * pair. The whole check repeats for four passes, so pushes that create new overlaps are settled
 * too.
 */
using UnityEngine;

public struct RashRiderAppearance {
    public Color BikeLight, BikeMid, BikeDark, OutfitLight, OutfitMid, OutfitDark;

    /// <summary>
    /// Each channel is scaled by shade and rounded to the nearest seventh. For example, red 1.0 at
    /// shade 0.67 gives 4.69, which rounds to 5, so the result is 5/7 ≈ 0.714. Alpha is forced to
    /// one.
    /// </summary>
    private static Color Quantize(Color value, float shade) {
        return new Color(Mathf.Round(value.r * shade * 7.0f) / 7.0f, Mathf.Round(value.g * shade * 7.0f) / 7.0f, Mathf.Round(value.b * shade * 7.0f) / 7.0f, 1.0f);
    }

    public static RashRiderAppearance Make(Color bike, Color outfit) => new RashRiderAppearance {
        BikeLight = Quantize(bike, 1.0f), BikeMid = Quantize(bike, 0.67f), BikeDark = Quantize(bike, 0.34f),
        OutfitLight = Quantize(outfit, 1.0f), OutfitMid = Quantize(outfit, 0.67f), OutfitDark = Quantize(outfit, 0.34f)
    };

    public static RashRiderAppearance ForPlayer(int bike, int outfit) {
        Color32[] paints = { new Color32(0, 182, 73, 255), new Color32(219, 36, 36, 255), new Color32(36, 109, 219, 255), new Color32(219, 182, 36, 255), new Color32(182, 36, 219, 255), new Color32(219, 219, 219, 255), new Color32(73, 73, 73, 255) };
        // Indices are clamped to the seven paints. Index 0 for bike or outfit then replaces the
        // quantized shades with fixed ones.
        Color selectedBike = paints[Mathf.Clamp(bike, 0, 6)], selectedOutfit = paints[Mathf.Clamp(outfit, 0, 6)];
        var appearance = Make(selectedBike, selectedOutfit);
        if (bike == 0) { appearance.BikeLight = new Color32(0, 182, 73, 255); appearance.BikeMid = new Color32(0, 109, 73, 255); appearance.BikeDark = new Color32(0, 73, 73, 255); }
        if (outfit == 0) { appearance.OutfitLight = new Color32(146, 219, 219, 255); appearance.OutfitMid = new Color32(109, 146, 182, 255); appearance.OutfitDark = new Color32(73, 109, 146, 255); }
        return appearance;
    }

    public static RashRiderAppearance ForRival(int index) {
        Color32[] bikes = {
            new Color32(219, 36, 36, 255), new Color32(219, 182, 36, 255), new Color32(36, 109, 219, 255), new Color32(219, 219, 219, 255), new Color32(182, 36, 219, 255),
            new Color32(255, 109, 0, 255), new Color32(0, 219, 219, 255), new Color32(219, 73, 146, 255), new Color32(109, 73, 36, 255), new Color32(73, 146, 219, 255),
            new Color32(182, 219, 36, 255), new Color32(146, 146, 182, 255), new Color32(219, 109, 73, 255), new Color32(73, 73, 182, 255), new Color32(219, 146, 219, 255)
        };
        Color32[] outfits = { new Color32(146, 182, 219, 255), new Color32(219, 73, 36, 255), new Color32(219, 219, 219, 255), new Color32(146, 73, 182, 255), new Color32(36, 182, 182, 255) };
        // The fifteen bikes and five outfits are indexed separately, so index 7 gives bike 7 and
        // outfit 2. Negative indices use their absolute value.
        index = Mathf.Abs(index);
        return Make(bikes[index % bikes.Length], outfits[index % outfits.Length]);
    }

    public static readonly RashRiderAppearance NativeOpponent = new RashRiderAppearance {
        BikeLight = new Color32(219, 182, 36, 255), BikeMid = new Color32(146, 146, 0, 255), BikeDark = new Color32(73, 73, 0, 255),
        OutfitLight = new Color32(73, 219, 36, 255), OutfitMid = new Color32(36, 146, 0, 255), OutfitDark = new Color32(0, 73, 36, 255)
    };
}

public static class RashRiderContacts {
    private const float Width = 1.55f, Length = 2.8f;

    /// <summary>
    /// Returns the half-width of an ellipse with semi-axes Width and Length. dz 0 needs 1.55 lanes
    /// of separation, dz 1.4 needs 1.55 × sqrt(0.75) ≈ 1.34, and 2.8 or more needs none.
    /// </summary>
    private static float Required(float dz) => Mathf.Abs(dz) >= Length ? 0.0f : Width * Mathf.Sqrt(1.0f - dz * dz / (Length * Length));
    /// <summary>
    /// Down must be exactly zero, and finished riders no longer collide.
    /// </summary>
    private static bool Mounted(RashRaceState.Rival r) => r.Down == 0.0f && !r.Finished;

    public static void Resolve(RashRaceState race, RashPolice police, bool playerAirborne = false, float[] jumps = null, bool copAirborne = false, float playerSideSpeed = 0.0f) {
        if (race.State != RashRaceState.Phase.Running) return;
        for (int pass = 0; pass < 4; pass++) {
            for (int a = 0; a < race.Rivals.Length + 1; a++) {
                // The extra slot past the rivals is the police rider, or null when police is
                // inactive.
                RashRaceState.Rival left = a < race.Rivals.Length ? race.Rivals[a] : police.Active ? police.Rider : null;
                if (left == null || !Mounted(left) || (a < race.Rivals.Length ? jumps != null && jumps[a] > 0.0f : copAirborne)) continue;
                if (race.PlayerDown == 0.0f && !playerAirborne) {
                    float requiredPlayer = Required(left.Distance - race.PlayerDistance);
                    float sideways = left.Lane - race.PlayerLane;
                    if (Mathf.Abs(sideways) < requiredPlayer) {
                        // Side points from the player toward the rival. An exact tie picks a
                        // direction by index parity, so stacked riders still separate.
                        float side = sideways == 0.0f ? (a % 2 == 0 ? 1.0f : -1.0f) : Mathf.Sign(sideways);
                        float unresolved = requiredPlayer - Mathf.Abs(sideways);
                        float ratio = 0.35f;
                        float oldPlayerLane = race.PlayerLane;
                        // The player takes 35% of the overlap. The rival takes the rest minus what
                        // the player's lane actually moved: an overlap of 1.0 that moves the
                        // player 0.35 moves the rival 0.65.
                        race.DisplacePlayer(-side * unresolved * ratio);
                        left.Lane = Mathf.Clamp(left.Lane + side * (unresolved - Mathf.Abs(race.PlayerLane - oldPlayerLane)), -17.0f, 17.0f);
                        if (unresolved > 0.06f) race.RegisterBump(side * 0.35f);
                        // A shove needs the player moving toward the rival faster than 2.5 and the
                        // rival's cooldown expired. Recoil is 0.75 of the player's speed clamped
                        // to 2..8, so a speed of 6 gives 4.5.
                        if (side * playerSideSpeed > 2.5f && left.BodyShoveCooldown <= 0.0f) {
                            left.Recoil = side * Mathf.Clamp(Mathf.Abs(playerSideSpeed) * 0.75f, 2.0f, 8.0f);
                            left.TargetLane = left.Lane;
                            left.ShoveRecovery = 0.7f;
                            left.HitSide = side;
                            left.BodyShoveCooldown = 0.7f;
                        }
                    }
                }
                for (int b = a + 1; b < race.Rivals.Length + 1; b++) {
                    RashRaceState.Rival right = b < race.Rivals.Length ? race.Rivals[b] : police.Active ? police.Rider : null;
                    if (right == null || !Mounted(right) || (b < race.Rivals.Length ? jumps != null && jumps[b] > 0.0f : copAirborne)) continue;
                    float required = Required(left.Distance - right.Distance);
                    float sideways = right.Lane - left.Lane;
                    if (Mathf.Abs(sideways) >= required) continue;
                    // Two rivals share the overlap equally. Clamping lanes to ±17 can leave some
                    // overlap, which a later pass works on.
                    float half = (required - Mathf.Abs(sideways)) * 0.5f;
                    float side = sideways == 0.0f ? 1.0f : Mathf.Sign(sideways);
                    left.Lane = Mathf.Clamp(left.Lane - side * half, -17.0f, 17.0f);
                    right.Lane = Mathf.Clamp(right.Lane + side * half, -17.0f, 17.0f);
                }
            }
        }
    }
}
