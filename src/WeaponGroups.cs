namespace Solrovik
{
    /// <summary>
    /// The inventory slot a weapon takes.
    /// </summary>
    public enum WeaponGroups
    {
        MainWeapons,
        SecondaryWeapons
    }
}
