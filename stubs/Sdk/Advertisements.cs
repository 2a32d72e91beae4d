// Stand-in for the ad network SDK: shows nothing; a rewarded ad is always ready and reports itself finished, and the banner only records whether it is shown.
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
            return true;
        }

        public static void Show(string placementId, ShowOptions options)
        {
            if (options != null && options.resultCallback != null)
                options.resultCallback(ShowResult.Finished);
        }

        public static class Banner
        {
            public static bool isShown { get; private set; }

            public static void Show(string placementId)
            {
                isShown = true;
            }

            public static void Hide()
            {
                isShown = false;
            }
        }
    }
}
