using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Current.Models;
using Current.ViewModels;
using Microsoft.AppCenter.Analytics;

namespace Current.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BoatLaunchPage : WidgetBasePage
    {
        /// <summary>
        /// Holds the only expanded launch, or null when none is expanded; the tap handler keeps at
        /// most one open at a time.
        /// </summary>
        private BoatLaunch selected = null;

        public BoatLaunchPage()
        {
            InitializeComponent();
        }

        //This code handles opening the external link.
        public async void OnInfoGlyphClicked(object sender, EventArgs args)
        {
            Analytics.TrackEvent("Boat Launch Info Page Opened");
            // Opens the page in the platform's default handler, outside the app.
            await Launcher.OpenAsync("https://www.utility.example/parks-and-recreation/fishing-and-boating");
        }

       private void BoatLaunchListView_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            //When an item in the listview is tapped, hide or show the additional content and then change the arrow image.
            //If the user taps the same boat launch twice, hide the boat launch.
            //If the user taps a new boat launch, hide the old one and show the new one.
            if (selected == e.Item as BoatLaunch)
            {
                 (BindingContext as BoatLaunchViewModel).HideOrShowBoatLaunch(selected);
                 // Cleared so a later tap on this same launch falls into the else branch and
                 // expands it again.
                 selected = null;
            }
            else
            {
                if (selected != null)
                {
                    (BindingContext as BoatLaunchViewModel).HideOrShowBoatLaunch(selected);
                }
                selected = e.Item as BoatLaunch;
                (BindingContext as BoatLaunchViewModel).HideOrShowBoatLaunch(selected);
            }
        }
    }
}
