/*
 * Shows river levels either as a web map or as a table, with one toolbar glyph switching between
 * them and another opening an external info page in the system browser. Failed, cancelled or
 * timed-out map loads push an error modal, and each glyph tap logs an analytics event.
 */
using Current.Modals;
using Current.ViewModels;
using Microsoft.AppCenter.Analytics;
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Current.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RiverLevelsPage : WidgetBasePage
    {

        public RiverLevelsPage()
        {
            InitializeComponent();
            // This must follow InitializeComponent, because webView is only assigned when the XAML
            // loads.
            webView.Navigated += OnWebViewNavigated;
        }

        void OnWebViewNavigated(object sender, WebNavigatedEventArgs e)
        {
            // A successful load matches no case, so no modal is shown.
            switch (e.Result)
            {
                case WebNavigationResult.Failure:
                case WebNavigationResult.Cancel:
                    FatalErrorModal modal = new FatalErrorModal("Something went wrong.", "We could not load the River Level map. Please try again later.");
                    // The push is not awaited and runs without animation.
                    Navigation.PushModalAsync(modal, false);
                    break;
                case WebNavigationResult.Timeout:
                    FatalErrorModal timeoutmodal = new FatalErrorModal("Something went wrong.", "The data took too long to load. Please try again later.");
                    Navigation.PushModalAsync(timeoutmodal, false);
                    break;
            }
        }

        async public void OnInfoGlyphClicked(object sender, EventArgs args)
        {
            Analytics.TrackEvent("River Levels Info Page Opened");
            await Launcher.OpenAsync(new Uri("https://www.dornerio.org/parks-and-recreation/river-conditions"));
        }

        private void TableGlyph_Clicked(object sender, EventArgs e)
        {
            // The icon shows the view a tap switches to: leaving the map shows map_icon.
            if (webView.IsVisible)
            {
                Analytics.TrackEvent("River POI switched to table view");
                TableGlyph.IconImageSource = "map_icon";
            }
            else
            {
                Analytics.TrackEvent("River POI switched to map view");
                TableGlyph.IconImageSource = "table_icon";
            }

            // Both flags are inverted rather than set, so the views stay opposite only if the XAML
            // starts with exactly one visible.
            webView.IsVisible = !webView.IsVisible;
            POITable.IsVisible = !POITable.IsVisible;
        }
    }
}
