namespace ConciergeDatabase.v2.Directory {
    public class ResidentData {
        /// <summary>
        /// Every part starts as an empty entity, so callers get zeroed IDs rather than null
        /// references.
        /// </summary>
        public ResidentData() {
            _room = new Room();
            _group = new Group();
            _resident = new Resident();
            _network = new Network();
            _tele = new TeleData();
            _system = new SystemData();
        }

        public Room _room { get; set; }
        public Group _group { get; set; }
        public Resident _resident { get; set; }
        public Network _network { get; set; }
        /// <summary>
        /// Numbers and address the intercom events are matched against, copied from _network and
        /// _room by DirectoryManager.ListResidentData.
        /// </summary>
        public TeleData _tele { get; set; }
        /// <summary>
        /// Filled at run time from the monitor's replies, never from the database.
        /// </summary>
        public SystemData _system { get; set; }
    }
}
