namespace BandWidth
{
    /// <summary>
    /// A server of Servers.xml as the GPS picker shows it: its name, country code and distance from
    /// the phone in miles.
    /// </summary>
    public class GPSLocation
    {
        public string Name { get; set; }
        public string Country { get; set; }
        public double Distance { get; set; }
    }
}
