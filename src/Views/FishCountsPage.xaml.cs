/*
 * Backs a fish-counts list page: the info glyph logs an analytics event and then opens a web page,
 * and list taps toggle items through the view model so that at most one item stays shown.
 */
using System;

using Microsoft.AppCenter.Analytics;

using Current.Models;
using Current.ViewModels;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Current.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FishCountsPage : WidgetBasePage
    {
        /// <summary>
        /// Item currently shown; null when none is shown.
        /// </summary>
        private FishCounts selected;

        public FishCountsPage()
        {
            InitializeComponent();
        }

        public async void OnInfoGlyphClicked(System.Object sender, System.EventArgs args)
        {
            Analytics.TrackEvent("Fish Counts Info Page Opened");
            await Launcher.OpenAsync("https://www.utility.example/environment/fish-and-wildlife/fish-counts");
        }

        void FishCountsListView_ItemTapped(System.Object sender, Xamarin.Forms.ItemTappedEventArgs e)
        {
            var vm = BindingContext as FishCountsViewModel;

            // Tapping the shown item again toggles it off and clears the selection.
            if (selected == e.Item as FishCounts) //Reselect to Hide
            {
                vm.HideOrShowFishCounts(selected);
                selected = null;
                return;
            }

            //Hide already selected
            if (selected != null)
            {
                // Toggle the earlier item off before showing the new one.
                vm.HideOrShowFishCounts(selected);
            }

            //Select new one.
            selected = e.Item as FishCounts; //track
            vm.HideOrShowFishCounts(selected);
        }
    }
}
