/*
 * Shows a list of river flows and toggles one at a time through the view model's
 * HideOrShowRiverFlow, with the page tracking the toggled item. The info glyph logs an analytics
 * event and opens an external web page.
 */
using System;
using Current.Models;
using Current.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Microsoft.AppCenter.Analytics;
using Xamarin.Essentials;

namespace Current.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RiverFlowsPage : WidgetBasePage
    {
        /// <summary>
        /// Item currently toggled on, or null when none is.
        /// </summary>
        RiverFlow selected;

        public RiverFlowsPage()
        {
            InitializeComponent();
        }

        public async void OnInfoGlyphClicked(object sender, EventArgs args)
        {
            Analytics.TrackEvent("River Flow Info Page Opened");

            await Launcher.OpenAsync("https://www.riverutility.example/parks-and-recreation/river-flows-and-water-temperatures");
        }

        void RiverFlowListView_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            // Assumes BindingContext is a RiverFlowViewModel.
            RiverFlowViewModel vm = BindingContext as RiverFlowViewModel;

            // if previously selected, deselect it
            if (selected == e.Item as RiverFlow)
            {
                // A second toggle on the same item reverts it.
                vm.HideOrShowRiverFlow(selected);
                selected = null;
            }
            else
            {
                // if another river is already selected, deselect it
                if (selected != null)
                {
                    // Tapping A then B toggles A off before B on, so only one stays toggled.
                    vm.HideOrShowRiverFlow(selected);
                }
                // select the new river
                selected = e.Item as RiverFlow;
                vm.HideOrShowRiverFlow(selected);
            }
        }
    }
}
