/*
 * Holds one lift controller's settings and status as mapped by the Entity Framework context, and
 * reports changes to bound views. Only Enabled, isConnected and ControllerTime raise
 * PropertyChanged when set. Every other property changes silently, so bound views see updates for
 * those three alone.
 */
using System.ComponentModel;

namespace AccessControlLibrary.LiftController
{
    public class LiftController : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged with the given property name and does nothing when no handler is
        /// attached. The setters call it even when the new value equals the old one.
        /// </summary>
        internal void OnChanged(string prop)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(prop));
        }

        public int LiftControllerID { get; set; }

        public string Description { get; set; }

        public string SerialNumber { get; set; }

        private bool _enabled;
        public bool Enabled
        {
            get
            {
                return _enabled;
            }
            set
            {
                _enabled = value;
                OnChanged(nameof(Enabled));
            }
        }

        private bool? _isConnected;
        /// <summary>
        /// Nullable here, but the database manager stores null as false on add and update.
        /// </summary>
        public bool? isConnected
        {
            get
            {
                return _isConnected;
            }
            set
            {
                _isConnected = value;
                OnChanged(nameof(isConnected));
            }
        }

        public string IpAddress { get; set; }

        public int Port { get; set; }

        public string Gateway { get; set; }

        public string SubnetMask { get; set; }

        public string MAC { get; set; }

        public int? Address { get; set; }

        public int AlarmTime { get; set; }

        public bool AlarmOut_InvalidCard { get; set; }

        public bool AlarmOut_InvalidTime { get; set; }

        public int FirstFloorDelay { get; set; }

        public int OpenTime { get; set; }

        public int Duress { get; set; }

        /// <summary>
        /// The database manager casts this value to byte when it creates the default time zones, so
        /// those zones receive only its low eight bits.
        /// </summary>
        public int Group { get; set; }

        public bool Direct { get; set; }

        public byte[] Direction { get; set; }

        private System.DateTime? _controllerTime;
        public System.DateTime? ControllerTime
        {
            get
            {
                return _controllerTime;
            }
            set
            {
                _controllerTime = value;
                OnChanged(nameof(ControllerTime));
            }
        }
    }
}
