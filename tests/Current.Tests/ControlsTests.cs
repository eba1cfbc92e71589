/*
 * Tests Current controls in a Phone host: the Gauge's scale geometry and tick colouring,
 * HorizontalRule dashes, selection in DayControl and MonthControl, the GetScreenBounds extension,
 * and WaveView painting into a SkiaSharp bitmap. A Phone is created first in each test, even where
 * it is not used afterwards. Gauges are laid out by RenderedGauge, and the tests then read their
 * internal measures and label colours directly.
 */
using System;
using System.IO;
using System.Linq;
using Current.Controls;
using ExtentionMethods;
using Host;
using SkiaSharp;
using SkiaSharp.Views.Forms;
using Xamarin.Forms;
using Xunit;

namespace Current.Tests
{
    public class ControlsTests
    {
        /// <summary>
        /// Fills an AbsoluteLayout of the given height with the gauge through proportional bounds
        /// (0, 0, 1, 1), so the gauge's height equals that height. It shows the page, renders, and
        /// waits for the Phone to go idle so layout is done before anything is measured. Defaults
        /// span 1,100 down to 1,078 with 32 px above and 266 px below the range.
        /// </summary>
        private static Gauge RenderedGauge(Phone phone, double height, double top = 1100, double bottom = 1078)
        {
            AbsoluteLayout parent = new AbsoluteLayout { HeightRequest = height };
            Gauge gauge = new Gauge { RangeTopValue = top, RangeBottomValue = bottom, HeightAboveRange = 32, HeightBelowRange = 266 };
            AbsoluteLayout.SetLayoutBounds(gauge, new Rectangle(0, 0, 1, 1));
            AbsoluteLayout.SetLayoutFlags(gauge, AbsoluteLayoutFlags.All);
            parent.Children.Add(gauge);
            phone.Show(new ContentPage { Content = parent });
            gauge.Render();
            phone.WaitIdle();
            return gauge;
        }

        [Fact]
        public void GaugeScaleFollowsItsRangeAndHeight()
        {
            Gauge gauge = RenderedGauge(new Phone(TextWriter.Null), 720);

            // 22 ft in 422 px: 5 segments of 80 px, 16 px a foot; the top tick of the range sits
            // at 43 px, one segment of 5 ft above it starts the scale.
            Assert.Equal((80d, 16d, 43d, -37d, 1105d), (gauge.segmentHeight, gauge.divisionHeight, gauge.firstTickInRangeY, gauge.firstTickY, gauge.firstLabel));
            // The whole gauge is shifted by its first tick's y, here 37 px upward.
            Assert.Equal(gauge.firstTickY, gauge.TranslationY);
            // The y for 1,100 is the 43 px tick plus 8 px, which is half of a 16 px division; the
            // next line maps 51/720 back to 1,100.
            Assert.Equal(43d + 8d, gauge.GetYForValue(1100));
            Assert.Equal(1100d, gauge.GetValueForFraction(51d / 720d), 6);
            // Fractions outside 0 to 1 give fixed end values: 1,105, the first label, and 1,055.
            Assert.Equal(1105d, gauge.GetValueForFraction(-1));
            Assert.Equal(1055d, gauge.GetValueForFraction(2));
            Label label1080 = gauge.Children.OfType<Label>().Single(label => label.Text == "1,080");
            // A label's centre in gauge coordinates plus the gauge's translation must equal the y
            // that GetYForValue gives for its value.
            Assert.Equal(gauge.GetYForValue(1080), label1080.Y + gauge.firstTickY + label1080.Height / 2);

            // With top and bottom swapped, a value must still survive the round trip through a
            // fraction and back.
            Gauge upsideDown = RenderedGauge(new Phone(TextWriter.Null), 720, 1078, 1100);
            Assert.Equal(1090d, upsideDown.GetValueForFraction(upsideDown.GetFractionForValue(1090)), 6);

            // At 300 px only 2 px remain for the range after 32 above and 266 below, and the gauge
            // then gives 0 for any fraction.
            Gauge tooShort = RenderedGauge(new Phone(TextWriter.Null), 300);
            Assert.Equal(0d, tooShort.GetValueForFraction(0.5));
        }

        [Fact]
        public void GaugeMaskColoursTicksAboveAtAndBelowTheReading()
        {
            Gauge gauge = RenderedGauge(new Phone(TextWriter.Null), 720);
            // The fade bounds are pushed far off the scale, so fading cannot change the colours
            // compared below.
            gauge.FadeInFrom = -1000;
            gauge.FadeInTo = -1000;
            gauge.FadeOutFrom = 10000;
            gauge.FadeOutTo = 10000;
            Label[] labels = gauge.Children.OfType<Label>().ToArray();
            Label Find(string text) => labels.First(label => label.Text == text);
            double CentreY(Label label) => label.Y + gauge.firstTickY + label.Height / 2;

            // The reading is put on the centre of the 1,090 label, as a fraction of the view
            // height.
            double reading = CentreY(Find("1,090")) / gauge.HeightOfView;
            gauge.ChangeReading(reading);
            gauge.ChangeReadingRange(reading, reading);
            gauge.Mask();
            // A single reading colours ticks above it black, the tick at it grey, and ticks below
            // it white.
            Assert.Equal(Color.FromRgba(0, 0, 0, 255), Find("1,100").TextColor);
            Assert.Equal(Color.FromRgba(128, 128, 128, 255), Find("1,090").TextColor);
            Assert.Equal(Color.FromRgba(255, 255, 255, 255), Find("1,080").TextColor);

            // Once the range spans 1,095 to 1,085, the 1,090 label inside it becomes fully
            // transparent, while 1,075 below it stays white.
            gauge.ChangeReadingRange(CentreY(Find("1,095")) / gauge.HeightOfView, CentreY(Find("1,085")) / gauge.HeightOfView);
            gauge.Mask();
            Assert.Equal(0d, Find("1,090").TextColor.A);
            Assert.Equal(Color.FromRgba(255, 255, 255, 255), Find("1,075").TextColor);
        }

        [Fact]
        public void HorizontalRuleDrawsDashesByWidthAndFollowsColourAndGap()
        {
            new Phone(TextWriter.Null);
            HorizontalRule rule = new HorizontalRule { DashLength = 4, GapLength = 4, LineColor = Color.White };
            Grid path = (Grid)rule.Content;

            rule.Layout(new Rectangle(0, 0, 100, 2));
            // At 100 px wide with 4 px dashes and 4 px gaps, the count of 12 matches 100 / 8 =
            // 12.5 rounded down.
            Assert.Equal(12, path.Children.Count);

            rule.LineColor = Color.Red;
            // Changing LineColor after layout recolours every existing dash.
            Assert.All(path.Children, dash => Assert.Equal(Color.Red, ((BoxView)dash).Color));

            rule.GapLength = 2;
            // The gap is applied as the grid's column spacing.
            Assert.Equal(2d, path.ColumnSpacing);
        }

        [Fact]
        public void DayControlSelectsByTapAndByScroll()
        {
            Phone phone = new Phone(TextWriter.Null);
            int changedTo = -1;
            DayControl days = new DayControl { Padding = 12, HeightRequest = 80, OnValueChange = value => changedTo = value };
            phone.Show(new ContentPage { Content = new StackLayout { Children = { days } } });
            days.Day = 5;
            // Value runs one behind Day, so Day 5 has Value 4. The tap on "12" below gives Day 12,
            // Value 11, and the callback receives 11.
            days.Value = 4;
            days.Start();
            phone.WaitIdle();
            Assert.Equal(4, days.Value);

            phone.Run("tap 12");
            Assert.Equal((11, 12, 11), (changedTo, days.Day, days.Value));

            double position = days.GetScrollPositionOfItem(days.GetItemById(2));
            // Scrolling without animation to item 2's position selects the item found at that
            // position and reports 2.
            days.ScrollToAsync(position, 0, false);
            phone.WaitIdle();
            Assert.Equal(2, changedTo);
            Assert.Equal(days.GetItemByScrollPosition(position).Index, days.Value);
        }

        [Fact]
        public void MonthControlShowsTheWaterYearAndSelectsByScroll()
        {
            Phone phone = new Phone(TextWriter.Null);
            int changedTo = -1;
            MonthControl months = new MonthControl { Padding = 7, HeightRequest = 80, Month = DateTime.Now.Month, OnValueChange = month => changedTo = month };
            phone.Show(new ContentPage { Content = new StackLayout { Children = { months } } });
            months.Start();
            phone.WaitIdle();

            // The water year starts in October: from October to December it is the current year,
            // otherwise the year before. The first button reads OCT and the fourth reads JAN of
            // the next year.
            int october = DateTime.Now.Month > 9 ? DateTime.Now.Year : DateTime.Now.Year - 1;
            string[] labels = months.Items.Children.Cast<Button>().Select(button => button.Text).ToArray();
            Assert.Equal("OCT '" + (october % 100).ToString("00"), labels[0]);
            Assert.Equal("JAN '" + ((october + 1) % 100).ToString("00"), labels[3]);
            // Start reports the preset calendar month through OnValueChange.
            Assert.Equal(DateTime.Now.Month, changedTo);

            // Scrolling far past the end lands on the last item: index 11 is reported as month 9
            // (September) in the following calendar year.
            months.ScrollToAsync(100000, 0, false);
            phone.WaitIdle();
            Assert.Equal((11, 9, october + 1), (months.Value, changedTo, months.Year));
        }

        [Fact]
        public void ScreenBoundsAddEachAncestorsPositionAndTranslation()
        {
            new Phone(TextWriter.Null);
            BoxView box = new BoxView();
            StackLayout middle = new StackLayout { Children = { box }, TranslationX = 3, TranslationY = 4 };
            ContentView outer = new ContentView { Content = middle };
            outer.Layout(new Rectangle(100, 200, 300, 300));
            middle.Layout(new Rectangle(20, 30, 100, 100));
            box.Layout(new Rectangle(5, 6, 10, 10));

            // Positions and translations add up through every ancestor: x = 5 + 20 + 3 + 100 = 128
            // and y = 6 + 30 + 4 + 200 = 240, while the size stays 10 by 10.
            Assert.Equal(new Rectangle(128, 240, 10, 10), box.GetScreenBounds());
        }

        /// <summary>
        /// Opens up the protected OnPaintSurface so a test can paint at once onto a surface it
        /// owns.
        /// </summary>
        private class PaintedWave : WaveView
        {
            public void Paint(SKSurface surface, SKImageInfo info) => OnPaintSurface(new SKPaintSurfaceEventArgs(surface, info));
        }

        private static SKBitmap Painted(PaintedWave wave, SKImageInfo info)
        {
            SKBitmap bitmap = new SKBitmap(info);
            using (SKSurface surface = SKSurface.Create(info))
            {
                wave.Paint(surface, info);
                // The pixels are copied into the bitmap before the surface is disposed, and the
                // caller owns the bitmap.
                surface.ReadPixels(info, bitmap.GetPixels(), info.RowBytes, 0, 0);
            }
            return bitmap;
        }

        [Fact]
        public void WaveViewDrawsItsWaveOnTheCanvas()
        {
            new Phone(TextWriter.Null);
            PaintedWave wave = new PaintedWave { WaveTop = 10, WaveHeight = 10, WaveWidth = 40, Monochrome = true, ColorTop = "#FF0000" };
            float density = (float)Xamarin.Essentials.DeviceDisplay.MainDisplayInfo.Density;
            using (SKBitmap bitmap = Painted(wave, new SKImageInfo(300, 200)))
            {
                Assert.True(wave.isDrawn);
                // Wave measures are multiplied by the stub display's density of 3. Pixel row 75
                // (25 units) is under the wave and is red, while row 15 (5 units) is above the
                // wave top and is transparent.
                Assert.Equal(SKColors.Red, bitmap.GetPixel(5, (int)(25 * density)));
                Assert.Equal(0, bitmap.GetPixel(5, (int)(5 * density)).Alpha);
            }

            // With no width, one wave spans the screen: its crest is at the screen's middle.
            PaintedWave screenWide = new PaintedWave { WaveTop = 10, WaveHeight = 10, WavesPerScreen = 1, Monochrome = true, ColorTop = "#FF0000" };
            // The 1,080 px width equals the stub screen's pixel width, so column 540 is the
            // screen's middle.
            using (SKBitmap bitmap = Painted(screenWide, new SKImageInfo(1080, 100)))
            {
                Assert.Equal(SKColors.Red, bitmap.GetPixel(540, (int)(11 * density)));
            }
        }
    }
}
