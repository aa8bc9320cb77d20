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
        }

        public Room _room { get; set; }
        public Group _group { get; set; }
        public Resident _resident { get; set; }
        public Network _network { get; set; }
    }
}
