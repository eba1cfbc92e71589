/*
 * Tests the Info tab's links and buttons, the question detail page, the info and fatal-error
 * modals, loading screens retried against a server that is down and then up, MyPage's forecast
 * figures, and the feedback command. Most checks read the screen text that Phone returns, or the
 * lines that the Xamarin.Essentials stubs print when asked to open an address.
 */
using System.IO;
using System.Linq;
using Current.Modals;
using Current.Models;
using Current.Services;
using Current.ViewModels;
using Current.Views;
using Host;
using Xamarin.Forms;
using Xunit;

namespace Current.Tests
{
    public class InfoAndScreensTests
    {
        [Fact]
        public void InfoLinksAndButtonsOpenTheirAddresses()
        {
            Phone phone = new Phone(TextWriter.Null);
            phone.Start(new App());
            string screen = phone.Run("tap Info");
            // Rendered text comes out one element per line, in screen order.
            Assert.Contains("We want to hear from you!\nSend Feedback\nSend Text\n", screen);

            // The Launcher stub prints the address it is given, so each tap is checked through the
            // output of Phone.Run.
            Assert.Contains("Launcher: https://www.riverbend-utility.example/parks-and-recreation/river-conditions", phone.Run("tap River Conditions"));
            Assert.Contains("Launcher: https://www.riverbend-utility.example/about-us/app", phone.Run("tap Current App Info"));
            Assert.Contains("Launcher: mailto:appsupport@riverbend-utility.example?subject=Current App Feedback", phone.Run("tap Send Feedback"));
            Assert.Contains("Launcher: sms:5555550123", phone.Run("tap Send Text"));
        }

        [Fact]
        public void QuestionDetailPageShowsAStoredQuestionAndItsAnswer()
        {
            Phone phone = new Phone(TextWriter.Null);
            // Result blocks until the store's task finishes, and the question is picked by its
            // exact text.
            Question question = new QuestionDataStore().GetQuestionsAsync().Result.First(q => q.Text == "What is the definition of full lake or full pool?");
            string screen = phone.Show(new QuestionDetailPage(new QuestionDetailViewModel(question)));
            Assert.Contains("What is the definition of full lake or full pool?\n", screen);
            Assert.Contains("full pool has been defined by the Project License as 1,098 feet", screen);

            // A page built with no question shows an empty title.
            Assert.Contains("Title: \n", phone.Show(new QuestionDetailPage()));
        }

        [Fact]
        public void ModalsShowTheirTextAndTheirButtonClosesThem()
        {
            Phone phone = new Phone(TextWriter.Null);
            string screen = phone.Show(new InfoModal("About the gauge", "<p>Measured daily.</p>"));
            Assert.Contains("About the gauge\n", screen);
            Assert.Contains("Measured daily.", screen);
            // The modal's button pops it, leaving the modal stack empty.
            phone.Run("tap Done");
            Assert.Empty(phone.ModalStack);

            screen = phone.Show(new FatalErrorModal("Something went wrong.", "No data."));
            // The error modal shows a fixed heading, then both messages, then its Retry button.
            Assert.Contains("Uh oh.\nSomething went wrong.\nNo data.\nRetry\n", screen);
            phone.Run("tap Retry");
            Assert.Empty(phone.ModalStack);
        }

        [Fact]
        public void LoadingScreensLoadThroughTheViewModelAndShowErrors()
        {
            Phone phone = new Phone(TextWriter.Null);
            LakeLevelsViewModel viewModel = new LakeLevelsViewModel(new Gauge());
            DataServer.Down();
            // With no server, loading fails and a FatalErrorModal becomes the top page. Retrying
            // while the server is still down ends on another error modal.
            phone.Show(new LoadingModal("Loading Data", viewModel));
            Assert.IsType<FatalErrorModal>(phone.TopPage);
            phone.Run("tap Retry");
            Assert.IsType<FatalErrorModal>(phone.TopPage);

            using (new DataServer())
            {
                // With the server up, Retry loads the view model and leaves no modal open.
                phone.Run("tap Retry");
                Assert.Empty(phone.ModalStack);
                Assert.True(viewModel.Loaded);
                // A LoadingPage with a fresh view model also loads without leaving a modal behind.
                phone.Show(new LoadingPage("Loading Data", new LakeLevelsViewModel(new Gauge())));
                Assert.Empty(phone.ModalStack);
            }
        }

        [Fact]
        public void MyPageShowsItsForecastBadge()
        {
            // MyPage shows 1,233.0 followed by a FORECASTED badge with 1,221.3.
            Assert.Contains("1,233.0\nFORECASTED\n1,221.3\n", new Phone(TextWriter.Null).Show(new MyPage()));
        }

        [Fact]
        public void SendFeedbackOpensItsPageInTheBrowser()
        {
            Phone phone = new Phone(TextWriter.Null);
            FeedbackViewModel viewModel = new FeedbackViewModel();
            StringWriter output = new StringWriter();
            // The Browser stub writes to Console rather than through the Phone, so Console.Out is
            // swapped for a StringWriter while the command runs and is restored afterwards.
            TextWriter console = System.Console.Out;
            System.Console.SetOut(output);
            viewModel.SendFeedback.Execute(null);
            System.Console.SetOut(console);
            Assert.Equal("Feedback", viewModel.Title);
            Assert.Contains("Browser: https://xamarin.com/platform", output.ToString());
        }
    }
}
