/*
 * Android renderer that shows a Google Mobile Ads banner in place of the shared AdControlView. The
 * assembly attribute registers it. OnElementChanged builds the native view once, and that view
 * requests an ad as soon as it is created.
 */
using Android.Content;
using Android.Gms.Ads;
using Android.Views;
using Android.Widget;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Barter.Views;

[assembly: ExportRenderer (typeof (AdControlView), typeof (Barter.Droid.AdViewRenderer))]

namespace Barter.Droid
{
	public class AdViewRenderer : ViewRenderer<AdControlView, AdView>
	{ 
        AdView adView;

		AdSize adSize = AdSize.SmartBanner;

		string adUnitId = string.Empty;

		/// <summary>
		/// Returns the cached view if one exists, so a repeated call neither creates nor loads a
		/// second banner.
		/// </summary>
		AdView CreateNativeAdControl()
		{
			if (adView != null)

			{

				return adView;

			}


			// Uses the SmartBanner size held in adSize and a fixed unit id. The adUnitId field is
			// not consulted.
			adView = new AdView(Xamarin.Forms.Forms.Context)

			{

				AdSize = adSize,

				AdUnitId = "ca-app-pub-0000000000000000/0000000000"

			};


			LinearLayout.LayoutParams adParams = new LinearLayout.LayoutParams(LayoutParams.WrapContent, LayoutParams.WrapContent);

			adView.LayoutParameters = adParams;
   
			// The request is marked with a test device id before it is built and loaded.
			AdRequest.Builder adRequestBuilder = new AdRequest.Builder();

			adRequestBuilder.AddTestDevice("TEST_DEVICE_ID");

            adView.LoadAd(adRequestBuilder.Build());


			return adView;
		}

		protected override void OnElementChanged(ElementChangedEventArgs<AdControlView> e)

		{

			base.OnElementChanged(e);


			// Control is null only until SetNativeControl runs, so a later element change reuses
			// the existing banner.
			if (Control == null)

			{

				CreateNativeAdControl();

				// Passes the field set by the call above; the method's return value is not used.
				SetNativeControl(adView);

			}

		}
	}
}
