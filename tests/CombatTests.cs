/*
 * Checks how RashInventory counts down and drops weapon uses, and what damage RashCombat gives for
 * weapons and strikes.
 */
using Xunit;

/// Weapon uses and damage.
public class CombatTests
{
    [Fact]
    public void LimitedWeaponIsDroppedOnItsLastUse()
    {
        var inventory = new RashInventory { HeldWeapon = RashWeapon.Mace };
        Assert.False(inventory.Use(RashWeapon.Club));
        // A mace has ten uses: the first nine return false, and the tenth returns true and leaves
        // no weapon and zero uses.
        for (int i = 0; i < 9; i++) Assert.False(inventory.Use(RashWeapon.Mace));
        Assert.True(inventory.Use(RashWeapon.Mace));
        Assert.Equal((RashWeapon.None, 0), (inventory.HeldWeapon, inventory.RemainingUses));
        inventory.HeldWeapon = RashWeapon.Chain;
        // A chain is not counted down, so its uses read -1.
        Assert.False(inventory.Use(RashWeapon.Chain));
        Assert.Equal(-1, inventory.RemainingUses);
        // Restoring an oil can with zero uses and the last argument true leaves one use.
        inventory.Restore(RashWeapon.OilCan, 0, true);
        Assert.Equal(1, inventory.RemainingUses);
    }

    [Fact]
    public void DamageFollowsTheStrikeAndWeapon()
    {
        Assert.Equal(40.625f, RashCombat.NativeWeaponDamage(1));
        Assert.Equal(31.25f, RashCombat.Damage(RashWeapon.None));
        // A backhand with a chain deals club damage.
        Assert.Equal(RashCombat.Damage(RashWeapon.Club), RashCombat.StrikeDamage(RashStrike.Backhand, RashWeapon.Chain));
        Assert.Equal(44f, RashCombat.StrikeDamage(RashStrike.Kick, RashWeapon.Crowbar));
        Assert.Equal(0f, RashCombat.Damage(RashWeapon.OilCan));
        Assert.Equal(0f, RashCombat.Damage(RashWeapon.Mace));
    }
}
