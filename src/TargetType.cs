namespace Solrovik
{
    /// <summary>
    /// What a target is.
    /// </summary>
    public enum TargetType
    {
        None,
        Bot,
        Commander,
        Flag,
        Turret
    }
}
