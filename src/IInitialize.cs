namespace Solrovik
{
    /// <summary>
    /// A part of the player set up once the player is spawned.
    /// </summary>
    public interface IInitialize
    {
        void Initialize();
    }
}
