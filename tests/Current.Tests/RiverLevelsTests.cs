/*
 * Drives the River Levels page, whose first open ends on a FatalErrorModal even with the server
 * up. Retry brings up the page, and Toggle View switches between a web view and a table of points.
 * Tapping a column header re-sorts the table, which is checked by the order of the indented name,
 * type and level lines.
 */
using System.IO;
using Current.Modals;
using Current.Views;
using Host;
using Xunit;

namespace Current.Tests
{
    public class RiverLevelsTests
    {
        /// <summary>
        /// Gets past the first-load error with Retry and switches to the table, so the sort tests
        /// start from the table view.
        /// </summary>
        private static Phone OpenTable()
        {
            Phone phone = new Phone(TextWriter.Null);
            phone.Start(new App());
            phone.Run("tap River Levels");
            phone.Run("tap Retry");
            phone.Run("tap Toggle View");
            return phone;
        }

        [Fact]
        public void TheMapsFailedLoadShowsTheErrorAndTheTableShowsThePoints()
        {
            using (new DataServer())
            {
                Phone phone = new Phone(TextWriter.Null);
                phone.Start(new App());
                string screen = phone.Run("tap River Levels");
                Assert.IsType<FatalErrorModal>(phone.TopPage);
                Assert.Contains("Something went wrong.", screen);

                phone.Run("tap Retry");
                Assert.IsType<RiverLevelsPage>(phone.TopPage);
                screen = phone.Run("tap Toggle View");
                Assert.Contains("NAME\nTYPE\nLEVEL(ft)\n  River Mile 515\n  River Mile\n  779.4\n  Chelan Falls\n  Park\n  707.2\n", screen);
                // A second toggle returns to the web view.
                Assert.Contains("WebView:", phone.Run("tap Toggle View"));
                Assert.Contains("Launcher: https://www.dornerio.org/parks-and-recreation/river-conditions", phone.Run("tap River Level Information"));
            }
        }

        [Fact]
        public void TappingNameSortsTheTableByName()
        {
            using (new DataServer())
            {
                string screen = OpenTable().Run("tap NAME");
                // The expected lines are in alphabetical order, unlike the default order, which
                // starts at River Mile 515.
                Assert.Contains("  Beebe Bridge\n  Bridge\n  708.3\n  Chelan Falls\n  Park\n  707.2\n  Daroga Park\n  Park\n  780.6\n  Entiat Park\n", screen);
            }
        }

        [Fact]
        public void TappingTypeSortsTheTableByType()
        {
            using (new DataServer())
            {
                string screen = OpenTable().Run("tap TYPE");
                // Sorted by type, Boat Launch comes before Bridge and Park, so Entiat Park moves
                // ahead of Beebe Bridge.
                Assert.Contains("  Entiat Park\n  Boat Launch\n  706.8\n  Beebe Bridge\n  Bridge\n  708.3\n  Chelan Falls\n  Park\n", screen);
            }
        }
    }
}
