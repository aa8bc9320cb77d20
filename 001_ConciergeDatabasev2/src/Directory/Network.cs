/*
 * Network record linked to a resident by ResidentID, holding address text and a numeric SIP
 * extension.
 */
namespace ConciergeDatabase.v2.Directory {
    public class Network {
        public int NetworkID { get; set; }
        public int ResidentID { get; set; }
        public string IpAddress { get; set; }
        public string MacAddress { get; set; }
        public long SipExtention { get; set; }
        public string Subnet { get; set; }
        public string Gateway { get; set; }
    }
}
