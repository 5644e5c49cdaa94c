/*
 * Loads the country table from a Resources JSON asset on the first Get and keeps it for later
 * calls.
 */
using System;
using UnityEngine;

public static class RashCountryCatalog
{
    [Serializable] public class Country
    {
        public int index, musicSequence, nativeSamplesVerified; public string key, name; public bool leftTraffic;
        public int[] nativeFinishes, turnScales; public float[] miles;
    }
    [Serializable] class Catalog { public Country[] countries; }
    static Country[] countries;
    public static Country Get(int index)
    {
        if (countries == null)
        {
            var asset = Resources.Load<TextAsset>("RoadRash3/Countries/catalog");
            // A missing asset throws and leaves the cache null, so the next call tries again.
            if (!asset) throw new InvalidOperationException("Native country catalog missing");
            countries = JsonUtility.FromJson<Catalog>(asset.text).countries;
        }
        if (index < 0 || index >= countries.Length) throw new ArgumentOutOfRangeException("index");
        return countries[index];
    }
}
