// Stand-in for Google's ad service (Xamarin.GooglePlayServices.Ads): a banner that loads no ad from anywhere.
using Android.Content;

namespace Android.Gms.Ads
{
    public class AdSize
    {
        public static readonly AdSize SmartBanner = new AdSize("smart banner");

        readonly string name;

        AdSize(string name) => this.name = name;

        public override string ToString() => name;
    }

    public class AdRequest
    {
        public bool IsTest { get; private set; }

        public class Builder
        {
            readonly AdRequest request = new AdRequest();

            /// <summary>
            /// The device id is ignored here, while the real builder records it as a test device.
            /// </summary>
            public Builder AddTestDevice(string deviceId)
            {
                request.IsTest = true;
                return this;
            }

            public AdRequest Build() => request;
        }
    }

    public class AdView : Android.Views.View
    {
        AdRequest request;

        public AdView(Context context) : base(context)
        {
        }

        public AdSize AdSize { get; set; }
        public string AdUnitId { get; set; }

        /// <summary>
        /// This only keeps the request, unlike the real AdView, which fetches and shows an ad.
        /// </summary>
        public void LoadAd(AdRequest adRequest) => request = adRequest;

        public override string ToString() =>
            $"{AdSize} {AdUnitId}{(request == null ? "" : request.IsTest ? ", test request, no ad loaded" : ", no ad loaded")}";
    }
}
