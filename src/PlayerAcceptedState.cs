/*
 * Network message with a single flag, IsDead, which defaults to false.
 */
using TelraRio.Network;

public class PlayerAcceptedState : IEncodable
{
    public bool IsDead = false;
}
