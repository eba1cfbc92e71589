/*
 * Modal page that shows a loading message and, each time it appears, asks the shared lake-levels
 * view model to download data, then either pops itself or pushes an error modal built from the
 * view model's error message and detail.
 */
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Current.Services;
using Current.ViewModels;
using Current.Controls;
using SkiaSharp.Views.Forms;
using SkiaSharp;

namespace Current.Modals
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoadingModal : ContentPage
    {
        private LakeLevelsViewModel _viewModel;


        public string LoadingText { get; set; }

        public LoadingModal(string loadingText, LakeLevelsViewModel viewModel)
        {
            _viewModel = viewModel;
            // When the view model already reports Loaded, the constructor stops here, so no
            // binding context, loading text or XAML components are set up.
            if (_viewModel.Loaded) return;
            BindingContext = this;
            LoadingText = loadingText;
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            Console.WriteLine("LoadingModal:OnAppearing()");
            base.OnAppearing();

            // Loads through the view model as LoadingPage does; on failure the error modal shows.
            bool result = _viewModel.DownloadData();
            Console.WriteLine("LoadingModal:OnAppearing():@_.GetData->result: "+result);
            if (!result) ShowErrorModal();
            else
                CloseThisModal();
        }

        private async void CloseThisModal()
        {
            Console.WriteLine("LoadingModal:CloseThisModal()");
            // Removes this page from the modal stack without animation.
            await Navigation.PopModalAsync(false);
        }

        private async void ShowErrorModal()
        {
            FatalErrorModal modal = new FatalErrorModal(_viewModel.ErrorMessage,_viewModel.ErrorDetail);
            await Navigation.PushModalAsync(modal, false);
        }
    }
}
