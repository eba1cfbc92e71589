/*
 * Supplies the info page's title and a command that opens its string parameter as a URL through
 * Launcher.
 */
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Essentials;

namespace Current.ViewModels
{
    public class InfoViewModel : BaseViewModel
    {
        public InfoViewModel()
        {
            Title = "Info";
        }

        public ICommand ClickCommand =>
                new Command<string>((url) => {
                    Launcher.OpenAsync (url);
                }); 
    }
}
