// Stand-in for the ad network SDK: no ad is ever available here, so every rewarded ad ends Failed and banners stay hidden.
using System;

namespace UnityEngine.Advertisements
{
    public enum ShowResult
    {
        Failed,
        Skipped,
        Finished
    }

    public class ShowOptions
    {
        public Action<ShowResult> resultCallback;
    }

    public static class Advertisement
    {
        public static bool IsReady(string placementId)
        {
            return false;
        }

        public static void Show(string placementId, ShowOptions options)
        {
            if (options != null && options.resultCallback != null)
                options.resultCallback(ShowResult.Failed);
        }

        public static class Banner
        {
            public static void Show(string placementId)
            {
            }

            public static void Hide()
            {
            }
        }
    }
}
