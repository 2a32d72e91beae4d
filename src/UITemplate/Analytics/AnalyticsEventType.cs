/*
 * Names the analytics events for failed fast and direct map connections.
 */
namespace UITemplate.Analytics
{
    public enum AnalyticsEventType
    {
        MapFailedFastconnect,
        MapFailedDirectconnect
    }
}
