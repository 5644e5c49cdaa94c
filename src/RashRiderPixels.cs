/*
 * Feeds a per-renderer shader. Each Step writes a palette flag, six palette colours, a tire phase
 * from 0 to 3 and the current sprite's tire region into a MaterialPropertyBlock. The tire regions
 * come from a JSON table loaded once into a static dictionary, which every instance shares, keyed
 * by texture name. The appearance setters call Step with zero speed and riding off. That pushes
 * new colours at once, but it also resets the tire phase and clears the band until the next riding
 * Step.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public sealed class RashRiderPixels : MonoBehaviour {
    [Serializable]
    private class Bands { public Band[] frames; }
    [Serializable]
    private class Band { public string name; public int x, y, width, height; }
    private static Dictionary<string, Vector4> bounds;
    private SpriteRenderer image;
    private Material material;
    private MaterialPropertyBlock properties;
    private float ticks;

    public bool OpponentPalette { get; private set; }
    public bool HasCustomAppearance { get; private set; }
    public RashRiderAppearance Appearance { get; private set; }
    public int TirePhase { get; private set; }

    public void Initialize(bool opponent) {
        image = GetComponent<SpriteRenderer>();
        OpponentPalette = opponent;
        if (properties == null) properties = new MaterialPropertyBlock();
        if (material != null) Destroy(material);
        // Each instance owns its material. Re-initializing destroys the previous one first, and
        // OnDestroy releases the last.
        material = new Material(Shader.Find("Rash/RiderPixels"));
        image.sharedMaterial = material;
        if (bounds == null) {
            bounds = new Dictionary<string, Vector4>();
            foreach (var band in JsonUtility.FromJson<Bands>(Resources.Load<TextAsset>("RoadRash3/Vehicles/rider_treads").text).frames)
                bounds[band.name] = new Vector4(band.x, band.y, band.width, band.height);
        }
        Step(0.0f, 0.0f, false);
    }

    public void Step(float dt, float speed, bool riding) {
        if (image == null) return;
        // Ticks advance at speed × 5 / 40 per second, capped at 5, and wrap at 4. For example,
        // speed 16 over 0.1 s adds 0.2. Below speed 0.25, or when not riding, ticks reset to zero.
        ticks = riding && speed >= 0.25f ? (ticks + Mathf.Max(0.0f, dt) * Mathf.Clamp(speed * 5.0f / 40.0f, 0.0f, 5.0f)) % 4.0f : 0.0f;
        TirePhase = Mathf.FloorToInt(ticks);
        image.GetPropertyBlock(properties);
        properties.SetFloat("_OpponentPalette", OpponentPalette || HasCustomAppearance ? 1.0f : 0.0f);
        // Without a custom appearance, NativeOpponent's colours are sent, and the flag above
        // decides whether the shader applies them.
        var appearance = HasCustomAppearance ? Appearance : RashRiderAppearance.NativeOpponent;
        properties.SetVector("_BikeLight", appearance.BikeLight);
        properties.SetVector("_BikeMid", appearance.BikeMid);
        properties.SetVector("_BikeDark", appearance.BikeDark);
        properties.SetVector("_OutfitLight", appearance.OutfitLight);
        properties.SetVector("_OutfitMid", appearance.OutfitMid);
        properties.SetVector("_OutfitDark", appearance.OutfitDark);
        properties.SetFloat("_TirePhase", TirePhase);
        // The band is zero when not riding or when the texture has no entry in the table.
        properties.SetVector("_TireBand", riding && image.sprite != null && bounds.TryGetValue(image.sprite.texture.name, out Vector4 band) ? band : Vector4.zero);
        image.SetPropertyBlock(properties);
    }

    public void ClearAppearance() {
        HasCustomAppearance = false;
        Step(0.0f, 0.0f, false);
    }

    public void SetAppearance(RashRiderAppearance appearance) {
        Appearance = appearance;
        HasCustomAppearance = true;
        Step(0.0f, 0.0f, false);
    }

    public void CopyAppearanceFrom(RashRiderPixels owner) {
        if (owner == null) return;
        OpponentPalette = owner.OpponentPalette;
        HasCustomAppearance = owner.HasCustomAppearance;
        Appearance = owner.Appearance;
        Step(0.0f, 0.0f, false);
    }

    private void OnDestroy() {
        if (material != null) Destroy(material);
    }
}
