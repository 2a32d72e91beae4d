/*
 * Sends the enum value's name as an analytics event of kind "event", with an empty extra value.
 */
namespace UITemplate.Analytics
{
    public static class AnalyticsEventHelper
    {
        public static void SendAnalyticsEvent(AnalyticsEventType eventType)
        {
            BaseAnalyticsManager.Instance.SendEvent("event", eventType.ToString(), string.Empty);
        }
    }
}
