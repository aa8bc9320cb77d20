/*
 * Maps one row of the dbo.Card table to a LINQ to SQL entity whose column values sit in private
 * fields named by each Column attribute's Storage. LINQ to SQL fills those fields directly when it
 * loads a row, so no events fire then. Only later assignments go through the setters. Each setter
 * checks whether the value really differs, raises PropertyChanging, stores the value and then
 * raises PropertyChanged with the property's name. A DataContext uses that sequence to track edits
 * before SubmitChanges writes them.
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
    /// The Table name ties this class to dbo.Card. Only members carrying a Column attribute are
    /// read from or written to it.
    /// </summary>
    [Table(Name = "dbo.Card")]
    public class Card : INotifyPropertyChanging, INotifyPropertyChanged
    {
        /// <summary>
        /// One shared instance with an empty name serves every PropertyChanging call on every Card.
        /// The event only says that the object is about to change, not which member, so nothing
        /// per-property is needed.
        /// </summary>
        private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);

        private int _CardID;

        private int _CardNumber;

        private int _UserID;

        private bool _Enabled;

        private DateTime _IssueDate;

        private DateTime _ExpiryDate;

        private int _CardType;

        /// <summary>
        /// Nullable, so a card can exist without a group. Null and a number count as different
        /// values in the setter's comparison.
        /// </summary>
        private Nullable<int> _AccessGroupID;

        public Card()
        {
        }

        /// <summary>
        /// The database assigns this identity value, so LINQ to SQL leaves it out of the INSERT.
        /// AutoSync.OnInsert then copies the generated number back into _CardID once SubmitChanges
        /// has inserted the row.
        /// </summary>
        [Column(Storage = "_CardID", AutoSync = AutoSync.OnInsert, DbType = "Int NOT NULL IDENTITY", IsPrimaryKey = true, IsDbGenerated = true)]
        public int CardID
        {
            get
            {
                return this._CardID;
            }
            set
            {
                // Assigning the value the property already holds returns here without raising
                // either event. Re-setting a value therefore never marks the entity as changed.
                if ((this._CardID != value))
                {
                    // Fires before the field is overwritten so a tracking DataContext can keep a
                    // copy of the original values. Moving it after the assignment would lose the
                    // old value.
                    this.SendPropertyChanging();
                    this._CardID = value;
                    this.SendPropertyChanged("CardID");
                }
            }
        }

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

        [Column(Storage = "_UserID", DbType = "Int NOT NULL")]
        public int UserID
        {
            get
            {
                return this._UserID;
            }
            set
            {
                if ((this._UserID != value))
                {
                    this.SendPropertyChanging();
                    this._UserID = value;
                    this.SendPropertyChanged("UserID");
                }
            }
        }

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
        /// A new Card starts with DateTime.MinValue here and in ExpiryDate. That is earlier than
        /// the SQL Server datetime type can hold, so both dates must be set before the card is
        /// inserted.
        /// </summary>
        [Column(Storage = "_IssueDate", DbType = "DateTime NOT NULL")]
        public DateTime IssueDate
        {
            get
            {
                return this._IssueDate;
            }
            set
            {
                if ((this._IssueDate != value))
                {
                    this.SendPropertyChanging();
                    this._IssueDate = value;
                    this.SendPropertyChanged("IssueDate");
                }
            }
        }

        [Column(Storage = "_ExpiryDate", DbType = "DateTime NOT NULL")]
        public DateTime ExpiryDate
        {
            get
            {
                return this._ExpiryDate;
            }
            set
            {
                if ((this._ExpiryDate != value))
                {
                    this.SendPropertyChanging();
                    this._ExpiryDate = value;
                    this.SendPropertyChanged("ExpiryDate");
                }
            }
        }

        /// <summary>
        /// A plain int column with no Association attribute, so there is no navigation property to
        /// the CardType class. Any lookup has to be written as a join in the query.
        /// </summary>
        [Column(Storage = "_CardType", DbType = "Int NOT NULL")]
        public int CardType
        {
            get
            {
                return this._CardType;
            }
            set
            {
                if ((this._CardType != value))
                {
                    this.SendPropertyChanging();
                    this._CardType = value;
                    this.SendPropertyChanged("CardType");
                }
            }
        }

        [Column(Storage = "_AccessGroupID", DbType = "Int")]
        public Nullable<int> AccessGroupID
        {
            get
            {
                return this._AccessGroupID;
            }
            set
            {
                // Lifted comparison on Nullable<int>: null against null is equal, so no events
                // fire, while null against 5, or 5 against 7, raises both events.
                if ((this._AccessGroupID != value))
                {
                    this.SendPropertyChanging();
                    this._AccessGroupID = value;
                    this.SendPropertyChanged("AccessGroupID");
                }
            }
        }

        public event PropertyChangingEventHandler PropertyChanging;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Protected and virtual, so a derived class can change or suppress the notification.
        /// Nothing is raised when no handler is attached.
        /// </summary>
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
