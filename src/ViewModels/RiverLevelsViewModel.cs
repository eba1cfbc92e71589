/*
 * Starts loading the river points of interest in the background when constructed, adding one POI
 * per element on the main thread with its Type text and its Level written to one decimal. The two
 * tap commands reorder the same collection in place, by the POI's own ordering or by Type.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Current.Models;
using Xamarin.Forms;

namespace Current.ViewModels
{
    /// <summary>
    /// The river's points of interest with their estimated levels, for RiverLevelsPage's table.
    /// </summary>
    internal class RiverLevelsViewModel : BaseViewModel
    {
        public ObservableCollection<POI> POICollection { get; set; }

        public ICommand OnNameTapped { get; }
        public ICommand OnTypeTapped { get; }

        public RiverLevelsViewModel()
        {
            POICollection = new ObservableCollection<POI>();
            // OrderBy(poi => poi) uses POI's default comparer, so sorting two or more POIs throws
            // unless POI is comparable; ToList runs the query before ShowInOrder clears the
            // collection it reads from.
            OnNameTapped = new Command(() => ShowInOrder(POICollection.OrderBy(poi => poi).ToList()));
            OnTypeTapped = new Command(() => ShowInOrder(POICollection.OrderBy(poi => poi.Type).ToList()));
            LoadPOIData();
        }

        private void ShowInOrder(List<POI> pois)
        {
            // Clears and refills the same collection instead of replacing it, so bindings to
            // POICollection keep working.
            POICollection.Clear();
            foreach (POI poi in pois)
            {
                POICollection.Add(poi);
            }
        }

        protected Task<bool> LoadPOIData()
        {
            return LoadRemoteData(CreateDataClient("https://waterlevels.example"), "/static/data/riverPOIData.json", jsonContent =>
            {
                foreach (var element in AttributeValues(jsonContent, "River Levels").GroupBy(value => value.Element).ToList())
                {
                    POI poi = new POI
                    {
                        Name = element.Key,
                        Type = element.First(value => value.Attribute == "Type").Value.ToString(),
                        Level = element.First(value => value.Attribute == "Level").Value.ToObject<double>().ToString("#,##0.0")
                    };
                    Device.BeginInvokeOnMainThread(() => POICollection.Add(poi));
                }
            }, errorDetail =>
            {
            }, "river level data");
        }
    }
}
