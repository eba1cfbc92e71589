/*
 * Xamarin.Forms page code-behind; the constructor only loads the XAML layout.
 */
using System.Timers;

using Xamarin.Forms;
using Current.Services;
using Current.Models;
using Xamarin.Forms.Xaml;

namespace Current.Views
{
    public partial class MyPage : ContentPage
    {
        public MyPage()
        {
            // Named XAML elements are null until this call.
            InitializeComponent();
        }
    }
}
