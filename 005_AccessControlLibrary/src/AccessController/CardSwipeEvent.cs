/*
 * Maps one row of dbo.CardSwipeEvent, a time-stamped record that links a controller, a door, a
 * card number and an event code, to a LINQ to SQL entity. The setters follow the same guarded
 * order: compare, raise PropertyChanging, assign, raise PropertyChanged. A DataContext loads the
 * fields through their Storage names and sees later edits through these events. All references to
 * other tables are plain int columns, so related rows are reached through query joins rather than
 * navigation properties.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using System.Linq.Expressions;

namespace AccessControlLibrary.AccessController
{
    [Table(Name = "dbo.CardSwipeEvent")]
    public class CardSwipeEvent : INotifyPropertyChanging, INotifyPropertyChanged
    {
        private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);

        private int _CardEventID;

        private int _ControllerID;

        private int _DoorID;

        private int _CardNumber;

        private int _EventID;

        private DateTime _Time;

        public CardSwipeEvent()
        {
        }

        /// <summary>
        /// CardEventID is generated by the database and written back after insert by
        /// AutoSync.OnInsert. A newly built swipe event therefore reads 0 until SubmitChanges has
        /// run.
        /// </summary>
        [Column(Storage = "_CardEventID", AutoSync = AutoSync.OnInsert, DbType = "Int NOT NULL IDENTITY", IsPrimaryKey = true, IsDbGenerated = true)]
        public int CardEventID
        {
            get
            {
                return this._CardEventID;
            }
            set
            {
                if ((this._CardEventID != value))
                {
                    this.SendPropertyChanging();
                    this._CardEventID = value;
                    this.SendPropertyChanged("CardEventID");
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

        [Column(Storage = "_DoorID", DbType = "Int NOT NULL")]
        public int DoorID
        {
            get
            {
                return this._DoorID;
            }
            set
            {
                if ((this._DoorID != value))
                {
                    this.SendPropertyChanging();
                    this._DoorID = value;
                    this.SendPropertyChanged("DoorID");
                }
            }
        }

        /// <summary>
        /// This holds the card's number as a value rather than a key, so it can still be stored
        /// when no matching Card row exists.
        /// </summary>
        [Column(Storage = "_CardNumber", DbType = "Int NOT NULL")]
        public int CardNumber
        {
            get
            {
                return this._CardNumber;
            }
            set
            {
                if ((this._CardNumber != value))
                {
                    this.SendPropertyChanging();
                    this._CardNumber = value;
                    this.SendPropertyChanged("CardNumber");
                }
            }
        }

        [Column(Storage = "_EventID", DbType = "Int NOT NULL")]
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

        /// <summary>
        /// DateTime equality compares ticks only, so assigning the same instant with a different
        /// Kind counts as no change and raises no events.
        /// </summary>
        [Column(Storage = "_Time", DbType = "DateTime NOT NULL")]
        public DateTime Time
        {
            get
            {
                return this._Time;
            }
            set
            {
                if ((this._Time != value))
                {
                    this.SendPropertyChanging();
                    this._Time = value;
                    this.SendPropertyChanged("Time");
                }
            }
        }

        /// <summary>
        /// Raised by SendPropertyChanging with an empty property name before each real change.
        /// </summary>
        public event PropertyChangingEventHandler PropertyChanging;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Called by every setter before the assignment, and only when the new value differs from
        /// the stored one.
        /// </summary>
        protected virtual void SendPropertyChanging()
        {
            if ((this.PropertyChanging != null))
            {
                this.PropertyChanging(this, emptyChangingEventArgs);
            }
        }

        /// <summary>
        /// Builds a new argument object for each call because the name differs per property. The
        /// name passed must match the property exactly for data-binding listeners to react.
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
