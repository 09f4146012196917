/*
 * Map page that centres on the last saved location and plots stored test results as pushpins. The
 * constructor calls Load, which reads the coordinate from isolated-storage settings and sets the
 * view. It then calls LoadResults, which keeps the newest result per location, ranks them by
 * combined speed and shades each pin's red channel darker by rank.
 */
using System;
using System.Collections.Generic;
using System.Device.Location;
using System.Linq;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Controls.Maps;
using Microsoft.Phone.Controls.Maps.Platform;
using System.IO.IsolatedStorage;

namespace BandWidth
{
    public partial class Map : PhoneApplicationPage
    {
        /// <summary>
        /// Holds the full stored history, including older results for the same location.
        /// </summary>
        private List<History> results;

        public Map()
        {
            InitializeComponent();
            Load();
            LoadResults();
        }

        //Loads last location
        private IsolatedStorageSettings userSettings =  IsolatedStorageSettings.ApplicationSettings;
        private GeoCoordinate maploadlocation;
        /// <summary>
        /// Runs from the constructor, after the userSettings field initializer has already run. The
        /// key gradient and the map view are set only when a currentlocation entry exists;
        /// otherwise only a message is shown.
        /// </summary>
        public void Load ()
        {
           if (userSettings.Contains("currentlocation"))
            {


              LinearGradientBrush MyLGB = new LinearGradientBrush();
              MyLGB.StartPoint = new Point(0, 0);
              MyLGB.EndPoint = new Point(1, 1);

                    GradientStop GS1 = new GradientStop();
                    GS1.Color = Colors.Red;
                    GS1.Offset = 0.0;
                    MyLGB.GradientStops.Add(GS1);

                    GradientStop GS2 = new GradientStop();
                    GS2.Color = Colors.Black;
                    GS2.Offset = 0.8;
                    MyLGB.GradientStops.Add(GS2);

                rctMapKey.Fill = MyLGB;
         
             maploadlocation = (GeoCoordinate)userSettings["currentlocation"];
               Microsoft.Phone.Controls.Maps.Platform.Location loc = new Microsoft.Phone.Controls.Maps.Platform.Location();
               loc.Latitude = maploadlocation.Latitude;
               loc.Longitude = maploadlocation.Longitude;
                map.SetView(loc, 10);
            }
            else
            {
                MessageBox.Show("There is no location data");
            }

        }
        public void LoadResults()
        {
            results = HistoryList.GetHistory();

            // Drops null entries, groups results by coordinate and keeps the newest of each group;
            // results without a Location form one group of their own.
            var newest = (from res in results
                     where res != null
                     group res by res.Location into res2
                     select res2.OrderByDescending(o => o.Date).First());
            var ranked = newest.OrderByDescending(res2 => res2.DownloadSpeed + res2.UploadSpeed);

            // Starting red value is 25.5 per group, capped at 255 and truncated by the byte cast.
            // Three groups give 76, so pins get 76, 51, 26 and then 1. The count includes the
            // null-Location group, which the loop skips.
            var maxvalue = (byte)Math.Min(ranked.Count() * 25.5, 255);

            foreach (var res in ranked)
            {
                if (res.Location != null)
                {
                    //Loop through each location
                    //Makes a pushpin
                    var pin = new Pushpin();
                    //Pushpin location
                    pin.Location = new Microsoft.Phone.Controls.Maps.Platform.Location()
                        {Latitude = res.Location.Latitude, Longitude = res.Location.Longitude};
                    pin.Visibility = Visibility.Visible;
                    pin.Content = "D: " + res.DownloadSpeed.ToString("0.00") + " U: " + res.UploadSpeed.ToString("0.00") +
                                  " " + res.Networktype + Environment.NewLine + res.Server;
                    pin.Background = new SolidColorBrush(Color.FromArgb(0xFF, maxvalue, 0x00, 0x00));
                    pin.Tap += pin_Tap;
                    map.Children.Add(pin);
                    // Steps down by 25 and clamps at zero, so later pins bottom out at 0 instead
                    // of wrapping around the byte.
                    if (maxvalue > 25)
                    {
                        maxvalue = (byte)(maxvalue - 25);
                    }
                    else
                    {
                        maxvalue = 0;
                    }
                }
            }
        }



        private void pin_Tap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            // reorder the children
            Pushpin pin = sender as Pushpin;

                // Removing and re-adding puts the tapped pin last among the map's children, so it
                // draws over pins it overlaps.
                map.Children.Remove(pin);
                map.Children.Add(pin);
   
        }


    }
}
