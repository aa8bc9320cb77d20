/*
 * Holds process-wide shared state for the concierge application as static members: fixed port
 * numbers and lists of heartbeat, resident, directory-view and camera data. Any part of the
 * program can read or replace these lists. Two setters sort what they are given, and the rest
 * store the value exactly as passed. Nothing here locks, so readers see whichever assignment
 * happened last.
 */
using System.Collections.Generic;
using System.Linq;
using VelraVia;
using ConciergeDatabase.v2;
using ConciergeDatabase.v2.Directory;
using ConciergeDatabase.v2.Settings;

namespace ConciergeApplication
{
    static class ConciergeStateManager
    {
        public const int CONCIERGE_DESKPHONE_PHONEBOOK_PORT = 8080;
        public const int tcpTransmitCommsPort = 9840;
        public const int tcpReceiveCommsPort = 9841;


        /// <summary>
        /// Starts as an empty list, but the setter stores null when given null, so readers cannot
        /// assume the value is non-null after an assignment.
        /// </summary>
        private static List<Dictionary<string, string>> _monitorHeartbeat = new List<Dictionary<string, string>>();
        public static List<Dictionary<string, string>> MonitorHeartBeat { 
            get 
            { 
                return _monitorHeartbeat; 
            } set
            {
                // A non-empty value is replaced by a new list ordered by each entry's "Address"
                // string, so every dictionary must contain that key or the assignment throws.
                // Later edits to the caller's list are not seen here.
                if(value != null && value.Count > 0)
                    _monitorHeartbeat = value.OrderBy(x => x["Address"].ToString()).ToList();
                else
                    _monitorHeartbeat = value;

            }
        }

        private static List<ResidentData> _residentData = new List<ResidentData>();
        public static List<ResidentData> ResidentData { 
            get { return _residentData; }
            set { 
                // A non-empty list is stored as a new copy ordered by each resident's room plot
                // number. A null or empty list is kept as given.
                if(value != null && value.Count > 0)
                    _residentData = value.OrderBy(x => x._room.PlotNumber).ToList();
                else
                    _residentData = value;
            
            } 
        }

        /// <summary>
        /// Has no initializer, so it stays null until assigned, and the same holds for
        /// SecurityFeeds.
        /// </summary>
        public static Dictionary<string, Dictionary<string, string>> ResidentLookup { get; set; }

        private static List<DirectoryResidentView> _directoryViewList = new List<DirectoryResidentView>();
        public static List<DirectoryResidentView> DirectoryViewList
        {
            get { return _directoryViewList; }
            set { _directoryViewList = value; }
        }

        private static List<DirectoryResidentView> _roomControlViewList = new List<DirectoryResidentView>();
        public static List<DirectoryResidentView> RoomControlViewList
        {
            get { return _roomControlViewList; }
            set { _roomControlViewList = value; }
        }

        private static List<DirectoryResidentView> _messageViewList = new List<DirectoryResidentView>();
        public static List<DirectoryResidentView> MessageViewList
        {
            get { return _messageViewList; }
            set { _messageViewList = value; }
        }
        public static List<CameraFeed> SecurityFeeds { get; set; }
    }
}
