/*
 * Shows an About Us screen: a WebView loads a bundled HTML page with JavaScript turned on, and a
 * custom client keeps every link click inside that same WebView. The title is built from a value
 * that CoreUtils reads out of the GlobalVariables extra.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;

namespace JalreTor
{
    [Activity(Label = "About Us")]
    public class AboutUsActivity : Activity
    {
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            SetContentView(Resource.Layout.layout_AboutUs);

            AboutUs = FindViewById<Android.Webkit.WebView>(Resource.Id.ourHistory);

            AboutUs.Settings.JavaScriptEnabled = true;
            AboutUs.LoadUrl("file:///android_asset/OurHistory.htm");
            AboutUs.SetWebViewClient(new AboutUsViewClient());

            GlobalVariables = Intent.GetStringExtra("GlobalVariables");
            CoreUtils coreUtils = new CoreUtils();
            AppVersion = coreUtils.GetDataIn("APPVERSION", GlobalVariables);
            this.Title = "About US -" + coreUtils.GetDataIn("SOLUTIONNAME", GlobalVariables);


        }

        private Android.Webkit.WebView AboutUs;

        //* Parameter Variables
        string GlobalVariables = "";
        string AppVersion = "";
    }

    //Need this to handle links in our Html resource
    public class AboutUsViewClient : Android.Webkit.WebViewClient
    {
        /// <summary>
        /// Loads each clicked URL into the same view and returns true, which tells the WebView that
        /// the app has handled the navigation, so the link is not handed to another app.
        /// </summary>
        public override bool ShouldOverrideUrlLoading(Android.Webkit.WebView view, string url)
        {
            view.LoadUrl(url);
            return true;
        }
    }
} 
