using UnityEngine;

namespace UITemplate.Analytics
{
    /// <summary>
    /// Analytics entry point. No analytics service is attached, so events go to the log.
    /// </summary>
    public class BaseAnalyticsManager
    {
        public static BaseAnalyticsManager Instance { get; } = new BaseAnalyticsManager();

        public void SendEvent(string category, string action, string label)
        {
            Debug.LogFormat("Analytics event: {0}/{1}/{2}", category, action, label);
        }
    }
}
