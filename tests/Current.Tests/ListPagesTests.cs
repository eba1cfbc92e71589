/*
 * Tests the list pages for boat launches, fish counts, river flows and water temperatures. Each
 * test opens a page's tile on a Phone backed by a DataServer, then checks both the bound
 * collections and the indented screen text. Expandable rows must open one at a time: tapping a
 * second row collapses the first, and tapping an open row again closes it. Other tests check four
 * things: collections change only on the main thread, a launch missing an attribute is dropped
 * even under a comma-decimal culture, a down server leaves lists empty, and no exception text
 * reaches the output.
 */
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.Linq;
using Current.Models;
using Current.ViewModels;
using Host;
using Xamarin.Forms;
using Xunit;

namespace Current.Tests
{
    public class ListPagesTests
    {
        /// <summary>
        /// Starts a fresh App on a new Phone and taps the named home tile, returning the phone with
        /// that page on top.
        /// </summary>
        private static Phone OpenTile(string tile)
        {
            Phone phone = new Phone(TextWriter.Null);
            phone.Start(new App());
            phone.Run("tap " + tile);
            return phone;
        }

        [Fact]
        public void BoatLaunchesListByLocationAndExpandOneAtATime()
        {
            using (new DataServer())
            {
                Phone phone = OpenTile("Boat Launches");
                BoatLaunchViewModel viewModel = (BoatLaunchViewModel)phone.TopPage.BindingContext;
                // Launches come back ordered by GeneralLocation, five in all.
                Assert.Equal(new[] { "Columbia River", "Columbia River", "Lake Chelan", "Lake Chelan", "Lake Chelan" }, viewModel.BoatLaunches.Select(launch => launch.GeneralLocation));
                BoatLaunch lakeside = viewModel.BoatLaunches.Single(launch => launch.Title == "Lakeside Park");
                // TitleFeeRequired appends " *" when a fee applies and a single space otherwise,
                // so the row label carries the star.
                Assert.Equal("Lakeside Park *", lakeside.TitleFeeRequired);
                Assert.Equal("Pine Point ", viewModel.BoatLaunches.Single(launch => launch.Title == "Pine Point").TitleFeeRequired);

                string screen = phone.Run("tap Lakeside Park *");
                // Each expanded detail line is indented two spaces. Elevation and depth keep one
                // decimal followed by " ft".
                Assert.Contains("  Concrete Plank\n  END OF RAMP ELEVATION\n  1079.4 ft\n  DEPTH OF WATER AT END OF RAMP\n  9.8 ft\n  OPEN\n", screen);
                // The navigation button passes the launch's coordinates and URL-encoded title to
                // the launcher as a geo query.
                Assert.Contains("Launcher: geo:0,0?q=47.8412,-120.0103(Lakeside%20Park)", phone.Run("tap Navigation Button"));

                // Opening a second launch hides the first, so only one detail block is on screen.
                screen = phone.Run("tap Pine Point");
                Assert.False(lakeside.IsVisible);
                Assert.Contains("  Gravel\n", screen);
                Assert.Contains("  CLOSED\n", screen);
                Assert.DoesNotContain("Concrete Plank", screen);

                // Tapping the open launch again collapses it, leaving no launch visible.
                Assert.DoesNotContain("Gravel", phone.Run("tap Pine Point"));
                Assert.DoesNotContain(viewModel.BoatLaunches, launch => launch.IsVisible);
            }
        }

        [Fact]
        public void ALaunchWithAMissingAttributeIsLeftOutWhateverTheCulture()
        {
            CultureInfo culture = CultureInfo.CurrentCulture;
            // German culture writes decimals with a comma. This separates the displayed numbers,
            // which follow the culture, from the parsed ones, which must not.
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                using (new DataServer())
                {
                    Phone phone = OpenTile("Boat Launches");
                    BoatLaunchViewModel viewModel = (BoatLaunchViewModel)phone.TopPage.BindingContext;
                    Assert.Equal(5, viewModel.BoatLaunches.Count);
                    // A launch whose data lacks an attribute is dropped rather than shown with
                    // blanks, which leaves five launches.
                    Assert.DoesNotContain(viewModel.BoatLaunches, launch => launch.Title == "Eagle Bend");
                    BoatLaunch lakeside = viewModel.BoatLaunches.Single(launch => launch.Title == "Lakeside Park");
                    // Elevation and depth follow the current culture, while Location keeps
                    // invariant dots inside its comma-separated coordinate pair.
                    Assert.Equal(("1079,4 ft", "9,8 ft", "47.8412,-120.0103"), (lakeside.EndOfRampElevation, lakeside.DepthOfWater, lakeside.Location));
                }
            }
            finally
            {
                // The culture is restored in finally, so a failed assertion does not leave de-DE
                // in place for other tests.
                CultureInfo.CurrentCulture = culture;
            }
        }

        [Fact]
        public void ListsFillOnTheMainThread()
        {
            using (new DataServer())
            {
                Phone phone = new Phone(TextWriter.Null);
                List<ICollection> lists = new List<ICollection>();
                bool offTheMainThread = false;
                // Records each collection and sets the flag when any change event fires while
                // Device.IsInvokeRequired is true, that is, off the main thread.
                void Watch(ICollection list)
                {
                    lists.Add(list);
                    ((INotifyCollectionChanged)list).CollectionChanged += (sender, e) => offTheMainThread |= Device.IsInvokeRequired;
                }
                // Each view model is constructed without a page. Its collection fills by the time
                // WaitIdle returns, as the assertion below checks.
                Watch(new BoatLaunchViewModel().BoatLaunches);
                Watch(new FishCountsViewModel().FishCountsCollection);
                Watch(new RiverFlowViewModel().RiverFlowCollection);
                Watch(new WaterTempViewModel().WaterTempCollection);
                Watch(new RiverLevelsViewModel().POICollection);
                phone.WaitIdle();

                // Every list must have filled; otherwise the thread flag would pass without any
                // event having been checked.
                Assert.All(lists, list => Assert.NotEmpty(list));
                Assert.False(offTheMainThread);
            }
        }

        [Fact]
        public void WithTheServerDownBoatLaunchesAndFishCountsStayEmpty()
        {
            DataServer.Down();
            Phone phone = OpenTile("Boat Launches");
            // With the server down, both lists stay empty and the failure is not written to the
            // output as an exception.
            Assert.Empty(((BoatLaunchViewModel)phone.TopPage.BindingContext).BoatLaunches);
            phone.Run("back");
            phone.Run("tap Fish Counts");
            Assert.Empty(((FishCountsViewModel)phone.TopPage.BindingContext).FishCountsCollection);
            Assert.DoesNotContain("Exception", phone.Output);
        }

        [Fact]
        public void FishCountsShowBothDamsWithDayAndYearCountsAndZeroAsZero()
        {
            using (new DataServer())
            {
                Phone phone = OpenTile("Fish Counts");
                string screen = phone.Run("tap Rocky Reach Dam");
                // The header lists both dams, then the column titles for the day count and the
                // year-to-date count.
                Assert.Contains("  Rock Island Dam\n  Rocky Reach Dam\n  Fish\n  12/13/2026\n  YTD\n", screen);
                // A zero day count prints as 0 rather than blank, and counts use thousands
                // separators.
                Assert.Contains("  Coho Jack\n  0\n  1,765\n", screen);
                Assert.Contains("  Sockeye Adult\n  301\n  51,877\n", screen);

                // Switching dams replaces the rows with the other dam's counts.
                screen = phone.Run("tap Rock Island Dam");
                Assert.Contains("  Sockeye Adult\n  412\n  62,310\n", screen);
                Assert.DoesNotContain("51,877", screen);
            }
        }

        [Fact]
        public void RiverFlowsExpandTheLatestReadingsOfOneDamAtATime()
        {
            using (new DataServer())
            {
                Phone phone = OpenTile("River Flows");
                string screen = phone.Run("tap Wells Dam");
                // Expanded rows list readings newest first. Each reading is a date, a 24-hour time
                // and a flow with thousands separators and "cfs".
                Assert.Contains("  Wells Dam\n  Date\n  Time\n  Total Flow\n  12/14/2026\n  08:00\n  61,655 cfs\n  12/14/2026\n  07:00\n  62,160 cfs\n", screen);
                RiverFlow wells = ((RiverFlowViewModel)phone.TopPage.BindingContext).RiverFlowCollection[0];
                // The model also holds a sixth reading as Time6 and Flow6, five hours earlier than
                // the first.
                Assert.Equal(("03:00", "62,280 cfs"), (wells.Time6, wells.Flow6));

                screen = phone.Run("tap Rock Island Dam");
                Assert.Contains("66,755 cfs", screen);
                Assert.DoesNotContain("61,655 cfs", screen);
                // Tapping the open dam again collapses it, so no flow values remain.
                Assert.DoesNotContain("cfs", phone.Run("tap Rock Island Dam"));
                Assert.Contains("Launcher: https://www.riverutility.example/parks-and-recreation/river-flows-and-water-temperatures", phone.Run("tap River Flow Information"));
            }
        }

        [Fact]
        public void WaterTemperaturesExpandTheLatestTemperatureOfOneSiteAtATime()
        {
            using (new DataServer())
            {
                Phone phone = OpenTile("Water Temperatures");
                string screen = phone.Run("tap Wells Dam");
                // One decimal is shown in each unit, and the two agree: 5.4 × 9/5 + 32 = 41.72,
                // shown as 41.7.
                Assert.Contains("  Wells Dam\n  5.4 °C\n  41.7 °F\n  Rocky Reach Dam\n", screen);

                screen = phone.Run("tap Rock Island Dam");
                Assert.Contains("  6.3 °C\n  43.3 °F\n", screen);
                Assert.DoesNotContain("5.4 °C", screen);
                // Another tap on the open site hides its temperatures again.
                Assert.DoesNotContain("°C", phone.Run("tap Rock Island Dam"));
                Assert.Contains("Launcher: https://www.chelanpud.org/parks-and-recreation/river-flows-and-water-temperatures", phone.Run("tap Water Temperature Information Button"));
            }
        }
    }
}
