namespace TelraRio.Character.CharacterController
{
    /// <summary>
    /// Sent in 6 bits (0..63, and -2..50 for smart NPCs), so values stay within 0..50.
    /// </summary>
    public enum MeleeAttackState
    {
        NoState,
        PunchLeft1,
        DoubleArmHit1,
        HardRangedMeleeMiss
    }
}
