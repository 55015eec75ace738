namespace Solrovik
{
    /// <summary>
    /// A character's voice.
    /// </summary>
    public enum Genders
    {
        MALE,
        FEMALE
    }
}
