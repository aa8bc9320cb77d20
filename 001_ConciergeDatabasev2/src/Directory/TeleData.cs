namespace ConciergeDatabase.v2.Directory {
    /// <summary>
    /// Number lists may hold several entries separated by '/', ';', ',' or a space.
    /// </summary>
    public class TeleData {
        public string _ipAddress { get; set; }
        public string _extensionNumbers { get; set; }
        public string _resNumbers { get; set; }
    }
}
