namespace TelraRio.Character
{
    /// <summary>
    /// Playable character kinds; no member is named anywhere in the module.
    /// </summary>
    public enum CharacterType
    {
    }
}
