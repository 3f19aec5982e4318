using Android.Content;
using Android.Gms.Ads;
using Android.Views;
using Android.Widget;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Barter.Views;
using adview = Android.Gms.Ads.AdView;

[assembly: ExportRenderer (typeof (AdControlView), typeof (Barter.Droid.AdViewRenderer))]

namespace Barter.Droid
{
	public class AdViewRenderer : ViewRenderer<AdControlView, adview>
	{ 
        adview adView;

		AdSize adSize = AdSize.SmartBanner;

		string adUnitId = string.Empty;

		adview CreateNativeAdControl()
		{
			if (adView != null)

			{

				return adView;

			}


			adView = new adview(Xamarin.Forms.Forms.Context)

			{

				AdSize = adSize,

				AdUnitId = "ca-app-pub-0000000000000000/0000000000"

			};


			LinearLayout.LayoutParams adParams = new LinearLayout.LayoutParams(LayoutParams.WrapContent, LayoutParams.WrapContent);

			adView.LayoutParameters = adParams;
   
			AdRequest.Builder adRequestBuilder = new AdRequest.Builder();

			adRequestBuilder.AddTestDevice("TEST_DEVICE_ID");

            adView.LoadAd(adRequestBuilder.Build());


			return adView;
		}

		protected override void OnElementChanged(ElementChangedEventArgs<AdControlView> e)

		{

			base.OnElementChanged(e);


			if (Control == null)

			{

				CreateNativeAdControl();

				SetNativeControl(adView);

			}

		}
	}
}
