/*
 * Runs full speed tests through the scripted phone against servers whose replies Serve sets for a
 * folder. Each test then checks the status text, the figures, the button states, the saved history
 * and the requests that Requests records. The cases are a normal run, no network, cancelling, bad
 * replies, a server that never answers, and leaving the app.
 */
using System;
using System.Linq;
using System.Text;
using System.Threading;
using Xunit;

namespace BandWidth.Tests
{
    public class SpeedTestTests : PhoneTest
    {
        [Fact]
        public void TestAgainstDallasShowsTheFiguresAndSavesTheResultNewestFirst()
        {
            var phone = Start(false, false);
            // Index 1 of the fixed list is Dallas, so every request goes under /dallas/.
            phone.Run("pick listPickerNOGPS 1");
            phone.Run("tap button1");

            MainPage page = MainPageOf(phone);
            Assert.Equal("Results", page.txtStatus.Text);
            Assert.True(double.Parse(page.txtDownload.Text) > 0 && double.Parse(page.txtUpload.Text) > 0, Output.ToString());
            Assert.True(page.button1.IsEnabled);
            History result = HistoryList.GetHistory().Single();
            Assert.Equal("Dallas, TX - USA", result.Server);
            Assert.Equal("WiFi", result.Networktype);
            Assert.True(result.DownloadSpeed > 0 && result.UploadSpeed > 0);
            Assert.Contains("GET /dallas/latency.txt", Requests.ToString());
            // A run is expected to make one latency request, four downloads of the 750x750 image
            // and five upload posts.
            Assert.Equal(4, Requests.ToString().Split("GET /dallas/random750x750.jpg").Length - 1);
            Assert.Equal(5, Requests.ToString().Split("POST /dallas/upload.php").Length - 1);
            Assert.Contains(" - 0 Dallas, TX - USA D: ", Output.ToString());

            // The network type is read again for the second run, and the newer result is listed
            // first.
            Environment.SetEnvironmentVariable("PHONE_NETWORK", "cellular:Contoso");
            phone.Run("tap button1");

            Assert.Equal(new[] { "Contoso", "WiFi" }, HistoryList.GetHistory().Select(h => h.Networktype));
        }

        [Fact]
        public void WithoutNetworkTheNoticeIsShownAndNoTestRuns()
        {
            Environment.SetEnvironmentVariable("PHONE_NETWORK", "none");
            var phone = Start(false, false);
            // Recording the length of Requests before the tap lets the test show that no request
            // is made after it.
            int asked = Requests.ToString().Length;

            phone.Run("tap button1");

            Assert.Contains("No network connectivity was detected", Output.ToString());
            Assert.Equal(asked, Requests.ToString().Length);
            Assert.Empty(HistoryList.GetHistory());
        }

        [Fact]
        public void CancelReturnsToReadyWithTheFiguresZeroed()
        {
            // No server is picked, so both runs go to the chicago folder, whose replies this Serve
            // controls.
            using var server = Serve("chicago", new byte[0], Timeout.Infinite, 7000);
            var phone = Start(false, false);
            MainPage page = MainPageOf(phone);
            // Cancelled while the latency is awaited, the test goes no further when its reply is due.
            phone.Run("tap button1");
            phone.Run("appbar 1");
            phone.Run("wait 4");
            Assert.Equal("Ready", page.txtStatus.Text);
            Assert.True(page.button1.IsEnabled);

            phone.Run("tap button1");
            phone.Run("wait 3");
            Assert.Equal("DOWNLOADING..", page.txtStatus.Text);
            Assert.False(page.button1.IsEnabled);

            // A second cancel, this time during the download, resets the latency figure to 0 and
            // re-enables the start button and the GPS toggle without saving a result.
            phone.Run("appbar 1");

            Assert.Equal("Ready", page.txtStatus.Text);
            Assert.Equal("0", page.txtLatency.Text);
            Assert.True(page.button1.IsEnabled && page.GpsToggle.IsEnabled);
            Assert.Empty(HistoryList.GetHistory());
        }

        [Fact]
        public void ServerAnsweringUnder1000BytesOrWithAnErrorGivesServerError()
        {
            var phone = Start(false, false);
            // A short reply, then an error status to the downloads, then one to the uploads alone.
            foreach (var (folder, body, status) in new[] { ("chicago", Encoding.ASCII.GetBytes("error page"), 200), ("chicago", new byte[2000], 500), ("chicago/upload.php", new byte[2000], 500) })
            {
                // Each server is disposed at the end of its pass, so the next case is answered by
                // a new one; the last tuple item is the reply status.
                using var server = Serve(folder, body, 200, 0, status);

                phone.Run("tap button1");

                MainPage page = MainPageOf(phone);
                // All three cases end the same way, and none of them saves a result.
                Assert.Equal("Server Error..", page.txtStatus.Text);
                Assert.True(page.button1.IsEnabled);
            }
            Assert.Empty(HistoryList.GetHistory());
        }

        [Fact]
        public void ServerThatNeverAnswersTimesOutAfterThirtySecondsAndTheMapControlsComeBack()
        {
            using var server = Serve("chicago", new byte[0], Timeout.Infinite);
            Environment.SetEnvironmentVariable("PHONE_LOCATION", "41.8781,-87.6298");
            var phone = Start(false, true);
            phone.Run("tap MapLogToggle");
            phone.Run("tap button1");
            // After the first wait the test is still downloading; after the second wait the
            // timeout has fired.
            phone.Run("wait 15");
            Assert.Equal("DOWNLOADING..", MainPageOf(phone).txtStatus.Text);

            phone.Run("wait 6");

            MainPage page = MainPageOf(phone);
            Assert.Equal("Server Timeout..", page.txtStatus.Text);
            Assert.True(page.button1.IsEnabled && page.MapLogToggle.IsEnabled);
            // Once the run ends, the menu again ends with map results enabled.
            Assert.EndsWith("4[map results]" + Environment.NewLine, Output.ToString());
        }

        [Fact]
        public void LeavingTheAppDuringATestCancelsIt()
        {
            using var server = Serve("chicago", new byte[0], Timeout.Infinite);
            var phone = Start(false, false);
            phone.Run("tap button1");

            // Pressing back during a run closes the app and leaves the page at Ready.
            phone.Run("back");

            Assert.True(phone.Closed);
            Assert.Equal("Ready", MainPageOf(phone).txtStatus.Text);
        }
    }
}
