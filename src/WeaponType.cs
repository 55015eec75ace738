namespace Solrovik
{
    /// <summary>
    /// Kinds of weapon; no kind is named by the code yet.
    /// </summary>
    public enum WeaponType
    {
    }
}
