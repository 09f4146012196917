/*
 * XML-serializable server list. ServersList is a List of Servers, and each Servers holds one
 * server's fields as strings, including its coordinates, so callers parse lat and lon themselves.
 */
using System.Xml.Serialization;
using System.Collections.Generic;

namespace BandWidth
{
    [XmlRootAttribute]
    public class ServersList : List<Servers> { }

    [XmlRootAttribute]
    public class Servers
    {
        public string url { get; set; }
        public string lat { get; set; }
        public string lon { get; set; }
        public string name { get; set; }
        public string country { get; set; }
        public string countrycode { get; set; }
        public string sponsor { get; set; }
        public string sponsorurl { get; set; }
        public string id { get; set; }
        public string gid { get; set; }
        public string url2 { get; set; }
        public string bigsamples { get; set; }
    }
}
