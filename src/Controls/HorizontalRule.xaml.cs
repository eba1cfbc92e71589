/*
 * Draws a dashed horizontal line as a row of BoxView dashes, each placed in its own column of
 * PathGrid, which comes from the XAML half of this partial class. On each size allocation it works
 * out how many dashes fit the width, and it rebuilds the dashes only when that count changes. Each
 * dash's colour follows LineColor, and GapLength sets the grid's column spacing.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Current.Controls
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class HorizontalRule : ContentView
	{
        public static readonly BindableProperty LineColorProperty =
            BindableProperty.Create(nameof(LineColor), typeof(Color), typeof(HorizontalRule), 
                defaultValue: Color.Black, 
                defaultBindingMode: BindingMode.OneWay,
                propertyChanged: LineColorPropertyChanged);

        public Color LineColor
        {
            get => (Color)GetValue(LineColorProperty);
            set => SetValue(LineColorProperty, value);
        }

        static void LineColorPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            // Pushes the new colour straight onto every existing dash as well as through each
            // dash's binding. The cast assumes every child of PathGrid is a BoxView.
            foreach (var c in ((HorizontalRule)bindable).PathGrid.Children)
            {
                ((BoxView)c).Color = (Color)newValue;
            }
        }


        public static readonly BindableProperty DashLengthProperty =
            BindableProperty.Create(nameof(DashLength), typeof(double), typeof(HorizontalRule),
                defaultValue: 4.0,
                defaultBindingMode: BindingMode.OneWay,
                propertyChanged: DashLengthPropertyChanged);

        public double DashLength
        {
            get => (double)GetValue(DashLengthProperty);
            set => SetValue(DashLengthProperty, value);
        }

        static void DashLengthPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
        }



        public static readonly BindableProperty GapLengthProperty =
            BindableProperty.Create(nameof(GapLength), typeof(double), typeof(HorizontalRule),
                defaultValue: 4.0,
                defaultBindingMode: BindingMode.OneWay,
                propertyChanged: GapLengthPropertyChanged);

        public double GapLength
        {
            get => (double)GetValue(GapLengthProperty);
            set => SetValue(GapLengthProperty, value);
        }
        /// <summary>
        /// The new gap takes effect at once as column spacing, but the dash count is only
        /// recomputed on the next size allocation.
        /// </summary>
        static void GapLengthPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            ((HorizontalRule)bindable).PathGrid.ColumnSpacing = (double)newValue;
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);

            if (width <= 0) { return; } // Invalid or initial values

            // With width 100 and the default lengths of 4 and 4, (100 − 4) / 8 = 12 dashes. The
            // result is rounded to the nearest whole number. A width below DashLength gives a zero
            // or negative count, so the loop adds no dashes.
            var numberOfDashes = (int)Math.Round((width - DashLength) / (DashLength + GapLength));

            // Skips the rebuild on layout passes that leave the count unchanged.
            if (PathGrid.Children.Count == numberOfDashes) { return; } // Already right

            PathGrid.Children.Clear();

            for (var i = 0; i < numberOfDashes; i++)
            {
                var dash = new BoxView()
                {
                    BindingContext = this,
                };

                // Binding to this control keeps dashes in step with later LineColor changes.
                dash.SetBinding(BoxView.ColorProperty, nameof(LineColor));

                PathGrid.Children.Add(dash, i, 0);
            }
        }

        public HorizontalRule ()
		{
			InitializeComponent ();
		}
	}
}
