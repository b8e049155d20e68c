// Stand-in for Unity Ads (UnityEngine.Advertisements, ad service): never supported, no ad is ever
// ready, so nothing is shown and no result comes back. Not Unity's code.
namespace UnityEngine.Advertisements
{
    public enum ShowResult { Failed, Skipped, Finished }

    public class ShowOptions
    {
        public System.Action<ShowResult> resultCallback;
    }

    public static class Advertisement
    {
        public static bool isSupported { get { return false; } }

        public static bool IsReady(string zone) { return false; }

        public static void Show(string zone, ShowOptions options = null) { }
    }
}
