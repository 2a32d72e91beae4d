namespace TelraRio.Character
{
    /// <summary>
    /// Playable character kinds, in the order of their store items (ids 1..4 in the catalogue).
    /// </summary>
    public enum CharacterType
    {
        Scout,
        Soldier,
        Heavy,
        Sniper
    }
}
