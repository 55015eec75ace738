namespace Solrovik
{
    /// <summary>
    /// Kinds of damage, each with its HUD icon.
    /// </summary>
    public enum TypeOfDamage
    {
        Physical,
        Electric,
        Toxic,
        Fire
    }
}
