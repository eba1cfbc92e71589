/*
 * Shows twelve month buttons, October to September, in a horizontal scroll strip and keeps one
 * selected. Start builds the buttons from the control's laid-out size and hooks scrolling, so the
 * scroll offset picks the selected index. SelectItem restyles the buttons, updates Month and Year,
 * calls OnValueChange and fades the buttons by their distance from the selection. Tapping a button
 * scrolls to it, and the scroll handler then makes the selection, with scrollEventsDisabled muting
 * the handler during the animated part. Indexes into itemNames, monthNumbers, years and
 * Items.Children line up.
 */
using System;
using System.Runtime.CompilerServices;
using Xamarin.Essentials;
using Xamarin.Forms;
namespace Current
{
    public class MonthControl : ScrollView
    {
        protected string[] itemNames;
        protected int[] monthNumbers;
        protected int[] years;
        public Grid Items;
        protected double outerWidth;
        protected double innerWidth;
        protected double scrollRange;
        protected double midPoint;
        protected double itemWidth;
        public bool scrollEventsDisabled;

        /// <summary>
        /// Month is a calendar month number; Value is the array index and starts at 0, which is
        /// OCT.
        /// </summary>
        public int Month { get; set; } = 1;
        public int Value { get; set; }
        public int Year { get; set; }
        public int ItemQuantity { get; set; }
        public Color Color { get; set; } = Color.White;
        /// <summary>
        /// Called with the new month number on every selection. It must be assigned first, since
        /// SelectItem calls it without a null check.
        /// </summary>
        public OnValueChangeDelegate OnValueChange { get; set; }

        public MonthControl()
        {
            itemNames = new string[] { "OCT", "NOV", "DEC", "JAN", "FEB", "MAR", "APR", "MAY", "JUN", "JUL", "AUG", "SEP" };
            monthNumbers = new int[] { 10, 11, 12, 1, 2, 3, 4, 5, 6, 7, 8, 9 };

            // October to December take the year in which the October falls. Example: in March of
            // year N, OCT to DEC show N - 1 and JAN to SEP show N.
            int oct = System.DateTime.Now.Month > 9 ? System.DateTime.Now.Year : System.DateTime.Now.Year - 1;
            int dec = oct + 1;

            years = new int[] { oct, oct, oct, dec, dec, dec, dec, dec, dec, dec, dec, dec };
        }

        /// <summary>
        /// Reads Height, Width and Padding, so call it once, after the control has been laid out.
        /// </summary>
        public void Start()
        {
            ItemQuantity = itemNames.Length;
            Orientation = ScrollOrientation.Horizontal;
            HorizontalScrollBarVisibility = ScrollBarVisibility.Never;

            // The column spacing equals the left padding, 2 * Padding.Top, which the width sums
            // below rely on.
            Items = new Grid { ColumnSpacing = Padding.Top * 2, Padding = new Thickness { Left = Padding.Top * 2 }, BackgroundColor = Color.Yellow.MultiplyAlpha(0) };

            Items.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });

            double innerHeight = System.Math.Floor(Height - (Padding.Top * 2));

            for (int i = 0; i < ItemQuantity; i++)
            {
                Items.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(innerHeight) });

                // Square buttons of side innerHeight with a corner radius of half that, so they
                // are round. The label adds an apostrophe and the last two digits of the year,
                // which requires a year of at least four digits.
                Button button = new Button { Text = itemNames[i] + " \'" + years[i].ToString().Substring(2, 2), TextColor = Color, BorderColor = Color, BackgroundColor = Color.Red.MultiplyAlpha(0), BorderWidth = 1, HeightRequest = innerHeight, WidthRequest = innerHeight, CornerRadius = (int)System.Math.Floor((innerHeight + 1)/2) };
                // Added in index order, so Items.Children[i] is the button for array index i.
                Items.Children.Add(button, i, 0);
                button.Clicked += OnItemClicked;
            }

            Content = Items;

            outerWidth = Width;
            // Each item takes its width plus one spacing, so innerWidth is the whole strip;
            // scrollRange is how far the strip can scroll inside the visible outerWidth.
            innerWidth = (Items.Padding.Left + innerHeight) * ItemQuantity;
            scrollRange = innerWidth - outerWidth;
            midPoint = scrollRange / 2;

            itemWidth = innerWidth / ItemQuantity;

            // Hooked before the initial scrolls so they can trigger a selection through
            // OnScrollMonth.
            Scrolled += OnScrollMonth;

            this.ScrollToAsync(1, 0, false);
            // Neither scroll is awaited; the second one positions the strip at the current Month.
            this.ScrollToAsync(CalculateScrollX(GetItemIndexByMonthNumber(Month)), 0, false);
            
        }

        /// <summary>
        /// Linear search; returns -1 for a number not in monthNumbers, such as 13.
        /// </summary>
        public int GetItemIndexByMonthNumber(int monthNumber)
        {
            for (int i=0; i < monthNumbers.Length;i++)
            {
                if (monthNumbers[i] == monthNumber)
                {
                    return i;
                }
            }

            return -1;
        }

        private void OnScrollMonth(object sender, ScrolledEventArgs args)
        {
            if (!scrollEventsDisabled) {
                int selectedIndex = CalculateSelectedIndex(args.ScrollX);
                // Selects only when the index changes, so continuous scrolling calls SelectItem
                // once per new item.
                if (selectedIndex != Value)
                {
                    SelectItem(selectedIndex);
                }
            }
        }

        /// <summary>
        /// Maps index 0 to offset 0 and the last index to the end of the range, linearly; with 12
        /// items and a range of 1100, index 3 gives 3 / 11 * 1100 = 300.
        /// </summary>
        private double CalculateScrollX(int itemIndex)
        {
            return (((double)itemIndex / (ItemQuantity - 1)) * (innerWidth - outerWidth));
        }

        private int CalculateSelectedIndex(double scrollX)
        {
            // Inverse of CalculateScrollX, rounded: offset 320 gives 320 / 1100 * 11 = 3.2, so
            // index 3. Clamping keeps overscroll past either end on the first or last item.
            int i = (int)System.Math.Round((scrollX / (innerWidth - outerWidth)) * (ItemQuantity - 1));
            if (i < 0) { i = 0; }
            if (i > ItemQuantity - 1) { i = ItemQuantity - 1; }

            return i;
        }

        public void SelectItem(int newItemIndex)
        {
            // Requires every child of Items to be a Button at the matching index; the old button
            // is reset before the new one is highlighted.
            Button outgoing = (Button)Items.Children[Value];
            Button ingoing = (Button)Items.Children[newItemIndex];

            outgoing.BackgroundColor = Color.Transparent;
            ingoing.BackgroundColor = Color.White;

            outgoing.TextColor = Color.White;
            ingoing.TextColor = Color.Black;

            Value = newItemIndex;
            Month = monthNumbers[Value];
            Year = years[Value];
            // Month and Year are set before the callback, so a handler that reads them sees the
            // new selection.
            OnValueChange(Month);
            AdjustOpacity();

        }

        /// <summary>
        /// Opacity falls by (1 - 0.33) / 5 = 0.134 per step of index distance: distance 2 gives
        /// 0.732, and distance 5 and beyond give 0.33.
        /// </summary>
        private void AdjustOpacity()
        {
            double opacityMin = 0.33;
            double opacityMax = 1;
            int displayed = 5;

            double opacityStep = (opacityMax - opacityMin) / displayed;

            for (int i = 0; i < ItemQuantity; i++)
            {
                int distance = System.Math.Abs(Value - i);
                double opacity;

                if (distance <= displayed) { 
                    opacity = opacityMax - (distance * opacityStep); 
                }
                else { 
                    opacity = opacityMin; 
                }

                Items.Children[i].Opacity = opacity;
            }
        }

        private async void OnItemClicked(object sender, EventArgs args)
        {
            Button button = (Button)sender;

            // Turns the button's left edge into a scroll offset: its share of the strip width,
            // plus (itemWidth + 7) times that share, scaled by scrollRange and rounded.
            double itemProgressToDestination = (button.X - 7) / innerWidth;
            double scrollProgressToDestination = (button.X - 7 + ((itemWidth + 7) * itemProgressToDestination)) / innerWidth;
                
             double scrollPosition = System.Math.Round(scrollProgressToDestination * scrollRange );

            // When the tapped index differs from the selection, scroll one pixel short with events
            // muted, then unmute and make the last one-pixel step without animation, so that final
            // Scrolled event makes the selection once.
            if (System.Math.Abs(System.Math.Round(itemProgressToDestination * 11) - Value) >= 1) { 
                
                scrollEventsDisabled = true;

                // iOS and other platforms animate the scroll; Android jumps.
                switch (Device.RuntimePlatform) {
                    case Device.iOS:
                        await this.ScrollToAsync(scrollPosition - 1, 0, true);
                        break;
                    case Device.Android:
                        await this.ScrollToAsync(scrollPosition - 1, 0, false);
                        break;
                    default:
                        await this.ScrollToAsync(scrollPosition - 1, 0, true);
                        break;
                }
                scrollEventsDisabled = false;
                await this.ScrollToAsync(scrollPosition, 0, false);
            } else {
                // The tapped button is already selected, so the scroll only moves the strip and
                // OnScrollMonth handles any change as usual.
                switch (Device.RuntimePlatform) {
                    case Device.iOS:
                        await this.ScrollToAsync(scrollPosition, 0, true);
                        break;
                    case Device.Android:
                        await this.ScrollToAsync(scrollPosition, 0, false);
                        break;
                    default:
                        await this.ScrollToAsync(scrollPosition, 0, true);
                        break;
                }              
            }
                
        }
    }
}
