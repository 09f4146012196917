/*
 * Data-contract record of one speed test: server, download and upload speeds, latency, timestamp,
 * network type, distance and an optional coordinate.
 */
using BandWidth;
using System;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using System.Device.Location;



namespace BandWidth
{
    /// <summary>
    /// DataContractSerializer builds instances without running either constructor, so deserialized
    /// entries get only the members marked DataMember.
    /// </summary>
    [DataContract]
    public class History 
    {

        [DataMember]
        public string Server { get; set; }

        [DataMember]
        public float DownloadSpeed { get; set; }

        [DataMember]
        public float UploadSpeed { get; set; }

        [DataMember]
        public DateTime Date { get; set; }

        [DataMember]
        public double Latency { get; set; }

        [DataMember]
        public double Distance { get; set; }

        [DataMember]
        public string Networktype { get; set; }

        [DataMember]
        public GeoCoordinate Location { get; set; }

        /// <summary>
        /// Full constructor, used when a coordinate is known; the Map page groups and plots entries
        /// by this Location.
        /// </summary>
        public History (string server, float dlspeed, float ulspeed, double latency, DateTime date, string networktype, double distance, GeoCoordinate location)
        {

            this.Server = server;
            this.DownloadSpeed = dlspeed;
            this.UploadSpeed = ulspeed;
            this.Latency = latency;
            this.Date = date;
            this.Networktype = networktype;
            this.Distance = distance;
            this.Location = location;

        }

        /// <summary>
        /// Leaves Location null; the Map page skips such entries when placing pushpins, so results
        /// built here never appear on the map.
        /// </summary>
        public History(string server, float dlspeed, float ulspeed, double latency, DateTime date, string networktype, double distance)
        {

            this.Server = server;
            this.DownloadSpeed = dlspeed;
            this.UploadSpeed = ulspeed;
            this.Latency = latency;
            this.Date = date;
            this.Networktype = networktype;
            this.Distance = distance;

        }
    }
}
