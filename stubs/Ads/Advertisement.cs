// Stand-in for Unity Ads (UnityEngine.Advertisements, ad service): never supported.
// Not Unity's code.
namespace UnityEngine.Advertisements
{
    public static class Advertisement
    {
        public static bool isSupported { get { return false; } }
    }
}
