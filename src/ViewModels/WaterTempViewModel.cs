/*
 * Starts loading the water temperature document in the background when constructed and adds one
 * WaterTemp per element on the main thread, showing its newest Temperature reading in Celsius and
 * in Fahrenheit. A failed load leaves the collection empty, since its error handler does nothing.
 * HideOrShowWaterTemp toggles one item's expansion and bold title and makes the list redraw it.
 */
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Current.Models;
using Xamarin.Forms;

namespace Current.ViewModels
{
    /// <summary>
    /// One WaterTemp a site, with its latest temperature in °C and °F.
    /// </summary>
    internal class WaterTempViewModel : BaseViewModel
    {
        public ObservableCollection<WaterTemp> WaterTempCollection { get; set; }

        public WaterTempViewModel()
        {
            WaterTempCollection = new ObservableCollection<WaterTemp>();
            LoadWaterTempData();
        }

        /// <summary>
        /// Flips the expanded state and the bold title together.
        /// </summary>
        internal void HideOrShowWaterTemp(WaterTemp waterTemp)
        {
            waterTemp.IsVisible = !waterTemp.IsVisible;
            waterTemp.Selected = waterTemp.Selected == FontAttributes.None ? FontAttributes.Bold : FontAttributes.None;

            // Removing and reinserting at the same index raises collection events so the bound
            // list redraws the row; the item must be in the collection or Insert throws.
            int index = WaterTempCollection.IndexOf(waterTemp);
            WaterTempCollection.Remove(waterTemp);
            WaterTempCollection.Insert(index, waterTemp);
        }

        protected Task<bool> LoadWaterTempData()
        {
            return LoadRemoteData(CreateDataClient("https://waterlevels.example"), "/static/data/waterTempData.json", jsonContent =>
            {
                foreach (var site in AttributeValues(jsonContent, "Water Temperatures").Where(value => value.Attribute == "Temperature").GroupBy(value => value.Element).ToList())
                {
                    // Only the newest reading by Timestamp counts, and its value is taken as
                    // Celsius.
                    double celsius = site.OrderByDescending(value => value.Timestamp).First().Value.ToObject<double>();
                    WaterTemp waterTemp = new WaterTemp
                    {
                        Title = site.Key,
                        Selected = FontAttributes.None,
                        Temp = celsius.ToString("0.0") + " °C",
                        TempF = (celsius * 9 / 5 + 32).ToString("0.0") + " °F"
                    };
                    // Posted to the main thread because this callback runs on a background thread
                    // and the collection is bound to the UI.
                    Device.BeginInvokeOnMainThread(() => WaterTempCollection.Add(waterTemp));
                }
            }, errorDetail =>
            {
            }, "water temperature data");
        }
    }
}
