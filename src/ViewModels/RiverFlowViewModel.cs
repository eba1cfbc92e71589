/*
 * Starts loading the river flow document in the background when constructed and adds one RiverFlow
 * per element, holding its six newest Total Flow readings as date, time and flow text. Items are
 * added on the main thread, so the collection fills in after the constructor returns, in the order
 * elements first appear. HideOrShowRiverFlow toggles one item's expansion and makes the list
 * redraw it.
 */
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Current.Models;
using Xamarin.Forms;

namespace Current.ViewModels
{
    /// <summary>
    /// One RiverFlow a dam, with its latest total flow readings, newest first.
    /// </summary>
    internal class RiverFlowViewModel : BaseViewModel
    {
        public ObservableCollection<RiverFlow> RiverFlowCollection { get; set; }

        public RiverFlowViewModel()
        {
            RiverFlowCollection = new ObservableCollection<RiverFlow>();
            // The returned task is not awaited and the error handler does nothing, so a failed
            // load just leaves the collection empty.
            LoadRiverFlowData();
        }

        /// <summary>
        /// Flips the expanded state and the bold title together.
        /// </summary>
        internal void HideOrShowRiverFlow(RiverFlow riverFlow)
        {
            riverFlow.IsVisible = !riverFlow.IsVisible;
            // Flips between None and Bold; any other attribute, such as Italic, becomes None.
            riverFlow.Selected = riverFlow.Selected == FontAttributes.None ? FontAttributes.Bold : FontAttributes.None;

            // Removing and reinserting at the same index makes the collection raise Remove and Add
            // events, so a bound list redraws the row; an item not in the collection gives -1 and
            // Insert throws.
            int index = RiverFlowCollection.IndexOf(riverFlow);
            RiverFlowCollection.Remove(riverFlow);
            RiverFlowCollection.Insert(index, riverFlow);
        }

        protected Task<bool> LoadRiverFlowData()
        {
            return LoadRemoteData(CreateDataClient("https://waterlevels.example"), "/static/data/riverFlowData.json", jsonContent =>
            {
                // GroupBy keeps groups in the order each element first appears; ToList finishes
                // the grouping before any item is built.
                foreach (var dam in AttributeValues(jsonContent, "River Flows").Where(value => value.Attribute == "Total Flow").GroupBy(value => value.Element).ToList())
                {
                    // Six rows of three columns: date, time and formatted flow.
                    RiverFlow riverFlow = new RiverFlow { Title = dam.Key, Selected = FontAttributes.None, flows = new string[6, 3] };
                    int slot = 0;
                    // Newest first; a dam with fewer than six readings leaves the remaining rows
                    // null.
                    foreach (var reading in dam.OrderByDescending(value => value.Timestamp).Take(6))
                    {
                        riverFlow.flows[slot, 0] = reading.Timestamp.ToShortDateString();
                        riverFlow.flows[slot, 1] = reading.Timestamp.ToShortTimeString();
                        // Whole units with grouping: 12345.6 gives "12,346 cfs".
                        riverFlow.flows[slot, 2] = reading.Value.ToObject<double>().ToString("#,##0") + " cfs";
                        slot++;
                    }
                    // Row 0 is the newest reading, so Date1, Time1 and Flow1 show the latest flow.
                    riverFlow.Date1 = riverFlow.flows[0, 0]; riverFlow.Time1 = riverFlow.flows[0, 1]; riverFlow.Flow1 = riverFlow.flows[0, 2];
                    riverFlow.Date2 = riverFlow.flows[1, 0]; riverFlow.Time2 = riverFlow.flows[1, 1]; riverFlow.Flow2 = riverFlow.flows[1, 2];
                    riverFlow.Date3 = riverFlow.flows[2, 0]; riverFlow.Time3 = riverFlow.flows[2, 1]; riverFlow.Flow3 = riverFlow.flows[2, 2];
                    riverFlow.Date4 = riverFlow.flows[3, 0]; riverFlow.Time4 = riverFlow.flows[3, 1]; riverFlow.Flow4 = riverFlow.flows[3, 2];
                    riverFlow.Date5 = riverFlow.flows[4, 0]; riverFlow.Time5 = riverFlow.flows[4, 1]; riverFlow.Flow5 = riverFlow.flows[4, 2];
                    riverFlow.Date6 = riverFlow.flows[5, 0]; riverFlow.Time6 = riverFlow.flows[5, 1]; riverFlow.Flow6 = riverFlow.flows[5, 2];
                    // Posted to the main thread because this callback runs on a background thread
                    // and the collection is bound to the UI.
                    Device.BeginInvokeOnMainThread(() => RiverFlowCollection.Add(riverFlow));
                }
            }, errorDetail =>
            {
            }, "river flow data");
        }
    }
}
