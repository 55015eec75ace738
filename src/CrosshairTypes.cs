namespace Solrovik
{
    /// <summary>
    /// The aim crosshair a weapon shows.
    /// </summary>
    public enum CrosshairTypes
    {
        None,
        AutomaticRifle,
        Sniper
    }
}
