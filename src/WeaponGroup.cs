namespace Solrovik
{
    /// <summary>
    /// Groups of weapon; no group is named by the code yet.
    /// </summary>
    public enum WeaponGroup
    {
    }
}
