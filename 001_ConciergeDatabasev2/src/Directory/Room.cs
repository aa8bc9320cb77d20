/*
 * Room record tied to a building by BuildingID, with site, building, floor and room numbers and a
 * master flag.
 */
namespace ConciergeDatabase.v2.Directory {
    public class Room {
        public int RoomID { get; set; }
        public long PlotNumber { get; set; }
        public int BuildingID { get; set; }
        public bool IsMaster { get; set; }
        public int SiteNumber { get; set; }
        public int BuildingNumber { get; set; }
        public int FloorNumber { get; set; }
        public int RoomNumber { get; set; }
    }
}
