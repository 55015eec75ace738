namespace Solrovik
{
    /// <summary>
    /// Languages in the order of the localization table's columns; none stays last.
    /// </summary>
    public enum Languages
    {
        English,
        Russian,
        none
    }
}
