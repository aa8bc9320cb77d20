/*
 * Maps a row of dbo.DoorAccess, which grants an access group a four-byte access level on one
 * controller, to a LINQ to SQL entity. Group and controller appear as plain int columns with no
 * Association attribute, so matching groups or controllers is done in queries. Setters raise
 * PropertyChanging before and PropertyChanged after each real change, which lets a DataContext
 * record the original values and submit only what changed.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using System.Linq.Expressions;

namespace AccessControlLibrary.AccessController
{
    [Table(Name = "dbo.DoorAccess")]
    public class DoorAccess : INotifyPropertyChanging, INotifyPropertyChanged
    {
        private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);

        private int _AuthorisedAccessID;

        private int _AccessGroupID;

        private int _ControllerID;

        private Binary _AccessLevel;

        private string _Description;

        public DoorAccess()
        {
        }

        /// <summary>
        /// Identity primary key, left out of INSERT and read back into _AuthorisedAccessID by
        /// AutoSync.OnInsert after SubmitChanges.
        /// </summary>
        [Column(Storage = "_AuthorisedAccessID", AutoSync = AutoSync.OnInsert, DbType = "Int NOT NULL IDENTITY", IsPrimaryKey = true, IsDbGenerated = true)]
        public int AuthorisedAccessID
        {
            get
            {
                return this._AuthorisedAccessID;
            }
            set
            {
                if ((this._AuthorisedAccessID != value))
                {
                    this.SendPropertyChanging();
                    this._AuthorisedAccessID = value;
                    this.SendPropertyChanged("AuthorisedAccessID");
                }
            }
        }

        /// <summary>
        /// Non-nullable here, unlike Card.AccessGroupID, so every DoorAccess row names a group. An
        /// unset value is inserted as 0.
        /// </summary>
        [Column(Storage = "_AccessGroupID", DbType = "Int NOT NULL")]
        public int AccessGroupID
        {
            get
            {
                return this._AccessGroupID;
            }
            set
            {
                if ((this._AccessGroupID != value))
                {
                    this.SendPropertyChanging();
                    this._AccessGroupID = value;
                    this.SendPropertyChanged("AccessGroupID");
                }
            }
        }

        [Column(Storage = "_ControllerID", DbType = "Int NOT NULL")]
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
        /// Required four-byte value: CanBeNull = false matches the NOT NULL column, so it must be
        /// assigned before insert. UpdateCheck.Never leaves it out of the concurrency check, so
        /// concurrent edits to it are not detected on update.
        /// </summary>
        [Column(Storage = "_AccessLevel", DbType = "Binary(4) NOT NULL", CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
        public Binary AccessLevel
        {
            get
            {
                return this._AccessLevel;
            }
            set
            {
                if ((this._AccessLevel != value))
                {
                    this.SendPropertyChanging();
                    this._AccessLevel = value;
                    this.SendPropertyChanged("AccessLevel");
                }
            }
        }

        /// <summary>
        /// Optional text. Only this class's description column allows NULL, while the other tables'
        /// Description columns are NOT NULL.
        /// </summary>
        [Column(Storage = "_Description", DbType = "NVarChar(MAX)")]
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

        public event PropertyChangingEventHandler PropertyChanging;

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void SendPropertyChanging()
        {
            if ((this.PropertyChanging != null))
            {
                this.PropertyChanging(this, emptyChangingEventArgs);
            }
        }

        protected virtual void SendPropertyChanged(String propertyName)
        {
            if ((this.PropertyChanged != null))
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
