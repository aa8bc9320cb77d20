/*
 * Maps a row of the dbo.CardType lookup table, which holds an id, a required description and an
 * optional four-byte colour, to a LINQ to SQL entity. Setters raise PropertyChanging before and
 * PropertyChanged after each real change, so a DataContext can track edits.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using System.Linq.Expressions;

namespace AccessControlLibrary.AccessController
{
    [Table(Name = "dbo.CardType")]
    public class CardType : INotifyPropertyChanging, INotifyPropertyChanged
    {
        private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);

        private int _CardTypeID;

        private string _Description;

        private Binary _Colour;

        public CardType()
        {
        }

        /// <summary>
        /// Primary key without IsDbGenerated, so the database does not assign it. The caller has to
        /// choose a unique id before inserting, and a duplicate makes the insert fail.
        /// </summary>
        [Column(Storage = "_CardTypeID", DbType = "Int NOT NULL", IsPrimaryKey = true)]
        public int CardTypeID
        {
            get
            {
                return this._CardTypeID;
            }
            set
            {
                if ((this._CardTypeID != value))
                {
                    this.SendPropertyChanging();
                    this._CardTypeID = value;
                    this.SendPropertyChanged("CardTypeID");
                }
            }
        }

        /// <summary>
        /// CanBeNull = false mirrors the NOT NULL column, and a null here cannot be stored. Because
        /// string comparison is by content, assigning an equal string raises no events.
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
        /// A nullable four-byte Binary. UpdateCheck.Never leaves it out of the optimistic
        /// concurrency WHERE clause, so a colour changed by someone else does not cause a conflict
        /// on update, while the other columns are still checked.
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

        protected virtual void SendPropertyChanged(String propertyName)
        {
            if ((this.PropertyChanged != null))
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
