/*
 * Shows one question in a Xamarin.Forms page bound to a QuestionDetailViewModel, which is either
 * passed in by the caller or, if none is given, built around an empty question.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;
using Current.Models;

using Current.ViewModels;

namespace Current.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class QuestionDetailPage : ContentPage
    {
        QuestionDetailViewModel viewModel;

        public QuestionDetailPage(QuestionDetailViewModel viewModel)
        {
            InitializeComponent();
            // The field and BindingContext hold the same view model instance.
            BindingContext = this.viewModel = viewModel;
        }

        public QuestionDetailPage()
        {
            InitializeComponent();

            // Without a caller-supplied question, the page binds to one with empty Text and
            // Detail.
            var question = new Question
            {
                Text = "", Detail = "",
            };

            viewModel = new QuestionDetailViewModel(question);
            BindingContext = viewModel;
        }
    }
}
