/*
 * Downloads one JSON document of fish counts when the view model is constructed and turns it into
 * one FishCounts entry per dam for FishCountsCollection, Rock Island first and then Rocky Reach.
 * LoadFishCountData passes a relative path and a parsing callback to LoadRemoteData.
 * LoadRemoteData fetches and parses on a background task and reports success through the
 * Task<bool> it returns. The callback reads each daily and yearly count by matching an item's
 * Path, formats it as text, and queues the add onto the main thread. HideOrShowFishCounts later
 * flips an entry's visibility and boldness and reinserts it at the same index, so the collection
 * announces the change.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using Xamarin.Forms;

namespace Current.ViewModels
{
	class FishCountsViewModel : BaseViewModel
    {
        /// <summary>
        /// Created inside LoadFishCountData by CreateDataClient, with base address, gzip and JSON
        /// headers, so it is unset until that call runs.
        /// </summary>
        private HttpClient _httpClientData;

		/// <summary>
		/// Starts empty and gains entries only through main-thread adds queued by the load
		/// callback, so code reading it soon after construction may see it empty or only partly
		/// filled.
		/// </summary>
		public ObservableCollection<Models.FishCounts> FishCountsCollection { get; set; }
        
		public List<Models.FishCounts> FishCountsList { get; set; } 

		/// <summary>
		/// The load is started but not awaited, so the constructor returns with an empty
		/// collection, and download failures reach only the error callback rather than surfacing as
		/// exceptions here.
		/// </summary>
		public FishCountsViewModel()
		{
			FishCountsCollection = new ObservableCollection<Models.FishCounts>();
			LoadFishCountData();
		}

		internal void HideOrShowFishCounts(Models.FishCounts fishCounts)
		{
			// Visibility and Selected are toggled independently, so they stay paired, shown with
			// Bold and hidden with None, only if they started paired.
			fishCounts.IsVisible = !fishCounts.IsVisible;
            // Any value other than None, Italic included, counts as selected and is reset to None.
            if (fishCounts.Selected == FontAttributes.None)
		    {
		        fishCounts.Selected = FontAttributes.Bold;
		    }
		    else
		    {
		        fishCounts.Selected = FontAttributes.None;
		    }
			// Reinsertion makes the ObservableCollection raise remove and add notifications, so
			// views bound to it redraw the changed item.
			UpdateFishCountsCollection(fishCounts);
		}


        /// <summary>
        /// Receives the parsed root object; an exception thrown inside it is caught by
        /// LoadRemoteData and turned into an error message and a false result.
        /// </summary>
        public delegate void JsonProcessorCallback(JObject jsonContent);
        /// <summary>
        /// Receives the complete message built by LoadRemoteData, with the failing stage and
        /// errorMarker already included.
        /// </summary>
        public delegate void OnErrorCallback(string errorMessage);

        /// <summary>
        /// Because StartNew with an async lambda counts as finished at its first await, the caller
        /// gets completionSource.Task instead, which finishes only after the download and the
        /// callback are done. It yields true once processJson returns. It yields false after a
        /// non-success status or any caught exception, and in that case handleError is called
        /// first.
        /// </summary>
        protected Task<bool> LoadRemoteData(HttpClient httpClient, string uriPath, JsonProcessorCallback processJson, OnErrorCallback handleError, string errorMarker)
        {
            string errorActivity = "loading remote data object";
            var completionSource = new TaskCompletionSource<bool>();
            Task.Factory.StartNew(async () =>
            {
                try
                {
                    // errorActivity is rewritten before each stage so that a failure message names
                    // the stage that was running.
                    errorActivity = "getting remote data object from the cloud";
                    // uriPath is relative, so httpClient needs a BaseAddress; without one GetAsync
                    // throws InvalidOperationException, which the catch below reports.
                    HttpResponseMessage httpResponse = await httpClient.GetAsync(uriPath);
                    if (httpResponse.IsSuccessStatusCode)
                    {
                        errorActivity = "parsing downloaded data object";
                        // Get response from JSON service 
                        var responseString = await httpResponse.Content.ReadAsStringAsync();

                        // Parse and format the JSON results
                        JObject jsonContent = JObject.Parse(responseString);

                        processJson(jsonContent);

                        // Set only after processJson returns, so true means the callback completed
                        // every step.
                        completionSource.SetResult(true);
                    }
                    else
                    {
                        // The stage text is still the download stage here; for example, a 404 with
                        // errorMarker "fishcount data" gives "An error occurred while getting
                        // remote data object from the cloud for fishcount data: NotFound".
                        handleError("An error occurred while " + errorActivity + " for " + errorMarker + ": " + httpResponse.StatusCode.ToString());
                        completionSource.SetResult(false);
                    }
                }
                catch (Exception ex)
                {
                    // Covers network, JSON parse and callback failures; both a JObject.Parse error
                    // and any exception from processJson are reported as the parsing stage.
                    handleError("An error occurred while " + errorActivity + " for " + errorMarker + ": " + ex.Message);
                    completionSource.SetResult(false);
                }
            });
            return completionSource.Task;
        }

	    /// <summary>
	    /// Creates a fresh client on each call and replaces the field, then loads the counts file;
	    /// the result is true only when the callback built both dam sections without throwing.
	    /// </summary>
	    protected Task<bool> LoadFishCountData()
	    {
            _httpClientData = CreateDataClient("https://levels.utility.example");

	        // A new Guid on every request keeps caches from answering with earlier counts.
	        return LoadRemoteData(_httpClientData, "/static/data/fishCountData.json?GUID=" + Guid.NewGuid(), jsonContent =>
	            {
	                // Parse the content and build out the fish count data set
	                jsonContent.SelectToken("$.getAttributeValues.Content.Items").Children();

		            FishCountsList = new List<Models.FishCounts>();

		            Models.FishCounts fishCounts = new Models.FishCounts();
		            // Each count is found by matching an item's Path, which combines dam, Daily or
		            // Yearly, and species. If nothing matches, SelectToken returns null and
		            // ToObject then throws NullReferenceException, ending the load as a failure.
		            // More than one match makes SelectToken throw JsonException instead.
		            fishCounts.Title = "Rock Island Dam";
		            // The "#,##0" format groups thousands, so 12345 shows as "12,345", and 0 shows
		            // as "0".
		            fishCounts.sockeyeAdultDayCount = jsonContent.SelectToken("$.getAttributeValues.Content.Items[*].Content.Items[?(@.Path=='\\\\\\\\ARMADILLO\\\\External Data\\\\Fish Counts\\\\Rock Island\\\\Daily|Sockeye Adult')].Value.Value").ToObject<int>().ToString("#,##0");
		            // YTD fields read the Yearly path of the same species whose Day field precedes
		            // them.
		            fishCounts.sockeyeAdultYTDCount = jsonContent.SelectToken("$.getAttributeValues.Content.Items[*].Content.Items[?(@.Path=='\\\\\\\\ARMADILLO\\\\External Data\\\\Fish Counts\\\\Rock Island\\\\Yearly|Sockeye Adult')].Value.Value").ToObject<int>().ToString("#,##0");
		            fishCounts.steelheadAdultDayCount = jsonContent.SelectToken("$.getAttributeValues.Content.Items[*].Content.Items[?(@.Path=='\\\\\\\\ARMADILLO\\\\External Data\\\\Fish Counts\\\\Rock Island\\\\Daily|Steelhead Adult')].Value.Value").ToObject<int>().ToString("#,##0");
		            fishCounts.steelheadAdultYTDCount = jsonContent.SelectToken("$.getAttributeValues.Content.Items[*].Content.Items[?(@.Path=='\\\\\\\\ARMADILLO\\\\External Data\\\\Fish Counts\\\\Rock Island\\\\Yearly|Steelhead Adult')].Value.Value").ToObject<int>().ToString("#,##0");
		            fishCounts.chinookAdultDayCount = jsonContent.SelectToken("$.getAttributeValues.Content.Items[*].Content.Items[?(@.Path=='\\\\\\\\ARMADILLO\\\\External Data\\\\Fish Counts\\\\Rock Island\\\\Daily|Chinook Adult')].Value.Value").ToObject<int>().ToString("#,##0");
		            fishCounts.chinookAdultYTDCount = jsonContent.SelectToken("$.getAttributeValues.Content.Items[*].Content.Items[?(@.Path=='\\\\\\\\ARMADILLO\\\\External Data\\\\Fish Counts\\\\Rock Island\\\\Yearly|Chinook Adult')].Value.Value").ToObject<int>().ToString("#,##0");
		            fishCounts.chinookJackDayCount = jsonContent.SelectToken("$.getAttributeValues.Content.Items[*].Content.Items[?(@.Path=='\\\\\\\\ARMADILLO\\\\External Data\\\\Fish Counts\\\\Rock Island\\\\Daily|Chinook Jack')].Value.Value").ToObject<int>().ToString("#,##0");
		            fishCounts.chinookJackYTDCount = jsonContent.SelectToken("$.getAttributeValues.Content.Items[*].Content.Items[?(@.Path=='\\\\\\\\ARMADILLO\\\\External Data\\\\Fish Counts\\\\Rock Island\\\\Yearly|Chinook Jack')].Value.Value").ToObject<int>().ToString("#,##0");
		            fishCounts.chinookMiniJackDayCount = jsonContent.SelectToken("$.getAttributeValues.Content.Items[*].Content.Items[?(@.Path=='\\\\\\\\ARMADILLO\\\\External Data\\\\Fish Counts\\\\Rock Island\\\\Daily|Chinook Mini Jack')].Value.Value").ToObject<int>().ToString("#,##0");
		            fishCounts.chinookMiniJackYTDCount = jsonContent.SelectToken("$.getAttributeValues.Content.Items[*].Content.Items[?(@.Path=='\\\\\\\\ARMADILLO\\\\External Data\\\\Fish Counts\\\\Rock Island\\\\Yearly|Chinook Mini Jack')].Value.Value").ToObject<int>().ToString("#,##0");
		            fishCounts.cohoAdultDayCount = jsonContent.SelectToken("$.getAttributeValues.Content.Items[*].Content.Items[?(@.Path=='\\\\\\\\ARMADILLO\\\\External Data\\\\Fish Counts\\\\Rock Island\\\\Daily|Coho Adult')].Value.Value").ToObject<int>().ToString("#,##0");
		            fishCounts.cohoAdultYTDCount = jsonContent.SelectToken("$.getAttributeValues.Content.Items[*].Content.Items[?(@.Path=='\\\\\\\\ARMADILLO\\\\External Data\\\\Fish Counts\\\\Rock Island\\\\Yearly|Coho Adult')].Value.Value").ToObject<int>().ToString("#,##0");
		            fishCounts.cohoJackDayCount = jsonContent.SelectToken("$.getAttributeValues.Content.Items[*].Content.Items[?(@.Path=='\\\\\\\\ARMADILLO\\\\External Data\\\\Fish Counts\\\\Rock Island\\\\Daily|Coho Jack')].Value.Value").ToObject<int>().ToString("#,##0");
		            fishCounts.cohoJackYTDCount = jsonContent.SelectToken("$.getAttributeValues.Content.Items[*].Content.Items[?(@.Path=='\\\\\\\\ARMADILLO\\\\External Data\\\\Fish Counts\\\\Rock Island\\\\Yearly|Coho Jack')].Value.Value").ToObject<int>().ToString("#,##0");
		            fishCounts.lampreyAdultDayCount = jsonContent.SelectToken("$.getAttributeValues.Content.Items[*].Content.Items[?(@.Path=='\\\\\\\\ARMADILLO\\\\External Data\\\\Fish Counts\\\\Rock Island\\\\Daily|Lamprey Adult')].Value.Value").ToObject<int>().ToString("#,##0");
		            fishCounts.lampreyAdultYTDCount = jsonContent.SelectToken("$.getAttributeValues.Content.Items[*].Content.Items[?(@.Path=='\\\\\\\\ARMADILLO\\\\External Data\\\\Fish Counts\\\\Rock Island\\\\Yearly|Lamprey Adult')].Value.Value").ToObject<int>().ToString("#,##0");
		            // The date shown is the Timestamp of the yearly lamprey item, and
		            // ToShortDateString formats it in the current culture.
		            fishCounts.countDate = jsonContent.SelectToken("$.getAttributeValues.Content.Items[*].Content.Items[?(@.Path=='\\\\\\\\ARMADILLO\\\\External Data\\\\Fish Counts\\\\Rock Island\\\\Yearly|Lamprey Adult')].Value.Timestamp").ToObject<DateTime>().ToShortDateString();
			        // This callback runs on the worker task, so each section is handed to the UI
			        // thread to be added.
			        Models.FishCounts rockIslandCounts = fishCounts;
			        // The separate local matters because the lambda captures a variable, and
			        // fishCounts is reassigned below; if the queued add read fishCounts, it could
			        // add the Rocky Reach object twice.
			        Device.BeginInvokeOnMainThread(() => FishCountsCollection.Add(rockIslandCounts));

		            // If any Rocky Reach lookup fails from here on, Rock Island has already been
		            // queued, so the collection keeps one entry while the task yields false.
		            fishCounts = new Models.FishCounts();
		            fishCounts.Title = "Rocky Reach Dam";
		            fishCounts.sockeyeAdultDayCount = jsonContent.SelectToken("$.getAttributeValues.Content.Items[*].Content.Items[?(@.Path=='\\\\\\\\ARMADILLO\\\\External Data\\\\Fish Counts\\\\Rocky Reach\\\\Daily|Sockeye Adult')].Value.Value").ToObject<int>().ToString("#,##0");
		            fishCounts.sockeyeAdultYTDCount = jsonContent.SelectToken("$.getAttributeValues.Content.Items[*].Content.Items[?(@.Path=='\\\\\\\\ARMADILLO\\\\External Data\\\\Fish Counts\\\\Rocky Reach\\\\Yearly|Sockeye Adult')].Value.Value").ToObject<int>().ToString("#,##0");
		            fishCounts.steelheadAdultDayCount = jsonContent.SelectToken("$.getAttributeValues.Content.Items[*].Content.Items[?(@.Path=='\\\\\\\\ARMADILLO\\\\External Data\\\\Fish Counts\\\\Rocky Reach\\\\Daily|Steelhead Adult')].Value.Value").ToObject<int>().ToString("#,##0");
		            fishCounts.steelheadAdultYTDCount = jsonContent.SelectToken("$.getAttributeValues.Content.Items[*].Content.Items[?(@.Path=='\\\\\\\\ARMADILLO\\\\External Data\\\\Fish Counts\\\\Rocky Reach\\\\Yearly|Steelhead Adult')].Value.Value").ToObject<int>().ToString("#,##0");
		            fishCounts.chinookAdultDayCount = jsonContent.SelectToken("$.getAttributeValues.Content.Items[*].Content.Items[?(@.Path=='\\\\\\\\ARMADILLO\\\\External Data\\\\Fish Counts\\\\Rocky Reach\\\\Daily|Chinook Adult')].Value.Value").ToObject<int>().ToString("#,##0");
		            fishCounts.chinookAdultYTDCount = jsonContent.SelectToken("$.getAttributeValues.Content.Items[*].Content.Items[?(@.Path=='\\\\\\\\ARMADILLO\\\\External Data\\\\Fish Counts\\\\Rocky Reach\\\\Yearly|Chinook Adult')].Value.Value").ToObject<int>().ToString("#,##0");
		            fishCounts.chinookJackDayCount = jsonContent.SelectToken("$.getAttributeValues.Content.Items[*].Content.Items[?(@.Path=='\\\\\\\\ARMADILLO\\\\External Data\\\\Fish Counts\\\\Rocky Reach\\\\Daily|Chinook Jack')].Value.Value").ToObject<int>().ToString("#,##0");
		            fishCounts.chinookJackYTDCount = jsonContent.SelectToken("$.getAttributeValues.Content.Items[*].Content.Items[?(@.Path=='\\\\\\\\ARMADILLO\\\\External Data\\\\Fish Counts\\\\Rocky Reach\\\\Yearly|Chinook Jack')].Value.Value").ToObject<int>().ToString("#,##0");
		            fishCounts.chinookMiniJackDayCount = jsonContent.SelectToken("$.getAttributeValues.Content.Items[*].Content.Items[?(@.Path=='\\\\\\\\ARMADILLO\\\\External Data\\\\Fish Counts\\\\Rocky Reach\\\\Daily|Chinook Mini Jack')].Value.Value").ToObject<int>().ToString("#,##0");
		            fishCounts.chinookMiniJackYTDCount = jsonContent.SelectToken("$.getAttributeValues.Content.Items[*].Content.Items[?(@.Path=='\\\\\\\\ARMADILLO\\\\External Data\\\\Fish Counts\\\\Rocky Reach\\\\Yearly|Chinook Mini Jack')].Value.Value").ToObject<int>().ToString("#,##0");
		            fishCounts.cohoAdultDayCount = jsonContent.SelectToken("$.getAttributeValues.Content.Items[*].Content.Items[?(@.Path=='\\\\\\\\ARMADILLO\\\\External Data\\\\Fish Counts\\\\Rocky Reach\\\\Daily|Coho Adult')].Value.Value").ToObject<int>().ToString("#,##0");
		            fishCounts.cohoAdultYTDCount = jsonContent.SelectToken("$.getAttributeValues.Content.Items[*].Content.Items[?(@.Path=='\\\\\\\\ARMADILLO\\\\External Data\\\\Fish Counts\\\\Rocky Reach\\\\Yearly|Coho Adult')].Value.Value").ToObject<int>().ToString("#,##0");
		            fishCounts.cohoJackDayCount = jsonContent.SelectToken("$.getAttributeValues.Content.Items[*].Content.Items[?(@.Path=='\\\\\\\\ARMADILLO\\\\External Data\\\\Fish Counts\\\\Rocky Reach\\\\Daily|Coho Jack')].Value.Value").ToObject<int>().ToString("#,##0");
		            fishCounts.cohoJackYTDCount = jsonContent.SelectToken("$.getAttributeValues.Content.Items[*].Content.Items[?(@.Path=='\\\\\\\\ARMADILLO\\\\External Data\\\\Fish Counts\\\\Rocky Reach\\\\Yearly|Coho Jack')].Value.Value").ToObject<int>().ToString("#,##0");
		            fishCounts.lampreyAdultDayCount = jsonContent.SelectToken("$.getAttributeValues.Content.Items[*].Content.Items[?(@.Path=='\\\\\\\\ARMADILLO\\\\External Data\\\\Fish Counts\\\\Rocky Reach\\\\Daily|Lamprey Adult')].Value.Value").ToObject<int>().ToString("#,##0");
		            fishCounts.lampreyAdultYTDCount = jsonContent.SelectToken("$.getAttributeValues.Content.Items[*].Content.Items[?(@.Path=='\\\\\\\\ARMADILLO\\\\External Data\\\\Fish Counts\\\\Rocky Reach\\\\Yearly|Lamprey Adult')].Value.Value").ToObject<int>().ToString("#,##0");
		            fishCounts.countDate = jsonContent.SelectToken("$.getAttributeValues.Content.Items[*].Content.Items[?(@.Path=='\\\\\\\\ARMADILLO\\\\External Data\\\\Fish Counts\\\\Rocky Reach\\\\Yearly|Lamprey Adult')].Value.Timestamp").ToObject<DateTime>().ToShortDateString();
		            // No copy is needed here because fishCounts is not reassigned after this
		            // point.
		            Device.BeginInvokeOnMainThread(() => FishCountsCollection.Add(fishCounts));
	            }, errorDetail =>
	            {
	            }, "fishcount data");
	    }

		/// <summary>
		/// The item must already be in the collection, since IndexOf returns -1 otherwise and
		/// Insert at -1 throws ArgumentOutOfRangeException. For an item at index 2 of four, removal
		/// leaves three items with the last one shifted to 2, and insertion at 2 restores the
		/// original order.
		/// </summary>
		private void UpdateFishCountsCollection(Models.FishCounts fishCounts)
		{
			int index = FishCountsCollection.IndexOf(fishCounts);
			FishCountsCollection.Remove(fishCounts);
			FishCountsCollection.Insert(index, fishCounts);
		}
    }
}
