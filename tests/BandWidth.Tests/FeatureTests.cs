/*
 * Drives the app through PhoneTest's scripted phone, whose Run commands tap, pick, hold and open
 * app-bar or menu entries. Each test then checks the server lists, settings, favorites, map and
 * outside tasks through the page's named controls, the isolated-storage settings, the saved
 * history and the captured Output and Requests text. The location comes from the PHONE_LOCATION
 * environment variable, set before Start or before the step that needs a fix. Favorites, toggles
 * and results saved in isolated storage carry over to a later Start within the same test.
 */
using System;
using System.Device.Location;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Windows.Media;
using Microsoft.Phone.Controls.Maps;
using Xunit;

namespace BandWidth.Tests
{
    public class FeatureTests : PhoneTest
    {
        /// <summary>
        /// Latitude and longitude, comma-separated, in the form PHONE_LOCATION is read; the first
        /// test expects the Chicago server to be 0 miles from it.
        /// </summary>
        const string Chicago = "41.8781,-87.6298";

        [Fact]
        public void GpsListHoldsTheNearServersNearestFirstWideningTheRadiusAndClosestNamesTheNearest()
        {
            Environment.SetEnvironmentVariable("PHONE_LOCATION", Chicago);
            var phone = Start(false, true);

            // Within 400 miles only Chicago, within 600 Atlanta too: the radius grows to 800.
            Assert.Equal(new[] { "Chicago, IL", "Atlanta, GA", "New York, NY" },
                MainPageOf(phone).listPicker.Items.Cast<GPSLocation>().Select(s => s.Name));
            // App-bar button 2 reports the closest server, which must be the first entry of the
            // list checked above.
            phone.Run("appbar 2");
            Assert.Contains("GPS: The closest server to you is : Chicago, IL US - 0 Miles away.", Output.ToString());

            // Over the Pacific the first scans find no server at all.
            Environment.SetEnvironmentVariable("PHONE_LOCATION", "0,-150");
            Assert.Equal("San Francisco, CA", ((GPSLocation)MainPageOf(Start()).listPicker.SelectedItem).Name);
        }

        [Fact]
        public void DistanceChosenBeforeAnyLocationFixLeavesTheListEmpty()
        {
            var phone = Start(false, true);

            // This test sets no PHONE_LOCATION, so the distance is picked with no fix to search
            // around, and no server may be listed.
            phone.Run("pick numberofservers 1");

            Assert.Empty(MainPageOf(phone).listPicker.Items);
        }

        [Fact]
        public void SettingsPickTheFileAndTheDistanceAndGpsOffTurnsToTheFixedList()
        {
            Environment.SetEnvironmentVariable("PHONE_LOCATION", Chicago);
            var phone = Start(false, true);
            MainPage page = MainPageOf(phone);

            // Index 2 of the file sizes selects the large files: the download becomes
            // random1000x1000.jpg and the upload payload usize grows to 0x40000 (262144) bytes.
            phone.Run("pick filesize 2");
            Assert.Contains("Notice: Using large files for testing", Output.ToString());
            phone.Run("tap button1");
            Assert.Contains("GET /chicago/random1000x1000.jpg", Requests.ToString());
            Assert.Equal(0x40000, page.usize.Length);

            // Index 3 of the distances widens the search from Chicago to four servers, the fourth
            // of which is Dallas.
            phone.Run("pick numberofservers 3");
            Assert.Equal(4, page.listPicker.Items.Count);
            Assert.Equal("Dallas, TX", ((GPSLocation)page.listPicker.Items[3]).Name);

            // Map logging is turned on first, so the checks below show that switching GPS off both
            // unchecks and disables it, shows the fixed list of 20 servers and stores false under
            // gps.
            phone.Run("tap MapLogToggle");
            phone.Run("tap GpsToggle");
            Assert.Equal(System.Windows.Visibility.Visible, page.listPickerNOGPS.Visibility);
            Assert.Equal(20, page.listPickerNOGPS.Items.Count);
            Assert.False(page.MapLogToggle.IsChecked.Value || page.MapLogToggle.IsEnabled);
            Assert.Equal(false, IsolatedStorageSettings.ApplicationSettings["gps"]);
        }

        [Fact]
        public void MapLoggingTakesAFreshFixBeforeATestAndStoresItWithTheResult()
        {
            Environment.SetEnvironmentVariable("PHONE_LOCATION", Chicago);
            var phone = Start(false, true);
            phone.Run("tap MapLogToggle");
            // Turning map logging on enables menu entry 4, which then reads map results without
            // (disabled).
            Assert.Contains("4[map results]", Output.ToString());

            // The fix moves after start, so the location saved with the result must be the one
            // taken when the test begins, not the one taken at start.
            Environment.SetEnvironmentVariable("PHONE_LOCATION", "41.9,-87.7");
            phone.Run("tap button1");

            Assert.Equal(new GeoCoordinate(41.9, -87.7), HistoryList.GetHistory().Single().Location);

            // With no location at all, the test refuses to run and the start button stays usable.
            Environment.SetEnvironmentVariable("PHONE_LOCATION", null);
            phone.Run("tap button1");
            Assert.Contains("Notice: You need to enable GPS Location", Output.ToString());
            Assert.True(MainPageOf(phone).button1.IsEnabled);
        }

        [Fact]
        public void MapPinsTheNewestResultAtEachPlaceShadedBySpeedAndATappedPinComesToTheFront()
        {
            var home = new GeoCoordinate(41.8781, -87.6298);
            // Two Chicago results a day apart and one Dallas result are saved; only the newer
            // Chicago result (5 down, 5 up) may get a pin.
            HistoryList.SavetoIsolated(new History("Chicago, IL - US", 1, 1, 50, DateTime.Now.AddDays(-1), "WiFi", 0, home), "history");
            HistoryList.SavetoIsolated(new History("Dallas, TX - US", 90, 10, 50, DateTime.Now, "Contoso", 800, new GeoCoordinate(32.7767, -96.797)), "history");
            HistoryList.SavetoIsolated(new History("Chicago, IL - US", 5, 5, 50, DateTime.Now, "WiFi", 0, home), "history");
            Environment.SetEnvironmentVariable("PHONE_LOCATION", Chicago);
            var phone = Start(false, true);
            phone.Run("tap MapLogToggle");

            phone.Run("menu 4");

            var map = ((Map)phone.Page).map;
            // The Dallas pin comes first and the Chicago pin second, each with its own brush
            // colour.
            Assert.Equal(new[] { "#FF330000", "#FF1A0000" }, map.Children.Cast<Pushpin>().Select(p => ((SolidColorBrush)p.Background).Color.ToString()));
            Assert.Contains("D: 90.00 U: 10.00 Contoso", ((Pushpin)map.Children[0]).Content.ToString());
            Assert.Contains("D: 5.00 U: 5.00 WiFi", ((Pushpin)map.Children[1]).Content.ToString());
            Pushpin first = (Pushpin)map.Children[0];
            // Tapping child 0 moves it to the end of Children, which is drawn last and so sits on
            // top.
            phone.Run("tap map 0");
            Assert.Same(first, map.Children[1]);
        }

        [Fact]
        public void MapWithoutAStoredLocationSaysSo()
        {
            var phone = Start(false, true);
            phone.Run("tap MapLogToggle");

            phone.Run("menu 4");

            Assert.Contains("message: There is no location data", Output.ToString());
        }

        [Fact]
        public void FavoriteIsSavedAfterConfirmationSelectedAtTheNextStartAndRemoved()
        {
            var phone = Start(false, false);
            // Index 5 of the fixed list is Atlanta; Answer(true) is given before app-bar button 0
            // asks for confirmation of the new favorite.
            phone.Run("pick listPickerNOGPS 5");
            Answer(true);
            phone.Run("appbar 0");
            Assert.Contains("Are you sure you want to change your favorite to Atlanta, GA - USA ?", Questions.Last());

            // A fresh start selects the stored favorite and offers menu entry 0 to remove it.
            phone = Start();
            Assert.Equal(5, MainPageOf(phone).listPickerNOGPS.SelectedIndex);
            Assert.Contains("0[remove favorite]", Output.ToString());

            // Started with GPS on, the favorite of the fixed list is selected once GPS is off.
            Environment.SetEnvironmentVariable("PHONE_LOCATION", Chicago);
            // This tap turns GPS on and is remembered, so the next Start opens with GPS on and the
            // tap after it turns GPS off again.
            phone.Run("tap GpsToggle");
            phone = Start();
            phone.Run("tap GpsToggle");
            Assert.Equal(5, MainPageOf(phone).listPickerNOGPS.SelectedIndex);

            // Confirming the removal deletes the setting and disables the menu entry; map results
            // stays disabled because map logging was never turned on.
            Answer(true);
            phone.Run("menu 0");
            Assert.False(IsolatedStorageSettings.ApplicationSettings.Contains("favorite"));
            Assert.EndsWith("0[remove favorite (disabled)] 1[about] 2[feedback] 3[rate] 4[map results (disabled)]" + Environment.NewLine, Output.ToString());
        }

        [Fact]
        public void FavoriteWithGpsIsRefusedPast400Miles()
        {
            Environment.SetEnvironmentVariable("PHONE_LOCATION", Chicago);
            var phone = Start(false, true);
            // Index 2 of the Chicago list is New York, which the first test lists only once the
            // radius reaches 800 miles.
            phone.Run("pick listPicker 2");

            phone.Run("appbar 0");

            Assert.Contains("Notice: You can only select a favorite server within 400 miles of you.", Output.ToString());
            Assert.False(IsolatedStorageSettings.ApplicationSettings.Contains("favorite"));
        }

        [Fact]
        public void FavoriteWithGpsIsTheSameServerAfterAMoveAndIsKeptWithGpsOff()
        {
            Environment.SetEnvironmentVariable("PHONE_LOCATION", "51.5074,-0.1278");
            var phone = Start(false, true);
            // The favorite is chosen at one fix; after a move to a second fix, a new Start must
            // still select the server it names.
            phone.Run("pick listPicker 1");
            Answer(true);
            phone.Run("appbar 0");

            Environment.SetEnvironmentVariable("PHONE_LOCATION", "53.4808,-2.2426");
            phone = Start();
            Assert.Equal("Manchester", ((GPSLocation)MainPageOf(phone).listPicker.SelectedItem).Name);

            // GPS is switched off and the app restarted, so the favorite stored with GPS on is
            // loaded alongside the fixed list; it must not be reported as Corrupted or removed.
            phone.Run("tap GpsToggle");
            Start();
            Assert.DoesNotContain("Corrupted", Output.ToString());
            Assert.True(IsolatedStorageSettings.ApplicationSettings.Contains("favorite"));
        }

        [Fact]
        public void HistoryIsSharedByHoldAndClearedAfterConfirmation()
        {
            HistoryList.SavetoIsolated(new History("Dallas, TX - USA", 12.5f, 3.25f, 40, DateTime.Now, "WiFi", 0), "history");
            var phone = Start(false, false);
            // Each history line gives the index, the server, both speeds in Mbps to two decimals,
            // the latency and the network.
            Assert.Contains(" - 0 Dallas, TX - USA D: 12.50 Mbps U: 3.25 Mbps 40 WiFi", Output.ToString());

            Answer(true, true);
            phone.Run("hold lstSpeedHistory 0");
            Assert.Contains("task: ShareStatusTask Status=Windows Phone Speed Test: Dallas, TX - USA D: 12.50 Mbps U: 3.25 Mbps  Latency: 40 Network: WiFi Using BandWidth.", Output.ToString());

            // Clearing removes the saved history as well as the entries on screen.
            phone.Run("tap btnClearHistory");
            Assert.Empty(HistoryList.GetHistory());
            Assert.Empty(MainPageOf(phone).lstSpeedHistory.Items);
        }

        [Fact]
        public void OutsideTasksOpenFeedbackMarketplaceWifiSettingsAndThePrivacyPolicy()
        {
            var phone = Start(false, false);

            // The two menu entries and the two taps each launch an outside task or show a message,
            // and the phone writes each one to Output.
            phone.Run("menu 2");
            phone.Run("menu 3");
            phone.Run("tap btnWirelessSettings");
            phone.Run("tap txtPrivacy");

            string shown = Output.ToString();
            Assert.Contains("task: EmailComposeTask To=feedback@example.com Subject=BandWidth Feedback", shown);
            Assert.Contains("task: MarketplaceDetailTask", shown);
            Assert.Contains("task: ConnectionSettingsTask ConnectionSettingsType=WiFi", shown);
            Assert.Contains("message: Privacy Policy: This software may use and record your location data", shown);
        }
    }
}
