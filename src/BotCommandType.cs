namespace Solrovik
{
    /// <summary>
    /// What a bot is told to do.
    /// </summary>
    public enum BotCommandType
    {
        Idle,
        AttackTarget,
        CaptureFlag,
        FollowOwner
    }
}
