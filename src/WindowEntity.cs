namespace Solrovik
{
    /// <summary>
    /// A window that WindowController opens and closes.
    /// </summary>
    public interface WindowEntity
    {
        bool IsOpen { get; set; }
    }
}
