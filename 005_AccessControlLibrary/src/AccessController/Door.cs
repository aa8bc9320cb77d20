/*
 * Maps one row of the dbo.Door table to an object for LINQ to SQL. Each column has a private
 * backing field, which the Column attribute names through its Storage setting, and a public
 * property over that field. Reads return the field. A write does nothing when the new value equals
 * the old one; otherwise it raises PropertyChanging, stores the value, and then raises
 * PropertyChanged with the property's name. The mapper fills the fields directly when it loads
 * rows, so loading raises no events. Only later edits made through the setters reach the change
 * tracker and any bound listeners.
 */
using System;
using System.ComponentModel;
using System.Data.Linq;
using System.Data.Linq.Mapping;

namespace AccessControlLibrary.AccessController
{
    /// <summary>
    /// The Table attribute binds the class to dbo.Door, and every property with a Column attribute
    /// becomes part of the SELECT, INSERT and UPDATE statements the mapper builds. No column here
    /// sets UpdateCheck, so each keeps the default. Their original values are therefore compared in
    /// the UPDATE's WHERE clause, and a row changed in the database in the meantime makes the
    /// submit report a conflict.
    /// </summary>
    [global::System.Data.Linq.Mapping.TableAttribute(Name = "dbo.Door")]
    public class Door : INotifyPropertyChanging, INotifyPropertyChanged
    {

        /// <summary>
        /// This single static instance is shared by every Door and every change. Its property name
        /// is empty, so a PropertyChanging listener learns only that something on the object is
        /// about to change, not which property. Reusing it saves allocating new event arguments on
        /// each setter call.
        /// </summary>
        private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);

        /// <summary>
        /// Backing field for the identity key. It stays 0 on a new Door until the insert completes;
        /// after that, LINQ to SQL writes the database-generated value straight into this field.
        /// </summary>
        private int _DoorID;

        private int _DoorNumber;

        private int _ControllerID;

        private string _Description;

        /// <summary>
        /// Non-nullable int and bool fields such as this one start at 0 and false on a new Door.
        /// Those defaults are what get inserted if the properties are never set, because the NOT
        /// NULL columns accept them.
        /// </summary>
        private int _OpenState;

        private bool _LockState;

        /// <summary>
        /// Nullable fields like this one start as null on a new Door and map to columns that allow
        /// NULL. A null here is written as SQL NULL, not as 0.
        /// </summary>
        private System.Nullable<int> _OpenTime;

        private System.Nullable<int> _OutTime;

        private System.Nullable<bool> _AlarmIfOpen;

        private System.Nullable<bool> _DoubleDirection;

        private System.Nullable<bool> _AlarmOutputDoor;

        private System.Nullable<bool> _AlarmOutputIfDoorOpenTooLong;

        private System.Nullable<bool> _AlarmOutputInvalidCard;

        private System.Nullable<bool> _AlarmOutputInvalidTime;

        private System.Nullable<int> _AlarmTime;

        private System.Nullable<int> _Persons;

        private System.Nullable<int> _DIR;

        private System.Nullable<int> _AreaID;

        private bool _Active;

        private System.Nullable<bool> _EnableRtspTrigger;

        /// <summary>
        /// String fields map to NVarChar(MAX) with no CanBeNull setting, so null is allowed and is
        /// stored as NULL. Nothing in this class checks their length or format.
        /// </summary>
        private string _RtspTrigger;

        private System.Nullable<bool> _EnableHttpTrigger;

        private string _HttpTrigger;

        private System.Nullable<bool> _SuppressTimezone;

        private System.Nullable<bool> _DoorMonitoring;

        /// <summary>
        /// The empty constructor leaves every field at its default value. LINQ to SQL uses a
        /// parameterless constructor to create instances when it materializes query results.
        /// </summary>
        public Door()
        {
        }

        /// <summary>
        /// IsDbGenerated with AutoSync.OnInsert means the INSERT leaves this column out. The new
        /// identity is read back and stored in _DoorID right after the insert, so a value set by
        /// hand on a new Door does not decide the key the database assigns.
        /// </summary>
        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_DoorID", AutoSync = AutoSync.OnInsert, DbType = "Int NOT NULL IDENTITY", IsPrimaryKey = true, IsDbGenerated = true)]
        public int DoorID
        {
            get
            {
                return this._DoorID;
            }
            set
            {
                // Because of this equality guard, assigning the current value raises neither
                // event, and listeners see no change.
                if ((this._DoorID != value))
                {
                    // PropertyChanging has to fire before the field is overwritten. A listener
                    // that copies the object's state at this point, as the LINQ to SQL change
                    // tracker does, then captures the old value. Raising it after the assignment
                    // would record the new value as the original.
                    this.SendPropertyChanging();
                    this._DoorID = value;
                    // The name passed here must match the property name exactly, because bindings
                    // and other PropertyChanged listeners match on this string. A misspelt name
                    // would leave them unaware of the change.
                    this.SendPropertyChanged("DoorID");
                }
            }
        }

        /// <summary>
        /// DoorNumber is a NOT NULL column separate from the DoorID key. Nothing in this class
        /// keeps the two related or makes DoorNumber unique.
        /// </summary>
        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_DoorNumber", DbType = "Int NOT NULL")]
        public int DoorNumber
        {
            get
            {
                return this._DoorNumber;
            }
            set
            {
                if ((this._DoorNumber != value))
                {
                    this.SendPropertyChanging();
                    this._DoorNumber = value;
                    this.SendPropertyChanged("DoorNumber");
                }
            }
        }

        /// <summary>
        /// A plain int column with no association attribute in this class. Setting it only changes
        /// the stored number; no related object is loaded or checked here.
        /// </summary>
        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_ControllerID", DbType = "Int NOT NULL")]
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

        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_Description", DbType = "NVarChar(MAX)")]
        public string Description
        {
            get
            {
                return this._Description;
            }
            set
            {
                // String != compares contents, not references, so assigning an equal string built
                // elsewhere raises no events. Null and an empty string count as different, so
                // switching between them does raise both events.
                if ((this._Description != value))
                {
                    this.SendPropertyChanging();
                    this._Description = value;
                    this.SendPropertyChanged("Description");
                }
            }
        }

        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_OpenState", DbType = "Int NOT NULL")]
        public int OpenState
        {
            get
            {
                return this._OpenState;
            }
            set
            {
                if ((this._OpenState != value))
                {
                    this.SendPropertyChanging();
                    this._OpenState = value;
                    this.SendPropertyChanged("OpenState");
                }
            }
        }

        /// <summary>
        /// Bit NOT NULL maps to a non-nullable bool. Unlike the nullable Bit columns further down,
        /// this one never reads back as null.
        /// </summary>
        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_LockState", DbType = "Bit NOT NULL")]
        public bool LockState
        {
            get
            {
                return this._LockState;
            }
            set
            {
                if ((this._LockState != value))
                {
                    this.SendPropertyChanging();
                    this._LockState = value;
                    this.SendPropertyChanged("LockState");
                }
            }
        }

        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_OpenTime", DbType = "Int")]
        public System.Nullable<int> OpenTime
        {
            get
            {
                return this._OpenTime;
            }
            set
            {
                // Nullable != is lifted. Going from null to 5 compares as different and raises
                // both events; 5 to 5 or null to null compares as equal and raises nothing.
                if ((this._OpenTime != value))
                {
                    this.SendPropertyChanging();
                    this._OpenTime = value;
                    this.SendPropertyChanged("OpenTime");
                }
            }
        }

        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_OutTime", DbType = "Int")]
        public System.Nullable<int> OutTime
        {
            get
            {
                return this._OutTime;
            }
            set
            {
                if ((this._OutTime != value))
                {
                    this.SendPropertyChanging();
                    this._OutTime = value;
                    this.SendPropertyChanged("OutTime");
                }
            }
        }

        /// <summary>
        /// Nullable bool holds three states: true, false and null, where null is stored as SQL
        /// NULL. Callers using GetValueOrDefault() get false for null, which makes null
        /// indistinguishable from an explicit false.
        /// </summary>
        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_AlarmIfOpen", DbType = "Bit")]
        public System.Nullable<bool> AlarmIfOpen
        {
            get
            {
                return this._AlarmIfOpen;
            }
            set
            {
                if ((this._AlarmIfOpen != value))
                {
                    this.SendPropertyChanging();
                    this._AlarmIfOpen = value;
                    this.SendPropertyChanged("AlarmIfOpen");
                }
            }
        }

        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_DoubleDirection", DbType = "Bit")]
        public System.Nullable<bool> DoubleDirection
        {
            get
            {
                return this._DoubleDirection;
            }
            set
            {
                if ((this._DoubleDirection != value))
                {
                    this.SendPropertyChanging();
                    this._DoubleDirection = value;
                    this.SendPropertyChanged("DoubleDirection");
                }
            }
        }

        /// <summary>
        /// The four AlarmOutput flags are independent nullable columns. This class sets no rule
        /// linking them to AlarmIfOpen or to each other.
        /// </summary>
        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_AlarmOutputDoor", DbType = "Bit")]
        public System.Nullable<bool> AlarmOutputDoor
        {
            get
            {
                return this._AlarmOutputDoor;
            }
            set
            {
                if ((this._AlarmOutputDoor != value))
                {
                    this.SendPropertyChanging();
                    this._AlarmOutputDoor = value;
                    this.SendPropertyChanged("AlarmOutputDoor");
                }
            }
        }

        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_AlarmOutputIfDoorOpenTooLong", DbType = "Bit")]
        public System.Nullable<bool> AlarmOutputIfDoorOpenTooLong
        {
            get
            {
                return this._AlarmOutputIfDoorOpenTooLong;
            }
            set
            {
                if ((this._AlarmOutputIfDoorOpenTooLong != value))
                {
                    this.SendPropertyChanging();
                    this._AlarmOutputIfDoorOpenTooLong = value;
                    this.SendPropertyChanged("AlarmOutputIfDoorOpenTooLong");
                }
            }
        }

        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_AlarmOutputInvalidCard", DbType = "Bit")]
        public System.Nullable<bool> AlarmOutputInvalidCard
        {
            get
            {
                return this._AlarmOutputInvalidCard;
            }
            set
            {
                if ((this._AlarmOutputInvalidCard != value))
                {
                    this.SendPropertyChanging();
                    this._AlarmOutputInvalidCard = value;
                    this.SendPropertyChanged("AlarmOutputInvalidCard");
                }
            }
        }

        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_AlarmOutputInvalidTime", DbType = "Bit")]
        public System.Nullable<bool> AlarmOutputInvalidTime
        {
            get
            {
                return this._AlarmOutputInvalidTime;
            }
            set
            {
                if ((this._AlarmOutputInvalidTime != value))
                {
                    this.SendPropertyChanging();
                    this._AlarmOutputInvalidTime = value;
                    this.SendPropertyChanged("AlarmOutputInvalidTime");
                }
            }
        }

        /// <summary>
        /// No unit or range is enforced here. Any int, including a negative one, or null is
        /// accepted and stored as given.
        /// </summary>
        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_AlarmTime", DbType = "Int")]
        public System.Nullable<int> AlarmTime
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

        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_Persons", DbType = "Int")]
        public System.Nullable<int> Persons
        {
            get
            {
                return this._Persons;
            }
            set
            {
                if ((this._Persons != value))
                {
                    this.SendPropertyChanging();
                    this._Persons = value;
                    this.SendPropertyChanged("Persons");
                }
            }
        }

        /// <summary>
        /// Mapped as a nullable Int column. This class applies no range or check to it beyond that.
        /// </summary>
        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_DIR", DbType = "Int")]
        public System.Nullable<int> DIR
        {
            get
            {
                return this._DIR;
            }
            set
            {
                if ((this._DIR != value))
                {
                    this.SendPropertyChanging();
                    this._DIR = value;
                    this.SendPropertyChanged("DIR");
                }
            }
        }

        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_AreaID", DbType = "Int")]
        public System.Nullable<int> AreaID
        {
            get
            {
                return this._AreaID;
            }
            set
            {
                if ((this._AreaID != value))
                {
                    this.SendPropertyChanging();
                    this._AreaID = value;
                    this.SendPropertyChanged("AreaID");
                }
            }
        }

        /// <summary>
        /// A new Door starts with Active false, and false is what gets inserted unless the property
        /// is set before the changes are submitted.
        /// </summary>
        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_Active", DbType = "Bit NOT NULL")]
        public bool Active
        {
            get
            {
                return this._Active;
            }
            set
            {
                if ((this._Active != value))
                {
                    this.SendPropertyChanging();
                    this._Active = value;
                    this.SendPropertyChanged("Active");
                }
            }
        }

        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_EnableRtspTrigger", DbType = "Bit")]
        public System.Nullable<bool> EnableRtspTrigger
        {
            get
            {
                return this._EnableRtspTrigger;
            }
            set
            {
                if ((this._EnableRtspTrigger != value))
                {
                    this.SendPropertyChanging();
                    this._EnableRtspTrigger = value;
                    this.SendPropertyChanged("EnableRtspTrigger");
                }
            }
        }

        /// <summary>
        /// Stored independently of EnableRtspTrigger. This class neither requires a value here when
        /// the flag is true nor clears it when the flag is false; the same holds for HttpTrigger
        /// and its flag.
        /// </summary>
        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_RtspTrigger", DbType = "NVarChar(MAX)")]
        public string RtspTrigger
        {
            get
            {
                return this._RtspTrigger;
            }
            set
            {
                if ((this._RtspTrigger != value))
                {
                    this.SendPropertyChanging();
                    this._RtspTrigger = value;
                    this.SendPropertyChanged("RtspTrigger");
                }
            }
        }

        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_EnableHttpTrigger", DbType = "Bit")]
        public System.Nullable<bool> EnableHttpTrigger
        {
            get
            {
                return this._EnableHttpTrigger;
            }
            set
            {
                if ((this._EnableHttpTrigger != value))
                {
                    this.SendPropertyChanging();
                    this._EnableHttpTrigger = value;
                    this.SendPropertyChanged("EnableHttpTrigger");
                }
            }
        }

        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_HttpTrigger", DbType = "NVarChar(MAX)")]
        public string HttpTrigger
        {
            get
            {
                return this._HttpTrigger;
            }
            set
            {
                if ((this._HttpTrigger != value))
                {
                    this.SendPropertyChanging();
                    this._HttpTrigger = value;
                    this.SendPropertyChanged("HttpTrigger");
                }
            }
        }

        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_SuppressTimezone", DbType = "Bit")]
        public System.Nullable<bool> SuppressTimezone
        {
            get
            {
                return this._SuppressTimezone;
            }
            set
            {
                if ((this._SuppressTimezone != value))
                {
                    this.SendPropertyChanging();
                    this._SuppressTimezone = value;
                    this.SendPropertyChanged("SuppressTimezone");
                }
            }
        }

        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_DoorMonitoring", DbType = "Bit")]
        public System.Nullable<bool> DoorMonitoring
        {
            get
            {
                return this._DoorMonitoring;
            }
            set
            {
                if ((this._DoorMonitoring != value))
                {
                    this.SendPropertyChanging();
                    this._DoorMonitoring = value;
                    this.SendPropertyChanged("DoorMonitoring");
                }
            }
        }

        /// <summary>
        /// Raised with the shared empty-name arguments before any field changes. Handlers run
        /// synchronously inside the setter, so an exception thrown by a handler stops the
        /// assignment, and PropertyChanged is never raised.
        /// </summary>
        public event PropertyChangingEventHandler PropertyChanging;

        /// <summary>
        /// Raised after the new value has been stored, so a handler that reads the property sees
        /// the new value.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Virtual, so a subclass can intercept or extend the notification. With no subscribers,
        /// the null check skips the call.
        /// </summary>
        protected virtual void SendPropertyChanging()
        {
            if ((this.PropertyChanging != null))
            {
                this.PropertyChanging(this, emptyChangingEventArgs);
            }
        }

        /// <summary>
        /// A new PropertyChangedEventArgs is allocated only when there is at least one subscriber,
        /// and only after a real change has passed the setter's equality guard.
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
