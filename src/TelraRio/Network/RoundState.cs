/*
 * Three phases of a round: about to start, running, about to restart.
 */
namespace TelraRio.Network
{
    public enum RoundState
    {
        AboutToStart,
        InProgress,
        AboutToRestart
    }
}
