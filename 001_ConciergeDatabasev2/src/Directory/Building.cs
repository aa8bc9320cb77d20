/*
 * Holds one building's address as four free-text lines plus county and post code, keyed by an
 * integer BuildingID.
 */
namespace ConciergeDatabase.v2.Directory
{
    public class Building
    {
        public int BuildingID { get; set; }
        public string AddressLine1 { get; set; }
        public string AddressLine2 { get; set; }
        public string AddressLine3 { get; set; }
        public string AddressLine4 { get; set; }
        public string County { get; set; }
        public string PostCode { get; set; }
    }
}
