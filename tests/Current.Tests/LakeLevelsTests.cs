/*
 * Tests the lake-level view model and page against a DataServer. LoadedViewModel builds a Gauge
 * inside a 720-high AbsoluteLayout, renders it and downloads data into a LakeLevelsViewModel. The
 * unit tests then look up points and ranges by date and pass them to SetReading. The page tests
 * drive the whole App through a Phone by tapping labels and reading back screen text, alerts and
 * launcher output. Each download runs either inside a using block of DataServer or after
 * DataServer.Down, and the error tests use the second case to reach the error detail and the
 * FatalErrorModal.
 */
using System;
using System.IO;
using Current.Modals;
using Current.ViewModels;
using Current.Views;
using Host;
using Xamarin.Forms;
using Xunit;

namespace Current.Tests
{
    public class LakeLevelsTests
    {
        /// <summary>
        /// The three fixed days pick known rows of the served data. PastDay has an actual
        /// measurement and no range, ForecastDay has a forecast point inside a range, and TargetDay
        /// carries a target elevation of 1,087.
        /// </summary>
        private static readonly DateTime PastDay = new DateTime(2026, 12, 10);
        private static readonly DateTime ForecastDay = new DateTime(2026, 12, 20);
        private static readonly DateTime TargetDay = new DateTime(2027, 1, 1);

        /// <summary>
        /// A view model on a gauge laid out as LakeLevelsPage lays it out.
        /// </summary>
        private static (LakeLevelsViewModel, Gauge) LoadedViewModel()
        {
            // The Phone is constructed only for what its constructor sets up; the instance itself
            // is not kept.
            new Phone(TextWriter.Null);
            AbsoluteLayout parent = new AbsoluteLayout { HeightRequest = 720 };
            // The 1,078 to 1,100 value range is the same range that the MAXIMUM alert reports in
            // the page test later in this file.
            Gauge gauge = new Gauge { RangeTopValue = 1100, RangeBottomValue = 1078, HeightAboveRange = 32, HeightBelowRange = 266 };
            parent.Children.Add(gauge);
            // The gauge is rendered inside its parent before the view model receives it, so the Y
            // and fraction values asserted in later tests come from this layout.
            gauge.Render();
            LakeLevelsViewModel viewModel = new LakeLevelsViewModel(gauge);
            // DownloadData must return true while the server object is still undisposed. The
            // returned view model keeps the loaded data, so callers query it after the server is
            // gone.
            using (new DataServer())
            {
                Assert.True(viewModel.DownloadData());
            }
            return (viewModel, gauge);
        }

        [Fact]
        public void DatesFindTheirPointsAndRanges()
        {
            (LakeLevelsViewModel viewModel, _) = LoadedViewModel();

            // A lookup at 15:00 still returns the point dated at midnight of PastDay, so points
            // are matched by calendar day. A past actual point has no range.
            DataPoint past = viewModel.GetDataPointByDate(PastDay.AddHours(15));
            Assert.True(past.Actual);
            Assert.Equal(PastDay, past.Date);
            Assert.Null(viewModel.GetDataPointRangeByDate(PastDay));

            DataPoint forecast = viewModel.GetDataPointByDate(ForecastDay);
            Assert.False(forecast.Actual);
            DataPointRange range = viewModel.GetDataPointRangeByDate(ForecastDay);
            // A forecast value lies strictly between the low and high of its range.
            Assert.True(range.LowValue < forecast.Value && forecast.Value < range.HighValue);

            // A date beyond the end of the data gives null from both lookups rather than throwing.
            Assert.Null(viewModel.GetDataPointByDate(new DateTime(2030, 1, 1)));
            Assert.Null(viewModel.GetDataPointRangeByDate(new DateTime(2030, 1, 1)));
        }

        [Fact]
        public void SetReadingTakesReadingLowAndHighFromPointAndRange()
        {
            (LakeLevelsViewModel viewModel, Gauge gauge) = LoadedViewModel();
            // The values 1,085 < 1,090 < 1,095 keep every low, reading and high distinct, so the
            // ordering checks below are unambiguous.
            DataPoint point = new DataPoint(0, 1090, PastDay, true);
            DataPointRange range = new DataPointRange(0, 1085, 1095, ForecastDay, false);

            // With both arguments given, the reading value comes from the point, and the low and
            // high come from the range.
            viewModel.SetReading(range, point);
            Assert.Equal((1090d, 1085d, 1095d), (viewModel.ReadingValue, viewModel.ReadingValueLow, viewModel.ReadingValueHigh));
            Assert.Equal(gauge.GetYForValue(1085), viewModel.ReadingYLow);
            Assert.Equal(gauge.GetFractionForValue(1095), viewModel.ReadingFractionHigh);
            // Y grows downward: the high value has the smallest Y and the low value the largest.
            Assert.True(viewModel.ReadingYHigh < viewModel.ReadingY && viewModel.ReadingY < viewModel.ReadingYLow);

            // With no range, low and high collapse onto the point's value, and the big number is
            // written with a thousands separator, so 1090 becomes "1,090".
            viewModel.SetReading(null, point);
            Assert.Equal((1090d, 1090d, 1090d), (viewModel.ReadingValue, viewModel.ReadingValueLow, viewModel.ReadingValueHigh));
            Assert.Equal("1,090", viewModel.bigNumberText);

            // With no point, the reading is the midpoint of the range: (1085 + 1095) / 2 = 1090.
            viewModel.SetReading(range, null);
            Assert.Equal((1090d, 1085d, 1095d), (viewModel.ReadingValue, viewModel.ReadingValueLow, viewModel.ReadingValueHigh));
            Assert.Equal(gauge.GetYForValue(1090), viewModel.ReadingY);

            // A range of 1080 to 1081 gives a midpoint of 1080.5. The following call with neither
            // argument leaves all three values from that call unchanged.
            viewModel.SetReading(new DataPointRange(0, 1080, 1081, ForecastDay, false), null);
            viewModel.SetReading(null, null);
            Assert.Equal((1080.5, 1080d, 1081d), (viewModel.ReadingValue, viewModel.ReadingValueLow, viewModel.ReadingValueHigh));
        }

        [Fact]
        public void SetReadingShowsTheTargetOfTheSelectedDate()
        {
            (LakeLevelsViewModel viewModel, Gauge gauge) = LoadedViewModel();

            // SelectedDateTime is set before SetReading because ShowingTargetDate follows the
            // selected date, as the ForecastDay case below shows when it turns the flag off.
            viewModel.SelectedDateTime = TargetDay;
            viewModel.SetReading(viewModel.GetDataPointRangeByDate(TargetDay), viewModel.GetDataPointByDate(TargetDay));
            Assert.True(viewModel.ShowingTargetDate);
            Assert.Equal(1087d, viewModel.TargetValue);
            Assert.Equal(gauge.GetYForValue(1087), viewModel.TargetY);

            viewModel.SelectedDateTime = ForecastDay;
            viewModel.SetReading(viewModel.GetDataPointRangeByDate(ForecastDay), viewModel.GetDataPointByDate(ForecastDay));
            Assert.False(viewModel.ShowingTargetDate);
        }

        [Fact]
        public void ABrokenDocumentOrNoServerGivesTheErrorAndFalse()
        {
            // The folder holds only an unterminated JSON object, so the download does get a
            // document and then fails while parsing it.
            new Phone(TextWriter.Null);
            string folder = Directory.CreateTempSubdirectory().FullName;
            Directory.CreateDirectory(Path.Combine(folder, "static", "data"));
            File.WriteAllText(Path.Combine(folder, "static", "data", "lakeLevelData.json"), "{ \"getAttributeValues\": ");
            // No rendered layout is needed here, because only the download result and the error
            // fields are checked.
            LakeLevelsViewModel viewModel = new LakeLevelsViewModel(new Gauge());
            using (new DataServer(folder))
            {
                Assert.False(viewModel.DownloadData());
            }
            // A failed download leaves Loaded false and sets two things: a detail that names the
            // failing step, and a non-empty message.
            Assert.False(viewModel.Loaded);
            Assert.Contains("parsing downloaded data object for lake level data", viewModel.ErrorDetail);
            Assert.NotEqual("", viewModel.ErrorMessage);

            // After Down, the same view model names the fetch step instead, so ErrorDetail is
            // replaced on each failed call.
            DataServer.Down();
            Assert.False(viewModel.DownloadData());
            Assert.Contains("getting remote data object from the cloud for lake level data", viewModel.ErrorDetail);
        }

        private static LakeLevelsViewModel ViewModelOf(Phone phone)
        {
            // The cast is direct, so it throws InvalidCastException if the top page is bound to a
            // different type.
            return (LakeLevelsViewModel)phone.TopPage.BindingContext;
        }

        [Fact]
        public void LakeLevelsLoadsDrawsAndShowsTheReadingOfEachSelectedDate()
        {
            using (new DataServer())
            {
                Phone phone = new Phone(TextWriter.Null);
                phone.Start(new App());
                // Loading and drawing have both finished when the tap returns, and an
                // informational alert comes first. The reading is checked on the screen that
                // follows tapping Ok.
                string screen = phone.Run("tap Lake Levels");
                Assert.IsType<LakeLevelsPage>(phone.TopPage);
                LakeLevelsViewModel viewModel = ViewModelOf(phone);
                Assert.True(viewModel.Loaded && viewModel.Drawn);
                Assert.Contains("ALERT: About lake level data", screen);
                // The "#,##0.#" format adds thousands separators and at most one decimal, so 1090
                // prints as "1,090" and 1090.5 as "1,090.5".
                Assert.Contains(viewModel.ReadingValue.ToString("#,##0.#"), phone.Run("tap Ok"));

                // A month is tapped first, then a day within it, and the selected date becomes
                // that day.
                phone.Run("tap DEC '26");
                screen = phone.Run("tap 10");
                Assert.Equal(PastDay, viewModel.SelectedDateTime);
                Assert.False(viewModel.ShowingRange);
                string pastReading = viewModel.GetDataPointByDate(PastDay).Value.ToString("#,##0.#");
                // The surrounding newlines ensure the value stands on its own screen line and is
                // not part of longer text.
                Assert.Contains("\n" + pastReading + "\n", screen);
                Assert.Contains("ALERT: Actual Past Elevation / Average of measurements on Dec 10 was " + pastReading, phone.Run("tap " + pastReading));
                phone.Run("tap OK");

                Assert.Contains("ALERT: Maximum and Minimum / Our hydro project operating license allows a range from 1,078 to 1,100.", phone.Run("tap MAXIMUM"));
                phone.Run("tap OK");

                // Tapping only a month selects its tenth day. In this forecast month a range is
                // shown instead of a single actual point.
                phone.Run("tap FEB '27");
                Assert.Equal(new DateTime(2027, 2, 10), viewModel.SelectedDateTime);
                Assert.True(viewModel.ShowingRange);
                DataPointRange range = viewModel.GetDataPointRangeByDate(viewModel.SelectedDateTime);
                Assert.Equal((range.LowValue, range.HighValue), (viewModel.ReadingValueLow, viewModel.ReadingValueHigh));
                // The ▼ marker opens the range alert, whose low and high use the same number
                // format as the reading.
                Assert.Contains("ALERT: Forecasted Range / Our recent forecast shows a 90% chance that elevations on Feb 10 will fall within " + range.LowValue.ToString("#,##0.#") + " to " + range.HighValue.ToString("#,##0.#") + " feet.", phone.Run("tap ▼"));
                phone.Run("tap OK");

                phone.Run("tap JAN '27");
                screen = phone.Run("tap 1");
                Assert.Equal(TargetDay, viewModel.SelectedDateTime);
                Assert.True(viewModel.ShowingTargetDate);
                // On the target date, the check mark and the 1,087 target appear on consecutive
                // lines.
                Assert.Contains("\n✓\n1,087\n", screen);
                Assert.Contains("ALERT: Target Elevation / By January 01, we aim to reach 1,087 feet.", phone.Run("tap 1,087"));
                phone.Run("tap OK");

                // The information button hands a web address to the launcher instead of opening a
                // page inside the app.
                Assert.Contains("Launcher: https://www.lakeutility.example/parks-and-recreation/lake-levels", phone.Run("tap Lake Elevation Information"));
            }
        }

        [Fact]
        public void WithTheServerDownTheErrorModalShowsAndRetryLoadsAgain()
        {
            Phone phone = new Phone(TextWriter.Null);
            phone.Start(new App());
            // Down is called after Start and before the tile tap, so the failure hits the
            // lake-level download that the tap starts.
            DataServer.Down();
            string screen = phone.Run("tap Lake Levels");
            Assert.IsType<FatalErrorModal>(phone.TopPage);
            Assert.Contains("An error occurred while getting remote data object from the cloud for lake level data", screen);

            using (new DataServer())
            {
                // With the server back, Retry loads again and replaces the error modal with the
                // drawn page.
                phone.Run("tap Retry");
                Assert.IsType<LakeLevelsPage>(phone.TopPage);
                Assert.True(ViewModelOf(phone).Drawn);
            }
        }
    }
}
