using System;
using Xamarin.Forms;

namespace Current.Views
{
    /// <summary>
    /// Base page of the widget pages.
    /// </summary>
    public class WidgetBasePage : ContentPage
    {
        /// <summary>
        /// The layout that holds the page's content, set by the page itself.
        /// </summary>
        public View LayoutWrapper { get; set; }

        /// <summary>
        /// Runs the handler whenever the user taps the view.
        /// </summary>
        public void AddTouchOverlay(View view, EventHandler handler)
        {
            TapGestureRecognizer tapGestureRecognizer = new TapGestureRecognizer();
            tapGestureRecognizer.Tapped += handler;
            view.GestureRecognizers.Add(tapGestureRecognizer);
        }
    }
}
