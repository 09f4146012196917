using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
namespace BandWidth
{
    public class CalculateSpeed : ObjectBase
    {
        #region property LiveSpeed
        private float _LiveSpeed;
        public float LiveSpeed
        {
            get { return _LiveSpeed; }
            set
            {
                if (_LiveSpeed == value) return;
                _LiveSpeed = value;
                OnPropertyChanged("LiveSpeed");
            }
        }
        #endregion // property LiveSpeed

        public CalculateSpeed()
        {

        }
        /// <summary>
        /// Converts bytes over milliseconds to megabits per second.
        /// </summary>
        public float CalculateDownloadSpeed(long mySize,float totaltime, float latency)
        {
			
            float resultsize = ((mySize / (totaltime / 1000f)) - latency / 1000f) * 8;
            float resultmegabit = resultsize / 1000000;
            return resultmegabit;
           
        }
        public float CalculateUploadSpeed(long mySize, float totaltime, float latency)
        {
			
            // Bytes per second times 8, divided by one million; e.g. 1,000,000 bytes in 2 s gives
            // 4. AllUploadsComplete passes the upload's time in seconds.
            float resultPre = mySize / totaltime * 8;
            float resultClean = resultPre / 1000000;
            return resultClean;
           
        }
		
        /// <summary>
        /// Converts bytes over the elapsed milliseconds to megabits per second.
        /// </summary>
        public float CalculateLiveSpeed(long mySize,double livetime)
        {
            float newtime = (float)(livetime / 1000d);
            
            float resultsize = mySize / newtime * 8;
            float resultmegabit = resultsize / 1000000;
            return resultmegabit;
        }
        /// <summary>
        /// Multiplies by 128; for example 2 gives 256.
        /// </summary>
        public float ConvertToKB(float speed)
        {
            return speed * 128;
        }

    }
}
