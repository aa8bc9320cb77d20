/*
 * Maps a row of dbo.Controller to a LINQ to SQL entity that describes one networked device. Each
 * row stores its network settings as strings, its port, door count, several optional integer
 * settings, enabled and connected flags, and an optional device clock reading. LINQ to SQL fills
 * the private fields directly when loading, through the Storage names. Later assignments go
 * through setters that skip unchanged values and otherwise raise PropertyChanging, store the value
 * and raise PropertyChanged. That order lets a DataContext copy the original state before the
 * first edit and include only real changes in SubmitChanges. Every value is stored as given, with
 * no format or range checks.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using System.Linq.Expressions;

namespace AccessControlLibrary.AccessController
{
    /// <summary>
    /// Bound to dbo.Controller. Only members that carry a Column attribute take part in reads and
    /// writes.
    /// </summary>
    [Table(Name = "dbo.Controller")]
    public class Controller : INotifyPropertyChanging, INotifyPropertyChanged
    {
        private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);

        private int _ControllerID;

        private string _Description;

        private string _SerialNumber;

        private string _IpAddress;

        private int _Port;

        private string _Gateway;

        private string _SubnetMask;

        private string _MAC;

        private Nullable<int> _Address;

        private int _NumberOfDoors;

        private Nullable<int> _FireTime;

        private Nullable<int> _AlarmTime;

        private Nullable<int> _Duress;

        private Nullable<int> _InterlockingDoors;

        private bool _Enabled;

        private bool _isConnected;

        private Nullable<System.DateTime> _ControllerTime;

        public Controller()
        {
        }

        /// <summary>
        /// Identity key. It is omitted from INSERT and copied back into _ControllerID after the
        /// insert by AutoSync.OnInsert.
        /// </summary>
        [Column(Storage = "_ControllerID", AutoSync = AutoSync.OnInsert, DbType = "Int NOT NULL IDENTITY", IsPrimaryKey = true, IsDbGenerated = true)]
        public int ControllerID
        {
            get
            {
                return this._ControllerID;
            }
            set
            {
                if ((this._ControllerID != value))
                {
                    this.SendPropertyChanging();
                    this._ControllerID = value;
                    this.SendPropertyChanged("ControllerID");
                }
            }
        }

        /// <summary>
        /// Declared NOT NULL with CanBeNull = false, like IpAddress, so both must hold a string
        /// before insert. A new Controller starts with null in both.
        /// </summary>
        [Column(Storage = "_Description", DbType = "NVarChar(MAX) NOT NULL", CanBeNull = false)]
        public string Description
        {
            get
            {
                return this._Description;
            }
            set
            {
                if ((this._Description != value))
                {
                    this.SendPropertyChanging();
                    this._Description = value;
                    this.SendPropertyChanged("Description");
                }
            }
        }

        /// <summary>
        /// No CanBeNull setting, so the reference-type default lets it be null, matching the
        /// nullable NVarChar(MAX) column. The same holds for Gateway, SubnetMask and MAC.
        /// </summary>
        [Column(Storage = "_SerialNumber", DbType = "NVarChar(MAX)")]
        public string SerialNumber
        {
            get
            {
                return this._SerialNumber;
            }
            set
            {
                // String != compares contents, so writing "ABC" over an existing "ABC" does
                // nothing, while null against "" counts as a change.
                if ((this._SerialNumber != value))
                {
                    this.SendPropertyChanging();
                    this._SerialNumber = value;
                    this.SendPropertyChanged("SerialNumber");
                }
            }
        }

        /// <summary>
        /// Kept as free text with no address parsing, so any string, including an empty one, is
        /// accepted and stored.
        /// </summary>
        [Column(Storage = "_IpAddress", DbType = "NVarChar(MAX) NOT NULL", CanBeNull = false)]
        public string IpAddress
        {
            get
            {
                return this._IpAddress;
            }
            set
            {
                if ((this._IpAddress != value))
                {
                    this.SendPropertyChanging();
                    this._IpAddress = value;
                    this.SendPropertyChanged("IpAddress");
                }
            }
        }

        /// <summary>
        /// A non-nullable int that defaults to 0 on a new object. If it is never assigned, 0 is
        /// what gets inserted.
        /// </summary>
        [Column(Storage = "_Port", DbType = "Int NOT NULL")]
        public int Port
        {
            get
            {
                return this._Port;
            }
            set
            {
                if ((this._Port != value))
                {
                    this.SendPropertyChanging();
                    this._Port = value;
                    this.SendPropertyChanged("Port");
                }
            }
        }

        [Column(Storage = "_Gateway", DbType = "NVarChar(MAX)")]
        public string Gateway
        {
            get
            {
                return this._Gateway;
            }
            set
            {
                if ((this._Gateway != value))
                {
                    this.SendPropertyChanging();
                    this._Gateway = value;
                    this.SendPropertyChanged("Gateway");
                }
            }
        }

        [Column(Storage = "_SubnetMask", DbType = "NVarChar(MAX)")]
        public string SubnetMask
        {
            get
            {
                return this._SubnetMask;
            }
            set
            {
                if ((this._SubnetMask != value))
                {
                    this.SendPropertyChanging();
                    this._SubnetMask = value;
                    this.SendPropertyChanged("SubnetMask");
                }
            }
        }

        [Column(Storage = "_MAC", DbType = "NVarChar(MAX)")]
        public string MAC
        {
            get
            {
                return this._MAC;
            }
            set
            {
                if ((this._MAC != value))
                {
                    this.SendPropertyChanging();
                    this._MAC = value;
                    this.SendPropertyChanged("MAC");
                }
            }
        }

        /// <summary>
        /// Optional integer column. Assigning null to an already-null value raises no events
        /// because lifted Nullable&lt;int&gt; comparison treats the two as equal.
        /// </summary>
        [Column(Storage = "_Address", DbType = "Int")]
        public Nullable<int> Address
        {
            get
            {
                return this._Address;
            }
            set
            {
                if ((this._Address != value))
                {
                    this.SendPropertyChanging();
                    this._Address = value;
                    this.SendPropertyChanged("Address");
                }
            }
        }

        /// <summary>
        /// Stored as given. Nothing here checks it against any count of related doors.
        /// </summary>
        [Column(Storage = "_NumberOfDoors", DbType = "Int NOT NULL")]
        public int NumberOfDoors
        {
            get
            {
                return this._NumberOfDoors;
            }
            set
            {
                if ((this._NumberOfDoors != value))
                {
                    this.SendPropertyChanging();
                    this._NumberOfDoors = value;
                    this.SendPropertyChanged("NumberOfDoors");
                }
            }
        }

        /// <summary>
        /// FireTime, AlarmTime, Duress and InterlockingDoors are all optional ints, so a null value
        /// means the row simply has no setting stored for that field.
        /// </summary>
        [Column(Storage = "_FireTime", DbType = "Int")]
        public Nullable<int> FireTime
        {
            get
            {
                return this._FireTime;
            }
            set
            {
                if ((this._FireTime != value))
                {
                    this.SendPropertyChanging();
                    this._FireTime = value;
                    this.SendPropertyChanged("FireTime");
                }
            }
        }

        [Column(Storage = "_AlarmTime", DbType = "Int")]
        public Nullable<int> AlarmTime
        {
            get
            {
                return this._AlarmTime;
            }
            set
            {
                if ((this._AlarmTime != value))
                {
                    this.SendPropertyChanging();
                    this._AlarmTime = value;
                    this.SendPropertyChanged("AlarmTime");
                }
            }
        }

        [Column(Storage = "_Duress", DbType = "Int")]
        public Nullable<int> Duress
        {
            get
            {
                return this._Duress;
            }
            set
            {
                if ((this._Duress != value))
                {
                    this.SendPropertyChanging();
                    this._Duress = value;
                    this.SendPropertyChanged("Duress");
                }
            }
        }

        [Column(Storage = "_InterlockingDoors", DbType = "Int")]
        public Nullable<int> InterlockingDoors
        {
            get
            {
                return this._InterlockingDoors;
            }
            set
            {
                if ((this._InterlockingDoors != value))
                {
                    this.SendPropertyChanging();
                    this._InterlockingDoors = value;
                    this.SendPropertyChanged("InterlockingDoors");
                }
            }
        }

        /// <summary>
        /// Bit NOT NULL, so a new Controller inserts false unless the flag is set first.
        /// </summary>
        [Column(Storage = "_Enabled", DbType = "Bit NOT NULL")]
        public bool Enabled
        {
            get
            {
                return this._Enabled;
            }
            set
            {
                if ((this._Enabled != value))
                {
                    this.SendPropertyChanging();
                    this._Enabled = value;
                    this.SendPropertyChanged("Enabled");
                }
            }
        }

        /// <summary>
        /// Mapped as a persisted Bit column like any other, so a change here is written back on
        /// SubmitChanges rather than held only in memory.
        /// </summary>
        [Column(Storage = "_isConnected", DbType = "Bit NOT NULL")]
        public bool isConnected
        {
            get
            {
                return this._isConnected;
            }
            set
            {
                if ((this._isConnected != value))
                {
                    this.SendPropertyChanging();
                    this._isConnected = value;
                    // The name string matches the property's lower-case spelling exactly, which
                    // binding listeners need in order to find the property.
                    this.SendPropertyChanged("isConnected");
                }
            }
        }

        /// <summary>
        /// Nullable, so an unset controller time is stored as NULL. Unlike Card's dates, it never
        /// has to be filled in before insert.
        /// </summary>
        [Column(Storage = "_ControllerTime", DbType = "DateTime")]
        public Nullable<System.DateTime> ControllerTime
        {
            get
            {
                return this._ControllerTime;
            }
            set
            {
                if ((this._ControllerTime != value))
                {
                    this.SendPropertyChanging();
                    this._ControllerTime = value;
                    this.SendPropertyChanged("ControllerTime");
                }
            }
        }

        /// <summary>
        /// Both events are raised only from the setters, never while LINQ to SQL is filling fields
        /// from a query.
        /// </summary>
        public event PropertyChangingEventHandler PropertyChanging;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Reuses the static empty-name arguments. The change tracker only needs to know that the
        /// object is about to change.
        /// </summary>
        protected virtual void SendPropertyChanging()
        {
            if ((this.PropertyChanging != null))
            {
                this.PropertyChanging(this, emptyChangingEventArgs);
            }
        }

        /// <summary>
        /// Raised after the field holds the new value, so a handler that reads the property sees
        /// the updated state.
        /// </summary>
        protected virtual void SendPropertyChanged(String propertyName)
        {
            if ((this.PropertyChanged != null))
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
