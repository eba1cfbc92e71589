/*
 * Sets the page title and a command that opens a fixed web page in the system's preferred browser.
 */
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Current.ViewModels
{
    public class FeedbackViewModel : BaseViewModel
    {
        public FeedbackViewModel()
        {
            Title = "Feedback";

            SendFeedback = new Command(() => Browser.OpenAsync("https://xamarin.com/platform", BrowserLaunchMode.SystemPreferred));
        }

        public ICommand SendFeedback { get; }
    }
}
