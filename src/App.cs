using Current.Controls;
using Current.Views;
using Xamarin.Forms;

namespace Current
{
    public class App : Application
    {
        public App()
        {
            MainPage = new HideableTabbedPage
            {
                Children =
                {
                    new ExplorePage(),
                    new InfoPage()
                }
            };
        }

        /// <summary>
        /// Asks an open page to load its data again.
        /// </summary>
        protected override void OnResume()
        {
            MessagingCenter.Send(this, "LoadData");
        }
    }
}
