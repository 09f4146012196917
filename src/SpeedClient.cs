/*
 * Runs a network speed test against configured addresses and publishes the figures as
 * change-notifying properties for data binding. It also locks the page's controls during a run and
 * unlocks them afterwards. A run starts with GetLatency, which times one string request and then
 * calls DownloadData. There, four parallel downloads write progress into shared arrays that give a
 * live speed, and their shared NotifyOnZero's OnComplete, AllDownloadsComplete, starts five
 * parallel POST uploads through UploadData. When the upload tracker completes, AllUploadsComplete
 * computes the upload speed and total time, saves a history record and restores the controls.
 * Cancel, CancelError and a 30-second DispatcherTimer that leads to DownloadTimeout each detach
 * the handlers of busy clients, drop them and zero the figures.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Windows.Threading;
using System.Windows.Controls;
using System.Windows;
using Microsoft.Phone.Controls;
using System.Device.Location;
using Microsoft.Phone.Net.NetworkInformation;
using System.IO.IsolatedStorage;

namespace BandWidth
{
    /// <summary>
    /// The page binds to this class through INotifyPropertyChanged, and every figure a run produces
    /// is published through one of the property setters near the end.
    /// </summary>
    public class SpeedClient : INotifyPropertyChanged

    {
        /// <summary>
        /// Controls handed in by the page. The run methods switch their IsEnabled or
        /// IsHitTestVisible so the user cannot change the test inputs or the stored history while a
        /// test runs.
        /// </summary>
        public Button btnrunning;
        /// <summary>
        /// Base address for the download phase. DownloadData appends FileName to it directly, with
        /// no separator, followed by a query made of a new GUID.
        /// </summary>
        public string DownloadUrl { get; set; }
        /// <summary>
        /// Server list chosen in the constructor. Its SelectedItem names the server in the history
        /// record, and it is cast to GPSLocation when the gps setting is on.
        /// </summary>
        public ListPicker lstPicker;
        public ListBox lstHistory;
        public ListPicker lstSize;
        public ListPicker lstDistance;
        public ToggleSwitch togglegps;
        public ToggleSwitch maptoggle;
        public Button btnclearhistory;
        public Button btnWirelessSettings;
        public Microsoft.Phone.Shell.ApplicationBarIconButton cancelbutton;
        public Microsoft.Phone.Shell.ApplicationBarIconButton findmebutton;
        public Microsoft.Phone.Shell.ApplicationBarIconButton setfavoritebutton;
        public Microsoft.Phone.Shell.ApplicationBarMenuItem removefavmenu;
        public Microsoft.Phone.Shell.ApplicationBarMenuItem feedbackmenu;
        public Microsoft.Phone.Shell.ApplicationBarMenuItem mapresult;
        /// <summary>
        /// Target of the upload phase. AllDownloadsComplete passes it to UploadData as path.
        /// </summary>
        public string UploadUrl { get; set; }
        /// <summary>
        /// Requested once per run by GetLatency, and the round trip of that request becomes the
        /// latency figure.
        /// </summary>
        public string LatencyUrl { get; set; }
        public string FileName { get; set; }
        /// <summary>
        /// Body of each of the five POST requests, and large.Length times five is the size
        /// AllUploadsComplete hands to CalculateUploadSpeed. It is not assigned anywhere in this
        /// class, so it has to be set before the upload phase starts.
        /// </summary>
        public string large;

        /// <summary>
        /// Application settings store. This class reads the runmaplog, favorite, gps and
        /// currentlocation keys and writes none of them.
        /// </summary>
        private IsolatedStorageSettings userSettings = IsolatedStorageSettings.ApplicationSettings;

        /// <summary>
        /// Backing fields for the bound properties further down. Each is assigned only inside its
        /// own setter, so every change goes through the notification logic there.
        /// </summary>
        private float _LiveSpeed;
        private float _UpOrDownSpeed;
        private Double _TotalTime;
        private float _LiveUploadSpeed;
        private int _Latency;
        private string _Status;
        private List<History> _History;
        private int _AverageProgress;
        private long _LiveDownloadedBytesReceived;
        private long _LiveUploadedBytesSent;

        /// <summary>
        /// The four download clients are created anew by each DownloadData call. Cancel,
        /// CancelError and DownloadTimeout set them to null only if they are busy at that moment.
        /// </summary>
        private WebClient downloadClient1;
        private WebClient downloadClient2;
        private WebClient downloadClient3;
        private WebClient downloadClient4;
        /// <summary>
        /// Per-client slots written by the download progress handlers, index 0 to 3 for
        /// downloadClient1 to downloadClient4. Each event sums all four slots.
        /// </summary>
        public int[] DownloadProgressPercentages = new int[4];
        public long[] DownloadBytesReceived = new long[4];
        /// <summary>
        /// Five slots, one per upload client, with index 0 to 4 matching uploadClient1 to
        /// uploadClient5.
        /// </summary>
        public long[] UploadBytesSent = new long[5];

        public int[] UploadProgressPercentages = new int[5];
        /// <summary>
        /// Copied from the runmaplog setting when the error or timeout paths restore the controls.
        /// There it decides whether the map controls are enabled again.
        /// </summary>
        public bool runmaplogging;

        /// <summary>
        /// Static, so every instance shares it. Each download progress event overwrites it with
        /// that request's TotalBytesToReceive.
        /// </summary>
        public static long TotalBytesDownloaded;
        /// <summary>
        /// Static round trip of the latency request in milliseconds. SaveHistory stores this value
        /// rather than the Latency property, and ClearAll resets only the property.
        /// </summary>
        public static int LatencyTime;

        /// <summary>
        /// Coordinate read from the currentlocation setting when a map-logged history record is
        /// built.
        /// </summary>
        private GeoCoordinate myloc;
        /// <summary>
        /// Start of the download phase. Live download speeds are measured from it, and so is
        /// AllUploadsComplete's TotalTime, which therefore spans the downloads, the 200 ms pause
        /// and the uploads.
        /// </summary>
        private static DateTime Start;
        /// <summary>
        /// Start of the upload phase. UploadData takes it after AllDownloadsComplete has paused, so
        /// the pause is not part of the upload time.
        /// </summary>
        private static DateTime Start_Upload;
        /// <summary>
        /// Taken just before the latency request; the completion handler subtracts it from the
        /// completion time.
        /// </summary>
        private static DateTime Start_Latency;
        private WebClient uploadClient1;
        private WebClient uploadClient2;
        private WebClient uploadClient3;
        private WebClient uploadClient4;
        private WebClient uploadClient5;
        /// <summary>
        /// Kept so that Cancel can cancel the latency request; each GetLatency call overwrites it.
        /// </summary>
        private WebClient latencyClient;

        /// <summary>
        /// Download watchdog created by DownloadData. Every download progress event stops it, so
        /// DownloadTimeout runs only if no progress at all arrives within 30 seconds of the start.
        /// </summary>
        private DispatcherTimer timer;
        /// <summary>
        /// Static speed calculator shared by all instances. Each call of the constructor that takes
        /// controls replaces it.
        /// </summary>
        public static CalculateSpeed myspeed;


        /// <summary>
        /// Stores the page's controls in fields, creates the shared CalculateSpeed and binds the
        /// history list to the stored history. When mypicker is null the nogpspicker list is used
        /// instead.
        /// </summary>
        public SpeedClient(Button btn, ListPicker mypicker, ListPicker nogpspicker, ListBox myhst, ListPicker size, ListPicker distance, Microsoft.Phone.Shell.ApplicationBarIconButton appbarcancel, Microsoft.Phone.Shell.ApplicationBarIconButton appbarfindme, Microsoft.Phone.Shell.ApplicationBarIconButton appbarsavefav, ToggleSwitch gpstoggle, Button clearhistory, Microsoft.Phone.Shell.ApplicationBarMenuItem remfav, Microsoft.Phone.Shell.ApplicationBarMenuItem feedback, Microsoft.Phone.Shell.ApplicationBarMenuItem mapresult, ToggleSwitch maptoggle, bool runmaplogging, Button btnWireless)
        {
            this.btnrunning = btn;

            if(mypicker == null)
            {
                this.lstPicker = nogpspicker;
            }
            else
            {
                this.lstPicker = mypicker;
            }
            
            this.lstHistory = myhst;
            this.lstSize = size;
            this.lstDistance = distance;
            this.cancelbutton = appbarcancel;
            this.findmebutton = appbarfindme;
            this.setfavoritebutton = appbarsavefav;
            this.togglegps = gpstoggle;
            this.btnclearhistory = clearhistory;
            this.btnWirelessSettings = btnWireless;
            this.removefavmenu = remfav;
            this.feedbackmenu = feedback;
            this.mapresult = mapresult;
            this.maptoggle = maptoggle;
            this.runmaplogging = runmaplogging;
            myspeed = new CalculateSpeed();
            // Binding here shows the saved history before any test has run; SaveHistory rebinds
            // the list after each result.
            this.lstHistory.ItemsSource = HistoryList.GetHistory();

        }
        /// <summary>
        /// Leaves every control field null and myspeed unchanged, so methods that touch controls
        /// throw NullReferenceException on an instance built this way.
        /// </summary>
        public SpeedClient()
        {

        }



        /// <summary>
        /// Starts a test run. It locks the controls except Cancel, then times one string request
        /// and chains into DownloadData from that request's completion.
        /// </summary>
        public void GetLatency()
        {
            // The same client is stored in latencyClient so that Cancel can reach it.
            WebClient client = latencyClient = new WebClient();


            // Everything that could change the test inputs or the stored history is disabled, and
            // Cancel becomes available. The finish, timeout, error and cancel paths each undo
            // this.
            btnrunning.IsEnabled = false;
            lstPicker.IsHitTestVisible = false;
            lstSize.IsHitTestVisible = false;
            lstDistance.IsHitTestVisible = false;
            cancelbutton.IsEnabled = true;
            findmebutton.IsEnabled = false;
            setfavoritebutton.IsEnabled = false;
            togglegps.IsEnabled = false;
            maptoggle.IsEnabled = false;
            mapresult.IsEnabled = false;
            btnclearhistory.IsEnabled = false;
            btnWirelessSettings.IsEnabled = false;
            feedbackmenu.IsEnabled = false;
            removefavmenu.IsEnabled = false;

            client.DownloadStringCompleted += (s, e) =>   
            {
                // Cancel cancels the latency request, and a cancelled run goes no further.
                if (e.Cancelled)
                    return;
                // Stop is taken inside the completion handler, so the figure covers the whole
                // string request plus the time to dispatch the event.
                DateTime Stop = System.DateTime.Now;

                // The cast truncates: a start at 10.000 s and a completion at 10.0859 s give 85.9
                // ms, stored as 85.
                LatencyTime = (int)(Stop - Start_Latency).TotalMilliseconds;
                this.Latency = LatencyTime;
                // The download phase is chained from the latency reply. If the latency request
                // fails, the downloads still start, and their errors end the test.
                DownloadData();

            };

            // If a Uri cannot be built from LatencyUrl, the constructor throws before any request
            // is made. The empty catch swallows that exception, so no download phase follows and
            // the controls stay as locked above until Cancel runs.
            try
            {
                // Set immediately before the request, so the measured span starts as close to the
                // send as this code allows.
                Start_Latency = System.DateTime.Now;
                client.DownloadStringAsync(new System.Uri(LatencyUrl));



            }
            catch (Exception)
            {

            }
        }
        /// <summary>
        /// Tests whether the client fields hold references, not whether requests are in flight. It
        /// looks at downloadClient1 to downloadClient3 and at uploadClient1 and uploadClient2.
        /// DownloadData and UploadData set these fields, and only the cancel, error and timeout
        /// paths clear them.
        /// </summary>
        public bool IsBusy()
        {
            if (downloadClient1 != null
                || this.downloadClient2 != null
                || this.downloadClient3 != null
                || this.uploadClient1 != null
                || this.uploadClient2 != null
                )
                return true;
            else
                return false;
        }

        /// <summary>
        /// Reads the connection type on a BackgroundWorker and stores a label in mobileorwifi when
        /// the worker completes. Because the label arrives asynchronously, this has to have
        /// finished before SaveHistory runs.
        /// </summary>
        public void CheckNetwork()
        {
            BackgroundWorker worker = new BackgroundWorker();
            worker.WorkerReportsProgress = false;
            worker.WorkerSupportsCancellation = true;
            worker.DoWork += new DoWorkEventHandler(network_DoWork);
            worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(network_RunWorkerCompleted);
            worker.RunWorkerAsync();


        }

        /// <summary>
        /// Result is the NetworkInterfaceType from network_DoWork, compared by its enum name.
        /// Wireless80211 or Ethernet become WiFi; any other type, such as a mobile broadband one,
        /// stores the cellular operator name.
        /// </summary>
        private void network_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {

            if (e.Result.ToString() == "Wireless80211" || e.Result.ToString() == "Ethernet")
            {
                mobileorwifi = "WiFi";
            }
            else
            {
                mobileorwifi = DeviceNetworkInformation.CellularMobileOperator;
            }

        }
        /// <summary>
        /// Connection label for history records, and null until CheckNetwork's worker completes.
        /// SaveHistory calls ToString on it, so while it is null SaveHistory's catch drops the
        /// record.
        /// </summary>
        String mobileorwifi;
        /// <summary>
        /// Runs on the worker thread and hands the type back through e.Result instead of writing a
        /// field.
        /// </summary>
        private void network_DoWork(object sender, DoWorkEventArgs e)
        {
            e.Result = Microsoft.Phone.Net.NetworkInformation.NetworkInterface.NetworkInterfaceType;

        }

        /// <summary>
        /// Second phase of a run: four clients fetch the same file in parallel, each with its own
        /// GUID query, after a 30-second watchdog has been armed.
        /// </summary>
        public void DownloadData()
        {

            // One NotifyOnZero with Remaining 4 is the user state of all four requests. Each
            // completion handler calls Notify on it only for a success, and its OnComplete is
            // AllDownloadsComplete, which starts the upload phase.
            NotifyOnZero tmpNotify = new NotifyOnZero { Remaining = 4 };
            tmpNotify.OnComplete = AllDownloadsComplete;
            this.Status = "DOWNLOADING..";
            downloadClient1 = new WebClient();
            downloadClient2 = new WebClient();
            downloadClient3 = new WebClient();
            downloadClient4 = new WebClient();

            // Every download client sends the same fixed browser User-Agent string.
            downloadClient1.Headers["User-Agent"] = "Mozilla/5.0 (Windows; Windows NT 5.1; rv:1.9.2.4) Gecko/20100611 Firefox/3.6.4";
            downloadClient2.Headers["User-Agent"] = "Mozilla/5.0 (Windows; Windows NT 5.1; rv:1.9.2.4) Gecko/20100611 Firefox/3.6.4";
            downloadClient3.Headers["User-Agent"] = "Mozilla/5.0 (Windows; Windows NT 5.1; rv:1.9.2.4) Gecko/20100611 Firefox/3.6.4";
            downloadClient4.Headers["User-Agent"] = "Mozilla/5.0 (Windows; Windows NT 5.1; rv:1.9.2.4) Gecko/20100611 Firefox/3.6.4";



            // A new timer is made for each run. Its tick leads to DownloadTimeout, which stops it,
            // so this timer fires at most once.
            timer = new DispatcherTimer();
            timer.Interval = TimeSpan.FromSeconds(30);
            timer.Tick += new EventHandler(OnTimerTick);

            try
            {
                // The timer and Start are set just before the requests, so both measure from the
                // same moment.
                timer.Start();
                Start = System.DateTime.Now;
                // The GUID query makes each of the four URLs different, so no request can be
                // answered with a cached copy of another.
                downloadClient1.DownloadStringAsync(new Uri(DownloadUrl + FileName + "?" + System.Guid.NewGuid().ToString()), tmpNotify);
                downloadClient2.DownloadStringAsync(new Uri(DownloadUrl + FileName + "?" + System.Guid.NewGuid().ToString()), tmpNotify);
                downloadClient3.DownloadStringAsync(new Uri(DownloadUrl + FileName + "?" + System.Guid.NewGuid().ToString()), tmpNotify);
                downloadClient4.DownloadStringAsync(new Uri(DownloadUrl + FileName + "?" + System.Guid.NewGuid().ToString()), tmpNotify);
                // Each client gets its own numbered handler, and that handler writes only its own
                // array slot.
                downloadClient1.DownloadProgressChanged += new DownloadProgressChangedEventHandler(downloadClient1_DownloadProgressChanged);
                downloadClient2.DownloadProgressChanged += new DownloadProgressChangedEventHandler(downloadClient2_DownloadProgressChanged);
                downloadClient3.DownloadProgressChanged += new DownloadProgressChangedEventHandler(downloadClient3_DownloadProgressChanged);
                downloadClient4.DownloadProgressChanged += new DownloadProgressChangedEventHandler(downloadClient4_DownloadProgressChanged);
                downloadClient1.DownloadStringCompleted += new DownloadStringCompletedEventHandler(downloadClient1_DownloadStringCompleted);
                downloadClient2.DownloadStringCompleted += new DownloadStringCompletedEventHandler(downloadClient2_DownloadStringCompleted);
                downloadClient3.DownloadStringCompleted += new DownloadStringCompletedEventHandler(downloadClient3_DownloadStringCompleted);
                downloadClient4.DownloadStringCompleted += new DownloadStringCompletedEventHandler(downloadClient4_DownloadStringCompleted);

            }


            catch (Exception)
            {

                // Reached when a Uri cannot be built from DownloadUrl and FileName. The controls
                // are unlocked, but the timer started above is still running, so DownloadTimeout
                // fires after 30 seconds and resets the figures.
                btnrunning.IsEnabled = true;
                lstPicker.IsHitTestVisible = true;
                lstSize.IsHitTestVisible = true;
                lstDistance.IsHitTestVisible = true;

                findmebutton.IsEnabled = true;
                setfavoritebutton.IsEnabled = true;
                togglegps.IsEnabled = true;
                // The map controls come back here only if the runmaplog setting is true; otherwise
                // they stay disabled as GetLatency left them.
                if (userSettings.Contains("runmaplog") == true)
                {
                    runmaplogging = (bool)userSettings["runmaplog"];
                }
                else
                {
                    runmaplogging = false;
                }
                if (runmaplogging == true)
                {
                    maptoggle.IsEnabled = true;
                    mapresult.IsEnabled = true;
                }
                btnclearhistory.IsEnabled = true;
                btnWirelessSettings.IsEnabled = true;
                feedbackmenu.IsEnabled = true;
                // Remove favorite is offered only while a favorite key exists in the settings.
                if (userSettings.Contains("favorite") == true)
                {
                    removefavmenu.IsEnabled = true;
                }
                else
                {
                    removefavmenu.IsEnabled = false;
                }

            }



        }


        /// <summary>
        /// Tick handler of the download watchdog.
        /// </summary>
        private void OnTimerTick(object sender, EventArgs e)
        {
            DownloadTimeout();
        }
        /// <summary>
        /// Abandons a run when no download progress arrived within 30 seconds. It stops the timer,
        /// drops busy clients, zeroes the figures and unlocks the controls.
        /// </summary>
        private void DownloadTimeout()
        {
            // Stopped first so the watchdog does not tick again another 30 seconds later.
            timer.Stop();

            this.Status = "Server Timeout..";


            // Handlers are removed before CancelAsync so the cancelled completion does not reach
            // the completion handler. Only a client that is still busy is touched, so a finished
            // client keeps its reference.
            if (downloadClient1 != null && downloadClient1.IsBusy)
            {
                downloadClient1.DownloadStringCompleted -= downloadClient1_DownloadStringCompleted;
                downloadClient1.DownloadProgressChanged -= downloadClient1_DownloadProgressChanged;
                downloadClient1.CancelAsync();
                downloadClient1 = null;
            }

            if (downloadClient2 != null && downloadClient2.IsBusy)
            {
                downloadClient2.DownloadProgressChanged -= downloadClient2_DownloadProgressChanged;
                downloadClient2.DownloadStringCompleted -= downloadClient2_DownloadStringCompleted;
                downloadClient2.CancelAsync();
                downloadClient2 = null;
            }

            if (downloadClient3 != null && downloadClient3.IsBusy)
            {
                downloadClient3.DownloadProgressChanged -= downloadClient3_DownloadProgressChanged;
                downloadClient3.DownloadStringCompleted -= downloadClient3_DownloadStringCompleted;
                downloadClient3.CancelAsync();
                downloadClient3 = null;
            }
            if (downloadClient4 != null && downloadClient4.IsBusy)
            {
                downloadClient4.DownloadProgressChanged -= downloadClient4_DownloadProgressChanged;
                downloadClient4.DownloadStringCompleted -= downloadClient4_DownloadStringCompleted;
                downloadClient4.CancelAsync();
                downloadClient4 = null;
            }
            // Upload clients are only detached and dropped here; CancelAsync is not called on
            // them.
            if (uploadClient1 != null && uploadClient1.IsBusy)
            {
                uploadClient1.UploadProgressChanged -= uploadClient1_UploadProgressChanged;
                uploadClient1.UploadStringCompleted -= uploadClient1_UploadStringCompleted;
                uploadClient1 = null;
            }

            if (uploadClient2 != null && uploadClient2.IsBusy)
            {
                uploadClient2.UploadProgressChanged -= uploadClient2_UploadProgressChanged;
                uploadClient2.UploadStringCompleted -= uploadClient2_UploadStringCompleted;
                uploadClient2 = null;
            }

            if (uploadClient3 != null && uploadClient3.IsBusy)
            {
                uploadClient3.UploadProgressChanged -= uploadClient3_UploadProgressChanged;
                uploadClient3.UploadStringCompleted -= uploadClient3_UploadStringCompleted;
                uploadClient3 = null;
            }

            if (uploadClient4 != null && uploadClient4.IsBusy)
            {
                uploadClient4.UploadProgressChanged -= uploadClient4_UploadProgressChanged;
                uploadClient4.UploadStringCompleted -= uploadClient4_UploadStringCompleted;
                uploadClient4 = null;
            }
            if (uploadClient5 != null && uploadClient5.IsBusy)
            {
                uploadClient5.UploadProgressChanged -= uploadClient5_UploadProgressChanged;
                uploadClient5.UploadStringCompleted -= uploadClient5_UploadStringCompleted;
                uploadClient5 = null;
            }
            // The setters ignore a value equal to the current one, so in each group of three only
            // the first assignment can raise PropertyChanged, and only if the figure was not
            // already zero.
            this.AverageProgress = 0;
            this.AverageProgress = 0;
            this.AverageProgress = 0;
            this.Latency = 0;
            this.Latency = 0;
            this.Latency = 0;
            this.LiveSpeed = 0;
            this.LiveSpeed = 0;
            this.LiveSpeed = 0;
            this.LiveUploadSpeed = 0;
            this.LiveUploadSpeed = 0;
            this.LiveUploadSpeed = 0;
            this.UpOrDownSpeed = 0;
            this.UpOrDownSpeed = 0;
            this.UpOrDownSpeed = 0;
            this.TotalTime = 0;
            this.TotalTime = 0;
            this.TotalTime = 0;
            btnrunning.IsEnabled = true;
            lstPicker.IsHitTestVisible = true;
            lstSize.IsHitTestVisible = true;
            lstDistance.IsHitTestVisible = true;
            findmebutton.IsEnabled = true;
            setfavoritebutton.IsEnabled = true;
            togglegps.IsEnabled = true;

            // Unlike the finish and cancel paths, which follow the GPS toggle, this path enables
            // the map controls according to the runmaplog setting.
            if (userSettings.Contains("runmaplog") == true)
            {
                runmaplogging = (bool)userSettings["runmaplog"];
            }
            else
            {
                runmaplogging = false;
            }
            if (runmaplogging == true)
            {
                maptoggle.IsEnabled = true;
                mapresult.IsEnabled = true;
            }
            btnclearhistory.IsEnabled = true;
            btnWirelessSettings.IsEnabled = true;
            feedbackmenu.IsEnabled = true;
            if (userSettings.Contains("favorite") == true)
            {
                removefavmenu.IsEnabled = true;
            }
            else
            {
                removefavmenu.IsEnabled = false;
            }
            // Cancel is switched off last, after the other controls are usable again.
            cancelbutton.IsEnabled = false;

        }



        /// <summary>
        /// Third phase of a run: posts the same body to path five times in parallel.
        /// AllUploadsComplete finishes the run through the tracker's OnComplete.
        /// </summary>
        public void UploadData(string path)
        {
            Status = "UPLOADING..";


            // Reset so the progress bar starts from zero for the uploads, since the download phase
            // leaves it near 100.
            AverageProgress = 0;
            // There are five clients, so the tracker starts at 5, and each upload completion
            // handler calls Notify only on success.
            NotifyOnZero tmpNotify = new NotifyOnZero { Remaining = 5 };
            tmpNotify.OnComplete = AllUploadsComplete;

            uploadClient1 = new WebClient();
            uploadClient2 = new WebClient();
            uploadClient3 = new WebClient();
            uploadClient4 = new WebClient();

            uploadClient5 = new WebClient();




            uploadClient1.Headers["User-Agent"] = "Mozilla/5.0 (Windows; Windows NT 5.1; rv:1.9.2.4) Gecko/20100611 Firefox/3.6.4";
            uploadClient2.Headers["User-Agent"] = "Mozilla/5.0 (Windows; Windows NT 5.1; rv:1.9.2.4) Gecko/20100611 Firefox/3.6.4";
            uploadClient3.Headers["User-Agent"] = "Mozilla/5.0 (Windows; Windows NT 5.1; rv:1.9.2.4) Gecko/20100611 Firefox/3.6.4";
            uploadClient4.Headers["User-Agent"] = "Mozilla/5.0 (Windows; Windows NT 5.1; rv:1.9.2.4) Gecko/20100611 Firefox/3.6.4";
            uploadClient5.Headers["User-Agent"] = "Mozilla/5.0 (Windows; Windows NT 5.1; rv:1.9.2.4) Gecko/20100611 Firefox/3.6.4";

            // Taken before any request is made, so the upload time includes connection setup for
            // all five clients.
            Start_Upload = System.DateTime.Now;

            try
            {
                // Each POST goes to path with its own GUID query and carries large as its body.
                // tmpNotify travels with it as the user state.
                uploadClient1.UploadStringAsync(new Uri(path + "?" + System.Guid.NewGuid().ToString()), "POST", large, tmpNotify);
                uploadClient2.UploadStringAsync(new Uri(path + "?" + System.Guid.NewGuid().ToString()), "POST", large, tmpNotify);
                uploadClient3.UploadStringAsync(new Uri(path + "?" + System.Guid.NewGuid().ToString()), "POST", large, tmpNotify);
                uploadClient4.UploadStringAsync(new Uri(path + "?" + System.Guid.NewGuid().ToString()), "POST", large, tmpNotify);
                uploadClient5.UploadStringAsync(new Uri(path + "?" + System.Guid.NewGuid().ToString()), "POST", large, tmpNotify);

                uploadClient1.UploadProgressChanged += new UploadProgressChangedEventHandler(uploadClient1_UploadProgressChanged);
                uploadClient2.UploadProgressChanged += new UploadProgressChangedEventHandler(uploadClient2_UploadProgressChanged);
                uploadClient3.UploadProgressChanged += new UploadProgressChangedEventHandler(uploadClient3_UploadProgressChanged);
                uploadClient4.UploadProgressChanged += new UploadProgressChangedEventHandler(uploadClient4_UploadProgressChanged);
                uploadClient5.UploadProgressChanged += new UploadProgressChangedEventHandler(uploadClient5_UploadProgressChanged);
                uploadClient1.UploadStringCompleted += new UploadStringCompletedEventHandler(uploadClient1_UploadStringCompleted);
                uploadClient2.UploadStringCompleted += new UploadStringCompletedEventHandler(uploadClient2_UploadStringCompleted);
                uploadClient3.UploadStringCompleted += new UploadStringCompletedEventHandler(uploadClient3_UploadStringCompleted);
                uploadClient4.UploadStringCompleted += new UploadStringCompletedEventHandler(uploadClient4_UploadStringCompleted);
                uploadClient5.UploadStringCompleted += new UploadStringCompletedEventHandler(uploadClient5_UploadStringCompleted);


            }

            catch (Exception)
            {
                // A Uri that cannot be built from path lands here, and only the status changes;
                // clients already started keep running.
                this.Status = "Server Error";
            }
        }
        /// <summary>
        /// Records uploadClient5's slot, then recomputes the byte total and the progress over all
        /// five slots.
        /// </summary>
        void uploadClient5_UploadProgressChanged(object sender, UploadProgressChangedEventArgs e)
        {
            UploadBytesSent[4] = e.BytesSent;
            UploadProgressPercentages[4] = e.ProgressPercentage;
            LiveUploadedBytesSent = UploadBytesSent[0] + UploadBytesSent[1] + UploadBytesSent[2] + UploadBytesSent[3] + UploadBytesSent[4];
            // The integer division happens before the doubling. Percentages 40, 40, 40, 40 and 43
            // sum to 203, 203 / 5 gives 40, and the bar shows 80.
            AverageProgress = (UploadProgressPercentages[0] + UploadProgressPercentages[1] + UploadProgressPercentages[2] + UploadProgressPercentages[3] + UploadProgressPercentages[4]) / UploadProgressPercentages.Length * 2;
        }

        /// <summary>
        /// Same as uploadClient5's progress handler, but for slot 3.
        /// </summary>
        void uploadClient4_UploadProgressChanged(object sender, UploadProgressChangedEventArgs e)
        {
            UploadBytesSent[3] = e.BytesSent;
            UploadProgressPercentages[3] = e.ProgressPercentage;
            LiveUploadedBytesSent = UploadBytesSent[0] + UploadBytesSent[1] + UploadBytesSent[2] + UploadBytesSent[3] + UploadBytesSent[4];
            AverageProgress = (UploadProgressPercentages[0] + UploadProgressPercentages[1] + UploadProgressPercentages[2] + UploadProgressPercentages[3] + UploadProgressPercentages[4]) / UploadProgressPercentages.Length * 2;
        }


        /// <summary>
        /// Same as uploadClient5's progress handler, but for slot 2.
        /// </summary>
        void uploadClient3_UploadProgressChanged(object sender, UploadProgressChangedEventArgs e)
        {
            UploadBytesSent[2] = e.BytesSent;
            UploadProgressPercentages[2] = e.ProgressPercentage;
            LiveUploadedBytesSent = UploadBytesSent[0] + UploadBytesSent[1] + UploadBytesSent[2] + UploadBytesSent[3] + UploadBytesSent[4];
            AverageProgress = (UploadProgressPercentages[0] + UploadProgressPercentages[1] + UploadProgressPercentages[2] + UploadProgressPercentages[3] + UploadProgressPercentages[4]) / UploadProgressPercentages.Length * 2;
        }
        /// <summary>
        /// Same as uploadClient5's progress handler, but for slot 1.
        /// </summary>
        void uploadClient2_UploadProgressChanged(object sender, UploadProgressChangedEventArgs e)
        {
            UploadBytesSent[1] = e.BytesSent;
            UploadProgressPercentages[1] = e.ProgressPercentage;
            LiveUploadedBytesSent = UploadBytesSent[0] + UploadBytesSent[1] + UploadBytesSent[2] + UploadBytesSent[3] + UploadBytesSent[4];
            AverageProgress = (UploadProgressPercentages[0] + UploadProgressPercentages[1] + UploadProgressPercentages[2] + UploadProgressPercentages[3] + UploadProgressPercentages[4]) / UploadProgressPercentages.Length * 2;
        }

        /// <summary>
        /// Same as uploadClient5's progress handler, but for slot 0.
        /// </summary>
        void uploadClient1_UploadProgressChanged(object sender, UploadProgressChangedEventArgs e)
        {
            UploadBytesSent[0] = e.BytesSent;
            UploadProgressPercentages[0] = e.ProgressPercentage;
            LiveUploadedBytesSent = UploadBytesSent[0] + UploadBytesSent[1] + UploadBytesSent[2] + UploadBytesSent[3] + UploadBytesSent[4];
            AverageProgress = (UploadProgressPercentages[0] + UploadProgressPercentages[1] + UploadProgressPercentages[2] + UploadProgressPercentages[3] + UploadProgressPercentages[4]) / UploadProgressPercentages.Length * 2;

        }


        /// <summary>
        /// Completion of uploadClient5. It detaches the progress handler, then counts a success,
        /// aborts the run on an error or ignores a cancel, and finally detaches itself.
        /// </summary>
        void uploadClient5_UploadStringCompleted(object sender, UploadStringCompletedEventArgs e)
        {
            WebClient wc = sender as WebClient;
            if (wc != null)
            {
                // A new delegate for the same method and target compares equal, so this removes
                // the handler that UploadData added.
                wc.UploadProgressChanged -= new UploadProgressChangedEventHandler(uploadClient5_UploadProgressChanged);
            }


            // A cancelled upload does not decrement the counter, so a cancel cannot trigger
            // AllUploadsComplete; a failed one ends the run as a server error.
            if (e.Error != null)
                CancelError();
            else if (!e.Cancelled)
            {
                // UserState is the NotifyOnZero passed to UploadStringAsync. The as-cast yields
                // null for any other state, and then nothing is counted.
                NotifyOnZero notify = e.UserState as NotifyOnZero;
                if (notify != null) notify.Notify();
            }

            if (wc != null)
            {


                // With both handlers gone, later events from this client no longer reach the
                // class.
                wc.UploadStringCompleted -= uploadClient5_UploadStringCompleted;
            }




        }

        /// <summary>
        /// Same steps as uploadClient5's completion handler, but for uploadClient4.
        /// </summary>
        void uploadClient4_UploadStringCompleted(object sender, UploadStringCompletedEventArgs e)
        {
            WebClient wc = sender as WebClient;
            if (wc != null)
            {
                wc.UploadProgressChanged -= new UploadProgressChangedEventHandler(uploadClient4_UploadProgressChanged);
            }


            if (e.Error != null)
                CancelError();
            else if (!e.Cancelled)
            {
                NotifyOnZero notify = e.UserState as NotifyOnZero;
                if (notify != null) notify.Notify();
            }

            if (wc != null)
            {


                wc.UploadStringCompleted -= uploadClient4_UploadStringCompleted;
            }




        }
        /// <summary>
        /// Same steps as uploadClient5's completion handler, but for uploadClient3.
        /// </summary>
        void uploadClient3_UploadStringCompleted(object sender, UploadStringCompletedEventArgs e)
        {
            WebClient wc = sender as WebClient;
            if (wc != null)
            {
                wc.UploadProgressChanged -= new UploadProgressChangedEventHandler(uploadClient3_UploadProgressChanged);
            }


            if (e.Error != null)
                CancelError();
            else if (!e.Cancelled)
            {
                NotifyOnZero notify = e.UserState as NotifyOnZero;
                if (notify != null) notify.Notify();
            }

            if (wc != null)
            {


                wc.UploadStringCompleted -= uploadClient3_UploadStringCompleted;
            }




        }

        /// <summary>
        /// Same steps as uploadClient5's completion handler, but for uploadClient2.
        /// </summary>
        void uploadClient2_UploadStringCompleted(object sender, UploadStringCompletedEventArgs e)
        {
            WebClient wc = sender as WebClient;
            if (wc != null)
            {
                wc.UploadProgressChanged -= new UploadProgressChangedEventHandler(uploadClient2_UploadProgressChanged);
            }


            if (e.Error != null)
                CancelError();
            else if (!e.Cancelled)
            {
                NotifyOnZero notify = e.UserState as NotifyOnZero;
                if (notify != null) notify.Notify();
            }

            if (wc != null)
            {


                wc.UploadStringCompleted -= uploadClient2_UploadStringCompleted;
            }



        }


        /// <summary>
        /// Same steps as uploadClient5's completion handler, but for uploadClient1.
        /// </summary>
        void uploadClient1_UploadStringCompleted(object sender, UploadStringCompletedEventArgs e)
        {
            WebClient wc = sender as WebClient;
            if (wc != null)
            {
                wc.UploadProgressChanged -= new UploadProgressChangedEventHandler(uploadClient1_UploadProgressChanged);
            }


            if (e.Error != null)
                CancelError();
            else if (!e.Cancelled)
            {
                NotifyOnZero notify = e.UserState as NotifyOnZero;
                if (notify != null) notify.Notify();
            }

            if (wc != null)
            {


                wc.UploadStringCompleted -= uploadClient1_UploadStringCompleted;
            }


        }

        /// <summary>
        /// Ends a successful run: computes the upload speed and the total time, records the result
        /// in history and unlocks the controls.
        /// </summary>
        public void AllUploadsComplete()
        {
            DateTime Stop = System.DateTime.Now;
            TimeSpan tSpanUp = Stop - Start_Upload;
            // tSpan runs from Start, the start of the downloads. With 6.2 s of downloads, the 0.2
            // s pause and 3.1 s of uploads, TotalTime is about 9.5.
            TimeSpan tSpan = Stop - Start;

            this.TotalTime = tSpan.TotalSeconds;

            // Five copies of large were posted, so the size passed is large.Length * 5. A
            // 100000-character body gives 500000, and the upload seconds and 1 are the other
            // arguments to CalculateUploadSpeed.
            this.LiveUploadSpeed = myspeed.CalculateUploadSpeed(large.Length*5, (float)tSpanUp.TotalSeconds,1);

            // UpOrDownSpeed shows the figure of the latest phase, which is now the upload speed.
            this.UpOrDownSpeed = this.LiveUploadSpeed;
            Status = "Results";

            // The gps setting decides how the selected server is named. It has to match the item
            // type in lstPicker, because the GPS branch casts SelectedItem to GPSLocation.
            if (userSettings.Contains("gps") == true)
            {
                rungps = (bool)userSettings["gps"];
            }
            else
            {
                rungps = false;
            }
            if (rungps == true)
            {
                GPSLocation mylocation = (GPSLocation)lstPicker.SelectedItem;
                // LiveUploadSpeed is set above, before this call, so the saved record holds this
                // run's upload speed. The server label joins the location's Name and Country with
                // a dash.
                this.SaveHistory(mylocation.Name.ToString() + " - " + mylocation.Country);
            }
            else
            {

                // Without GPS, the picker item is labelled through its ToString.
                this.SaveHistory(lstPicker.SelectedItem.ToString());
            }
            btnrunning.IsEnabled = true;
            lstPicker.IsHitTestVisible = true;
            lstSize.IsHitTestVisible = true;
            lstDistance.IsHitTestVisible = true;

            findmebutton.IsEnabled = true;
            setfavoritebutton.IsEnabled = true;
            togglegps.IsEnabled = true;
            // The map controls follow the GPS toggle. The map toggle is enabled while GPS is on,
            // and the map result item only when the map toggle is also checked.
            if (togglegps.IsChecked == true)
            {
                maptoggle.IsEnabled = true;
                if (maptoggle.IsChecked == true)
                {
                    mapresult.IsEnabled = true;
                }
                else
                {
                    mapresult.IsEnabled = false;
                }
            }
            else
            {
                maptoggle.IsEnabled = false;
                mapresult.IsEnabled = false;
            }
            btnclearhistory.IsEnabled = true;
            btnWirelessSettings.IsEnabled = true;
            // The first download progress event has normally stopped the watchdog already;
            // stopping a stopped DispatcherTimer has no effect.
            timer.Stop();
            cancelbutton.IsEnabled = false;
            feedbackmenu.IsEnabled = true;
            if (userSettings.Contains("favorite") == true)
            {
                removefavmenu.IsEnabled = true;
            }
            else
            {
                removefavmenu.IsEnabled = false;
            }
        }

        /// <summary>
        /// OnComplete target of the download tracker: pauses 200 ms, then starts the upload phase
        /// against UploadUrl.
        /// </summary>
        public void AllDownloadsComplete()
        {
            // PauseForMilliSeconds spins on the calling thread, so the thread that raised the
            // download completion is blocked for the 200 ms.
            PauseForMilliSeconds(200);
            UploadData(this.UploadUrl);


        }


        void downloadClient4_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            // Only successful completions count toward the four downloads; a failed one ends the
            // run as a server error, and cancellation leaves the counter untouched.
            if (e.Error != null)
                CancelError();
            else if (!e.Cancelled)
            {
                // UserState is the shared NotifyOnZero that DownloadData passed with every
                // request.
                NotifyOnZero notify = e.UserState as NotifyOnZero;
                if (notify != null)
                    notify.Notify();
            }
            // Both handlers are removed once the outcome has been handled, so later events from
            // this client are not seen.
            WebClient wc = sender as WebClient;
            if (wc != null)
            {
                wc.DownloadStringCompleted -= downloadClient4_DownloadStringCompleted;
                wc.DownloadProgressChanged -= downloadClient4_DownloadProgressChanged;
            }
        }

        /// <summary>
        /// Same steps as downloadClient4's completion handler, for downloadClient3.
        /// </summary>
        void downloadClient3_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            if (e.Error != null)
                CancelError();
            else if (!e.Cancelled)
            {
                NotifyOnZero notify = e.UserState as NotifyOnZero;
                if (notify != null)
                    notify.Notify();
            }
            WebClient wc = sender as WebClient;
            if (wc != null)
            {
                wc.DownloadStringCompleted -= downloadClient3_DownloadStringCompleted;
                wc.DownloadProgressChanged -= downloadClient3_DownloadProgressChanged;
            }
        }

        /// <summary>
        /// Same steps as downloadClient4's completion handler, for downloadClient2.
        /// </summary>
        void downloadClient2_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            if (e.Error != null)
                CancelError();
            else if (!e.Cancelled)
            {
                NotifyOnZero notify = e.UserState as NotifyOnZero;
                if (notify != null)
                    notify.Notify();
            }
            WebClient wc = sender as WebClient;
            if (wc != null)
            {
                wc.DownloadStringCompleted -= downloadClient2_DownloadStringCompleted;
                wc.DownloadProgressChanged -= downloadClient2_DownloadProgressChanged;
            }


        }


        /// <summary>
        /// Same steps as downloadClient4's completion handler, for downloadClient1.
        /// </summary>
        void downloadClient1_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            if (e.Error != null)
                CancelError();
            else if (!e.Cancelled)
            {
                NotifyOnZero notify = e.UserState as NotifyOnZero;
                if (notify != null)
                    notify.Notify();
            }
            WebClient wc = sender as WebClient;
            if (wc != null)
            {
                wc.DownloadStringCompleted -= downloadClient1_DownloadStringCompleted;
                wc.DownloadProgressChanged -= downloadClient1_DownloadProgressChanged;
            }
        }




        /// <summary>
        /// Progress of downloadClient4, which writes slot 3. Any progress event counts as a sign of
        /// life and stops the watchdog.
        /// </summary>
        void downloadClient4_DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            timer.Stop();

            // A response that reports complete with fewer than 1000 bytes is treated as a server
            // error instead of the test file. The run is aborted, and this event updates no
            // figures.
            if (e.ProgressPercentage == 100 && e.BytesReceived < 1000)
            {
                this.Status = "Server Error";
                CancelError();
                return;
            }
            DownloadProgressPercentages[3] = e.ProgressPercentage;
            DownloadBytesReceived[3] = e.BytesReceived;
            // Overwritten by whichever client reports last; all four request the same file name.
            TotalBytesDownloaded = e.TotalBytesToReceive;


            // Integer mean of the four slots: 100, 50, 50 and 0 sum to 200, which gives 50.
            AverageProgress = (DownloadProgressPercentages[0] + DownloadProgressPercentages[1] + DownloadProgressPercentages[2] + DownloadProgressPercentages[3]) / DownloadProgressPercentages.Length;
            // Bytes received so far across all four clients, the amount the live speed is based
            // on.
            LiveDownloadedBytesReceived = (DownloadBytesReceived[0] + DownloadBytesReceived[1] + DownloadBytesReceived[2] + DownloadBytesReceived[3]);
            // The event at 100 percent does not update the speed, so LiveSpeed keeps the value
            // from the last partial event, and that value is what goes into the history record.
            if (e.ProgressPercentage != 100)
            {
                DateTime Stop = System.DateTime.Now;
                TimeSpan tSpan = Stop - Start;

                // Passes the bytes across all clients and the milliseconds since Start to
                // CalculateLiveSpeed, for example 2000000 bytes after 4000 ms.
                LiveSpeed = myspeed.CalculateLiveSpeed(LiveDownloadedBytesReceived, tSpan.TotalMilliseconds);


                this.UpOrDownSpeed = this.LiveSpeed;
            }
        }

        /// <summary>
        /// Same as downloadClient4's progress handler, but for slot 2.
        /// </summary>
        void downloadClient3_DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            timer.Stop();

            if (e.ProgressPercentage == 100 && e.BytesReceived < 1000)
            {
                this.Status = "Server Error";
                CancelError();
                return;
            }
            DownloadProgressPercentages[2] = e.ProgressPercentage;
            DownloadBytesReceived[2] = e.BytesReceived;
            TotalBytesDownloaded = e.TotalBytesToReceive;

            AverageProgress = (DownloadProgressPercentages[0] + DownloadProgressPercentages[1] + DownloadProgressPercentages[2] + DownloadProgressPercentages[3]) / DownloadProgressPercentages.Length;
            LiveDownloadedBytesReceived = (DownloadBytesReceived[0] + DownloadBytesReceived[1] + DownloadBytesReceived[2] + DownloadBytesReceived[3]);
            if (e.ProgressPercentage != 100)
            {
                DateTime Stop = System.DateTime.Now;
                TimeSpan tSpan = Stop - Start;

                LiveSpeed = myspeed.CalculateLiveSpeed(LiveDownloadedBytesReceived, tSpan.TotalMilliseconds);

                this.UpOrDownSpeed = this.LiveSpeed;


            }
        }


        /// <summary>
        /// Same as downloadClient4's progress handler, but for slot 1.
        /// </summary>
        void downloadClient2_DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            timer.Stop();

            if (e.ProgressPercentage == 100 && e.BytesReceived < 1000)
            {
                this.Status = "Server Error";
                CancelError();
                return;
            }
            DownloadProgressPercentages[1] = e.ProgressPercentage;
            DownloadBytesReceived[1] = e.BytesReceived;
            TotalBytesDownloaded = e.TotalBytesToReceive;

            AverageProgress = (DownloadProgressPercentages[0] + DownloadProgressPercentages[1] + DownloadProgressPercentages[2] + DownloadProgressPercentages[3]) / DownloadProgressPercentages.Length;
            LiveDownloadedBytesReceived = (DownloadBytesReceived[0] + DownloadBytesReceived[1] + DownloadBytesReceived[2] + DownloadBytesReceived[3]);
            if (e.ProgressPercentage != 100)
            {
                DateTime Stop = System.DateTime.Now;
                TimeSpan tSpan = Stop - Start;

                LiveSpeed = myspeed.CalculateLiveSpeed(LiveDownloadedBytesReceived, tSpan.TotalMilliseconds);

                this.UpOrDownSpeed = this.LiveSpeed;


            }
        }




        /// <summary>
        /// Same as downloadClient4's progress handler, but for slot 0.
        /// </summary>
        void downloadClient1_DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            timer.Stop();

            if (e.ProgressPercentage == 100 && e.BytesReceived < 1000)
            {
                this.Status = "Server Error";
                CancelError();
                return;
            }

            DownloadProgressPercentages[0] = e.ProgressPercentage;
            DownloadBytesReceived[0] = e.BytesReceived;
            TotalBytesDownloaded = e.TotalBytesToReceive;

            AverageProgress = (DownloadProgressPercentages[0] + DownloadProgressPercentages[1] + DownloadProgressPercentages[2] + DownloadProgressPercentages[3]) / DownloadProgressPercentages.Length;
            LiveDownloadedBytesReceived = (DownloadBytesReceived[0] + DownloadBytesReceived[1] + DownloadBytesReceived[2] + DownloadBytesReceived[3]);
            if (e.ProgressPercentage != 100)
            {
                DateTime Stop = System.DateTime.Now;
                TimeSpan tSpan = Stop - Start;

                LiveSpeed = myspeed.CalculateLiveSpeed(LiveDownloadedBytesReceived, tSpan.TotalMilliseconds);

                this.UpOrDownSpeed = this.LiveSpeed;

            }

        }


        /// <summary>
        /// Reloaded from the gps setting by both AllUploadsComplete and SaveHistory before each
        /// use.
        /// </summary>
        private bool rungps;
        /// <summary>
        /// Builds a History record from the current figures, saves it under the history key and
        /// rebinds the history list. Any exception is swallowed and the record is lost, for example
        /// a null mobileorwifi or a SelectedItem that is not a GPSLocation.
        /// </summary>
        public void SaveHistory(string servername)
        {
            try
            {

                if (userSettings.Contains("gps") == true)
                {
                    rungps = (bool)userSettings["gps"];
                }
                else
                {
                    rungps = false;
                }

                if (rungps == true)
                {
                    GPSLocation mylocation = (GPSLocation)lstPicker.SelectedItem;
                    // A coordinate is attached only when a currentlocation is stored and the map
                    // toggle is checked. The other two GPS branches use the History constructor
                    // without a coordinate.
                    if (userSettings.Contains("currentlocation") == true)
                    {
                        if (maptoggle.IsChecked == true)
                        {
                            // The setting has to hold a GeoCoordinate; otherwise the cast throws
                            // and the catch drops the record.
                            myloc = (GeoCoordinate)userSettings["currentlocation"];

                            // The static LatencyTime is stored as a double. LiveSpeed here is the
                            // last partial download speed, and LiveUploadSpeed is the figure
                            // AllUploadsComplete just computed.
                            History temphist = new History(servername, LiveSpeed, LiveUploadSpeed, Convert.ToDouble(LatencyTime), System.DateTime.Now, mobileorwifi.ToString(), mylocation.Distance, myloc);
                            HistoryList.SavetoIsolated(temphist, "history");
                        }
                        else
                        {
                            History temphist = new History(servername, LiveSpeed, LiveUploadSpeed, Convert.ToDouble(LatencyTime), System.DateTime.Now, mobileorwifi.ToString(), mylocation.Distance);
                            HistoryList.SavetoIsolated(temphist, "history");
                        }
                    }
                    else
                    {
                        History temphist = new History(servername, LiveSpeed, LiveUploadSpeed, Convert.ToDouble(LatencyTime), System.DateTime.Now, mobileorwifi.ToString(), mylocation.Distance);
                        HistoryList.SavetoIsolated(temphist, "history");
                    }

                    // Setting ItemsSource to null first makes the list rebind even when GetHistory
                    // returns the same list object.
                    lstHistory.ItemsSource = null;
                    lstHistory.ItemsSource = HistoryList.GetHistory();
                }
                else
                {
                    // Without GPS, the distance is recorded as 0.
                    History temphist = new History(servername, LiveSpeed, LiveUploadSpeed, Convert.ToDouble(LatencyTime), System.DateTime.Now, mobileorwifi.ToString(), 0);
                    HistoryList.SavetoIsolated(temphist, "history");
                    lstHistory.ItemsSource = null;
                    lstHistory.ItemsSource = HistoryList.GetHistory();
                }
            }
            catch (Exception)
            {

            }


        }

        /// <summary>
        /// Aborts a run after a server error reported by a download or upload handler. It releases
        /// the clients and zeroes the displayed figures.
        /// </summary>
        public void CancelError()
        {
            // Any failing download or upload client calls this, so it can run more than once in
            // one run, and each call repeats the same reset. It replaces the Server Error status
            // that a progress handler may have set just before.
            this.Status = "Server Error..";


            // Only busy download clients are cancelled and dropped. A client whose request has
            // already finished is not busy and keeps its reference.
            if (downloadClient1 != null && downloadClient1.IsBusy)
            {
                downloadClient1.DownloadStringCompleted -= downloadClient1_DownloadStringCompleted;
                downloadClient1.DownloadProgressChanged -= downloadClient1_DownloadProgressChanged;
                downloadClient1.CancelAsync();
                downloadClient1 = null;
            }


            if (downloadClient2 != null && downloadClient2.IsBusy)
            {
                downloadClient2.DownloadProgressChanged -= downloadClient2_DownloadProgressChanged;
                downloadClient2.DownloadStringCompleted -= downloadClient2_DownloadStringCompleted;
                downloadClient2.CancelAsync();
                downloadClient2 = null;
            }

            if (downloadClient3 != null && downloadClient3.IsBusy)
            {
                downloadClient3.DownloadProgressChanged -= downloadClient3_DownloadProgressChanged;
                downloadClient3.DownloadStringCompleted -= downloadClient3_DownloadStringCompleted;
                downloadClient3.CancelAsync();
                downloadClient3 = null;
            }

            if (downloadClient4 != null && downloadClient4.IsBusy)
            {
                downloadClient4.DownloadProgressChanged -= downloadClient4_DownloadProgressChanged;
                downloadClient4.DownloadStringCompleted -= downloadClient4_DownloadStringCompleted;
                downloadClient4.CancelAsync();
                downloadClient4 = null;
            }
            if (uploadClient1 != null && uploadClient1.IsBusy)
            {
                uploadClient1.UploadProgressChanged -= uploadClient1_UploadProgressChanged;
                uploadClient1.UploadStringCompleted -= uploadClient1_UploadStringCompleted;
                uploadClient1 = null;
            }

            if (uploadClient2 != null && uploadClient2.IsBusy)
            {
                uploadClient2.UploadProgressChanged -= uploadClient2_UploadProgressChanged;
                uploadClient2.UploadStringCompleted -= uploadClient2_UploadStringCompleted;
                uploadClient2 = null;
            }

            if (uploadClient3 != null && uploadClient3.IsBusy)
            {
                uploadClient3.UploadProgressChanged -= uploadClient3_UploadProgressChanged;
                uploadClient3.UploadStringCompleted -= uploadClient3_UploadStringCompleted;
                uploadClient3 = null;
            }

            if (uploadClient4 != null && uploadClient4.IsBusy)
            {
                uploadClient4.UploadProgressChanged -= uploadClient4_UploadProgressChanged;
                uploadClient4.UploadStringCompleted -= uploadClient4_UploadStringCompleted;
                uploadClient4 = null;
            }
            if (uploadClient5 != null && uploadClient5.IsBusy)
            {
                uploadClient5.UploadProgressChanged -= uploadClient5_UploadProgressChanged;
                uploadClient5.UploadStringCompleted -= uploadClient5_UploadStringCompleted;
                uploadClient5 = null;

            }


            this.AverageProgress = 0;
            this.AverageProgress = 0;
            this.AverageProgress = 0;
            this.Latency = 0;
            this.Latency = 0;
            this.Latency = 0;
            this.LiveSpeed = 0;
            this.LiveSpeed = 0;
            this.LiveSpeed = 0;
            this.LiveUploadSpeed = 0;
            this.LiveUploadSpeed = 0;
            this.LiveUploadSpeed = 0;
            this.UpOrDownSpeed = 0;
            this.UpOrDownSpeed = 0;
            this.UpOrDownSpeed = 0;
            this.TotalTime = 0;
            this.TotalTime = 0;
            this.TotalTime = 0;

            // The controls come back after the first failure, even while other clients of the run
            // are still in progress.
            btnrunning.IsEnabled = true;
            lstPicker.IsHitTestVisible = true;
            lstSize.IsHitTestVisible = true;
            lstDistance.IsHitTestVisible = true;
            findmebutton.IsEnabled = true;
            setfavoritebutton.IsEnabled = true;
            togglegps.IsEnabled = true;
            timer.Stop();
            // As after a cancel or a finished test, the map controls come back while GPS is on.
            if (togglegps.IsChecked == true)
            {
                maptoggle.IsEnabled = true;
                mapresult.IsEnabled = maptoggle.IsChecked == true;
            }
            btnclearhistory.IsEnabled = true;
            btnWirelessSettings.IsEnabled = true;
            feedbackmenu.IsEnabled = true;
            if (userSettings.Contains("favorite") == true)
            {
                removefavmenu.IsEnabled = true;
            }
            else
            {
                removefavmenu.IsEnabled = false;
            }
            cancelbutton.IsEnabled = false;
        }

        /// <summary>
        /// Zeroes the displayed figures and sets Status to Ready without touching clients or
        /// controls. LiveDownloadedBytesReceived, LiveUploadedBytesSent and the static LatencyTime
        /// keep their values.
        /// </summary>
        public void ClearAll()
        {
            this.AverageProgress = 0;
            this.AverageProgress = 0;
            this.AverageProgress = 0;
            this.Latency = 0;
            this.Latency = 0;
            this.Latency = 0;
            this.LiveSpeed = 0;
            this.LiveSpeed = 0;
            this.LiveSpeed = 0;
            this.LiveUploadSpeed = 0;
            this.LiveUploadSpeed = 0;
            this.LiveUploadSpeed = 0;
            this.UpOrDownSpeed = 0;
            this.UpOrDownSpeed = 0;
            this.UpOrDownSpeed = 0;
            this.TotalTime = 0;
            this.TotalTime = 0;
            this.TotalTime = 0;
            this.Status = "Ready";

        }
        /// <summary>
        /// User-started stop that works in any phase. It cancels the latency request, cancels or
        /// drops busy clients, resets the figures and restores the controls.
        /// </summary>
        public void Cancel()
        {

            this.Status = "Cancelling..";
            // The latency handler returns when Cancelled is set, so cancelling here also keeps
            // DownloadData from starting.
            if (latencyClient != null)
                latencyClient.CancelAsync();
            if (downloadClient1 != null && downloadClient1.IsBusy)
            {
                downloadClient1.DownloadStringCompleted -= downloadClient1_DownloadStringCompleted;
                downloadClient1.DownloadProgressChanged -= downloadClient1_DownloadProgressChanged;
                downloadClient1.CancelAsync();
                downloadClient1 = null;
            }


            if (downloadClient2 != null && downloadClient2.IsBusy)
            {
                downloadClient2.DownloadProgressChanged -= downloadClient2_DownloadProgressChanged;
                downloadClient2.DownloadStringCompleted -= downloadClient2_DownloadStringCompleted;
                downloadClient2.CancelAsync();
                downloadClient2 = null;
            }

            if (downloadClient3 != null && downloadClient3.IsBusy)
            {
                downloadClient3.DownloadProgressChanged -= downloadClient3_DownloadProgressChanged;
                downloadClient3.DownloadStringCompleted -= downloadClient3_DownloadStringCompleted;
                downloadClient3.CancelAsync();
                downloadClient3 = null;
            }

            if (downloadClient4 != null && downloadClient4.IsBusy)
            {
                downloadClient4.DownloadProgressChanged -= downloadClient4_DownloadProgressChanged;
                downloadClient4.DownloadStringCompleted -= downloadClient4_DownloadStringCompleted;
                downloadClient4.CancelAsync();
                downloadClient4 = null;
            }
            if (uploadClient1 != null && uploadClient1.IsBusy)
            {
                uploadClient1.UploadProgressChanged -= uploadClient1_UploadProgressChanged;
                uploadClient1.UploadStringCompleted -= uploadClient1_UploadStringCompleted;
                uploadClient1 = null;
            }

            if (uploadClient2 != null && uploadClient2.IsBusy)
            {
                uploadClient2.UploadProgressChanged -= uploadClient2_UploadProgressChanged;
                uploadClient2.UploadStringCompleted -= uploadClient2_UploadStringCompleted;
                uploadClient2 = null;
            }

            if (uploadClient3 != null && uploadClient3.IsBusy)
            {
                uploadClient3.UploadProgressChanged -= uploadClient3_UploadProgressChanged;
                uploadClient3.UploadStringCompleted -= uploadClient3_UploadStringCompleted;
                uploadClient3 = null;
            }

            if (uploadClient4 != null && uploadClient4.IsBusy)
            {
                uploadClient4.UploadProgressChanged -= uploadClient4_UploadProgressChanged;
                uploadClient4.UploadStringCompleted -= uploadClient4_UploadStringCompleted;
                uploadClient4 = null;
            }
            if (uploadClient5 != null && uploadClient5.IsBusy)
            {
                uploadClient5.UploadProgressChanged -= uploadClient5_UploadProgressChanged;
                uploadClient5.UploadStringCompleted -= uploadClient5_UploadStringCompleted;
                uploadClient5 = null;

            }

            // ClearAll already zeroes these figures and sets Ready, so the repeated assignments
            // after it find equal values and raise no further notifications.
            ClearAll();
            this.AverageProgress = 0;
            this.AverageProgress = 0;
            this.AverageProgress = 0;
            this.Latency = 0;
            this.Latency = 0;
            this.Latency = 0;
            this.LiveSpeed = 0;
            this.LiveSpeed = 0;
            this.LiveSpeed = 0;
            this.LiveUploadSpeed = 0;
            this.LiveUploadSpeed = 0;
            this.LiveUploadSpeed = 0;
            this.UpOrDownSpeed = 0;
            this.UpOrDownSpeed = 0;
            this.UpOrDownSpeed = 0;
            this.TotalTime = 0;
            this.TotalTime = 0;
            this.TotalTime = 0;
            // Before the first run's downloads there is no timer yet.
            if (timer != null)
                timer.Stop();
            this.Status = "Ready";
            this.Status = "Ready";
            this.Status = "Ready";
            btnrunning.IsEnabled = true;
            lstPicker.IsHitTestVisible = true;
            lstSize.IsHitTestVisible = true;
            lstDistance.IsHitTestVisible = true;
            findmebutton.IsEnabled = true;
            setfavoritebutton.IsEnabled = true;
            cancelbutton.IsEnabled = false;
            togglegps.IsEnabled = true;
            // As on a finished run, the map toggle follows the GPS toggle, and the map result item
            // also needs the map toggle checked.
            if (togglegps.IsChecked == true)
            {
                maptoggle.IsEnabled = true;
                if (maptoggle.IsChecked == true)
                {
                    mapresult.IsEnabled = true;
                }
                else
                {
                    mapresult.IsEnabled = false;
                }
            }
            else
            {
                maptoggle.IsEnabled = false;
                mapresult.IsEnabled = false;
            }
            btnclearhistory.IsEnabled = true;
            btnWirelessSettings.IsEnabled = true;
            feedbackmenu.IsEnabled = true;
            if (userSettings.Contains("favorite") == true)
            {
                removefavmenu.IsEnabled = true;
            }
            else
            {
                removefavmenu.IsEnabled = false;
            }
        }


        public event PropertyChangedEventHandler PropertyChanged;


        /// <summary>
        /// Notifies bound views of one property by name and does nothing when there are no
        /// subscribers. The string has to match the property name for a binding to update.
        /// </summary>
        private void RaisePropertyChanged(string property)
        {
            if (null != PropertyChanged)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(property));
            }
        }

        /// <summary>
        /// The setters that compare first, here and below, skip notification when the value is
        /// unchanged, so repeated assignments of the same value are silent.
        /// </summary>
        public string Status
        {
            get { return _Status; }
            set
            {
                if (_Status == value)
                    return;

                _Status = value;
                RaisePropertyChanged("Status");
            }
        }

        public int AverageProgress
        {
            get { return _AverageProgress; }
            set
            {
                if (_AverageProgress == value)
                    return;

                _AverageProgress = value;
                RaisePropertyChanged("AverageProgress");
            }
        }

        /// <summary>
        /// Unlike most properties here, this setter notifies on every assignment, even of the same
        /// value, so each progress event raises it.
        /// </summary>
        public long LiveDownloadedBytesReceived
        {
            get { return _LiveDownloadedBytesReceived; }
            set
            {
                _LiveDownloadedBytesReceived = value;
                RaisePropertyChanged("LiveDownloadedBytesReceived");
            }
        }

        public long LiveUploadedBytesSent
        {
            get { return _LiveUploadedBytesSent; }
            set
            {
                _LiveUploadedBytesSent = value;
                RaisePropertyChanged("LiveUploadedBytesSent");
            }
        }

        /// <summary>
        /// The difference of two floats is a float, and the smallest nonzero float is far above
        /// double.Epsilon, so this check skips only an exactly equal value. For example, 2.5
        /// followed by 2.5 is skipped, while 2.5 followed by 2.5000002 notifies.
        /// </summary>
        public float LiveSpeed
        {
            get
            {
                return _LiveSpeed;

            }
            set
            {
                if (Math.Abs(_LiveSpeed - value) < double.Epsilon)
                    return;

                _LiveSpeed = value;
                RaisePropertyChanged("LiveSpeed");
            }
        }
        public float UpOrDownSpeed
        {
            get
            {
                return _UpOrDownSpeed;

            }
            set
            {
                if (Math.Abs(_UpOrDownSpeed - value) < double.Epsilon)
                    return;

                _UpOrDownSpeed = value;

                RaisePropertyChanged("UpOrDownSpeed");

            }
        }

        public float LiveUploadSpeed
        {
            get { return _LiveUploadSpeed; }
            set
            {
                if (Math.Abs(_LiveUploadSpeed - value) < double.Epsilon)
                    return;

                _LiveUploadSpeed = value;

                RaisePropertyChanged("LiveUploadSpeed");
            }
        }

        public int Latency
        {
            get { return _Latency; }
            set
            {
                if (_Latency == value)
                    return;

                _Latency = value;

                RaisePropertyChanged("Latency");
            }
        }

        /// <summary>
        /// For doubles this test also skips only exact equality, because double.Epsilon is the
        /// smallest positive double.
        /// </summary>
        public double TotalTime
        {
            get { return _TotalTime; }
            set
            {
                if (Math.Abs(_TotalTime - value) < double.Epsilon)
                    return;

                _TotalTime = value;

                RaisePropertyChanged("TotalTime");
            }
        }

        /// <summary>
        /// Notifies on every set, whether or not the list reference changes.
        /// </summary>
        public List<History> History
        {
            get { return _History; }
            set
            {

                _History = value;
                RaisePropertyChanged("History");
            }
        }

        /// <summary>
        /// Busy-waits by polling DateTime.Now until it passes the current time plus the given
        /// milliseconds, then returns the current time. With 200 it spins for a little over 200 ms.
        /// With 0 it spins until the clock value changes, and a negative value returns at once
        /// because the target is already past.
        /// </summary>
        public static DateTime PauseForMilliSeconds(int MilliSecondsToPauseFor)
        {
            System.DateTime ThisMoment = System.DateTime.Now;
            // The arguments are days, hours, minutes, seconds and milliseconds, so only the
            // millisecond part is given. A value of 1000 or more still works and rolls over into
            // seconds.
            TimeSpan DurationOfPause = new TimeSpan(0, 0, 0, 0, MilliSecondsToPauseFor);
            System.DateTime AfterWards = ThisMoment.Add(DurationOfPause);
            while (AfterWards >= ThisMoment)
            {
                ThisMoment = System.DateTime.Now;
            }
            return System.DateTime.Now;
        }

    }
}
