/*
 * Checks RashGarage's money rules on their own. It covers what Settle pays or charges for a race
 * outcome, how upgrades are bought and change stats, and how a saved JSON is loaded from
 * PlayerPrefs.
 */
using UnityEngine;
using Xunit;

/// Cash, bikes and upgrades, prizes, fines and repairs, and the save.
public class GarageTests
{
    [Fact]
    public void SettleGivesPrizeFineOrRepairsOncePerRace()
    {
        var garage = new RashGarage();
        Assert.Equal(2 * 1000, garage.Settle("a", 1, 2, true, "").Delta);
        // Settling race "a" again leaves cash at 3000 (1000 + 2000), so a race pays only once.
        Assert.Equal(3000, garage.Settle("a", 1, 2, true, "").Cash);
        Assert.Equal(("FINE", -600), (garage.Settle("b", 15, 3, false, "BUSTED").Label, garage.LastReceipt.Delta));
        Assert.Equal(("REPAIRS", -100), (garage.Settle("c", 15, 1, false, "WRECKED").Label, garage.LastReceipt.Delta));
        garage = new RashGarage(false, new RashGarage.SaveData { cash = 50 });
        // With only 50 cash, a fine takes just 50.
        Assert.Equal(-50, garage.Settle("d", 15, 5, false, "BUSTED").Delta);
        garage = new RashGarage { UnlimitedMoney = true };
        Assert.Equal((0, RashGarage.MaxCash), (garage.Settle("e", 1, 2, true, "").Delta, garage.Cash));
    }

    [Fact]
    public void UpgradesAreBoughtOnceAndChangeTheBike()
    {
        var garage = new RashGarage();
        int before = garage.Stats.Engine[1];
        Assert.True(garage.BuyUpgrade(0));
        Assert.False(garage.BuyUpgrade(0));
        // The engine upgrade adds before × 3276 >> 16, about 5%: a value of 1000 gains 49.
        Assert.Equal(before + (before * 3276 >> 16), garage.Stats.Engine[1]);
        Assert.Equal(1000 - RashBikeCatalog.UpgradePrice(0, 0), garage.Cash);
        Assert.True(garage.BuyUpgrade(3));
        Assert.Equal(.75f, garage.CrashDamageScale);
        Assert.False(new RashGarage(false, new RashGarage.SaveData { cash = 10 }).BuyUpgrade(1));
        Assert.False(garage.CanBuy(14));
    }

    [Fact]
    public void UnreadableSaveStartsOver()
    {
        EngineHost.Reset(System.IO.Path.GetTempFileName());
        PlayerPrefs.SetString(RashGarage.SaveKey, "{broken");
        // Broken JSON or a version of 2 starts over at 1000 cash.
        Assert.Equal(1000, new RashGarage(true).Cash);
        PlayerPrefs.SetString(RashGarage.SaveKey, "{\"version\":2,\"cash\":9}");
        Assert.Equal(1000, new RashGarage(true).Cash);
        PlayerPrefs.SetString(RashGarage.SaveKey, "{\"version\":1,\"cash\":999999,\"bike\":40,\"upgrades\":255}");
        var garage = new RashGarage(true);
        // Out-of-range values are clamped: cash to MaxCash, bike 40 to 14, and upgrades 255 to 15.
        Assert.Equal((RashGarage.MaxCash, 14, 15), (garage.Cash, garage.OwnedBike, garage.Upgrades));
    }
}
