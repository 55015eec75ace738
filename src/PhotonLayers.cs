namespace Solrovik
{
    /// <summary>
    /// Physics layers by index.
    /// </summary>
    public enum PhotonLayers
    {
        Turret = 10
    }
}
