/*
 * Drives a phone speed-test page. It picks a test server in one of two ways: from servers in an
 * XML file, filtered by distance from the phone's location, or from a fixed list of city names. It
 * records the chosen server's download, upload and latency addresses and hands them to a
 * SpeedClient that runs the test. At startup the page reads the run-under-lock and GPS choices
 * from isolated storage, or asks for them, before it builds the client and fills the pickers. In
 * GPS mode a location fix starts a background scan that fills and sorts the server picker and then
 * restores a stored favorite. The selection handlers keep DownloadUrl, UploadUrl and LatencyUrl in
 * step with the picked server, and StartDownload reads them when a test starts.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Device.Location;
using System.Linq;
using Microsoft.Phone.Net.NetworkInformation;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.IO.IsolatedStorage;
using Microsoft.Phone.Shell;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Tasks;
using System.Xml.Linq;
namespace BandWidth
{
public partial class MainPage : PhoneApplicationPage
{
/// <summary>
/// Servers from the latest scan, in file order; the picker gets a copy sorted by distance.
/// </summary>
public ObservableCollection<GPSLocation> MyServersNoBind;
/// <summary>
/// Scan radius in miles. The distance picker sets it, and a scan that finds two servers or fewer
/// raises it in steps of 200.
/// </summary>
public int MAX_DISTANCE = 400;
/// <summary>
/// Low-accuracy watcher used when GPS is switched on, to find the phone and start a scan.
/// </summary>
GeoCoordinateWatcher watcher;
/// <summary>
/// High-accuracy watcher used before a test when map logging is on; it is created once and
/// restarted for each test.
/// </summary>
GeoCoordinateWatcher watcher2;
/// <summary>
/// The client of the most recent test; only StartDownload sets it, and the cancel button uses it.
/// </summary>
SpeedClient accessmethods;
/// <summary>
/// Upload payload chosen by the file size picker.
/// </summary>
public string usize;
IsolatedStorageSettings userSettings = IsolatedStorageSettings.ApplicationSettings;
public MainPage()
{
try
{
InitializeComponent();
// The server file is read once here; every scan and every selection handler queries this document.
doc = XDocument.Load("Servers.xml");
checktheme();
// Permission must run before ClientInitialize, because it sets rungps, which ClientInitialize
// reads to decide which picker the client gets.
Permission();
ClientInitialize();
InitialLoad();
}
catch (Exception)
{
// If any startup step fails, every stored setting is cleared and the setup steps run again, so the
// user is asked the run-under-lock and GPS questions as on a first start.
MessageBox.Show("The Application Data Appears To Have Been Corrupted. Attempting To Fix Problem by Clearing Data...", "Notice", MessageBoxButton.OK);
userSettings.Clear();
userSettings.Save();
Permission();
ClientInitialize();
InitialLoad();
}
}
public void InitialLoad()
{

lstSpeedHistory.ItemsSource = HistoryList.GetHistory();
button1.IsEnabled = true;
filesize.Items.Add("Small (2mb)");
filesize.Items.Add("Medium (4mb)");
filesize.Items.Add("Large (8mb)");
filesize.Items.Add("Extra Large (17mb)");
// These texts must match the cases in serversize_SelectionChanged, just as the size texts must
// match filesize_SelectionChanged.
numberofservers.Items.Add("400 Miles");
numberofservers.Items.Add("600 Miles");
numberofservers.Items.Add("800 Miles");
numberofservers.Items.Add("1000 Miles");
// Setting the index raises filesize_SelectionChanged, so a fresh page starts with the medium file
// and payload already chosen.
filesize.SelectedIndex = 1;

}
/// <summary>
/// Restores a stored favorite into the picker for the mode it was saved in, and keeps menu item 0
/// enabled only while a favorite exists. It runs after each scan binds the GPS list and after the
/// fixed list is filled.
/// </summary>
public void CheckFavorite()
{
if (userSettings.Contains("favorite"))
{
Favorite _favorite = userSettings["favorite"] as Favorite; // ...get the value...
if (_favorite != null && _favorite.gps)
{
// The stored server is selected where the list holds it: the list's order and length change with
// the phone's location and the distance setting, and it is empty while GPS is off.
GPSLocation server = listPicker.Items.Cast<GPSLocation>().FirstOrDefault(s => _favorite.server2 != null && s.Name == _favorite.server2.Name);
if (server != null)
listPicker.SelectedItem = server;
ApplicationBarMenuItem b0 = (ApplicationBarMenuItem)ApplicationBar.MenuItems[0];
b0.IsEnabled = true;
}
else if (_favorite != null && _favorite.gps == false)
{
// The fixed list is empty while GPS is on.
if (_favorite.index < listPickerNOGPS.Items.Count)
listPickerNOGPS.SelectedIndex = _favorite.index;
ApplicationBarMenuItem b0 = (ApplicationBarMenuItem)ApplicationBar.MenuItems[0];
b0.IsEnabled = true;
}
}
else
{
// No favorite is stored, so menu item 0 stays off until SaveFavoriteGPS or SaveFavoriteNOGPS
// stores one.
ApplicationBarMenuItem b0 = (ApplicationBarMenuItem)ApplicationBar.MenuItems[0];
b0.IsEnabled = false;
}
}

/// <summary>
/// Replaces the SpeedClient with a new one wired to the page's controls. The GPS picker is passed
/// only in GPS mode; otherwise null goes in its place. runmaplog is a bool, so the client gets its
/// value as it is at this moment, and a later map-log toggle does not reach an existing client.
/// </summary>
public void ClientInitialize()
{
// Icon button 1 starts disabled after every rebuild.
ApplicationBarIconButton b1 = (ApplicationBarIconButton)ApplicationBar.Buttons[1];
b1.IsEnabled = false;
ApplicationBarIconButton b2 = (ApplicationBarIconButton)ApplicationBar.Buttons[2];
ApplicationBarIconButton b0 = (ApplicationBarIconButton)ApplicationBar.Buttons[0];
ApplicationBarMenuItem mi0 = (ApplicationBarMenuItem)ApplicationBar.MenuItems[0];
ApplicationBarMenuItem mi1 = (ApplicationBarMenuItem)ApplicationBar.MenuItems[1];
ApplicationBarMenuItem mi4 = (ApplicationBarMenuItem)ApplicationBar.MenuItems[4];

if (rungps)
{
c = new SpeedClient(button1, listPicker, listPickerNOGPS, lstSpeedHistory, filesize, numberofservers, b1, b2, b0, GpsToggle, btnClearHistory, mi0, mi1, mi4, MapLogToggle, runmaplog, btnWirelessSettings);
}
else
{
c = new SpeedClient(button1, null, listPickerNOGPS, lstSpeedHistory, filesize, numberofservers, b1, b2, b0, GpsToggle, btnClearHistory, mi0, mi1, mi4, MapLogToggle, runmaplog, btnWirelessSettings);
}
}

/// <summary>
/// Runs when a scan ends; its result is the list built by _Worker_DoWork.
/// </summary>
private void _Worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
{
// A scan that failed, as one before the first location fix, leaves the list as it is.
if (e.Error != null)
return;
IEnumerable result = e.Result as IEnumerable;
MyServersNoBind = new ObservableCollection<GPSLocation>();
if (result != null)
foreach (var item in result)
MyServersNoBind.Add((GPSLocation)item); //load results but bind later due to bug in Windows Phone 7.5

// Sorted nearest first, so index 0 is the closest server; it is selected below and read by
// btnGetLocation_Click.
ObservableCollection<GPSLocation> ServerSort = new ObservableCollection<GPSLocation>(MyServersNoBind.OrderBy(x => x.Distance));

// The picker is changed only through the Dispatcher, on the UI thread.
Dispatcher.BeginInvoke(() =>
{
listPicker.FullModeHeader = "Within " + MAX_DISTANCE + " Miles of you.";
listPicker.ItemsSource = ServerSort;
// A scan that found no server within the radius gives an empty list, with nothing to select.
if (ServerSort.Count > 0)
listPicker.SelectedIndex = 0;
// The favorite is restored after the list is bound.
CheckFavorite();
});
}

/// <summary>
/// Scans on a worker thread. Each server element is turned into a distance from mycenter, and those
/// closer than MAX_DISTANCE are kept. Elements are read in countrycode order.
/// </summary>
private void _Worker_DoWork(object sender, DoWorkEventArgs e)
{
var nodes = from g in doc.Descendants("server").OrderBy(g => (string)g.Attribute("countrycode"))
select new
{
Lat = g.Attribute("lat"),
Long = g.Attribute("lon"),
Name = g.Attribute("name").Value,
Country = g.Attribute("countrycode").Value,
};
var GPS = new List<GPSLocation>();

foreach (var node in nodes)
{
// The explicit XAttribute casts parse lat and lon as numbers; an element without them makes the
// scan fail.
GeoCoordinate myLocation = new GeoCoordinate((double)node.Lat, (double)node.Long);

// Converts metres to miles: a server 1,000,000 m away gives about 621.4 miles, which is dropped at
// the 400 radius and kept at 800.
double distance = mycenter.GetDistanceTo(myLocation) / 1609.344000614692;
if (distance < MAX_DISTANCE)
{
GPSLocation myl = new GPSLocation();
myl.Name = node.Name.ToString();
myl.Country = node.Country.ToString();
myl.Distance = distance;
GPS.Add(myl);
}
}
e.Result = GPS;
// With two servers or fewer, the radius grows by 200 miles and a new scan starts. This scan still
// completes and binds its short list, and the next scan's completion replaces it; this repeats
// until more than two servers are found.
if (GPS.Count <= 2)
{
MAX_DISTANCE += 200;
LoadXml();
Dispatcher.BeginInvoke(() =>
{
listPicker.FullModeHeader = "Within " + MAX_DISTANCE + " of you.";
});

}

}
/// <summary>
/// The worker of the latest scan; each LoadXml call replaces it with a new one.
/// </summary>
BackgroundWorker _Worker;
XDocument doc;
/// <summary>
/// Starts a scan. mycenter must already hold a location, or the scan fails and the list is left as
/// it is.
/// </summary>
private void LoadXml()
{
_Worker = new BackgroundWorker();
_Worker.WorkerReportsProgress = false;
_Worker.WorkerSupportsCancellation = true;
_Worker.DoWork += new DoWorkEventHandler(_Worker_DoWork);
_Worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(_Worker_RunWorkerCompleted);
_Worker.RunWorkerAsync();

}

/// <summary>
/// ClientInitialize rebuilds c whenever the GPS mode changes.
/// </summary>
SpeedClient c;
/// <summary>
/// Choices from settings: run under lock, GPS mode and map logging.
/// </summary>
bool rununderlock;
bool rungps;
bool runmaplog;

/// <summary>
/// Starts a test after checking the network and checking that the picker for the current mode has a
/// selection. With GPS and map logging both on, a precise location is taken first, and GetLocation
/// starts the test once the watcher is Ready; otherwise the test starts at once.
/// </summary>
private void button1_Click(object sender, RoutedEventArgs e)
{
if (DeviceNetworkInformation.IsNetworkAvailable)
{
if (!rungps)
{
if (listPickerNOGPS.SelectedItem != null && listPickerNOGPS.SelectedItem.ToString() != "")
{
StartDownload();
}
else
{
MessageBox.Show("Please wait for the servers to load", "Notice", MessageBoxButton.OK);
}
}
else
{
if (listPicker.SelectedItem != null && listPicker.SelectedItem.ToString() != "")
{
if (rungps && runmaplog)
{

// Stays disabled until the location watcher starts the test or finds no location.
button1.IsEnabled = false;
GetLocation();
}
else
{
StartDownload();
}
}
else
{
MessageBox.Show("Please wait for the servers to load", "Notice", MessageBoxButton.OK);
}
}
}
else
{
MessageBox.Show("No network connectivity was detected, Please ensure you have signal or wifi first.", "Notice", MessageBoxButton.OK);
}

}

string fsize;
/// <summary>
/// Binds the result displays to the current client and resets it. It then gives the client the URLs
/// stored by the last server selection and the size from the size picker, and starts with the
/// latency request. If no selection has matched a server, the URL fields are still null.
/// </summary>
private void StartDownload()
{

// Kept so the cancel button reaches the client of the running test even after c is replaced.
accessmethods = c;
txtPercent.DataContext = c;
txtDownload.DataContext = c;
txtUpload.DataContext = c;
txtTime.DataContext = c;
txtStatus.DataContext = c;
slider2.DataContext = c;
lstSpeedHistory.DataContext = c;
txtLatency.DataContext = c;

c.CheckNetwork();
c.ClearAll();
c.DownloadUrl = DownloadUrl;
c.UploadUrl = UploadUrl;
c.LatencyUrl = LatencyUrl;
c.large = usize;
c.GetLatency();
c.FileName = fsize;
}
private void button2_Click(object sender, RoutedEventArgs e)
{

}

private void button2_Click_1(object sender, RoutedEventArgs e)
{
long b1 = (long)Microsoft.Phone.Info.DeviceExtendedProperties.GetValue("DeviceTotalMemory");
long b2 = (long)Microsoft.Phone.Info.DeviceExtendedProperties.GetValue("ApplicationCurrentMemoryUsage");
long b3 = (long)Microsoft.Phone.Info.DeviceExtendedProperties.GetValue("ApplicationPeakMemoryUsage");
b1 = b1 / 1024 / 1024;
b2 = b2 / 1024 / 1024;
b3 = b3 / 1024 / 1024;

}

/// <summary>
/// Fills the picker used without GPS. listPickerNOGPS_SelectionChanged matches the text before the
/// first '-' of each entry against the server names in the file, so entries must keep that form.
/// Favorites in this mode are stored by index, so the order must stay fixed.
/// </summary>
private void LoadStaticServers()
{
listPickerNOGPS.Items.Clear();
listPickerNOGPS.Items.Add("Chicago, IL - USA");
listPickerNOGPS.Items.Add("Dallas, TX - USA");
listPickerNOGPS.Items.Add("New York, NY - USA");
listPickerNOGPS.Items.Add("San Francisco, CA - USA");
listPickerNOGPS.Items.Add("Miami, FL - USA");
listPickerNOGPS.Items.Add("Atlanta, GA - USA");
listPickerNOGPS.Items.Add("Mexico City - MX");
listPickerNOGPS.Items.Add("London - UK");
listPickerNOGPS.Items.Add("Amsterdam - NL");
listPickerNOGPS.Items.Add("Manchester - UK");
listPickerNOGPS.Items.Add("Rome - IT");
listPickerNOGPS.Items.Add("Berlin - DE");
listPickerNOGPS.Items.Add("Athens - GR");
listPickerNOGPS.Items.Add("Frankfurt - DE");
listPickerNOGPS.Items.Add("Sunshine Coast - AU");
listPickerNOGPS.Items.Add("Brisbane - AU");
listPickerNOGPS.Items.Add("Sydney - AU");
listPickerNOGPS.Items.Add("Tokyo - JP");
listPickerNOGPS.Items.Add("Singapore - MY");
listPickerNOGPS.Items.Add("Hong Kong - CN");
// Restores a non-GPS favorite now that the entries exist.
CheckFavorite();
}

/// <summary>
/// Takes a high-accuracy fix before a test when map logging is on. Handlers are attached only when
/// the watcher is first made, so restarting it never adds duplicate handlers.
/// </summary>
private void GetLocation()
{

try
{
if (watcher2 == null)
{
watcher2 = new GeoCoordinateWatcher(GeoPositionAccuracy.High); //start at high accuracy
watcher2.MovementThreshold = 20; // change this based on how close you want it to find the closest server

watcher2.StatusChanged += (object sender, GeoPositionStatusChangedEventArgs e) =>
{
switch (e.Status)
{
case GeoPositionStatus.Disabled:
MessageBox.Show("You need to enable GPS Location in Windows Phone before using this feature.", "Notice", MessageBoxButton.OK);
GpsToggle.IsChecked = false;
// With location turned off, GPS is switched off in the toggle and the start button is enabled
// again.
watcher2.Stop();
button1.IsEnabled = true;
break;
case GeoPositionStatus.NoData:
MessageBox.Show("Location Service is having trouble finding you", "Notice", MessageBoxButton.OK);
button1.IsEnabled = true;
break;

case GeoPositionStatus.Ready:

// The test starts on the Ready status and the watcher then stops, so each press starts one test.
StartDownload();
watcher2.Stop();
break;
}

};

watcher2.PositionChanged +=
(object sender, GeoPositionChangedEventArgs<GeoCoordinate> e) =>
{
// Each fix is saved under "currentlocation" and becomes the centre for later scans.
mycenter = new GeoCoordinate(e.Position.Location.Latitude, e.Position.Location.Longitude);
if (userSettings.Contains("currentlocation"))
{
userSettings["currentlocation"] = mycenter;
}
else
{
userSettings.Add("currentlocation", mycenter);
}
userSettings.Save();
};
}
watcher2.Start();
}
catch (Exception)
{
// On a failure the watcher is stopped and the client's CancelError runs, since the test will not
// start.
MessageBox.Show("GPS error");
if (watcher2 != null)
{
watcher2.Stop();
}

c.CancelError();
}
}

/// <summary>
/// Finds the phone when GPS is switched on. The first position saves the location, starts a scan
/// from it and stops the watcher, so each call to FindMe gives one scan.
/// </summary>
private void FindMe()
{

try
{
if (watcher == null)
{
watcher = new GeoCoordinateWatcher(GeoPositionAccuracy.Default); //start at low accuracy
watcher.MovementThreshold = 800; // change this based on how close you want it to find the closest server

watcher.StatusChanged += (object sender, GeoPositionStatusChangedEventArgs e) =>
{
switch (e.Status)
{
case GeoPositionStatus.Disabled:
MessageBox.Show("You need to enable GPS Location in Windows Phone before using this feature.", "Notice", MessageBoxButton.OK);
watcher.Stop();
break;
case GeoPositionStatus.NoData:
MessageBox.Show("Location Service is having trouble finding you", "Notice", MessageBoxButton.OK);
break;

// Ready and Initializing need no action here, because the scan starts from the position event.
case GeoPositionStatus.Ready:
case GeoPositionStatus.Initializing:
break;
}

};

watcher.PositionChanged +=
(object sender, GeoPositionChangedEventArgs<GeoCoordinate> e) =>
{
mycenter = new GeoCoordinate(e.Position.Location.Latitude, e.Position.Location.Longitude);
if (userSettings.Contains("currentlocation"))
{
userSettings["currentlocation"] = mycenter;
}
else
{
userSettings.Add("currentlocation", mycenter);
}
userSettings.Save();
LoadXml();
watcher.Stop();
};
}

watcher.Start();
}
catch (Exception)
{
MessageBox.Show("GPS error");
}
}

/// <summary>
/// Addresses of the selected server's download, upload and latency files. The two selection
/// handlers write them and StartDownload reads them.
/// </summary>
string DownloadUrl;
string UploadUrl;
string LatencyUrl;
/// <summary>
/// Phone location from the latest fix; scans measure distance from it.
/// </summary>
GeoCoordinate mycenter;
private void listPicker_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
{

}
/// <summary>
/// Looks up the picked server by exact name and records its addresses. url2 is the download
/// address, url is the upload address, and the latency file is url2 with "latency.txt" appended. If
/// several servers share the name, the last in countrycode order wins; if none match, the previous
/// addresses stay.
/// </summary>
private void listPicker_SelectionChanged(object sender, SelectionChangedEventArgs e)
{
if (listPicker.SelectedItem != null)
{
if (rungps)
{
GPSLocation loc3 = (GPSLocation)listPicker.SelectedItem;
string servername = loc3.Name;
if (servername != "")
{
var servers = from s in doc.Descendants("server").OrderBy(s => (string)s.Attribute("countrycode"))
where s.Attribute("name").Value == servername.Trim()
select new
{
downloadurl = s.Attribute("url2").Value,
uploadurl = s.Attribute("url").Value,
latency = s.Attribute("url2").Value + "latency.txt"
};
foreach (var i in servers)
{
DownloadUrl = i.downloadurl;
UploadUrl = i.uploadurl;
LatencyUrl = i.latency;
}
}
}
}
}

/// <summary>
/// Saves the selected server as the favorite after the user confirms. The visible picker shows
/// which mode is in use. In GPS mode a server farther than 400 miles is refused, whatever the scan
/// radius is.
/// </summary>
private void favServer_Click(object sender, EventArgs e)
{
if (listPicker.Visibility == Visibility.Visible)
{
if (listPicker.SelectedItem != null && listPicker.SelectedItem.ToString() != "")
{
GPSLocation _location = listPicker.SelectedItem as GPSLocation;
if (_location != null && _location.Distance > 400)
{
MessageBox.Show("You can only select a favorite server within 400 miles of you.", "Notice", MessageBoxButton.OK);
return;
}


if (_location != null)
{


MessageBoxResult result = MessageBox.Show("Are you sure you want to change your favorite to " + _location.Name + " ?", "Confirmation", MessageBoxButton.OKCancel);
if (result == MessageBoxResult.OK)
{
SaveFavoriteGPS();
}
}
}
else
{
MessageBox.Show("Please Select a server first", "Notice", MessageBoxButton.OK);
}

}
else if (listPickerNOGPS.SelectedItem != null && listPickerNOGPS.SelectedItem.ToString() != "")
{

MessageBoxResult result = MessageBox.Show("Are you sure you want to change your favorite to " + listPickerNOGPS.SelectedItem.ToString() + " ?", "Confirmation", MessageBoxButton.OKCancel);
if (result == MessageBoxResult.OK)
{
SaveFavoriteNOGPS();
}

}
else
{
MessageBox.Show("Please Select a server first", "Notice", MessageBoxButton.OK);
}
}
/// <summary>
/// Without GPS the favorite is an index into the fixed list, whose order does not change.
/// </summary>
private void SaveFavoriteNOGPS()
{
Favorite _favorite = new Favorite(listPickerNOGPS.SelectedIndex, false);
if (userSettings.Contains("favorite"))
{
userSettings["favorite"] = _favorite;
}
else
{
userSettings.Add("favorite", _favorite);
}

userSettings.Save();
ApplicationBarMenuItem b0 = (ApplicationBarMenuItem)ApplicationBar.MenuItems[0];
b0.IsEnabled = true;
}
private void SaveFavoriteGPS()
{
// The server itself is stored, since the list's order changes with the phone's location.
Favorite _favorite = new Favorite((GPSLocation)listPicker.SelectedItem, true);
if (userSettings.Contains("favorite"))
{
userSettings["favorite"] = _favorite;
}
else
{
userSettings.Add("favorite", _favorite);
}

userSettings.Save();
ApplicationBarMenuItem b0 = (ApplicationBarMenuItem)ApplicationBar.MenuItems[0];
b0.IsEnabled = true;
}
/// <summary>
/// Cancels the running test and enables the start button again.
/// </summary>
private void btnCancelDownload_MouseLeftButtonDown(object sender, EventArgs e)
{
accessmethods.Cancel();
button1.IsEnabled = true;
}
/// <summary>
/// Shows item 0 of the sorted list, which is the nearest server, not the selected one. The distance
/// shows up to two decimals: 12.5 shows as 12.5 and 12.0 as 12.
/// </summary>
private void btnGetLocation_Click(object sender, EventArgs e)
{
if (listPicker.SelectedItem != null && listPicker.SelectedItem.ToString() != "")
{
GPSLocation loc = (GPSLocation)listPicker.Items[0];
MessageBox.Show("The closest server to you is : " + loc.Name + " " + loc.Country + " - " + string.Format("{0:0.##}", loc.Distance) + " Miles away.", "GPS", MessageBoxButton.OK);

}
else
{
MessageBox.Show("Please wait for the servers to load", "Notice", MessageBoxButton.OK);
}
}

/// <summary>
/// Removing the favorite also turns menu item 0 off, as CheckFavorite does when none is stored.
/// </summary>
private void btnRemoveFav_Click(object sender, EventArgs e)
{
MessageBoxResult result = MessageBox.Show("Are you sure you want to remove your favorite?", "Notice", MessageBoxButton.OKCancel);
if (result == MessageBoxResult.OK)
{
userSettings.Remove("favorite");
userSettings.Save();
ApplicationBarMenuItem b0 = (ApplicationBarMenuItem)ApplicationBar.MenuItems[0];
b0.IsEnabled = false;
}
}
private void support_Click(object sender, EventArgs e)
{
EmailComposeTask email = new EmailComposeTask();
email.To = "feedback@example.com";
email.Subject = "BandWidth Feedback";
email.Show();
}
private void btnRate_Click(object sender, EventArgs e)
{
MarketplaceDetailTask markDet = new MarketplaceDetailTask();
markDet.Show();
}

/// <summary>
/// Picks the download file name and the upload payload from the size text. The payload is a string
/// of 'F' characters whose length grows with the size. The two largest choices warn about data use
/// each time they are chosen.
/// </summary>
private void filesize_SelectionChanged(object sender, SelectionChangedEventArgs e)
{
switch (filesize.SelectedItem.ToString())
{
case "Small (2mb)":
fsize = "random500x500.jpg";
usize = new String('F', 0x4000);
break;
case "Medium (4mb)":
fsize = "random750x750.jpg";
usize = new String('F', 0x10000);
break;
case "Large (8mb)":
MessageBox.Show("Using large files for testing your download speed will result in high data usage. It is recommended for wifi only.", "Notice", MessageBoxButton.OK);
fsize = "random1000x1000.jpg";
usize = new String('F', 0x40000);
break;
case "Extra Large (17mb)":
MessageBox.Show("Using large files for testing your download speed will result in high data usage. It is recommended for wifi only.", "Notice", MessageBoxButton.OK);
fsize = "random1500x1500.jpg";
usize = new String('F', 390625);
break;
// Text that matches no case leaves the previous file and payload in place.
default:
MessageBox.Show("Error with FileSize");
break;
}

}


private void btnAbout_Click(object sender, EventArgs e)
{
NavigationService.Navigate(new Uri("/About.xaml", UriKind.Relative));
}
private void GestureListenerDoubleTap(object sender, Microsoft.Phone.Controls.GestureEventArgs e)
{

}
/// <summary>
/// Sets the scan radius from the picked text and rescans. Because MAX_DISTANCE is overwritten, a
/// new choice also undoes any widening that a short scan made.
/// </summary>
private void serversize_SelectionChanged(object sender, SelectionChangedEventArgs e)
{
if (e.RemovedItems != null && e.RemovedItems.Count > 0 && numberofservers.SelectedItem != null)
{
switch (numberofservers.SelectedItem.ToString())
{
case "400 Miles":
MAX_DISTANCE = 400;
break;
case "600 Miles":
MAX_DISTANCE = 600;
break;
case "800 Miles":
MAX_DISTANCE = 800;
break;
case "1000 Miles":
MAX_DISTANCE = 1000;
break;
}

LoadXml(); //load when index changed, but ignore the first one which when page is loaded.
}
}





/// <summary>
/// Reads the run-under-lock and GPS choices from settings, or asks for them on first run and stores
/// the answers. It then sets up the pickers for the chosen mode. Turning idle detection off lets
/// the app keep running while the phone is locked.
/// </summary>
public void Permission()
{
if (userSettings.Contains("permission"))
{
rununderlock = (bool)userSettings["permission"];
if (rununderlock)
{
PhoneApplicationService.Current.ApplicationIdleDetectionMode = IdleDetectionMode.Disabled;
}
}
else
{
MessageBoxResult result = MessageBox.Show("Bandwidth runs under lock. Is this ok?", "Permission", MessageBoxButton.OKCancel);
if (result == MessageBoxResult.OK)
{
rununderlock = true;
PhoneApplicationService.Current.ApplicationIdleDetectionMode = IdleDetectionMode.Disabled;
}
else
{
rununderlock = false;
}

userSettings.Add("permission", rununderlock);
}
if (userSettings.Contains("gps"))
{
rungps = (bool)userSettings["gps"];
if (rungps)
{
// In GPS mode the distance-sorted picker is shown; it stays empty until a scan fills it.
GpsToggle.IsChecked = true;
listPickerNOGPS.Visibility = Visibility.Collapsed;
listPicker.Visibility = Visibility.Visible;
numberofservers.IsEnabled = true; //make sure is enabled if gps is present
}
else
{
GpsToggle.IsChecked = false;
MapLogToggle.IsChecked = false;
MapLogToggle.IsEnabled = false;
ApplicationBarIconButton b2 = (ApplicationBarIconButton)ApplicationBar.Buttons[2];
b2.IsEnabled = false;
rungps = false;
listPickerNOGPS.Visibility = Visibility.Visible;
listPicker.Visibility = Visibility.Collapsed;
numberofservers.IsEnabled = false;
// Without GPS the fixed list is shown and the distance picker is turned off, since the radius only
// affects scans.
LoadStaticServers();
}
}
else
{
MessageBoxResult result = MessageBox.Show("Bandwidth Uses GPS. Is this ok?", "Permission", MessageBoxButton.OKCancel);
if (result == MessageBoxResult.OK)
{
GpsToggle.IsChecked = true;
rungps = true;
listPickerNOGPS.Visibility = Visibility.Collapsed;
listPicker.Visibility = Visibility.Visible;
numberofservers.IsEnabled = true;
// The GPS list is still empty here, so a GPS favorite can only be restored after the first scan.
CheckFavorite();
}
else
{
GpsToggle.IsChecked = false;
ApplicationBarMenuItem mi4 = (ApplicationBarMenuItem)ApplicationBar.MenuItems[4];
mi4.IsEnabled = false;
ApplicationBarIconButton b2 = (ApplicationBarIconButton)ApplicationBar.Buttons[2];
b2.IsEnabled = false;
rungps = false;
listPickerNOGPS.Visibility = Visibility.Visible;
listPicker.Visibility = Visibility.Collapsed;
numberofservers.IsEnabled = false;
LoadStaticServers();
CheckFavorite(); //check for non gps favorites

}

userSettings.Add("gps", rungps);

}
// Menu item 4 is off unless the map-log toggle is both enabled and checked.
if (MapLogToggle.IsEnabled == false || MapLogToggle.IsChecked == false)
{
ApplicationBarMenuItem mi4 = (ApplicationBarMenuItem)ApplicationBar.MenuItems[4];
mi4.IsEnabled = false;
}
// Both answers, whether new or read from settings, are written out once here.
userSettings.Save();
}
/// <summary>
/// Finds the server for a fixed-list entry. The text before the first '-' is trimmed and matched as
/// the start of server names; for "New York, NY - USA" that text is "New York, NY". When several
/// names start with it, the last one in countrycode order sets the addresses.
/// </summary>
private void listPickerNOGPS_SelectionChanged(object sender, SelectionChangedEventArgs e)
{
if (!rungps && listPickerNOGPS.Items.Count > 0)
{
string servername = listPickerNOGPS.SelectedItem.ToString();
var parts = servername.Split('-');
string finalserver = parts[0];
var servers = from x in doc.Descendants("server").OrderBy(x => (string)x.Attribute("countrycode"))
where x.Attribute("name").Value.StartsWith(finalserver.Trim())
select new
{
downloadurl = x.Attribute("url2").Value,
uploadurl = x.Attribute("url").Value,
latency = x.Attribute("url2").Value + "latency.txt"
};
foreach (var i in servers)
{
DownloadUrl = i.downloadurl;
UploadUrl = i.uploadurl;
LatencyUrl = i.latency;
}


}
}
private void listPickerNOGPS_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
{

}

/// <summary>
/// Switching GPS on saves the choice and rebuilds the client with the GPS picker. It then shows
/// that picker and starts FindMe, whose first fix triggers the scan that fills it.
/// </summary>
private void GpsToggle_Checked(object sender, RoutedEventArgs e)
{
if (e.OriginalSource != null)
{
rungps = true;
userSettings["gps"] = rungps;
userSettings.Save();

ClientInitialize();
ApplicationBarIconButton b2 = (ApplicationBarIconButton)ApplicationBar.Buttons[2];
b2.IsEnabled = true;
GpsToggle.Content = "On";
MapLogToggle.IsEnabled = true;
listPickerNOGPS.Visibility = Visibility.Collapsed;
listPicker.Visibility = Visibility.Visible;
numberofservers.IsEnabled = true;
FindMe();
}
}
/// <summary>
/// Switching GPS off saves the choice and rebuilds the client without the GPS picker. It also turns
/// map logging off and refills the fixed list, which restores a non-GPS favorite.
/// </summary>
private void GpsToggle_Unchecked(object sender, RoutedEventArgs e)
{
if (e.OriginalSource != null)
{
rungps = false;
userSettings["gps"] = rungps;
userSettings.Save();

ClientInitialize();
ApplicationBarMenuItem mi4 = (ApplicationBarMenuItem)ApplicationBar.MenuItems[4];
mi4.IsEnabled = false;
ApplicationBarIconButton b2 = (ApplicationBarIconButton)ApplicationBar.Buttons[2];
b2.IsEnabled = false;
GpsToggle.Content = "Off";

MapLogToggle.IsChecked = false; //disable map logging when gps is disabled
MapLogToggle.IsEnabled = false;
MapLogToggle.Content = "Off";

listPickerNOGPS.Visibility = Visibility.Visible;
listPicker.Visibility = Visibility.Collapsed;
numberofservers.IsEnabled = false;

LoadStaticServers();
}
}
/// <summary>
/// A test still running when the user leaves the page is cancelled.
/// </summary>
protected override void OnNavigatingFrom(NavigatingCancelEventArgs e)
{ // stop background tasks when app is closed..
if (c.IsBusy())
{
c.Cancel();
}
}
protected override void OnNavigatedTo(NavigationEventArgs e)
{
checktheme(); //go here to change foreground colors when dark theme is full, doesn't work on xaml in constructor
}

private void btnClearHistory_Click(object sender, System.Windows.RoutedEventArgs e)
{
MessageBoxResult result = MessageBox.Show("Are you sure you want to clear your history?", "Notice", MessageBoxButton.OKCancel);
if (result == MessageBoxResult.OK)
{
HistoryList.ClearHistory();
// The source is set to null first so the list rebinds even if GetHistory returns the same
// collection.
lstSpeedHistory.ItemsSource = null;
lstSpeedHistory.ItemsSource = HistoryList.GetHistory();
}
}

/// <summary>
/// Only on the light theme, where the background brush is white, are these texts and the dialog
/// background set to white; on the dark theme the XAML colours stay.
/// </summary>
private void checktheme() //background,lblPercentcomplete,textBlock3,txrRed,textBlock9
{

var _color = Application.Current.Resources["PhoneBackgroundBrush"] as SolidColorBrush;
if (_color != null && _color.Color == Colors.White)
{


SolidColorBrush txtcolor = new SolidColorBrush(Colors.White);
txtDownload.Foreground = txtcolor;
txtUpload.Foreground = txtcolor;
txtPercent.Foreground = txtcolor;
txtTime.Foreground = txtcolor;
lblPercentcomplete.Foreground = txtcolor;
textBlock3.Foreground = txtcolor;
textBlock9.Foreground = txtcolor;
textBlock1.Foreground = txtcolor;
txtLatency.Foreground = txtcolor;
myDialog.Background = txtcolor;
lblLatency.Foreground = txtcolor;
txtLatency.Foreground = txtcolor;
}
}
/// <summary>
/// The map page opens only when a network is available.
/// </summary>
private void btnMapResults_Click(object sender, EventArgs e)
{
if (DeviceNetworkInformation.IsNetworkAvailable)
{
NavigationService.Navigate(new Uri("/Map.xaml", UriKind.Relative));

}
else
{
MessageBox.Show("No network connectivity was detected, Please ensure you have signal or wifi first.", "Notice", MessageBoxButton.OK);
}
}
/// <summary>
/// The map-log choice is kept in settings and enables menu item 4. It reaches the client only the
/// next time ClientInitialize runs.
/// </summary>
private void MapLogToggle_Checked(object sender, RoutedEventArgs e)
{
if (e.OriginalSource != null)
{
runmaplog = true;
userSettings["runmaplog"] = runmaplog;

ApplicationBarMenuItem mi4 = (ApplicationBarMenuItem)ApplicationBar.MenuItems[4];
mi4.IsEnabled = true;

}
}
private void MapLogToggle_Unchecked(object sender, RoutedEventArgs e)
{
if (e.OriginalSource != null)
{
runmaplog = false;
userSettings["runmaplog"] = runmaplog;

ApplicationBarMenuItem mi4 = (ApplicationBarMenuItem)ApplicationBar.MenuItems[4];
mi4.IsEnabled = false;
}
}

/// <summary>
/// Each history row keeps its History entry in its Tag. Speeds are shown with two decimals and
/// group separators, so 12.3456 shows as 12.35.
/// </summary>
private void historystack_Hold(object sender, System.Windows.Input.GestureEventArgs e)
{
StackPanel stack = sender as StackPanel;
if (stack != null)
{
History hdata = stack.Tag as History;
if (hdata != null)
{
MessageBoxResult result = MessageBox.Show("Would you like to share this " + hdata.Server + " result?", "Share", MessageBoxButton.OKCancel);
if (result == MessageBoxResult.OK)
{
ShareStatusTask shareStatusTask = new ShareStatusTask();

shareStatusTask.Status = "Windows Phone Speed Test: " + hdata.Server + " D: " + string.Format("{0:N2}", hdata.DownloadSpeed) + " Mbps U: " + string.Format("{0:N2}", hdata.UploadSpeed) + " Mbps  Latency: " + hdata.Latency + " Network: " + hdata.Networktype + " Using BandWidth.";
shareStatusTask.Show();

}
}
}
}

private void txtPrivacy_Tap(object sender, System.Windows.Input.GestureEventArgs e)
{
MessageBox.Show("This software may use and record your location data on your device, depending on your Settings. BandWidth will not transfer your location data to any third party.", "Privacy Policy", MessageBoxButton.OK);
}


/// <summary>
/// Opens the phone's Wi-Fi settings page.
/// </summary>
private void btnWirelessSettings_Click(object sender, RoutedEventArgs e)
{
ConnectionSettingsTask connectionSettingsTask = new ConnectionSettingsTask();

connectionSettingsTask.ConnectionSettingsType = ConnectionSettingsType.WiFi;
connectionSettingsTask.Show();
}



}
}
