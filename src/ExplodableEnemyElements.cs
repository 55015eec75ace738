namespace Solrovik
{
    /// <summary>
    /// Parts of an enemy that can burst; none is named by the code yet.
    /// </summary>
    public enum ExplodableEnemyElements
    {
    }
}
