/*
 * Builds a vertical scale of ticks and numeric labels inside a Grid and colors them around a
 * reading position. Render first runs Calculate, which reads the parent's HeightRequest, fits
 * whole segments into the space between HeightAboveRange and HeightBelowRange, extends them past
 * both edges of the view, and fills Ticks. Render then lays out one grid row per tick, drawing a
 * line and a label only for major ticks. Mask fades and recolors those children by position, so it
 * needs layout done and the reading Y fields set first through ChangeReading and
 * ChangeReadingRange. The Get* methods convert between view fractions, pixel Y and scale values
 * using the computed fields and Ticks.
 */
using System.Collections.Generic;
using Xamarin.Forms;

namespace Current
{
    public class Gauge : Grid
    {
        /// <summary>
        /// Calculate overwrites this from the parent's HeightRequest, so a value set before Render
        /// does not last.
        /// </summary>
        public double HeightOfView { get; set; }

        /// <summary>
        /// These are fractions of HeightOfView; ChangeReading and ChangeReadingRange keep the
        /// matching pixel Y fields in step.
        /// </summary>
        public double Reading { get; set; } = 0.5;
        public double ReadingHigh { get; set; } = 0.5;
        public double ReadingLow { get; set; } = 0.5;

        /// <summary>
        /// Pixel positions used by Mask. A negative FadeOut value is measured up from the bottom,
        /// so with Height 1000 the default -200 becomes 800. Mask writes the resolved value back,
        /// so later calls see it as already positive.
        /// </summary>
        public double FadeInFrom { get; set; } = 40;
        public double FadeInTo { get; set; } = 200;
        public double FadeOutFrom { get; set; } = -200;
        public double FadeOutTo { get; set; } = -40;

        /// <summary>
        /// SegmentMultiple is the value step between major ticks; each segment is split into
        /// DivisionsPerSegment divisions, one grid row each.
        /// </summary>
        public double SegmentMultiple { get; set; } = 5;
        public double DivisionsPerSegment { get; set; } = 5;

        /// <summary>
        /// Which of the two range values is larger sets the direction of the scale; see ordering in
        /// Calculate.
        /// </summary>
        public double RangeTopValue { get; set; } = 2000;
        public double RangeBottomValue { get; set; } = 1000;
        public double HeightAboveRange { get; set; } = 120;
        public double HeightBelowRange { get; set; } = 300;

        public double ordering; // whether reading increases or decreases upwards
        public double rangeHeight; // height of the range including the first and last values
        public double segmentsInRangeCount; // the number of segments within the range
        public double segmentHeightRough; // the neccessary segment height to acheive the correct range and height above and below range
        public double divisionHeight; // the length of a division in pixels
        public double segmentHeight; // the length of the segment, a multiple of division height, always changed
        public double inRangeSegmentsHeight; // the pixels that all of these range counts come to
        public double firstTickInRangeY; // the y loaction of the "first" or bottom tick in the range
        public double segmentsAboveRangeCount; // the number of rounded segments above the range
        public double firstTickY; // where the first tick in the control boundery should be
        public double lastTickInRangeY; // the y location of the "last" or top segment in the range
        public double segmentsBelowRangeCount; // the number of rounded segments below the range
        public double lastTickY; // where the last tick in the control boundery should#
        /// <summary>
        /// Set by Calculate, except the three reading Y fields, which ChangeReading and
        /// ChangeReadingRange set for Mask.
        /// </summary>
        public double segmentsTotalCount;
        public double wholeScaleHeight;
        public double firstLabelInRange;
        public double firstLabel;
        public double lastLabelInRange;
        public double lastLabel;
        public double readingY;
        public double readingHighY;
        public double readingLowY;

        /// <summary>
        /// Calculate fills this in top-to-bottom order. Render uses the list index as the grid row,
        /// and the Get* methods treat the first and last entries as the ends of the scale.
        /// </summary>
        protected List<Tick> Ticks = new List<Tick> { };

        /// <summary>
        /// Y is the tick's top in the parent's coordinates and may be negative. Major marks every
        /// DivisionsPerSegment-th division, and Visible marks ticks between the first and last
        /// in-range ticks.
        /// </summary>
        protected struct Tick
        {
            public Tick(double Y, double Value, bool Major, bool Visible)
            {
                this.Y = Y;
                this.Value = Value;
                this.Major = Major;
                this.Visible = Visible;
            }

            public double Y;
            public double Value;
            public bool Major;
            public bool Visible;
        }

        public Gauge()
        {
            // Zero spacing keeps row i exactly i * divisionHeight below row 0, which the tick Y
            // values and GetYForValue rely on.
            RowSpacing = 0;
        }

        /// <summary>
        /// Every length is floored to whole pixels so that the one-pixel loop below lands exactly
        /// on multiples of divisionHeight.
        /// </summary>
        private void Calculate()
        {
            // The cast requires a VisualElement parent with HeightRequest set, so Render works
            // only after the gauge has been added to such a parent.
            VisualElement parent = (VisualElement)Parent;
            HeightOfView = parent.HeightRequest;

            // -1 when RangeTopValue is larger, so values fall going down the screen; 1 when they
            // rise.
            ordering = RangeTopValue > RangeBottomValue ? -1 : 1;
            rangeHeight = HeightOfView - HeightAboveRange - HeightBelowRange;
            segmentsInRangeCount = System.Math.Ceiling(System.Math.Abs(RangeTopValue - RangeBottomValue) / SegmentMultiple);
            // Flooring segmentHeight, then rounding it down to whole divisions, keeps the in-range
            // ticks inside rangeHeight. Example: HeightOfView 1000, range 2000 to 1000,
            // SegmentMultiple 100 gives rangeHeight 580 and 10 segments, so segmentHeight 58,
            // divisionHeight 11, segmentHeight 55, in-range height 550, and firstTickInRangeY 15 +
            // 120 = 135.
            segmentHeight = System.Math.Floor(rangeHeight / segmentsInRangeCount);
            divisionHeight = System.Math.Floor(segmentHeight / DivisionsPerSegment);
            segmentHeight = divisionHeight * DivisionsPerSegment;
            inRangeSegmentsHeight = segmentHeight * segmentsInRangeCount;
            firstTickInRangeY = System.Math.Floor((rangeHeight - inRangeSegmentsHeight) / 2) + HeightAboveRange;
            // Whole segments are added until they reach the top edge and HeightOfView, so
            // firstTickY is zero or negative and lastTickY is at or past the bottom. In the
            // example, 3 segments above give firstTickY -30, and 6 below give lastTickY 685 + 330
            // = 1015.
            segmentsAboveRangeCount = System.Math.Ceiling(firstTickInRangeY / segmentHeight);
            firstTickY = firstTickInRangeY - (segmentsAboveRangeCount * segmentHeight);
            lastTickInRangeY = firstTickInRangeY + (segmentHeight * segmentsInRangeCount);
            segmentsBelowRangeCount = System.Math.Ceiling((HeightOfView - lastTickInRangeY) / segmentHeight);
            lastTickY = lastTickInRangeY + (segmentsBelowRangeCount * segmentHeight);
            segmentsTotalCount = segmentsAboveRangeCount + segmentsInRangeCount + segmentsBelowRangeCount;
            wholeScaleHeight = lastTickY - firstTickY;

            // Labels start from RangeTopValue rounded down to a SegmentMultiple and step one
            // SegmentMultiple per segment in the ordering direction. In the example,
            // firstLabelInRange is 2000, firstLabel 2300, lastLabelInRange 1000 and lastLabel 400.
            firstLabelInRange = System.Math.Floor(RangeTopValue / SegmentMultiple) * SegmentMultiple;
            firstLabel = firstLabelInRange - (segmentsAboveRangeCount * SegmentMultiple * ordering);
            lastLabelInRange = firstLabelInRange + (segmentsInRangeCount * SegmentMultiple * ordering);
            lastLabel = lastLabelInRange + (segmentsBelowRangeCount * SegmentMultiple * ordering);

            // Scans each pixel from the first to the last tick and keeps offsets that are whole
            // divisions: with divisionHeight 11, offsets 0, 11, 22 and so on. With divisionHeight
            // 0 the remainder is NaN and no tick is added.
            for (double y = firstTickY; y <= lastTickY; y += 1)
            {
                double y2 = y - firstTickY;
                if ((System.Math.Abs(y2 % divisionHeight)).Equals(0))
                {
                    bool visible = y >= firstTickInRangeY && y <= lastTickInRangeY;
                    double value;
                    bool major = false;
                    
                    // In the example, offset 55 is division 5, which is major, giving 2300 - 100 =
                    // 2200. Minor values step SegmentMultiple / DivisionsPerSegment, so offset 22,
                    // division 2, gives 2300 - 40 = 2260.
                    if (((y2 / divisionHeight) % DivisionsPerSegment).Equals(0))
                    {
                        major = true;
                        value = firstLabel + ((y2 / divisionHeight) / DivisionsPerSegment) * SegmentMultiple * ordering;
                    }
                    else
                    {
                        value = firstLabel + (y2 / divisionHeight) * SegmentMultiple / DivisionsPerSegment * ordering;
                    }

                    Ticks.Add(new Tick(y, value, major, visible));
                }
            }
        }

        public void Render()
        {
            Calculate();
            // Shifting the grid by firstTickY puts row 0 at the first tick's Y, so row i's top
            // matches Ticks[i].Y.
            TranslationY = firstTickY;

            ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(20) });
            ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(80) });

            for (int i = 0; i < Ticks.Count; i++) { 
                Tick thisTick = Ticks[i];

                // Each tick gets a row one division tall, and its line is centered vertically in
                // it, half a division below Tick.Y.
                RowDefinitions.Add(new RowDefinition { Height = new GridLength(divisionHeight) });

                if (thisTick.Major) {
                    Children.Add(DrawTick(Color.White, 0.5, 20), 0, i);
                    // The format groups thousands and rounds to a whole number, so 2300 shows as
                    // 2,300 with the current culture's separator.
                    Children.Add(new Label { Text = string.Format("{0:#,##0}", thisTick.Value), FontSize = 12, TextColor = Color.White, Opacity = 0.75 }, 1, i);
                }
            }
        }

        private static BoxView DrawTick(Color color, double opacity)
        {
            BoxView tick = new BoxView { Opacity = opacity, Color = color, HeightRequest = 1 };
            tick.VerticalOptions = new LayoutOptions { Alignment = LayoutAlignment.Center };
            tick.HorizontalOptions = new LayoutOptions { Alignment = LayoutAlignment.Fill };
            return tick;
        }

        /// <summary>
        /// The same line, limited to width pixels and pinned to the cell's left edge.
        /// </summary>
        private static BoxView DrawTick(Color color, double opacity, int width)
        {
            BoxView tick = DrawTick(color, opacity);
            tick.WidthRequest = width;
            tick.HorizontalOptions = new LayoutOptions { Alignment = LayoutAlignment.Start };
            return tick;
        }

        /// <summary>
        /// Reads Height and each child's Y, so call it after layout; colors come from readingY,
        /// readingHighY and readingLowY as last set.
        /// </summary>
        public void Mask()
        {
            if (FadeOutFrom < 0)
            {
                FadeOutFrom = Height + FadeOutFrom;
            }
            if (FadeOutTo < 0)
            {
                FadeOutTo = Height + FadeOutTo;
            }
            // A FadeOutTo of 0 ends the fade at the bottom edge.
            if (FadeOutTo.Equals(0))
            {
                FadeOutTo = Height;
            }

            foreach (View v in Children) {
                double vY = 0;
                byte opacity = 0;

                if (v is BoxView || v is Label)
                {
                    // The child's grid Y, shifted by the same firstTickY translation the grid
                    // uses, plus half its height, gives its center line.
                    vY = v.Y + firstTickY + (v.Height / 2);
                }

                // Outside FadeInFrom to FadeOutTo, opacity stays 0; inside, it ramps linearly.
                // With the defaults, vY 120 gives 255 * 80 / 160 = 127; with FadeOutFrom 800 and
                // FadeOutTo 960, vY 880 gives 255 * 0.5 = 127.
                if (vY >= FadeInFrom && vY <= FadeOutTo) {
                    opacity = 255;
                    
                    if (vY < FadeInTo)
                    {
                        opacity = (byte)System.Math.Floor(255 * (vY - FadeInFrom) / (FadeInTo - FadeInFrom));
                    }

                    if (vY > FadeOutFrom)
                    {
                        opacity = (byte)System.Math.Floor(255 * (1-((vY - FadeOutFrom) / (FadeOutTo - FadeOutFrom))));
                    }
                }

                // White below the reading, black above it, and grey within SegmentMultiple pixels
                // of readingY; the alpha always carries the fade.
                Color color = Color.FromRgba(255, 255, 255, opacity);
                if (vY < readingY)
                {
                    color = Color.FromRgba(0, 0, 0, opacity);
                }

                if (System.Math.Abs(vY - readingY) < SegmentMultiple)
                {
                    color = Color.FromRgba(128, 128, 128, opacity);
                }

                // Applies only when the high/low band differs from the reading. Items within
                // SegmentMultiple pixels of the band from readingHighY to readingLowY, labels
                // within twice that, and items inside it become fully transparent. The band test
                // assumes readingHighY is not lower on screen than readingLowY.
                if (!readingY.Equals(readingHighY) || !readingY.Equals(readingLowY) )
                {
                    if (vY >= (readingHighY - SegmentMultiple) && vY <= (readingLowY + SegmentMultiple))
                    {
                        color = Color.FromRgba(128, 128, 128, 0);
                    }

                    if (v is Label && vY >= (readingHighY - (SegmentMultiple * 2)) && vY <= (readingLowY + (SegmentMultiple * 2)))
                    {
                        color = Color.FromRgba(128, 128, 128, 0);
                    }

                    if (vY >= readingHighY && vY <= readingLowY)
                    {
                        color = Color.FromRgba(128, 128, 128, 0);
                    }
                }
                
                // Children of other types keep their colors.
                if (v is BoxView)
                {
                    ((BoxView)v).Color = color;
                }
                else if (v is Label)
                {
                    ((Label)v).TextColor = color;
                }

            }
        }

        /// <summary>
        /// Counts one divisionHeight per unit of difference from Ticks[0].Value, starting at the
        /// first row's center, whatever the ordering; Ticks must be non-empty.
        /// </summary>
        public double GetYForValue(double value)
        {
            return Ticks[0].Y + (divisionHeight * System.Math.Abs(value - Ticks[0].Value)) + (divisionHeight / 2);
        }
        /// <summary>
        /// Measured down from the top: 0.5 of a HeightOfView of 1000 is 500.
        /// </summary>
        public double GetYForFraction(double fraction)
        {
            return HeightOfView * fraction;
        }
        /// <summary>
        /// Inverse of GetYForValue, clamped to the first and last tick values. Example: Ticks[0] at
        /// Y -30 with value 2300, divisionHeight 11, ordering -1, fraction 0.5 of 1000: (530 / 11 -
        /// 0.5) * -1 + 2300 is about 2252.3.
        /// </summary>
        public double GetValueForFraction(double fraction)
        {
            double y = GetYForFraction(fraction);
            if (divisionHeight <= 0) 
            { 
                return 0; 
            }
            if (y <= firstTickY) 
            { 
                return Ticks[0].Value; 
            }
            if (y >= lastTickY) 
            { 
                return Ticks[Ticks.Count - 1].Value; 
            }
            
            return ((((y - Ticks[0].Y) / divisionHeight) - 0.5) * ordering) + Ticks[0].Value;
        }
        /// <summary>
        /// Divides by HeightOfView, so it is meaningful only after Calculate has set it.
        /// </summary>
        public double GetFractionForValue(double value)
        {
            return (GetYForValue(value) / HeightOfView);
        }
        /// <summary>
        /// Mask compares child positions against readingY, so it must run again to show the change.
        /// </summary>
        public void ChangeReading(double reading) {
            Reading = reading;
            readingY = GetYForFraction(reading);
        }
        /// <summary>
        /// Setting high and low equal to the reading turns off the band handling in Mask.
        /// </summary>
        public void ChangeReadingRange(double readingHigh, double readingLow)
        {
            ReadingHigh = readingHigh;
            readingHighY = GetYForFraction(readingHigh);
            ReadingLow = readingLow;
            readingLowY = GetYForFraction(readingLow);
        }
    }
}
