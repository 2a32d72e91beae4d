using TelraRio.Network;

/// <summary>
/// Ragdoll wake-up request; newer only for the same Id with a newer Increment, across the byte's wrap.
/// </summary>
public class AvatarRagdollState : NStateEntity, IActualizable
{
    public bool WakeUp;
    public bool Instantly;

    public bool IsComparableWith(IActualizable other)
    {
        AvatarRagdollState syncInfo = other as AvatarRagdollState;

        return syncInfo != null
            && this.Id == syncInfo.Id;
    }

    public bool IsMoreActualThan(IActualizable other)
    {
        if (!IsComparableWith(other))
        {
            return false;
        }

        AvatarRagdollState syncInfo = other as AvatarRagdollState;

        return syncInfo != null
            && BaseNStateProcessor.CheckIncrement(this.Increment, syncInfo.Increment);
    }
}
