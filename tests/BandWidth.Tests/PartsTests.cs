/*
 * Checks pieces of the app on their own: NotifyOnZero's countdown under parallel calls, the Mbps
 * arithmetic of CalculateSpeed, the ten-entry cap on saved history, and when
 * PerformanceProgressBar sets its visual state.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Phone.Controls;
using Xunit;

namespace BandWidth.Tests
{
    public class PartsTests : PhoneTest
    {
        [Fact]
        public void NotifyOnZeroRunsOnCompleteOnceWhenManyThreadsCountDown()
        {
            int completed = 0;
            var notify = new NotifyOnZero { Remaining = 64 };
            notify.OnComplete = () => completed++;

            // 100 calls against 64 remaining run across several threads; the calls made after the
            // count reaches zero must not run OnComplete again.
            Parallel.For(0, 100, _ => notify.Notify());

            Assert.Equal(1, completed);
        }

        [Fact]
        public void CalculateUploadSpeedGivesMbpsFromBytesOverSeconds()
        {
            // As AllUploadsComplete calls it: five copies of the payload over the upload's seconds.
            float mbps = new CalculateSpeed().CalculateUploadSpeed(0x10000 * 5, 0.5f, 1);

            // 327680 bytes are 2621440 bits, which over 0.5 s is 5242880 bits per second, or
            // 5.24288 Mbps.
            Assert.Equal(0x10000 * 5 * 8 / 0.5f / 1000000, mbps, 4);
        }
   
        [Fact]
        public void SpeedsPastAMinuteAreTakenOverTheWholeTime()
        {
            var speed = new CalculateSpeed();

            // Times are given in milliseconds: from 8 000 000 bytes, 61000 ms gives 64 / 61 ≈
            // 1.0492 Mbps and 60000 ms gives 64 / 60 ≈ 1.0667 Mbps.
            Assert.Equal(8_000_000f * 8 / 61 / 1000000, speed.CalculateLiveSpeed(8_000_000, 61000), 4);
            Assert.Equal(8_000_000f * 8 / 60 / 1000000, speed.CalculateLiveSpeed(8_000_000, 60000), 4);
            Assert.Equal(8_000_000f * 8 / 61 / 1000000, speed.CalculateDownloadSpeed(8_000_000, 61000, 0), 4);
        }

        [Fact]
        public void HistoryKeepsTheTenNewestResultsInWhatIsSaved()
        {
            // Eleven results are saved oldest first, so Server 0 is the one dropped and the other
            // ten read back newest first.
            for (int i = 0; i < 11; i++)
                HistoryList.SavetoIsolated(new History("Server " + i, i, i, 10, DateTime.Now, "WiFi", 0), "history");

            var phone = Start(false, false);

            Assert.Equal(Enumerable.Range(1, 10).Reverse().Select(i => "Server " + i), HistoryList.GetHistory().Select(h => h.Server));
            Assert.Equal(10, MainPageOf(phone).lstSpeedHistory.Items.Count);
        }

        [Fact]
        public void PerformanceProgressBarGoesToItsStateOnceTheTemplateIsApplied()
        {
            var bar = new PerformanceProgressBar { IsIndeterminate = true };
            // No state is set before ApplyTemplate; after it, IsIndeterminate chooses between the
            // two states.
            Assert.Null(bar.VisualState);

            bar.ApplyTemplate();
            Assert.Equal("Indeterminate", bar.VisualState);

            bar.IsIndeterminate = false;
            Assert.Equal("Determinate", bar.VisualState);
        }
    }
}
