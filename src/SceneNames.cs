namespace Solrovik
{
    /// <summary>
    /// Scenes by build index: the boot scene, the main menu, then the levels.
    /// </summary>
    public enum SceneNames
    {
        Preload = 0,
        MainMenu = 1,
        NewYork = 2
    }
}
