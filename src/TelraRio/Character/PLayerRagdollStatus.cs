namespace TelraRio.Character
{
    /// <summary>
    /// Standing is first so that a fresh input (default value) is never sent as ragdolled.
    /// </summary>
    public enum PLayerRagdollStatus
    {
        Standing,
        Ragdolled,
        WakeUp,
        InstantlyWakeUp,
        InstantlyFakeDie
    }
}
