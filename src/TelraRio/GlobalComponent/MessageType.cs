/*
 * Names the kinds of in-game log message; a single error kind exists.
 */
namespace TelraRio.GlobalComponent
{
    public enum MessageType
    {
        Erorr
    }
}
