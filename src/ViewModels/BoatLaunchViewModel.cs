/*
 * Loads boat launch records from a remote JSON feed and exposes them for binding. The constructor
 * starts the load, and the callback passed to the base class's loader keeps each item whose Name
 * contains "Boat Launch" and looks up that launch's attributes by its path ID. It builds a
 * BoatLaunch from them, sorts the list, then adds the entries to BoatLaunches on the main thread.
 * HideOrShowBoatLaunch toggles one entry's state and re-inserts it so the bound view redraws that
 * row, and OpenMapCommand opens a map query for an entry's Location.
 */
using Current.Models;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Current.ViewModels
{
    internal class BoatLaunchViewModel : BaseViewModel
    {
        private HttpClient _httpClientData;


        /// <summary>
        /// Bound collection, filled on the main thread only after a load's callback has parsed and
        /// sorted the feed.
        /// </summary>
        public ObservableCollection<BoatLaunch> BoatLaunches { get; set; }
        /// <summary>
        /// Working list, replaced by each load and sorted before its entries are copied into
        /// BoatLaunches.
        /// </summary>
        public List<BoatLaunch> BoatLaunchesList { get; set; }

        public BoatLaunchViewModel()
        {
            // The argument is the "lat,lon" text built into Location, so a launch at 44.1,-121.3
            // opens "geo:0,0?q=44.1,-121.3".
            OpenMapCommand = new Command<string>((arg) => Launcher.OpenAsync("geo:0,0?q=" + arg));        
            BoatLaunches = new ObservableCollection<BoatLaunch>();

            // The returned task is not awaited, so BoatLaunches is still empty when the
            // constructor returns and fills in later.
            LoadBoatLaunchData();
            fillBoatLaunches();
        }

        public ICommand OpenMapCommand { private set; get; }

        /// <summary>
        /// Each call flips IsVisible and swaps Selected between None and Bold, so two calls restore
        /// the entry.
        /// </summary>
        internal void HideOrShowBoatLaunch(BoatLaunch boatLaunch)
        {
            boatLaunch.IsVisible = !boatLaunch.IsVisible;
            if (boatLaunch.Selected == FontAttributes.None)
                boatLaunch.Selected = FontAttributes.Bold;
            else
                boatLaunch.Selected = FontAttributes.None;

            UpdateBoatLaunches(boatLaunch);
            
        }

        /// <summary>
        /// Removing and re-inserting at the same index makes the collection raise change
        /// notifications, so the view redraws the changed row. The launch must already be in
        /// BoatLaunches; otherwise IndexOf gives -1 and Insert throws.
        /// </summary>
        private void UpdateBoatLaunches(BoatLaunch boatLaunch)
        {
            int index = BoatLaunches.IndexOf(boatLaunch);
            BoatLaunches.Remove(boatLaunch);
            BoatLaunches.Insert(index, boatLaunch);
        }


        private void fillBoatLaunches()
        {
        }


        protected Task<bool> LoadBoatLaunchData()
        {
            _httpClientData = CreateDataClient("https://waterlevels.example");
            return LoadRemoteData(_httpClientData, "/static/data/boatLaunchData.json", (jsonContent =>
            {

                // Each child of Items is one point-of-interest entry; only those whose Name
                // contains "Boat Launch", matched case-sensitively, become launches.
                JEnumerable<JToken> boatLaunchTokens = jsonContent.SelectToken("$.getBoatLaunchPOIElement.Content.Items").Children();

                BoatLaunchesList = new List<BoatLaunch>();

                // Query the whole structure and construct requested data structures
                foreach (var poiTypeToken in boatLaunchTokens)
                {
                    try
                    {
                        string poiType = poiTypeToken["Name"].ToString();                        
                        if (poiType.Contains("Boat Launch"))
                        {                            
                            string boatLaunchPath = poiTypeToken["Path"].ToString();                            
                            // Keeps the text after the last backslash of Path, so "A\B\Lake7"
                            // gives "Lake7"; with no backslash the whole path is kept.
                            string boatLaunchPathID = boatLaunchPath.Substring(boatLaunchPath.LastIndexOf("\\") + 1, boatLaunchPath.Length - boatLaunchPath.LastIndexOf("\\") - 1);                            

                            BoatLaunch boatLaunch = new BoatLaunch();
                            // Each attribute is the item whose Path ends in the launch ID, "|" and
                            // the attribute name. If none matches, SelectToken returns null,
                            // ToString throws, and the catch leaves that launch out.
                            boatLaunch.Title = jsonContent.SelectToken($"$.getAttributeValues.Content.Items[*].Content.Items[?(@.Path=='\\\\\\\\ARMADILLO\\\\External Data\\\\Water Elevations\\\\{boatLaunchPathID}|Location Name')].Value.Value").ToString();
                            // The feed's dot decimals are read whatever the phone's culture, and
                            // the value is rounded to one decimal: 512.347 becomes "512.3 ft".
                            boatLaunch.EndOfRampElevation = Math.Round(jsonContent.SelectToken($"$.getAttributeValues.Content.Items[*].Content.Items[?(@.Path=='\\\\\\\\ARMADILLO\\\\External Data\\\\Water Elevations\\\\{boatLaunchPathID}|End of Ramp Elevation')].Value.Value").ToObject<double>(), 1).ToString() + " ft";
                            // bool.Parse accepts "True" or "False" in any letter case; any other
                            // text throws and the launch is left out.
                            boatLaunch.FeeRequired = bool.Parse(jsonContent.SelectToken($"$.getAttributeValues.Content.Items[*].Content.Items[?(@.Path=='\\\\\\\\ARMADILLO\\\\External Data\\\\Water Elevations\\\\{boatLaunchPathID}|Fee Required')].Value.Value").ToString());
                            // Location is "latitude,longitude", the form OpenMapCommand puts into
                            // the map query.
                            boatLaunch.Location = jsonContent.SelectToken($"$.getAttributeValues.Content.Items[*].Content.Items[?(@.Path=='\\\\\\\\ARMADILLO\\\\External Data\\\\Water Elevations\\\\{boatLaunchPathID}|Latitude')].Value.Value").ToObject<string>() + "," + jsonContent.SelectToken($"$.getAttributeValues.Content.Items[*].Content.Items[?(@.Path=='\\\\\\\\ARMADILLO\\\\External Data\\\\Water Elevations\\\\{boatLaunchPathID}|Longitude')].Value.Value").ToObject<string>();
                            boatLaunch.LaunchType = jsonContent.SelectToken($"$.getAttributeValues.Content.Items[*].Content.Items[?(@.Path=='\\\\\\\\ARMADILLO\\\\External Data\\\\Water Elevations\\\\{boatLaunchPathID}|Launch Type')].Value.Value").ToString();
                            // Only the exact text "True" gives "OPEN"; "true" or any other value
                            // gives "CLOSED".
                            boatLaunch.OpenOrClosed = jsonContent.SelectToken($"$.getAttributeValues.Content.Items[*].Content.Items[?(@.Path=='\\\\\\\\ARMADILLO\\\\External Data\\\\Water Elevations\\\\{boatLaunchPathID}|Open Status')].Value.Value").ToString() == "True" ? "OPEN" : "CLOSED";
                            boatLaunch.GeneralLocation = jsonContent.SelectToken($"$.getAttributeValues.Content.Items[*].Content.Items[?(@.Path=='\\\\\\\\ARMADILLO\\\\External Data\\\\Water Elevations\\\\{boatLaunchPathID}|General Location')].Value.Value").ToString();
                            boatLaunch.DepthOfWater = Math.Round(jsonContent.SelectToken($"$.getAttributeValues.Content.Items[*].Content.Items[?(@.Path=='\\\\\\\\ARMADILLO\\\\External Data\\\\Water Elevations\\\\{boatLaunchPathID}|Water Depth at End of Ramp')].Value.Value").ToObject<double>(), 1).ToString() + " ft";
                            // A fee adds "*", giving "Pine Cove *"; without one the title still
                            // ends in a space.
                            boatLaunch.TitleFeeRequired = boatLaunch.Title + " " + (boatLaunch.FeeRequired ? "*" : "");
                            boatLaunch.Selected = FontAttributes.None;                         
                            BoatLaunchesList.Add(boatLaunch);
                        }
                    }
                    catch(Exception)
                    {
                    }
                }

                // Orders the entries by BoatLaunch's default comparison before they reach the
                // view.
                BoatLaunchesList.Sort();

                // Entries are added one at a time on the main thread, so the bound list raises a
                // change for each one there.
                Device.BeginInvokeOnMainThread(() =>
                {
                    foreach (var boatLaunch in BoatLaunchesList)
                    {
                        BoatLaunches.Add(boatLaunch);
                    }
                });

            }), (errorDetail) =>
            {
            }, "boatlaunch data");
        }

    }
}
