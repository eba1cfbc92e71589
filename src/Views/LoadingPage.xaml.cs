/*
 * Shows a loading screen while the lake-levels view model downloads its data, then either pops
 * itself off the modal stack or, if the download fails, pushes a fatal error modal built from the
 * view model's error message and detail.
 */
namespace Current.Views
{
    using Current.Modals;
    using Current.ViewModels;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoadingPage : ContentPage
    {
        private readonly LakeLevelsViewModel _viewModel;
        public string LoadingText { get; set; }

        public LoadingPage(string loadingText, LakeLevelsViewModel viewModel)
        {
            _viewModel = viewModel;
            // When data is already loaded, binding and InitializeComponent are skipped, so the
            // page's XAML content is never built.
            if (_viewModel.Loaded)
            {
                return;
            }

            BindingContext = this;
            LoadingText = loadingText;
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // DownloadData returns a bool synchronously, so the page waits on it before choosing
            // which way to navigate.
            if (!_viewModel.DownloadData())
            {
                ShowErrorModal();
            }
            else
            {
                CloseThisPage();
            }
        }

        private async void CloseThisPage()
        {
            await Navigation.PopModalAsync();
        }

        private async void ShowErrorModal()
        {
            var modal = new FatalErrorModal(_viewModel.ErrorMessage, _viewModel.ErrorDetail);
            await Navigation.PushModalAsync(modal, false);
        }
    }
}
