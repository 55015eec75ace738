namespace Solrovik
{
    /// <summary>
    /// Bots by price list order; a value less one indexes TeamsData's bot prefabs.
    /// </summary>
    public enum BotTypes
    {
        None,
        BotT1,
        BotT2,
        DroidT2,
        Juggernaut,
        DroidR500,
        DroidR800,
        DroidR2000
    }
}
