/*
 * A horizontally scrolling day picker: one transparent button per item, labelled 1 to ItemCount,
 * laid out in a single-row grid inside this ScrollView. Start builds the items, sizes them from
 * the current Height, hooks the scroll event, renders, and animates to Value. While the user
 * scrolls, the position becomes a fraction of scrollRange and is rounded to the nearest item
 * index, which is then selected. Selecting raises OnValueChange, restyles nearby buttons and
 * shifts grid padding between left and right, all through the shared scrollRange, extraPadding and
 * basePadding fields.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Essentials;
using System.Net.Http;
using System.Threading.Tasks;


namespace Current
{
    public class DayControl : ScrollView
    {

        public List<Item> Items;
        public Grid ItemsGrid;
        public OnValueChangeDelegate OnValueChange { get; set; }
        /// <summary>
        /// Value is the zero-based index of the selected item, while Day is the one-based day
        /// number; SelectItem keeps the two in step.
        /// </summary>
        public int Value { get; set; } = 15;
        public int Day { get; set; } = 16;
        /// <summary>
        /// Defaults to the number of days in the current month, for example 30, and becomes the
        /// number of buttons.
        /// </summary>
        public int ItemCount { get; set; } = DateTime.DaysInMonth(DateTime.Now.Year, DateTime.Now.Month);
        public double ItemSize { get; set; } = 105;
        public double ItemMargin { get; set; } = 10;

        public Color ButtonColor { get; set; } = Color.White;

        /// <summary>
        /// Largest horizontal scroll offset, ContentSize.Width minus Width. Positions and
        /// percentages are converted through it, so Render must set it before any conversion.
        /// </summary>
        protected double scrollRange;
        protected string[] itemNames = Array.Empty<string>();
        /// <summary>
        /// Set while Render rebuilds and scrolls programmatically, so OnScroll ignores the scroll
        /// events that the rebuild causes.
        /// </summary>
        protected bool scrollEventDisabled = false;
        /// <summary>
        /// Total padding that DistributePadding splits between the grid's left and right edges. It
        /// starts as the view width and AdjustStyles corrects it as button widths change.
        /// </summary>
        protected double extraPadding;
        protected double basePadding;

        public DayControl()
        {
            Orientation = ScrollOrientation.Horizontal;
            HorizontalScrollBarVisibility = ScrollBarVisibility.Never;
        }

        /// <summary>
        /// This is async void, so callers cannot await it. It reads Height, Width and the caller's
        /// Padding, so call it once the view has a size.
        /// </summary>
        public async void Start()
        {
            PopulateItems(ItemCount);
            // The caller's top padding is reused as the margin on the left, top and bottom, with a
            // negative right margin.
            ItemMargin = Padding.Top;
            Padding = new Thickness()
            {
                Left = ItemMargin,
                Top = ItemMargin,
                Bottom = ItemMargin,
                Right = -ItemMargin
            };

            // Example: a Height of 120 and a margin of 10 give ItemSize = floor(120 - 20) = 100.
            ItemSize = Math.Floor(Height - (ItemMargin * 2));

            Scrolled += OnScroll;

            await Render();

            await AnimateSetValue(Value);
        }

        public void PopulateItems(int itemCount)
        {

            // Labels start at 8 percent of the control width, for example 32 for a width of 400.
            // This is the same minimum that AdjustStyles uses.
            double fontSize = Math.Floor(Width * 0.08);
            Items = new List<Item>();
            for (int i = 0; i < itemCount; i++)
            {
                Items.Add(new Item(i, i + 1, (i + 1).ToString(), ButtonColor, fontSize));
            }
            // Keeps Value a valid index when there are fewer items; for example, Value 30 with 28
            // items becomes 27.
            if (Value > itemCount - 1)
            {
                Value = itemCount - 1;
            }
        }

        public Item GetItemById(int Id)
        {
            return Items[Id];
        }

        /// <summary>
        /// This int overload picks the item whose button X is nearest the position. Distances at or
        /// above scrollRange are never chosen, and on ties the earlier item wins, so Items[0] is
        /// the fallback.
        /// </summary>
        public Item GetItemByScrollPosition(int scrollPosition)
        {
            Item closestItem = Items[0];
            double closestDistance = scrollRange;
            foreach (Item item in Items)
            {
                double thisDistance = Math.Abs(item.Button.X - scrollPosition);
                if (thisDistance < closestDistance)
                {
                    closestItem = item;
                    closestDistance = thisDistance;
                }
            }
            return closestItem;
        }

        public async Task Render()
        {
            scrollEventDisabled = true;
            // A whole view width of extra right padding makes the content wider than the view so
            // it can scroll. DistributePadding later moves this padding across as the scroll
            // advances.
            extraPadding = Width;
            basePadding = ItemMargin * 2;

            ItemsGrid = new Grid
            {
                ColumnSpacing = basePadding,
                Padding = new Thickness()
                {
                    Left = basePadding,
                    Right = basePadding + extraPadding
                },
                BackgroundColor = Color.Yellow.MultiplyAlpha(0)
            };
            ItemsGrid.RowDefinitions.Add(
                new RowDefinition()
                {
                    Height = new GridLength(1, GridUnitType.Star)
                }
            );
            for (int i = 0; i < Items.Count; i++)
            {
                ItemsGrid.ColumnDefinitions.Add(
                    new ColumnDefinition()
                    {
                        Width = new GridLength(1, GridUnitType.Auto)
                    }
                );
                // Children are added in item order, so AdjustStyles can treat child index i as
                // item index i.
                ItemsGrid.Children.Add(Items[i].Button, i, 0);
                Items[i].Button.Clicked += OnItemClicked;
            }

            Content = ItemsGrid;
            InvalidateLayout();
            Content.HorizontalOptions = LayoutOptions.Fill;

            // The range is computed from the new content before SetValue, so the selected index is
            // converted with it.
            scrollRange = ContentSize.Width - Width;
            if (Value > Items.Count - 1)
            {
                await SetValue(Items.Count - 1);
            }
            else
            {
                await SetValue(Value);
            }
            AdjustStyles();

            scrollEventDisabled = false;
        }

        private void OnScroll(object sender, ScrolledEventArgs args)
        {
            if (!scrollEventDisabled)
            {
                double scrollPosition = args.ScrollX;
                // Clamping keeps the percentage within 0 to 1, so the rounded index below stays
                // inside Items even when the reported offset overshoots.
                if (scrollPosition < 0)
                {
                    scrollPosition = 0;
                }
                if (scrollPosition > scrollRange)
                {
                    scrollPosition = scrollRange;
                }
                double percentLeft = GetScrollPercentageByPosition(scrollPosition);
                Item closestItem = GetItemByScrollPercentage(percentLeft);
                if (closestItem.Index != Value)
                {
                    SelectItem(closestItem);
                }
                // Selecting changes padding and font sizes, which can change ContentSize, so the
                // range is refreshed for the next event.
                scrollRange = ContentSize.Width - Width;
            }
        }

        //Convert a scroll position to a percentage, based on extreme limits of scroll
        public double GetScrollPercentageByPosition(double scrollPosition)
        {
            return scrollPosition / scrollRange;
        }

        //Convert the current scroll position to a percentage, based on extreme limits of scroll
        public double GetCurrentScrollPercentage()
        {
            return GetScrollPercentageByPosition(ScrollX);
        }

        //Based on a given percentage of scroll completion, select the closest matching item
        public Item GetItemByScrollPercentage(double scrollPercentage)
        {
            // Example: with 30 items and 0.5, 0.5 * 29 = 14.5. Math.Round's default
            // midpoint-to-even rounding turns that into index 14.
            int closestIndex = (int)Math.Round(scrollPercentage * (Items.Count - 1));
            return Items[closestIndex];
        }

        //Based on a given scroll position, select the closest matching item
        public Item GetItemByScrollPosition(double scrollPosition)
        {
            double scrollPercentage = GetScrollPercentageByPosition(scrollPosition);
            return GetItemByScrollPercentage(scrollPercentage);
        }

        //Get the percentage of scroll progress that would cause the content to be in a centered state, based on the given item
        public double GetScrollPercentageOfItem(Item item)
        {
            // Item 0 maps to 0 and the last item to 1; for example, item 10 of 31 gives 10 / 30 =
            // 0.333.
            return (double)item.Index / (Items.Count - 1);
        }

        //Get the current scroll position that would cause the content to be in a centered state, based on the given item
        public double GetScrollPositionOfItem(Item item)
        {
            // Continuing the example, 0.333 of a 900 range gives position 300.
            return Math.Round(GetScrollPercentageOfItem(item) * scrollRange);
        }

        //Set the wheel's newly selected item
        private void SelectItem(Item item)
        {
            // Day follows every selection, but OnValueChange fires only when the index actually
            // changes, so reselecting the same item raises nothing.
            Day = item.Index + 1;
            if (Value != item.Index)
            {
                Value = item.Index;
                OnValueChange(Value);
            }
            // AdjustStyles runs first because it corrects extraPadding for the new font widths,
            // which DistributePadding then splits.
            AdjustStyles();
            DistributePadding(GetCurrentScrollPercentage());
        }

        /// <summary>
        /// Left padding grows and right padding shrinks with the scroll fraction, while their sum
        /// stays 2 * basePadding + extraPadding. For example, base 20, extra 400 and fraction 0.25
        /// give left 120 and right 320.
        /// </summary>
        private void DistributePadding(double percentLeft)
        {
            Thickness paddingVal = new Thickness()
            {
                Left = basePadding + (percentLeft * extraPadding),
                Right = basePadding + extraPadding - (percentLeft * extraPadding)
            };
            ItemsGrid.Padding = paddingVal;

            InvalidateMeasure();
        }

        /// <summary>
        /// Buttons at distance 0, 1 and 2 from the selection get opacity 1, 0.75 and 0.5; farther
        /// buttons stay at 0.5 with the minimum font. With a width of 400 the fonts are 100, 66 and
        /// 32, or 48, 40 and 32 on Android.
        /// </summary>
        private void AdjustStyles()
        {
            double maxOpacity = 0.5;
            double maxSize = 1;
            double fontSizeMin = Math.Floor(Width * 0.08);
            double fontSizeAdjust = Math.Floor(Width * 0.25);
            if (Device.RuntimePlatform == Device.Android) {
                fontSizeAdjust = Math.Floor(Width * 0.12);
            }
            //Determine buttons in proximity
            int nearbyButtons = 2;
            //For each button nearby (with 2 nearby buttons, goes from 0.5 to 0.75 to 1)
            double opacityAdjust = (maxSize - maxOpacity) / nearbyButtons;
            double fontSizeDecrement = (fontSizeAdjust - fontSizeMin) / nearbyButtons;
            double extraPaddingAdjust = 0;

            for (int i = 0; i < ItemsGrid.Children.Count; i++)
            {
                int distance = Math.Abs(Value - i);
                Button button = (Button)ItemsGrid.Children[i];
                double opacity = maxOpacity;
                double fontSize = fontSizeMin;
                if (distance <= nearbyButtons)
                {
                    opacity = maxSize - (distance * opacityAdjust);
                    fontSize = fontSizeAdjust - (distance * fontSizeDecrement);
                }
                button.Opacity = opacity;
                // Only buttons whose font size changes are remeasured. Their width growth is taken
                // off extraPadding, so the total content width stays roughly constant as fonts
                // change.
                if (!button.FontSize.Equals(fontSize))
                {
                    var sizeRequestBefore = button.Measure(Width, ItemSize);
                    double buttonWidthBefore = sizeRequestBefore.Request.Width;
                    button.FontSize = fontSize;
                    var sizeRequestAfter = button.Measure(Width, ItemSize);
                    double buttonWidthAfter = sizeRequestAfter.Request.Width;
                    extraPaddingAdjust -= (buttonWidthAfter - buttonWidthBefore);
                }
            }
            extraPadding += extraPaddingAdjust;
        }

        //Matches the clicked button with its item, then scrolls until the item is centered
        private async void OnItemClicked(object sender, EventArgs args)
        {
            Button button = (Button)sender;
            // TabIndex was set to the item index when the button was built, so it serves as the
            // lookup key here.
            Item item = Items[button.TabIndex];
            double scrollPositionBeforeAnimate;
            double scrollPosition;
            // The target is recomputed after each animated scroll because selection during the
            // scroll moves padding and scrollRange. The loop repeats until the target no longer
            // moves.
            do
            {
                scrollPositionBeforeAnimate = GetScrollPositionOfItem(item);
                switch (Device.RuntimePlatform)
                {
                    case Device.iOS:
                        await ScrollToAsync(scrollPositionBeforeAnimate, 0, true);
                        break;
                    case Device.Android:
                        await ScrollToAsync(scrollPositionBeforeAnimate, 0, true);
                        break;
                    default:
                        await ScrollToAsync(scrollPositionBeforeAnimate, 0, true);
                        break;
                }
                scrollPosition = GetScrollPositionOfItem(item);
            } while (!scrollPositionBeforeAnimate.Equals(scrollPosition));
        }

        /// <summary>
        /// SelectItem runs first so Value already holds the new index when UpdateScroll reads
        /// Items[Value]; AnimateSetValue does the same with an animated scroll.
        /// </summary>
        public async Task SetValue(int itemIndex)
        {
            SelectItem(Items[itemIndex]);
            await UpdateScroll();
        }

        public async Task AnimateSetValue(int itemIndex)
        {
            SelectItem(Items[itemIndex]);
            await AnimateUpdateScroll();
        }

        public async Task UpdateScroll()
        {
            double scrollPosition = GetScrollPositionOfItem(Items[Value]);
            await ScrollToAsync(scrollPosition, 0, false);
        }

        public async Task AnimateUpdateScroll()
        {
            double scrollPosition = GetScrollPositionOfItem(Items[Value]);
            await ScrollToAsync(scrollPosition, 0, true);
        }


        public class Item
        {
            public int Index;
            public double Value;
            public string Label;
            public Button Button;
            /// <summary>
            /// The button has a fully transparent background, fills its row vertically, and stores
            /// Index as TabIndex for OnItemClicked. PopulateItems passes the one-based day number
            /// as Value and its text as Label.
            /// </summary>
            public Item(int Index, double Value, string Label, Color Color, double FontSize)
            {
                this.Index = Index;
                this.Value = Value;
                this.Label = Label;
                Button = new Button
                {
                    Text = Label,
                    TextColor = Color,
                    FontFamily = "SFCompactDisplay-Ultralight",
                    FontSize = FontSize,
                    TabIndex = Index,
                    BackgroundColor = Color.Green.MultiplyAlpha(0),
                    VerticalOptions = LayoutOptions.Fill
                };
            }
        }
    }
}
