/*
 * Code-behind for the about page. After the XAML loads, it reads the theme's foreground colour.
 * When that colour's string form matches a fixed literal, it replaces the page image with the dark
 * application icon.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Media.Animation;
using Microsoft.Phone.Controls;
using System.Windows.Media.Imaging;

namespace BandWidth
{
    public partial class About : PhoneApplicationPage
    {
        public About()
        {
            InitializeComponent();
checktheme();
        }

        private void checktheme()
        {
            if (((Color)Application.Current.Resources["PhoneForegroundColor"]).ToString() == "#DE000000")
            {
                var logo = new BitmapImage();
                logo.UriSource = new Uri("/DarkApplicationIcon.png", UriKind.Relative);
                aboutimage.Source = logo;
            }

        }

    }
}
