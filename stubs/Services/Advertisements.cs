// Stand-in for Unity Ads: every placement is ready and every ad shown is watched to the end.
using System;

namespace UnityEngine.Advertisements
{
    public enum ShowResult { Finished }

    public class ShowOptions
    {
        public Action<ShowResult> resultCallback;
    }

    public static class Advertisement
    {
        public static bool IsReady(string placementId) { return true; }

        public static void Show(string placementId, ShowOptions options)
        {
            options.resultCallback(ShowResult.Finished);
        }
    }
}
