/*
 * Downloads the lake document synchronously and sorts its values by attribute into actual
 * readings, forecast expected averages, forecast low/high ranges and targets. For a chosen date,
 * the page looks up that day's point and range and hands both to SetReading, which turns them into
 * gauge fractions, Y positions through the gauge's GetFractionForValue and GetYForValue, and
 * display text. The lists start empty, so lookups return null until a DownloadData call succeeds.
 * SetReading reads the target of SelectedDateTime, so that property should be set before it runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Current.ViewModels
{
    /// <summary>
    /// The lake's daily readings, forecasts and targets, and the reading of the selected date,
    /// placed on the page's gauge.
    /// </summary>
    public class LakeLevelsViewModel : BaseViewModel
    {
        private readonly Gauge gauge;
        /// <summary>
        /// Replaced whole at the end of a successful download, never filled in place, so a failed
        /// download keeps the previous lists.
        /// </summary>
        private List<DataPoint> actualDataPoints = new List<DataPoint>();
        private List<DataPointRange> forecastDataPointRanges = new List<DataPointRange>();
        private List<DataPoint> targetDataPoints = new List<DataPoint>();

        /// <summary>
        /// Searched by GetDataPointByDate after the actual readings.
        /// </summary>
        public List<DataPoint> ForecastExpectedAverageDataPoints { get; private set; } = new List<DataPoint>();

        /// <summary>
        /// Result of the last DownloadData; false until one succeeds.
        /// </summary>
        public bool Loaded { get; private set; }
        public string ErrorMessage { get; private set; } = "";
        public string ErrorDetail { get; private set; } = "";

        bool isLoading;
        public bool IsLoading { get => isLoading; set => SetProperty(ref isLoading, value); }

        bool drawn;
        public bool Drawn { get => drawn; set => SetProperty(ref drawn, value); }

        string titleText = "Lake Tordetia Elevation";
        public string TitleText { get => titleText; set => SetProperty(ref titleText, value); }

        DateTime selectedDateTime = DateTime.Today;
        public DateTime SelectedDateTime { get => selectedDateTime; set => SetProperty(ref selectedDateTime, value); }

        bool showingRange;
        public bool ShowingRange { get => showingRange; set => SetProperty(ref showingRange, value); }

        double maxLineY;
        public double MaxLineY { get => maxLineY; set => SetProperty(ref maxLineY, value); }

        double minLineY;
        public double MinLineY { get => minLineY; set => SetProperty(ref minLineY, value); }

        double readingValue;
        public double ReadingValue { get => readingValue; set => SetProperty(ref readingValue, value); }

        double readingValueLow;
        public double ReadingValueLow { get => readingValueLow; set => SetProperty(ref readingValueLow, value); }

        double readingValueHigh;
        public double ReadingValueHigh { get => readingValueHigh; set => SetProperty(ref readingValueHigh, value); }

        string bigNumber = "";
        /// <summary>
        /// The reading as text with grouping and one decimal, set only by SetReading.
        /// </summary>
        public string bigNumberText { get => bigNumber; set => SetProperty(ref bigNumber, value); }

        double targetValue;
        public double TargetValue { get => targetValue; set => SetProperty(ref targetValue, value); }

        double targetY;
        public double TargetY { get => targetY; set => SetProperty(ref targetY, value); }

        bool showingTargetDate;
        public bool ShowingTargetDate { get => showingTargetDate; set => SetProperty(ref showingTargetDate, value); }

        /// <summary>
        /// These six raise no PropertyChanged; they change only in SetReading.
        /// </summary>
        public double ReadingFraction { get; private set; }
        public double ReadingFractionLow { get; private set; }
        public double ReadingFractionHigh { get; private set; }
        public double ReadingY { get; private set; }
        public double ReadingYLow { get; private set; }
        public double ReadingYHigh { get; private set; }

        public LakeLevelsViewModel(Gauge gauge)
        {
            this.gauge = gauge;
        }

        /// <summary>
        /// Downloads the lake document and waits for it. On failure ErrorMessage and ErrorDetail
        /// tell why and false is returned.
        /// </summary>
        public bool DownloadData()
        {
            // Errors from an earlier attempt are cleared before trying again.
            IsLoading = true;
            ErrorMessage = "";
            ErrorDetail = "";
            // Result blocks the calling thread until the background download and the callback
            // below have finished, so on return the lists are in place or the error fields are
            // set.
            Loaded = LoadRemoteData(CreateDataClient("https://waterlevels.example"), "/static/data/lakeLevelData.json", jsonContent =>
            {
                List<DataPoint> actual = new List<DataPoint>();
                List<DataPoint> expectedAverages = new List<DataPoint>();
                List<DataPoint> targets = new List<DataPoint>();
                Dictionary<DateTime, double> highs = new Dictionary<DateTime, double>();
                Dictionary<DateTime, double> lows = new Dictionary<DateTime, double>();
                foreach (var reading in AttributeValues(jsonContent, "Lake Levels"))
                {
                    double value = reading.Value.ToObject<double>();
                    // Only the calendar day is kept, so two readings of one attribute on the same
                    // day give two points with equal Date, and lookups then find the first in
                    // document order.
                    DateTime date = reading.Timestamp.Date;
                    switch (reading.Attribute)
                    {
                        case "Elevation":
                            // The index is the position in its own list (0, 1, 2… in document
                            // order); the last flag is true only for actual readings.
                            actual.Add(new DataPoint(actual.Count, value, date, true));
                            break;
                        case "Forecast Expected Average":
                            expectedAverages.Add(new DataPoint(expectedAverages.Count, value, date, false));
                            break;
                        case "Forecast High":
                            // A later high or low for the same day overwrites the earlier one.
                            highs[date] = value;
                            break;
                        case "Forecast Low":
                            lows[date] = value;
                            break;
                        case "Target Elevation":
                            targets.Add(new DataPoint(targets.Count, value, date, false));
                            break;
                    }
                }
                actualDataPoints = actual;
                ForecastExpectedAverageDataPoints = expectedAverages;
                targetDataPoints = targets;
                // Only days with both a high and a low form a range, sorted by day and numbered 0,
                // 1, 2…: highs on days A and B with a low only on B give one range, index 0, for
                // day B.
                forecastDataPointRanges = highs.Keys.Where(lows.ContainsKey).OrderBy(date => date)
                    .Select((date, index) => new DataPointRange(index, lows[date], highs[date], date, false)).ToList();
            }, errorDetail =>
            {
                // The user sees the fixed text; the technical message built by LoadRemoteData goes
                // to ErrorDetail.
                ErrorMessage = "We could not load the lake level data. Please try again later.";
                ErrorDetail = errorDetail;
            }, "lake level data").Result;
            IsLoading = false;
            return Loaded;
        }

        /// <summary>
        /// That calendar day's actual reading, else its forecast expected average, else null.
        /// </summary>
        public DataPoint GetDataPointByDate(DateTime date)
        {
            // Actual readings come first, so a day with both an actual reading and a forecast
            // gives the actual one; the time of day of date is ignored.
            return actualDataPoints.Concat(ForecastExpectedAverageDataPoints).FirstOrDefault(dataPoint => dataPoint.Date == date.Date);
        }

        /// <summary>
        /// That calendar day's forecast range, else null.
        /// </summary>
        public DataPointRange GetDataPointRangeByDate(DateTime date)
        {
            return forecastDataPointRanges.FirstOrDefault(dataPointRange => dataPointRange.Date == date.Date);
        }

        /// <summary>
        /// Takes the reading, low and high from a point and a range: a point alone gives all three,
        /// a range alone gives its midpoint as the reading, and neither leaves them as they were.
        /// Also shows the target of the selected date, if it has one.
        /// </summary>
        public void SetReading(DataPointRange dataPointRange, DataPoint dataPoint)
        {
            if (dataPoint != null)
            {
                ReadingValue = dataPoint.Value;
                // With no range, low and high equal the point's value, so all three gauge
                // positions coincide.
                ReadingValueLow = dataPointRange?.LowValue ?? dataPoint.Value;
                ReadingValueHigh = dataPointRange?.HighValue ?? dataPoint.Value;
            }
            else if (dataPointRange != null)
            {
                // Low 1,090 and high 1,094 give a reading of 1,092.
                ReadingValue = (dataPointRange.LowValue + dataPointRange.HighValue) / 2d;
                ReadingValueLow = dataPointRange.LowValue;
                ReadingValueHigh = dataPointRange.HighValue;
            }
            // Runs after either branch, so with neither argument the old readings are simply
            // mapped again.
            ReadingFraction = gauge.GetFractionForValue(ReadingValue);
            ReadingFractionLow = gauge.GetFractionForValue(ReadingValueLow);
            ReadingFractionHigh = gauge.GetFractionForValue(ReadingValueHigh);
            ReadingY = gauge.GetYForValue(ReadingValue);
            ReadingYLow = gauge.GetYForValue(ReadingValueLow);
            ReadingYHigh = gauge.GetYForValue(ReadingValueHigh);
            // Formatted in the thread's current culture, not a binding culture: 1092.04 gives
            // "1,092" under a culture that groups with commas.
            bigNumberText = ReadingValue.ToString("#,##0.#");

            // Looked up by SelectedDateTime, not by the arguments' dates, so the target can belong
            // to a different day if that property was not set first.
            DataPoint target = targetDataPoints.FirstOrDefault(targetDataPoint => targetDataPoint.Date == SelectedDateTime.Date);
            if (target != null)
            {
                // With no target, TargetValue and TargetY keep their previous values and only
                // ShowingTargetDate turns false.
                TargetValue = target.Value;
                TargetY = gauge.GetYForValue(target.Value);
            }
            ShowingTargetDate = target != null;
        }
    }
}
