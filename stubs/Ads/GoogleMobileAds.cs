// Stand-in for the Google Mobile Ads plug-in (ad service): ads never load, so no ad event ever fires;
// asking for one is logged to stderr.
// Not the plug-in's code.
using System;

namespace GoogleMobileAds { }

namespace GoogleMobileAds.Api
{
    public enum Gender { Unknown, Male, Female }
    public enum AdPosition { Top, Bottom }

    public class AdSize
    {
        public static readonly AdSize Banner = new AdSize();
    }

    public class AdRequest
    {
        public class Builder
        {
            public Builder AddKeyword(string keyword) { return this; }
            public Builder SetGender(Gender gender) { return this; }
            public Builder TagForChildDirectedTreatment(bool tag) { return this; }
            public Builder AddExtra(string key, string value) { return this; }
            public AdRequest Build() { return new AdRequest(); }
        }
    }

    public class InterstitialAd
    {
        public event EventHandler<EventArgs> OnAdLoaded, OnAdClosed, OnAdLeavingApplication;

        public InterstitialAd(string adUnitId) { }

        public void LoadAd(AdRequest request) { Console.Error.WriteLine("Ads: interstitial asked for, none fills"); }
        public bool IsLoaded() { return false; }
        public void Show() { }
        public void Destroy() { }
    }

    public class BannerView
    {
        public event EventHandler<EventArgs> OnAdLoaded, OnAdClosed;

        public BannerView(string adUnitId, AdSize size, AdPosition position) { }

        public void LoadAd(AdRequest request) { Console.Error.WriteLine("Ads: banner asked for, none fills"); }
        public void Show() { }
        public void Hide() { }
        public void Destroy() { }
    }
}
