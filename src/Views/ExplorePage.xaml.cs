/*
 * Shows a page whose bound command opens a widget page modally: iOS wraps a WidgetRootPage in a
 * transparent navigation page, and Android wraps a new instance of the given type. A canTouch flag
 * blocks further opens until the page appears again.
 */
using System;
using System.Windows.Input;

using Microsoft.AppCenter.Analytics;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Current.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ExplorePage : ContentPage
    {
        /// <summary>
        /// Bound from XAML, with the page Type to open as the command parameter.
        /// </summary>
        public ICommand OpenWidgetCommand { get; private set; }
        /// <summary>
        /// Cleared on the first open and reset only in OnAppearing, so extra taps while a widget is
        /// open do nothing.
        /// </summary>
        public bool canTouch = true;

        public ExplorePage()
        {
            InitializeComponent();

            OpenWidgetCommand = new Command<Type>(OpenWidget);

            // Lets XAML bindings find OpenWidgetCommand on the page itself.
            this.BindingContext = this;

            this.Title = "Explore";
        }

        protected override void OnAppearing()
        {
            Analytics.TrackEvent("Explore Page Opened");

            canTouch = true;
        }

        async void OpenWidget(Type pageType)
        {
            if (canTouch == true)
            {
                canTouch = false;
                switch (Device.RuntimePlatform)
                {
                    case Device.iOS:
                        NavigationPage navigationPage = new NavigationPage(new WidgetRootPage(pageType));
                        navigationPage.BackgroundColor = Color.Transparent;
                        // Popping the inner navigation stack dismisses the whole modal through
                        // CloseWidget.
                        navigationPage.Popped += OnPopped;
                        await Navigation.PushModalAsync(navigationPage, false);
                        break;
                    case Device.Android:
                        // pageType needs a public parameterless constructor and must derive from
                        // Page, or creation or the cast throws.
                        NavigationPage nav = new NavigationPage((Page)Activator.CreateInstance(pageType));
                        await Navigation.PushModalAsync(nav, true);
                        break;
                    default:
                        break;
                }
            }
            
            // Runs even when canTouch blocked the open, so every tap is tracked.
            Analytics.TrackEvent($"{pageType.Name} Clicked");
        }

        async void CloseWidget()
        {
            switch (Device.RuntimePlatform)
            {
                case Device.iOS:
                    await Navigation.PopModalAsync(false);
                    break;
                case Device.Android:
                    await Navigation.PopModalAsync(false);
                    break;
                default:
                    break;
            }
        }

        void OnPopped(object sender, NavigationEventArgs e)
        {
            CloseWidget();
        }
    }
}
