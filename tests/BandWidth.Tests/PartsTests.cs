using System.Threading.Tasks;
using BandWidth;
using Xunit;

namespace BandWidth.Tests
{
    public class PartsTests
    {
        [Fact]
        public void NotifyOnZeroRunsOnCompleteOnceWhenManyThreadsCountDown()
        {
            int completed = 0;
            var notify = new NotifyOnZero { Remaining = 64 };
            notify.OnComplete = () => completed++;

            Parallel.For(0, 100, _ => notify.Notify());

            Assert.Equal(1, completed);
        }

        [Fact]
        public void CalculateUploadSpeedGivesMbpsFromBytesOverSeconds()
        {
            // As AllUploadsComplete calls it: five copies of the payload over the upload's seconds.
            float mbps = new CalculateSpeed().CalculateUploadSpeed(0x10000 * 5, 0.5f, 1);

            Assert.Equal(0x10000 * 5 * 8 / 0.5f / 1000000, mbps, 4);
        }
    }
}
