using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace BandWidth
{
    /// <summary>
    /// The PhoneSlider is a Slider-derived class that fixes a bug on WP7 where some or all
    /// of the track is not included when thumb hit-testing occurs.
    /// </summary>
    public class PhoneSlider : Slider
    {
        /// <summary>
        /// Creates a new PhoneSlider.
        /// </summary>
        public PhoneSlider()
        {
            this.SizeChanged += PhoneSlider_SizeChanged;
        }

        private void PhoneSlider_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Zero-size layout passes are skipped so the clip is never built from an empty size.
            if (e.NewSize.Width <= 0 || e.NewSize.Height <= 0)
                return;

            // WP7 SDK 7665 bug:  some of all of the track may not be included when
            // thumb hit-testing occurs
            Rect clipRect = new Rect(0.0, 0.0, e.NewSize.Width, e.NewSize.Height);

            if (Orientation == Orientation.Horizontal)
            {
                // Widens the clip by 12 on each side (24 in total) along the slider's axis, so
                // that touches just past the track ends still hit the thumb.
                clipRect.X -= 12;
                clipRect.Width += 24;

                object phoneHorizontalMargin = Resources["PhoneHorizontalMargin"];
                if (phoneHorizontalMargin != null)
                {
                    // The margin is only overridden when the theme resource exists. A missing key
                    // leaves the existing margin as it is.
                    Margin = (Thickness)phoneHorizontalMargin;
                }
            }
            else
            {
                clipRect.Y -= 12;
                clipRect.Height += 24;

                object phoneVerticalMargin = Resources["PhoneVerticalMargin"];
                if (phoneVerticalMargin != null)
                {
                    Margin = (Thickness)phoneVerticalMargin;
                }
            }
            // The clip is replaced on every size change so it tracks the current size.
            Clip = new RectangleGeometry() { Rect = clipRect };
        }
    }
}
