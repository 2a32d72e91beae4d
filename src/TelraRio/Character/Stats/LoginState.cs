/*
 * Records how the player last signed in.
 */
namespace TelraRio.Character.Stats
{
    public enum LoginState
    {
        NotSet,
        TryGooglePlay,
        GooglePlay,
        StaticToken
    }
}
