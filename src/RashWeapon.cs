/// <summary>
/// Lists weapon kinds; None is first, so an unset RashWeapon reads None.
/// </summary>
public enum RashWeapon
{
    None,
    Club,
    Chain,
    Crowbar,
    CattleProd,
    OilCan,
    Nunchuks,
    Mace
}
