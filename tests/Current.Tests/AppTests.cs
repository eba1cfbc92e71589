/*
 * Starts the app on a Phone host whose log goes to TextWriter.Null and checks the screen text it
 * returns: the tabbed start page with its six tiles, a tile opened modally by a scripted tap and
 * closed by "back", and a "resume" command that reloads an open Lake Levels page. The tests that
 * load data depend on CURRENT_DATA_URL, which DataServer sets.
 */
using System.IO;
using Current.Controls;
using Current.Views;
using Host;
using Xamarin.Forms;
using Xunit;

namespace Current.Tests
{
    public class AppTests
    {
        [Fact]
        public void StartShowsTheExploreAndInfoTabsAndTheSixTiles()
        {
            Phone phone = new Phone(TextWriter.Null);
            string screen = phone.Start(new App());

            // The main page must be a HideableTabbedPage holding exactly the Explore page and then
            // the Info page, and the rendered tab bar marks the selected tab with an asterisk.
            HideableTabbedPage tabs = Assert.IsType<HideableTabbedPage>(phone.App.MainPage);
            Assert.Collection(tabs.Children, page => Assert.IsType<ExplorePage>(page), page => Assert.IsType<InfoPage>(page));
            Assert.Contains("Tabs: *Explore | Info", screen);
            foreach (string tile in new[] { "Lake Levels", "River Levels", "Boat Launches", "River Flows", "Water Temperatures", "Fish Counts" })
            {
                Assert.Contains("[" + tile + "]", screen);
            }
        }

        [Fact]
        public void ATileOpensItsPageModallyAndBackClosesIt()
        {
            // The server is up only inside this block, so the tapped page loads the sample files,
            // and disposing it closes the listener.
            using (new DataServer())
            {
                Phone phone = new Phone(TextWriter.Null);
                phone.Start(new App());

                string output = phone.Run("tap Boat Launches");
                // A tile is pushed as one modal NavigationPage whose current page is the tile's
                // page, and the tap is also logged through the Analytics stub.
                NavigationPage navigationPage = Assert.IsType<NavigationPage>(Assert.Single(phone.ModalStack));
                Assert.IsType<BoatLaunchPage>(navigationPage.CurrentPage);
                Assert.Contains("Analytics: BoatLaunchPage Clicked", output);

                phone.Run("back");
                Assert.Empty(phone.ModalStack);
                Assert.IsType<ExplorePage>(phone.TopPage);
            }
        }

        [Fact]
        public void ResumeMakesAnOpenLakeLevelsPageLoadAgain()
        {
            Phone phone = new Phone(TextWriter.Null);
            phone.Start(new App());
            // With the data URL on a dead port, the first load fails and the view model stays not
            // Loaded.
            DataServer.Down();
            phone.Run("tap Lake Levels");
            LakeLevelsPage page = (LakeLevelsPage)((NavigationPage)phone.ModalStack[0]).CurrentPage;
            Assert.False(((ViewModels.LakeLevelsViewModel)page.BindingContext).Loaded);

            // The server starts only after the failure, so a Loaded view model here can only come
            // from the reload that "resume" triggers.
            using (new DataServer())
            {
                string output = phone.Run("resume");
                Assert.Contains("LakeLevelsPage:LoadData<Message>", output);
                Assert.True(((ViewModels.LakeLevelsViewModel)page.BindingContext).Loaded);
            }
        }
    }
}
