/*
 * Maps a row of dbo.EventType, which holds an event code with a required description, a severity
 * number and an optional four-byte colour, to a LINQ to SQL entity. Fields are filled directly
 * through their Storage names on load. Setters that see a different value raise PropertyChanging,
 * assign the value and raise PropertyChanged, so a DataContext can track and submit edits.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using System.Linq.Expressions;

namespace AccessControlLibrary.AccessController
{
    [Table(Name = "dbo.EventType")]
    public class EventType : INotifyPropertyChanging, INotifyPropertyChanged
    {
        private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);

        private int _EventID;

        private string _Description;

        private int _SeverityLevel;

        private Binary _Colour;

        public EventType()
        {
        }

        /// <summary>
        /// Generated by the database, unlike CardType's key, so a new EventType reads 0 until
        /// SubmitChanges inserts it and AutoSync.OnInsert copies the value back.
        /// </summary>
        [Column(Storage = "_EventID", AutoSync = AutoSync.OnInsert, DbType = "Int NOT NULL IDENTITY", IsPrimaryKey = true, IsDbGenerated = true)]
        public int EventID
        {
            get
            {
                return this._EventID;
            }
            set
            {
                if ((this._EventID != value))
                {
                    this.SendPropertyChanging();
                    this._EventID = value;
                    this.SendPropertyChanged("EventID");
                }
            }
        }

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
        /// Any int is accepted. No range or ordering of severity values is enforced here.
        /// </summary>
        [Column(Storage = "_SeverityLevel", DbType = "Int NOT NULL")]
        public int SeverityLevel
        {
            get
            {
                return this._SeverityLevel;
            }
            set
            {
                if ((this._SeverityLevel != value))
                {
                    this.SendPropertyChanging();
                    this._SeverityLevel = value;
                    this.SendPropertyChanged("SeverityLevel");
                }
            }
        }

        /// <summary>
        /// Optional, so a null value is allowed. UpdateCheck.Never excludes it from the WHERE
        /// clause that detects conflicting edits on update.
        /// </summary>
        [Column(Storage = "_Colour", DbType = "Binary(4)", UpdateCheck = UpdateCheck.Never)]
        public Binary Colour
        {
            get
            {
                return this._Colour;
            }
            set
            {
                if ((this._Colour != value))
                {
                    this.SendPropertyChanging();
                    this._Colour = value;
                    this.SendPropertyChanged("Colour");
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

        /// <summary>
        /// Fires after the assignment, once per changed property, with that property's exact name.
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
