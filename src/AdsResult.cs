/// <summary>
/// How a rewarded ad ended; only Finished earns the reward.
/// </summary>
public enum AdsResult
{
    Finished,
    Skipped,
    Failed
}
