/*
 * Creates a page of the given type by reflection and pushes it from a transparent host page,
 * blocking until the push finishes.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Current.Views
{
    public class WidgetRootPage : ContentPage
    {
        public WidgetRootPage(Type pageType)
        {
            BackgroundColor = Color.Transparent;
            var widgetPage = (Page)Activator.CreateInstance(pageType);
            Task.WaitAll(Navigation.PushAsync(widgetPage));
        }
    }
}
