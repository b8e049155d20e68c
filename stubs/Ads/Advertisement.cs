// Stand-in for Unity Ads (UnityEngine.Advertisements, ad service): never supported, never ready.
// Not Unity's code.
using System;

namespace UnityEngine.Advertisements
{
    public enum ShowResult { Failed, Skipped, Finished }

    public class ShowOptions
    {
        public Action<ShowResult> resultCallback;
    }

    public static class Advertisement
    {
        public static bool isSupported { get { return false; } }
        public static bool IsReady(string placementId) { return false; }
        public static void Show(string placementId) { }
        public static void Show(string placementId, ShowOptions options) { }
    }
}
