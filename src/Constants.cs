public static class Constants
{
    /// <summary>
    /// Scene names, taken from the member names.
    /// </summary>
    public enum Scenes
    {
        Menu,
        Game
    }
}
