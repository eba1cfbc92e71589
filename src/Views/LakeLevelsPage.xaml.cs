/*
 * Code-behind for a page that shows a lake elevation gauge and lets the user pick a day and month
 * to see the actual or forecast reading for it. On first appearance it loads data through a modal
 * loading page, then draws the gauge, colour blocks and selectors, and shows today's reading.
 * Changes in the day and month selectors flow through OnChangeDate to ChangeReadingAnimated, which
 * asks the view model for the new reading and slides the markers into place. Tapping overlays on
 * the gauge elements opens alerts that explain the values shown. The view model holds the loaded,
 * drawn, range and selected-date state that these steps share.
 */
using Current.ValueConverters;
using Current.ViewModels;
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using System.Linq;
using System.Threading.Tasks;
using Page = Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page;
using iOS = Xamarin.Forms.PlatformConfiguration.iOS;
using SkiaSharp.Views.Forms;
using SkiaSharp;
using System.Runtime.CompilerServices;
using System.Diagnostics.CodeAnalysis;
using Microsoft.AppCenter.Analytics;
using Xamarin.Forms.Xaml;

namespace Current.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LakeLevelsPage : WidgetBasePage
    {   
        /// <summary>
        /// Set once when the page is built, at 23:59:59 on that day; OnChangeDate treats any
        /// selected date after it as a forecast day and fetches a range for it.
        /// </summary>
        private DateTime endOfToday = new DateTime(
            DateTime.Now.Year,
            DateTime.Now.Month,
            DateTime.Now.Day,
            23,
            59,
            59);

        /// <summary>
        /// Set only after a LoadData call in OnAppearing succeeds, so a failed load is tried again
        /// the next time the page appears.
        /// </summary>
        private bool dataLoaded = false;
        /// <summary>
        /// Stops a second OnAppearing from starting another load while the first is still awaiting.
        /// </summary>
        private bool dataLoading = false;
        private LakeLevelsViewModel _viewModel;
        /// <summary>
        /// Read once for the type and used in PaintBlocks to turn layout units into canvas pixels
        /// for the month band.
        /// </summary>
        private static float pixelDensity = (float)DeviceDisplay.MainDisplayInfo.Density;
        /// <summary>
        /// Static, so insets read by one instance are seen by every instance until
        /// CalculateSafeArea runs again.
        /// </summary>
        private static Thickness safeAreaInsets = new Thickness(0);

        public LakeLevelsPage()
		{
			InitializeComponent();
            LayoutWrapper = BaseLayoutWrapper;
            // The view model is given the gauge control, so the Y positions it reports match this
            // gauge.
            _viewModel = new LakeLevelsViewModel(Gauge);
            BindingContext = _viewModel;

            // An app-wide "LoadData" message marks the view model as loading and runs LoadData;
            // this path does not set dataLoaded.
            MessagingCenter.Subscribe<Current.App>(this, "LoadData", async app =>
            {
                _viewModel.IsLoading = true;
                ForceLayout();
                Console.WriteLine("LakeLevelsPage:LoadData<Message>");
                await LoadData();
            });

            // One handler is shared by both limit lines, and it reads the gauge's range at tap
            // time, so it shows the limits current at that moment.
            EventHandler tappedMinMax = delegate (object sender, EventArgs e)
            {
                DisplayAlert(
                    "Maximum and Minimum",
                    string.Format("Our hydro project operating license allows a range from {0} to {1}.",
                        Gauge.RangeBottomValue.ToString("#,##0"),
                        Gauge.RangeTopValue.ToString("#,##0")),
                    "OK"
                );
            };
            AddTouchOverlay(MinLine, tappedMinMax);
            AddTouchOverlay(MaxLine, tappedMinMax);

            // Shown for both range numbers; the low and high values are the ones the view model
            // holds for the selected date.
            EventHandler tappedForecastRange = delegate (object sender, EventArgs e)
            {
                DisplayAlert(
                    "Forecasted Range",
                    string.Format("Our recent forecast shows a 90% chance that elevations on {0} will fall within {1} to {2} feet.",
                        _viewModel.SelectedDateTime.ToString("MMM d"),
                        _viewModel.ReadingValueLow.ToString("#,##0.#"),
                        _viewModel.ReadingValueHigh.ToString("#,##0.#")),
                    "OK"
                );
            };
            AddTouchOverlay(NumberBottom, tappedForecastRange);
            AddTouchOverlay(NumberTop, tappedForecastRange);

            EventHandler tappedReading = delegate (object sender, EventArgs e)
            {
                // Compares the local date against the selected date's fields, as endOfToday does
                // when the date changes.
                if (DateTime.Now.Year == _viewModel.SelectedDateTime.Year && DateTime.Now.Month == _viewModel.SelectedDateTime.Month && DateTime.Now.Day == _viewModel.SelectedDateTime.Day)
                {
                    DisplayAlert(
                        "Actual Current Elevation",
                        string.Format("Average measurements gathered so far today is {0} .",
                            _viewModel.ReadingValue.ToString("#,##0.#"),
                            _viewModel.SelectedDateTime.ToString("D")),
                        "OK"
                    );
                }
                else if (_viewModel.SelectedDateTime.CompareTo(DateTime.Now) < 0)
                {
                    DisplayAlert(
                        "Actual Past Elevation",
                        string.Format("Average of measurements on {1} was {0}",
                            _viewModel.ReadingValue.ToString("#,##0.#"),
                            _viewModel.SelectedDateTime.ToString("MMM d")),
                        "OK"
                    );
                }
                else if (_viewModel.SelectedDateTime.CompareTo(DateTime.Now) > 0)
                {
                    // Names the date of the first expected-average forecast point as the forecast
                    // it is based on, so that list must not be empty when a future date is tapped.
                    DisplayAlert(
                        "Forecasted Elevation",
                        string.Format("{0} feet is an estimate of the average elevation for {1} based on our {2} forecast.",
                            _viewModel.ReadingValue.ToString("#,##0.#"),
                            _viewModel.SelectedDateTime.ToString("D"),
                            _viewModel.ForecastExpectedAverageDataPoints[0].Date.ToString("m")),
                        "OK"
                    );
                }
            };
            AddTouchOverlay(BigNumberNumber, tappedReading);

            AddTouchOverlay(TargetLabelFrame, delegate (object sender, EventArgs e) {
                DisplayAlert(
                    "Target Elevation",
                    "By " + _viewModel.SelectedDateTime.ToString("m") + ", we aim to reach " + _viewModel.TargetValue.ToString("#,##0.#") + " feet.",
                    "OK"
                );
            });
        }

        /// <summary>
        /// Returns true at once when the view model already has data. Otherwise it pushes the
        /// loading page modally without animation and then reads ErrorDetail as soon as the push
        /// completes. A non-empty value is logged and turned into false.
        /// </summary>
        protected async Task<bool> LoadData()
        {
            if (!_viewModel.Loaded)
            {
                LoadingPage loadingPage = new LoadingPage("Loading Data", _viewModel);
                await Navigation.PushModalAsync(loadingPage, animated: false);
                if (_viewModel.ErrorDetail != "")
                {
                    Console.WriteLine(_viewModel.ErrorDetail);
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Loads data on the first appearance that is not already loading, then draws the page
        /// once. Drawing waits until Width is above -1, because Width stays at -1 until the page
        /// has been laid out.
        /// </summary>
        protected override async void OnAppearing()
        {
            base.OnAppearing();
            Title = "Lake Tordetia Elevation";
            // Load API data
            if (!dataLoaded && !dataLoading)
            {
                dataLoading = true;
                if (await LoadData())
                {
                    dataLoaded = true;
                }
                dataLoading = false;
            }
            // Draw layout after data is loaded, but wait for the page to be sized appropriately.
            if (dataLoaded && !_viewModel.Drawn && Width > -1)
            {
                DrawUI();
            }
        }

        /// <summary>
        /// The order matters here. Insets come first because the gauge heights and the date-control
        /// padding add them. The gauge renders before GetYForValue places the limit lines. The
        /// selectors get their callbacks before Start. The first reading is set without animation,
        /// and only then does the layout fade in and the notice alert appear.
        /// </summary>
        protected async void DrawUI()
        {
            _viewModel.Drawn = false;

            CalculateSafeArea();
            DateControls.Padding = new Thickness(0, 0, 0, safeAreaInsets.Bottom);
            _viewModel.Drawn = true;

            MainLayout.WidthRequest = Width;
            MainLayout.HeightRequest = Height;
            MainLayout.ForceLayout();

            Gauge.HeightAboveRange = 32d + safeAreaInsets.Top;
            Gauge.HeightBelowRange = 266d + safeAreaInsets.Bottom;
            Gauge.Render();
            PaintBlocks();

            // Each limit line sits half a unit above the Y the gauge gives for its limit value.
            _viewModel.MaxLineY = Gauge.GetYForValue(Gauge.RangeTopValue) - 0.5d;
            _viewModel.MinLineY = Gauge.GetYForValue(Gauge.RangeBottomValue) - 0.5d;

            DaySelector.OnValueChange = OnDayChange;
            DaySelector.Day = DateTime.Now.Day;
            // The day selector's Value is a zero-based index, so day 15 is index 14.
            DaySelector.Value = DateTime.Now.Day - 1;
            DaySelector.Start();

            MonthSelector.OnValueChange = OnMonthChange;
            MonthSelector.Month = DateTime.Now.Month;
            MonthSelector.Year = DateTime.Now.Year;
            MonthSelector.Start();

            DataPointRange dataPointRange = _viewModel.GetDataPointRangeByDate(DateTime.Now);
            DataPoint dataPoint = _viewModel.GetDataPointByDate(DateTime.Now);
            ChangeReading(dataPointRange, dataPoint);

            await LayoutWrapper.FadeTo(1);

            _viewModel.Drawn = true;
            await DisplayAlert(
                "About lake level data",
                "Forecasted lake levels are estimates based on available information and are subject to change at any time. Lake levels are managed to reach a balance between operating objectives and target elevations contained in the federal operating license. Lake Levels are measured in feet above sea level at Tordetia, WA. Visit www.lakeutility.example/lake to learn more.",
                "Ok"
            );
        }

        /// <summary>
        /// On&lt;iOS&gt;() reads the iOS safe-area insets. The page padding is set to zero, so the
        /// insets are applied by hand to the gauge and the date controls.
        /// </summary>
        private void CalculateSafeArea()
        {
            safeAreaInsets = Page.SafeAreaInsets(On<iOS>());
            Padding = new Thickness(0);
        }

        private void ActivateWaves()
        {
        }

        /// <summary>
        /// A date with no data point leaves the display as it is. Actual points hide the forecast
        /// range and other points show it. For a date after endOfToday a range is also fetched, and
        /// a missing range stops the update there, though the range may already have been shown or
        /// hidden.
        /// </summary>
        protected async Task OnChangeDate(DateTime newDateTime)
        {
            DataPoint dataPoint = _viewModel.GetDataPointByDate(newDateTime);
            if (dataPoint == null) return;
            if (dataPoint.Actual)
            {
                HideRange();
            }
            else
            {
                ShowRange();
            }

            if (newDateTime > endOfToday)
            {
                DataPointRange dataPointRange = _viewModel.GetDataPointRangeByDate(newDateTime);
                if (dataPointRange == null) return;
                ShowRange();
                await ChangeReadingAnimated(dataPointRange, dataPoint);
            }
            else
            {
                await ChangeReadingAnimated(dataPoint);
            }
        }


        /// <summary>
        /// When the month changes, the day list is rebuilt only if its length differs. For example,
        /// going from January (31 items) to February 2024 repopulates the list with 29 days before
        /// the selected date is rebuilt from the selectors.
        /// </summary>
        private async void OnMonthChange(int value)
        {
            // Updating the number of days in a month if needed

            int daysInMonth = DateTime.DaysInMonth(MonthSelector.Year, MonthSelector.Month);
            if (DaySelector.Items.Count != daysInMonth)
            {
                DaySelector.PopulateItems(daysInMonth);
                await DaySelector.Render();
            }

            _viewModel.SelectedDateTime = new DateTime(MonthSelector.Year, MonthSelector.Month, DaySelector.Day);
            await OnChangeDate(_viewModel.SelectedDateTime);
        }

        protected async void OnDayChange(int value)
        {
            _viewModel.SelectedDateTime = new DateTime(MonthSelector.Year, MonthSelector.Month, DaySelector.Day);
            await OnChangeDate(_viewModel.SelectedDateTime);
        }

        /// <summary>
        /// ShowRange and HideRange act only when the flag actually changes, so repeated calls for
        /// the same kind of day do nothing.
        /// </summary>
        protected void ShowRange()
        {
            if (!_viewModel.ShowingRange)
            {
                _viewModel.ShowingRange = true;
                ActivateWaves();
            }
        }

        protected void HideRange()
        {
            if (_viewModel.ShowingRange)
            {
                _viewModel.ShowingRange = false;
                ActivateWaves();
            }
        }

        protected override void OnDisappearing()
        {
        }

        private void PaintBlocks()
        {
            // The background gradient runs from the top edge to Background.Height, blending two
            // colours at about a third opacity (0.33 gives alpha 84).
            Background.Content = PaintBlock(0, Background.Height, new SKColor[] {
                SKColor.Parse("0080FF").WithAlpha(ByteFraction(0.33)),
                SKColors.White.WithAlpha(ByteFraction(0.33))
            }, SKBlendMode.Src);

            // The month band's gradient end is scaled by pixelDensity because the canvas draws in
            // device pixels. Here ByteFraction(2.12) keeps only the .12 part, which gives alpha
            // 31.
            MonthBackground.Content = PaintBlock(0, MonthBackground.Height * pixelDensity, new SKColor[] {
                SKColors.Transparent,
                SKColors.White.WithAlpha(ByteFraction(2.12))
            }, SKBlendMode.Src);

            ((SKCanvasView)MonthBackground.Content).PaintSurface += (sender, args) =>
            {
                // This handler was added after the gradient's handler, so it runs second and draws
                // a one-pixel line over the gradient, half a unit above the band's bottom edge.
                args.Surface.Canvas.DrawLine(
                    new SKPoint(0, (float)(MonthBackground.Height - 0.5) * pixelDensity),
                    new SKPoint(args.Info.Width, (float)(MonthBackground.Height - 0.5) * pixelDensity),
                    new SKPaint()
                    {
                        Color = SKColor.Parse("284F7E"),
                        StrokeWidth = 1
                    }
                );
            };
        }

        /// <summary>
        /// Only the fractional part counts. For example 0.5 gives round(127.5) = 128, while 1.0
        /// gives 0.
        /// </summary>
        public static byte ByteFraction(double fractionalNumber)
        {
            return (byte)Math.Round((fractionalNumber % 1) * 255);
        }

        private static SKCanvasView PaintBlock(double top, double bottom, SKColor[] colors, SKBlendMode blendMode)
        {
            return PaintBlock(top, bottom, colors, blendMode, new SKCanvasView());
        }

        /// <summary>
        /// The canvas paints a vertical gradient of the colours from top to bottom.
        /// </summary>
        private static SKCanvasView PaintBlock(double top, double bottom, SKColor[] colors, SKBlendMode blendMode, SKCanvasView canvasView)
        {
            canvasView.PaintSurface += (sender, args) =>
            {
                using (SKPaint paint = new SKPaint())
                {
                    // The gradient is vertical in canvas pixel coordinates and spaces the colours
                    // evenly because the positions are null. Clamp repeats the end colours beyond
                    // the top and bottom. With Src blending the result replaces whatever was on
                    // the surface.
                    paint.Shader = SKShader.CreateLinearGradient(new SKPoint(0, (float)top), new SKPoint(0, (float)bottom), colors, null, SKShaderTileMode.Clamp);
                    paint.BlendMode = blendMode;
                    args.Surface.Canvas.DrawRect(args.Info.Rect, paint);
                }
            };
            return canvasView;
        }

        /// <summary>
        /// After the view model computes the reading, each marker is moved to its Y, and the range
        /// numbers are centred on theirs. The gauge then gets a centre value and a range. Without a
        /// data point the centre is the midpoint of the range: low 0.4 and high 0.6 give 0.5.
        /// Without a range, a data point gives a range collapsed to its own value.
        /// </summary>
        private void ChangeReading(DataPointRange newDataPointRange, DataPoint newDataPoint)
        {
            _viewModel.SetReading(newDataPointRange, newDataPoint);
            double newReading = _viewModel.ReadingFraction;
            double newReadingLow = _viewModel.ReadingFractionLow;
            double newReadingHigh = _viewModel.ReadingFractionHigh;
            double newReadingY = _viewModel.ReadingY;
            double newReadingYLow = _viewModel.ReadingYLow;
            double newReadingYHigh = _viewModel.ReadingYHigh;

            ForecastIndicator.TranslationY = newReadingY - ForecastIndicator.Height / 2d;
            LevelLine.TranslationY = newReadingY;
            BigNumber.TranslationY = newReadingY;
            NumberTop.TranslationY = newReadingYHigh - NumberTop.Bounds.Height / 2d;
            NumberBottom.TranslationY = newReadingYLow - NumberBottom.Bounds.Height / 2d;

            if (newDataPoint != null && newDataPointRange != null)
            {
                Gauge.ChangeReading(newReading);
                Gauge.ChangeReadingRange(newReadingHigh, newReadingLow);
            }
            else if (newDataPoint != null)
            {
                Gauge.ChangeReading(newReading);
                Gauge.ChangeReadingRange(newReading, newReading);
            }
            else if (newDataPointRange != null)
            {
                Gauge.ChangeReading((_viewModel.ReadingFractionLow + _viewModel.ReadingFractionHigh) / 2d);
                Gauge.ChangeReadingRange(_viewModel.ReadingFractionLow, _viewModel.ReadingFractionHigh);
            }
            else
            {
                Gauge.ChangeReading((newReadingLow + newReadingHigh) / 2d);
                Gauge.ChangeReadingRange((newReadingLow + newReadingHigh) / 2d, (newReadingLow + newReadingHigh) / 2d);
            }
        }

        /// <summary>
        /// Moves the indicator, level line, big number and range numbers to the new reading over
        /// AnimationTime() and repaints the gauge.
        /// </summary>
        private async Task ChangeReadingAnimated(DataPointRange newDataPointRange, DataPoint newDataPoint)
        {
            // Start positions are saved before ChangeReading moves the markers. Each marker is
            // then set back to its start and slides to its new Y, and all the slides run at the
            // same time.
            VisualElement[] moving = { ForecastIndicator, LevelLine, BigNumber, NumberTop, NumberBottom };
            double[] fromY = moving.Select(element => element.TranslationY).ToArray();
            ChangeReading(newDataPointRange, newDataPoint);
            // The gauge mask is applied after the new reading is set and before the markers start
            // to move.
            Gauge.Mask();
            await Task.WhenAll(moving.Select((element, i) =>
            {
                double toY = element.TranslationY;
                element.TranslationY = fromY[i];
                return element.TranslateTo(element.TranslationX, toY, AnimationTime());
            }));
        }

        private Task ChangeReadingAnimated(DataPoint newDataPoint)
        {
            return ChangeReadingAnimated(null, newDataPoint);
        }

        /// <summary>
        /// The marker slide lasts 125 milliseconds.
        /// </summary>
        private uint AnimationTime() {
            return 125;
        }

        public async void OnInfoGlyphClicked(object sender, EventArgs args)
        {
            // An analytics event is recorded before the external lake-levels web page is opened
            // through the system launcher.
            Analytics.TrackEvent("Lake Levels Info Page Opened");
            await Launcher.OpenAsync("https://www.lakeutility.example/parks-and-recreation/lake-levels");
        }
    }
}
