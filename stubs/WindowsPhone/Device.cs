// Stand-in for the Windows Phone 7.1 SDK: System.Device.Location, whose position comes from the
// phone's PHONE_LOCATION setting ("lat,lon"; unset: location is disabled), and
// IsolatedStorageSettings, kept in a file of the application's isolated store.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Runtime.Serialization;
using System.Windows.Threading;
using System.Xml;

namespace System.Device.Location
{
    [DataContract]
    public class GeoCoordinate
    {
        /// <summary>
        /// Out-of-range values are kept here, where the library's setters throw
        /// ArgumentOutOfRangeException for a latitude outside -90 to 90 or a longitude outside -180
        /// to 180.
        /// </summary>
        public GeoCoordinate(double latitude, double longitude) { Latitude = latitude; Longitude = longitude; }

        [DataMember]
        public double Latitude { get; set; }
        [DataMember]
        public double Longitude { get; set; }

        // Metres along the great circle of a sphere of the earth's mean radius.
        public double GetDistanceTo(GeoCoordinate other)
        {
            double toRadians = Math.PI / 180;
            double dLat = (other.Latitude - Latitude) * toRadians, dLon = (other.Longitude - Longitude) * toRadians;
            double h = Math.Pow(Math.Sin(dLat / 2), 2) + Math.Cos(Latitude * toRadians) * Math.Cos(other.Latitude * toRadians) * Math.Pow(Math.Sin(dLon / 2), 2);
            return 2 * 6371000 * Math.Asin(Math.Sqrt(h));
        }

        public override bool Equals(object obj) => obj is GeoCoordinate other && other.Latitude == Latitude && other.Longitude == Longitude;
        public override int GetHashCode() => Latitude.GetHashCode() ^ Longitude.GetHashCode();
    }

    public enum GeoPositionAccuracy { Default, High }
    public enum GeoPositionStatus { Ready, Initializing, NoData, Disabled }

    public class GeoPosition<T>
    {
        /// <summary>
        /// The timestamp is dropped: this GeoPosition has no Timestamp.
        /// </summary>
        public GeoPosition(DateTimeOffset timestamp, T position) { Location = position; }
        public T Location { get; }
    }

    public class GeoPositionChangedEventArgs<T> : EventArgs
    {
        public GeoPositionChangedEventArgs(GeoPosition<T> position) { Position = position; }
        public GeoPosition<T> Position { get; }
    }

    public class GeoPositionStatusChangedEventArgs : EventArgs
    {
        public GeoPositionStatusChangedEventArgs(GeoPositionStatus status) { Status = status; }
        public GeoPositionStatus Status { get; }
    }

    public class GeoCoordinateWatcher
    {
        readonly Dispatcher dispatcher = Dispatcher.Current;
        int started;

        /// <summary>
        /// desiredAccuracy is ignored, as is MovementThreshold; each Start gives at most one
        /// position and no Initializing status.
        /// </summary>
        public GeoCoordinateWatcher(GeoPositionAccuracy desiredAccuracy) { }

        public double MovementThreshold { get; set; }

        public event EventHandler<GeoPositionStatusChangedEventArgs> StatusChanged;
        public event EventHandler<GeoPositionChangedEventArgs<GeoCoordinate>> PositionChanged;

        // With a location: PositionChanged, then Ready; without: Disabled. A watcher stopped in
        // between raises no more.
        public void Start()
        {
            int start = ++started;
            string location = Environment.GetEnvironmentVariable("PHONE_LOCATION");
            if (string.IsNullOrEmpty(location))
            {
                Post(start, () => StatusChanged?.Invoke(this, new GeoPositionStatusChangedEventArgs(GeoPositionStatus.Disabled)));
                return;
            }
            double[] at = location.Split(',').Select(s => double.Parse(s, CultureInfo.InvariantCulture)).ToArray();
            var position = new GeoPosition<GeoCoordinate>(DateTimeOffset.Now, new GeoCoordinate(at[0], at[1]));
            Post(start, () => PositionChanged?.Invoke(this, new GeoPositionChangedEventArgs<GeoCoordinate>(position)));
            Post(start, () => StatusChanged?.Invoke(this, new GeoPositionStatusChangedEventArgs(GeoPositionStatus.Ready)));
        }

        public void Stop() => started++;

        void Post(int start, Action raise) => dispatcher.BeginInvoke(() =>
        {
            if (start == started)
                raise();
        });
    }
}

namespace System.IO.IsolatedStorage
{
    // Written by Save() with DataContractSerializer to a file of the application's isolated store:
    // a line with the types of the values, then the XML. Read back at each start.
    public sealed class IsolatedStorageSettings
    {
        const string FileName = "__ApplicationSettings";
        static IsolatedStorageSettings settings;
        readonly Dictionary<string, object> values = new Dictionary<string, object>();

        public static IsolatedStorageSettings ApplicationSettings
        {
            get
            {
                if (settings == null)
                {
                    settings = new IsolatedStorageSettings();
                    settings.Load();
                }
                return settings;
            }
        }

        public object this[string key]
        {
            get { return values[key]; }
            set { values[key] = value; }
        }

        public bool Contains(string key) => values.ContainsKey(key);
        public void Add(string key, object value) => values.Add(key, value);
        public bool Remove(string key) => values.Remove(key);
        public void Clear() => values.Clear();

        public void Save()
        {
            Type[] types = values.Values.Where(v => v != null).Select(v => v.GetType()).Distinct().ToArray();
            var text = new StringWriter();
            text.WriteLine(string.Join("\t", types.Select(t => t.AssemblyQualifiedName)));
            using (XmlWriter writer = XmlWriter.Create(text))
                new DataContractSerializer(typeof(Dictionary<string, object>), types).WriteObject(writer, values);
            using IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication();
            using var file = new StreamWriter(store.CreateFile(FileName));
            file.Write(text.ToString());
        }

        /// <summary>
        /// Phone.Start calls this at each start, so values not written by Save() are lost, whereas
        /// the phone also saves the settings when the app closes.
        /// </summary>
        internal void Load()
        {
            values.Clear();
            using IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication();
            if (!store.FileExists(FileName))
                return;
            string text;
            using (var file = new StreamReader(store.OpenFile(FileName, FileMode.Open)))
                text = file.ReadToEnd();
            int line = text.IndexOf('\n');
            Type[] types = text.Substring(0, line).Trim().Split('\t', StringSplitOptions.RemoveEmptyEntries).Select(t => Type.GetType(t, true)).ToArray();
            using XmlReader reader = XmlReader.Create(new StringReader(text.Substring(line + 1)));
            var stored = (Dictionary<string, object>)new DataContractSerializer(typeof(Dictionary<string, object>), types).ReadObject(reader);
            foreach (var pair in stored)
                values.Add(pair.Key, pair.Value);
        }
    }
}
