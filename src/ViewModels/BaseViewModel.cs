/*
 * Shared base for the view models: property-change notification through SetProperty, and download
 * of the data server's JSON documents. A view model builds a client with CreateDataClient and
 * starts LoadRemoteData with a callback that reads the parsed document, usually through
 * AttributeValues. It gets back a task that ends true once the callback has run, or false after
 * the error callback got a message. The callback runs on a background thread, not the caller's.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace Current.ViewModels
{
    public class BaseViewModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        string title = string.Empty;
        public string Title
        {
            get => title;
            set => SetProperty(ref title, value);
        }

        /// <summary>
        /// Compares with object.Equals, so setting an equal value raises no event and returns
        /// false; the property name defaults to the calling member's name.
        /// </summary>
        protected bool SetProperty<T>(ref T backingStore, T value, [CallerMemberName] string propertyName = "")
        {
            if (Equals(backingStore, value))
            {
                return false;
            }
            backingStore = value;
            OnPropertyChanged(propertyName);
            return true;
        }

        protected void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// The base address of every download: the CURRENT_DATA_URL setting when it is set, else
        /// the address written in the view model.
        /// </summary>
        private static Uri DataAddress(string codeAddress)
        {
            // The variable, when set, must hold an absolute address, or the Uri constructor throws
            // UriFormatException.
            return new Uri(Environment.GetEnvironmentVariable("CURRENT_DATA_URL") ?? codeAddress);
        }

        /// <summary>
        /// A client for the data server's JSON documents, at DataAddress(codeAddress).
        /// </summary>
        protected static HttpClient CreateDataClient(string codeAddress)
        {
            HttpClient httpClient = new HttpClient();
            httpClient.BaseAddress = DataAddress(codeAddress);
            httpClient.DefaultRequestHeaders.AcceptEncoding.Add(new StringWithQualityHeaderValue("gzip"));
            httpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
            return httpClient;
        }

        /// <summary>
        /// Every attribute value of one folder of a data document, in document order. A value's
        /// Path reads "\\ARMADILLO\External Data\folder\element|attribute"; a series is several
        /// values of one Path, each with its own Timestamp.
        /// </summary>
        protected static IEnumerable<(string Element, string Attribute, JToken Value, DateTime Timestamp)> AttributeValues(JObject jsonContent, string folder)
        {
            // The trailing backslash keeps folder "River" from matching paths under "River Flows".
            string prefix = "\\\\ARMADILLO\\External Data\\" + folder + "\\";
            // The JSONPath walks two nested Items arrays: each outer item's Content.Items holds
            // the individual attribute values.
            foreach (JToken item in jsonContent.SelectTokens("$.getAttributeValues.Content.Items[*].Content.Items[*]"))
            {
                string path = (string)item["Path"];
                if (path.StartsWith(prefix))
                {
                    // The rest of the path must contain '|': "Dam A|Total Flow" gives element "Dam
                    // A" and attribute "Total Flow".
                    string[] elementAndAttribute = path.Substring(prefix.Length).Split('|');
                    // The Value token is left unconverted for the caller; the Timestamp is
                    // converted to DateTime by Json.NET.
                    yield return (elementAndAttribute[0], elementAndAttribute[1], item["Value"]["Value"], item["Value"]["Timestamp"].ToObject<DateTime>());
                }
            }
        }

        public delegate void JsonProcessorCallback(JObject jsonContent);
        public delegate void OnErrorCallback(string errorMessage);

        protected Task<bool> LoadRemoteData(HttpClient httpClient, string uriPath, JsonProcessorCallback processJson, OnErrorCallback handleError, string errorMarker)
        {
            // Updated before each step so that a message names the step that failed; an exception
            // thrown by processJson is reported as a parsing failure.
            string errorActivity = "loading remote data object";

            // The TaskCompletionSource carries the real outcome, because StartNew with an async
            // lambda returns a task that completes at the lambda's first await, not when the
            // download ends.
            TaskCompletionSource<bool> tcs = new TaskCompletionSource<bool>();

            Task _ = Task.Factory.StartNew(async () =>
            {
                try
                {
                    errorActivity = "getting remote data object from the cloud";
                    HttpResponseMessage response = await httpClient.GetAsync(uriPath);
                    if (response.IsSuccessStatusCode)
                    {
                        errorActivity = "parsing downloaded data object";
                        // processJson runs on the background thread, so it hands what the UI is
                        // bound to over to the UI thread.
                        JObject jsonContent = JObject.Parse(await response.Content.ReadAsStringAsync());
                        processJson(jsonContent);
                        // Set only after processJson returns, so true means the callback has
                        // finished; an exception inside it goes to the catch and yields false.
                        tcs.SetResult(true);
                    }
                    else
                    {
                        // A 404 gives "An error occurred while getting remote data object from the
                        // cloud for lake level data: NotFound", since errorActivity has not yet
                        // moved on to parsing.
                        handleError($"An error occurred while {errorActivity} for {errorMarker}: {response.StatusCode}");
                        tcs.SetResult(false);
                    }
                }
                catch (Exception ex)
                {
                    handleError($"An error occurred while {errorActivity} for {errorMarker}: {ex.Message}");
                    tcs.SetResult(false);
                }
            });
            // Returns at once; a caller that reads Result blocks until the callback or the error
            // handler has run.
            return tcs.Task;

        }
    }
}
