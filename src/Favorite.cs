/*
 * Serializable favourite entry that identifies a server either by list index or by a stored
 * GPSLocation, with a flag saying which form applies.
 */
using System;
using System.Runtime.Serialization;

namespace BandWidth
{
    [DataContract]
    public class Favorite
    {
        [DataMember]
        public int index { get; set; }
        [DataMember]
        public Boolean gps { get; set; }
        [DataMember]
        public GPSLocation server2 { get; set; }

        public Favorite(int ind, Boolean usesgps)
        {
            this.index = ind;
            this.gps = usesgps;
        }
        /// <summary>
        /// Leaves index at its default of zero.
        /// </summary>
        public Favorite(GPSLocation ser, Boolean usesgps)
        {
            this.server2 = ser;
            this.gps = usesgps;
        }
    }
}
