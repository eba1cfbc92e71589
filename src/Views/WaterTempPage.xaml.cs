/*
 * Keeps at most one tapped list item selected, and passes each selection change to the view
 * model's HideOrShowWaterTemp. The info handler logs an analytics event and then opens a web page.
 */
using System;
using Current.Models;
using Current.ViewModels;
using Microsoft.AppCenter.Analytics;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Current.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class WaterTempPage : WidgetBasePage
    {
        /// <summary>
        /// Currently selected item, or null when none. It is remembered so a later tap can toggle
        /// it again.
        /// </summary>
        WaterTemp selected;

        public WaterTempPage()
        {
            InitializeComponent();
        }

        public async void OnInfoGlyphClicked(object sender, EventArgs args)
        {
            Analytics.TrackEvent("Water Temp Info Page Opened");

            await Launcher.OpenAsync("https://www.chelanpud.org/parks-and-recreation/river-flows-and-water-temperatures");
        }

        void WaterTempListView_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            var vm = (BindingContext as WaterTempViewModel);

            // A second tap on the selected item toggles it back and clears the selection. Tapping
            // a different item first toggles the old one, then the new one.
            if (selected == e.Item as WaterTemp)
            {
                vm.HideOrShowWaterTemp(selected);
                selected = null;
            }
            else
            {
                if (selected != null)
                    vm.HideOrShowWaterTemp(selected);
                selected = e.Item as WaterTemp;
                vm.HideOrShowWaterTemp(selected);
            }
        }
    }
}
