namespace Solrovik
{
    /// <summary>
    /// What the mini-map marks.
    /// </summary>
    public enum TrackableObjects
    {
        Flag,
        NPC,
        Player
    }
}
