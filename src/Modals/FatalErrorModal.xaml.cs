/*
 * Displays a modal page whose bindings read an error message and detail from the page itself, with
 * a retry handler that only dismisses the modal, without animation.
 */
using System;
using System.ComponentModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Current.Modals
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FatalErrorModal : ContentPage, INotifyPropertyChanged
    {

        public string ErrorMessage
        {
            get;
            set;
        }
        public string ErrorDetail
        {
            get;
            set;
        }

        public FatalErrorModal(string errorMessage, string errorDetail)
        {
            // Values are assigned before InitializeComponent because these auto-properties raise
            // no change notification, so later assignments would not reach the bindings.
            this.BindingContext = this;
            this.ErrorMessage = errorMessage;
            this.ErrorDetail = errorDetail;

            InitializeComponent();
        }

        private async void OnRetryButtonClicked(object sender, EventArgs args)
        {
            await Navigation.PopModalAsync(false);
        }
    }
}
