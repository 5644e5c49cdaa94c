/*
 * Loads a bike catalog from JSON on first use and turns a bike's engine and handling tables plus
 * upgrade bits into riding stats, prices and prizes. RashGarage holds the player's cash, bike and
 * upgrade bits. Every change goes through Changed, which bumps Version, rebuilds Stats and, when
 * persistence is on, writes the state as JSON to PlayerPrefs. Each race result is settled into
 * cash and a receipt.
 */
using System;
using UnityEngine;

/// Bike catalog loaded from the shop resources, with upgrade and prize tables.
public static class RashBikeCatalog
{
    /// Scale applied to the acceleration curve only.
    public const float AccelerationPacing = 0.628f;

    [Serializable]
    public sealed class Bike
    {
        public int index, category, price, horsepower, pounds, nitro, sourceEngine;
        public string name;
        public int[] engine, handling;
    }

    [Serializable]
    public sealed class Library
    {
        public Bike[] bikes;
        public int[] upgradeCoefficients, payouts, levelMultipliers;
    }

    private static Library data;
    public static Library Data
    {
        get { return data ?? (data = JsonUtility.FromJson<Library>(
            Resources.Load<TextAsset>("RoadRash3/Shop/catalog").text)); }
    }

    /// <summary>
    /// Indexes outside 0..14 are clamped, so any int returns a catalog entry.
    /// </summary>
    public static Bike Get(int index) { return Data.bikes[Mathf.Clamp(index, 0, 14)]; }

    public sealed class Stats
    {
        public int[] Engine, Handling;

        /// Top speed-table entry converted to miles per hour: value * 58 / 12100.
        public float MaxSpeed { get { return Engine[7 + Engine[0]] * 58f / 12100f; } }

        public float Steering { get { return Mathf.Clamp((Handling[4] / 2048f) * (Handling[3] / 32f) * 350f / Handling[0], 0.55f, 1.8f); } }

        public float Response { get { return (Handling[3] / 32f) * 350f / Handling[0]; } }

        public float Centering { get { return Handling[2] / 24f; } }

        public float Slip { get { return Handling[1] / 224f; } }
        public int Nitro { get { return Handling[7]; } }

        public float Acceleration(float speed)
        {
            float gameSpeed = speed * 12100f / 58f;
            int bucket = 0;
            while (bucket < Engine[0] && gameSpeed >= Engine[7 + bucket]) bucket++;
            return (Engine[1 + bucket] / 34f) * 19f * AccelerationPacing;
        }
    }

    public static Stats Build(int index, int upgrades)
    {
        Bike bike = Get(index);
        // The tables are cloned so upgrades never alter the shared catalog arrays.
        Stats stats = new Stats { Engine = (int[])bike.engine.Clone(), Handling = (int[])bike.handling.Clone() };
        if ((upgrades & 1) != 0)
            for (int i = 1; i < stats.Engine.Length; i++) stats.Engine[i] += (stats.Engine[i] * 3276) >> 16;
        // Example: a Handling[1] of 224 loses 224*16384>>16 = 56, leaving 168.
        if ((upgrades & 4) != 0) stats.Handling[1] -= (stats.Handling[1] * 16384) >> 16;
        if ((upgrades & 2) != 0)
        {
            stats.Handling[0] -= (stats.Handling[0] * 6553) >> 16;
            stats.Handling[2] -= (stats.Handling[2] * 6553) >> 16;
            stats.Handling[3] += (stats.Handling[3] * 6553) >> 16;
            stats.Handling[1] -= (stats.Handling[1] * 6553) >> 16;
        }
        return stats;
    }

    public static int UpgradePrice(int bike, int upgrade)
    {
        // Upgrade 3 has a flat price; the others scale with bike price. A price of 5000 and a
        // coefficient of 13107 give (500*13107>>16)*10 = 990.
        return upgrade == 3
            ? Data.upgradeCoefficients[upgrade] * 10
            : ((Get(bike).price / 10 * Data.upgradeCoefficients[upgrade]) >> 16) * 10;
    }

    public static int Prize(int place, int level)
    {
        if (place < 1 || place > 15) return 0;
        // payouts is indexed by place directly, and levels above 5 use the fifth multiplier.
        return Data.payouts[place] * Data.levelMultipliers[Mathf.Clamp(level - 1, 0, 4)];
    }
}

/// Player cash, owned bike and upgrades, optionally persisted in PlayerPrefs.
public sealed class RashGarage
{
    public const string SaveKey = "RASH_GARAGE_V1";
    public const int MaxCash = 327670;

    [Serializable]
    public sealed class SaveData
    {
        public int version = 1;
        public int cash = 1000;
        public int bike = 0;
        public int upgrades = 0;
    }

    public sealed class Receipt
    {
        public string Label;
        public int Delta;
        public int Cash;
    }

    public Receipt LastReceipt { get; private set; }
    public int Version { get; private set; }
    public bool UnlimitedMoney { get; set; }
    public int Cash { get { return UnlimitedMoney ? MaxCash : state.cash; } }

    /// Returns a copy of the save data.
    public SaveData Export() { return JsonUtility.FromJson<SaveData>(JsonUtility.ToJson(state)); }

    public void Store() { Changed(); }
    public int OwnedBike { get { return state.bike; } }
    public int Upgrades { get { return state.upgrades; } }
    public RashBikeCatalog.Bike Bike { get { return RashBikeCatalog.Get(OwnedBike); } }
    public RashBikeCatalog.Stats Stats { get; private set; }
    /// <summary>
    /// Half the bike's price rounded down to tens, so 5000 gives 2500.
    /// </summary>
    public int TradeIn { get { return Bike.price / 10 / 2 * 10; } }
    public float CrashDamageScale { get { return (Upgrades & 8) != 0 ? 0.75f : 1f; } }

    private readonly bool persist;
    private SaveData state;
    private string lastRace;

    public RashGarage(bool persist = false, SaveData initial = null)
    {
        this.persist = persist;
        if (initial != null)
            state = JsonUtility.FromJson<SaveData>(JsonUtility.ToJson(initial));
        else
        if (persist && PlayerPrefs.HasKey(SaveKey))
        {
            try { state = JsonUtility.FromJson<SaveData>(PlayerPrefs.GetString(SaveKey)); }
            catch { state = null; }
        }
        // Unreadable JSON or another version falls back to the defaults. Loaded values are then
        // forced into range, and only the four upgrade bits are kept.
        if (state == null || state.version != 1) state = new SaveData();
        state.cash = Mathf.Clamp(state.cash, 0, MaxCash);
        state.bike = Mathf.Clamp(state.bike, 0, 14);
        state.upgrades &= 15;
        Stats = RashBikeCatalog.Build(OwnedBike, Upgrades);
    }

    private void Changed()
    {
        Version++;
        Stats = RashBikeCatalog.Build(OwnedBike, Upgrades);
        if (persist)
        {
            PlayerPrefs.SetString(SaveKey, JsonUtility.ToJson(state));
            PlayerPrefs.Save();
        }
    }

    public bool CanBuy(int bike)
    {
        return bike >= 0 && bike < 15 && bike != OwnedBike && Cash + TradeIn >= RashBikeCatalog.Get(bike).price;
    }

    public bool Buy(int bike)
    {
        if (!CanBuy(bike)) return false;
        // Unlimited money leaves stored cash untouched while still allowing every purchase.
        if (!UnlimitedMoney) state.cash = Cash + TradeIn - RashBikeCatalog.Get(bike).price;
        state.bike = bike;
        // A new bike starts with no upgrades.
        state.upgrades = 0;
        Changed();
        return true;
    }

    public bool BuyUpgrade(int upgrade)
    {
        // Each of the four upgrades is a bit that can be bought once; bit value 8 lowers crash
        // damage through CrashDamageScale.
        if (upgrade < 0 || upgrade > 3 || (Upgrades & (1 << upgrade)) != 0) return false;
        int price = RashBikeCatalog.UpgradePrice(OwnedBike, upgrade);
        if (Cash < price) return false;
        if (!UnlimitedMoney) state.cash -= price;
        state.upgrades |= 1 << upgrade;
        Changed();
        return true;
    }

    /// Settles each race id once; repeated calls return the last receipt.
    public Receipt Settle(string raceId, int place, int level, bool finished, string reason)
    {
        // Only the most recent race id is remembered, so an older id seen again is settled anew.
        if (lastRace == raceId) return LastReceipt;
        lastRace = raceId;
        // A bust costs 200 per level, with level clamped to 1..5. Other unfinished races cost a
        // tenth of the price in tens, so a price of 5000 gives -500.
        int delta = finished ? RashBikeCatalog.Prize(place, level)
            : reason == "BUSTED" ? -(Mathf.Clamp(level, 1, 5) * 200)
            : -(Bike.price / 10 * 10 / 100) * 10;
        int before = Cash;
        if (!UnlimitedMoney) state.cash = Mathf.Clamp(Cash + delta, 0, MaxCash);
        LastReceipt = new Receipt { Label = finished ? "PRIZE" : reason == "BUSTED" ? "FINE" : "REPAIRS",
            Delta = Cash - before, Cash = Cash };
        Changed();
        return LastReceipt;
    }
}
