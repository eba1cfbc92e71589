/*
 * Code-behind for an info page that logs analytics events and opens the device's mail or messaging
 * app through the Xamarin.Essentials Launcher. The email handler checks that a mailto URI can be
 * opened before launching it, otherwise showing an alert.
 */
using Microsoft.AppCenter.Analytics;
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Current.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class InfoPage : ContentPage
    {
        public InfoPage()
        {
            InitializeComponent();
        }

        async void EmailButtonClicked(object sender, EventArgs e)
        {
            Analytics.TrackEvent("Feedback Button Clicked");
            string toEmailAddress = "appsupport@riverbend-utility.example";
            string emailSubject = "Current App Feedback";
            // The check guards the launch, so devices without a mail client get the alert instead
            // of a failed open.
            if (await Launcher.CanOpenAsync(new Uri(string.Format("mailto:{0}?subject={1}", toEmailAddress, emailSubject))))
            {
                await Launcher.OpenAsync(new Uri(string.Format("mailto:{0}?subject={1}", toEmailAddress, emailSubject)));
            }
            else
            {
                await DisplayAlert("Uh, Oh!", "We could not find an email client :(", "Ok");
            }
        }

        /// <summary>
        /// This runs each time the page is shown, so the event counts views, not page
        /// constructions.
        /// </summary>
        protected override void OnAppearing()
        {
            Analytics.TrackEvent("Info Page Opened");
        }

        void TextButtonClicked(object sender, EventArgs e)
        {
            string phoneNumber = "5555550123";

            // Both branches launch the same sms URI; on any other platform the tap does nothing.
            if (Device.RuntimePlatform == Device.iOS)
            {
                Launcher.OpenAsync(new Uri($"sms:{phoneNumber}"));
            }
            else if (Device.RuntimePlatform == Device.Android)
            {
                Launcher.OpenAsync(new Uri($"sms:{phoneNumber}"));
            }
        }
    }
}
