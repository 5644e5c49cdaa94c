/*
 * Loads one country and level course from a JSON text resource and turns its per-step turn and
 * height samples into a 3D centerline. It then answers distance-based queries: position with lane
 * offset, heading, elevation, curvature and nearness to junctions. Select has to run before most
 * queries. It fills Data and the static centers, angles and Intersections arrays that the other
 * methods read. World distance 18 marks nativeStart, and UnitsPerNative converts between native
 * sample indices and world units.
 */
using System;
using UnityEngine;

public static class RashCourse
{
    /// <summary>
    /// A turn value of 100 bends the road 9 degrees over one native step, because 100 times
    /// 360/4000 is 9.
    /// </summary>
    private const float DegreesPerTurn = 360f / 4000f;
    /// <summary>
    /// A height value of 50 gives a rise of 0.1 world units per unit travelled along the road.
    /// </summary>
    private const float GradePerHill = .002f;
    public static Course Data { get; private set; }
    public static int CountryIndex { get; private set; } = -1;
    public static int Level { get; private set; } = 1;
    /// <summary>
    /// World distances of the junction midpoints, rebuilt by Select. The array is empty before the
    /// first Select.
    /// </summary>
    public static float[] Intersections = new float[0];
    private static Vector3[] centers;
    private static float[] angles;
    public static float UnitsPerNative { get; private set; }
    public static string AssetRoot => string.IsNullOrEmpty(Data.assetRoot)
        ? "Course" : Data.assetRoot;
    /// <summary>
    /// Level 1 to 5 indexes miles entry 0 to 4. For example, 2 miles gives 18 + 3218.688 =
    /// 3236.688.
    /// </summary>
    public static float FinishDistance => 18f +
        RashCountryCatalog.Get(CountryIndex).miles[Level - 1] * 1609.344f;

    [Serializable]
    public class Junction
    {
        public int start;
        public int end;
    }

    [Serializable]
    public class Placement
    {
        public int nativeDistance;
        public int model;
        public int side;
        public int lateral;
        public float scale;
        public bool flip;
    }

    [Serializable]
    public class Model
    {
        public int id;
        public int width;
        public int height;
        public int pivotX;
        public int pivotY;
        public int kind;
        public int nativeProp;
        public int sound;
        public int hitProp;
        public string category;
        public bool hitMatched;
    }

    [Serializable]
    public class Prop
    {
        public int nativeDistance;
        public int type;
        public int lateral;
        public bool person;
    }

    [Serializable]
    public class Course
    {
        public string country;
        public string romSha256;
        public string assetRoot;
        public int countryIndex;
        public int musicSequence;
        public float miles;
        public int[] skyColor;
        public int level;
        public int nativeStart;
        public int nativeFinish;
        public int[] turn;
        public int[] height;
        public int[] rawTurn;
        public Junction[] junctions;
        public Placement[] placements;
        public Model[] models;
        public Prop[] roadProps;
        public Prop[] roadActors;
    }

    public static void Initialize()
    {
        if (Data == null) Select(0, 1);
    }

    public static bool Select(int countryIndex, int level = 1)
    {
        // Out-of-range levels snap to the nearest valid one, so 0 loads level 1 and 9 loads level
        // 5.
        level = Mathf.Clamp(level, 1, 5);
        // Returns false when the same country and level is already loaded, so callers can skip
        // rebuilding anything that depends on the course.
        if (Data != null && CountryIndex == countryIndex && Level == level)
            return false;
        var country = RashCountryCatalog.Get(countryIndex);
        // Country 0 level 1 resolves to "Course/brazil_level1", and country 0 level 3 to
        // "Course/level3". A country with key k at level 2 resolves to "Countries/k/level2".
        string assetName = level == 1
            ? (countryIndex == 0 ? "Course/brazil_level1" : "Countries/" + country.key + "/level1")
            : (countryIndex == 0 ? "Course" : "Countries/" + country.key) + "/level" + level;
        TextAsset source = Resources.Load<TextAsset>("RoadRash3/" + assetName);
        if (source == null) throw new InvalidOperationException("Original country Level 1 course asset missing");
        Data = JsonUtility.FromJson<Course>(source.text);
        CountryIndex = countryIndex;
        Level = level;
        // Stretches the native span over the real course length. For example, 3236.688 finish and
        // 1000 native steps give 3.218688 units per step.
        UnitsPerNative = (FinishDistance - 18f) /
                          (Data.nativeFinish - Data.nativeStart);
        centers = new Vector3[Data.turn.Length];
        angles = new float[centers.Length];
        // Integrates forward from nativeStart, which stays at the origin with angle 0. Each step
        // averages the turn at both ends and moves one step length along the mid-step heading.
        // Heading 0 points along +Z, and a positive angle swings toward +X.
        for (int i = Data.nativeStart + 1; i < centers.Length; i++) {
            float segment = (Data.turn[i - 1] + Data.turn[i]) * .5f
                            * DegreesPerTurn * Mathf.Deg2Rad;
            angles[i] = angles[i - 1] + segment;
            float heading = (angles[i - 1] + angles[i]) * .5f;
            centers[i] = centers[i - 1] +
                         new Vector3(Mathf.Sin(heading), 0f, Mathf.Cos(heading))
                         * UnitsPerNative;
            // Climb per step is the mean of the two height samples times GradePerHill times the
            // step length.
            centers[i].y = centers[i - 1].y +
                           (Data.height[i - 1] + Data.height[i]) * .5f *
                           GradePerHill * UnitsPerNative;
        }
        // Samples before nativeStart form a straight run back along -Z with zero angle, but they
        // still follow the height profile.
        for (int i = Data.nativeStart - 1; i >= 0; i--) {
            angles[i] = 0f;
            centers[i] = centers[i + 1] - Vector3.forward * UnitsPerNative;
            centers[i].y = centers[i + 1].y -
                           (Data.height[i + 1] + Data.height[i]) * .5f *
                           GradePerHill * UnitsPerNative;
        }
        // Each junction is placed at the midpoint of its native range. For example, start 400 and
        // end 420 become Distance(410).
        Intersections = new float[Data.junctions.Length];
        for (int i = 0; i < Intersections.Length; i++)
            Intersections[i] = Distance((Data.junctions[i].start
                                       + Data.junctions[i].end) * .5f);
        return true;
    }

    /// <summary>
    /// Inverse of Index. A native value equal to nativeStart maps to 18.
    /// </summary>
    public static float Distance(float native)
    {
        return 18f + (native - Data.nativeStart) * UnitsPerNative;
    }

    private static float Index(float distance)
    {
        return Data.nativeStart + (distance - 18f) / UnitsPerNative;
    }

    public static Model FindModel(int id)
    {
        // Returns null when no model has the id.
        return Array.Find(Data.models, m => m.id == id);
    }

    public static float Heading(float distance)
    {
        if (Data == null) return 0f;
        // Clamping holds the end heading beyond either end of the sample range. Between samples,
        // the heading is interpolated linearly.
        float index = Mathf.Clamp(Index(distance), 0f, angles.Length - 1);
        int i = Mathf.FloorToInt(index);
        return Mathf.Lerp(angles[i], angles[Mathf.Min(i + 1, angles.Length - 1)],
                          index - i) * Mathf.Rad2Deg;
    }

    public static Vector3 Point(float distance, float lane = 0f)
    {
        // With no course loaded, the road is a straight line along Z and the lane is plain X.
        if (Data == null) return new Vector3(lane, 0f, distance);
        float raw = Index(distance);
        float index = Mathf.Clamp(raw, 0f, centers.Length - 1);
        int i = Mathf.FloorToInt(index);
        Vector3 p = Vector3.Lerp(centers[i],
                                 centers[Mathf.Min(i + 1, centers.Length - 1)],
                                 index - i);
        float heading = Heading(distance) * Mathf.Deg2Rad;
        // Past either end of the samples, the point continues straight along the end heading. For
        // example, 5 steps beyond the last sample adds 5 × UnitsPerNative along that heading.
        if (raw != index)
            p += new Vector3(Mathf.Sin(heading), 0f, Mathf.Cos(heading))
                 * (raw - index) * UnitsPerNative;
        // The lane vector is the heading turned 90 degrees clockwise seen from above, so at
        // heading 0 a positive lane points to +X.
        return p + new Vector3(Mathf.Cos(heading), 0f, -Mathf.Sin(heading)) * lane;
    }

    /// <summary>
    /// Returns world X of the centerline, not an offset from it.
    /// </summary>
    public static float Center(float distance) { return Point(distance).x; }

    public static float Elevation(float distance)
    {
        return Point(distance).y;
    }

    /// <summary>
    /// Returns radians of heading change per world unit. For example, turn 100 is 0.157 rad per
    /// step, divided by UnitsPerNative.
    /// </summary>
    public static float Curvature(float distance)
    {
        if (Data == null) return 0f;
        float index = Mathf.Clamp(Index(distance), 0f, Data.turn.Length - 1);
        int i = Mathf.FloorToInt(index);
        return Mathf.Lerp(Data.turn[i],
                          Data.turn[Mathf.Min(i + 1, Data.turn.Length - 1)],
                          index - i) * DegreesPerTurn * Mathf.Deg2Rad / UnitsPerNative;
    }

    /// <summary>
    /// With the default margin, the result is true within 14 units on either side of any junction
    /// midpoint. It is false when there are no junctions.
    /// </summary>
    public static bool NearIntersection(float z, float margin = 14f)
    {
        foreach (float distance in Intersections)
            if (Mathf.Abs(z - distance) < margin) return true;
        return false;
    }
}

/// <summary>
/// Component that tags a roadside object with its model id, native and world distance, and lane.
/// </summary>
public sealed class RashCourseProp : MonoBehaviour
{
    public int Model;
    public int NativeDistance;
    public float Distance;
    public float Lane;
}
