/*
 * Maps one row of the dbo.UserAccess table to an object for LINQ to SQL. The row holds a user's
 * names, contact and address text, a PIN, a picture, a gender number, dates, an enabled flag and
 * several group and category IDs. Each column has a private field, which the mapper reads and
 * writes directly through its Storage name, and a property whose setter skips equal values. On a
 * real change, the setter raises PropertyChanging, stores the value, then raises PropertyChanged
 * with the property's name. Loading rows therefore raises no events; only edits through the
 * setters reach the change tracker and bound listeners.
 */
using System;
using System.ComponentModel;
using System.Data.Linq;
using System.Data.Linq.Mapping;

namespace AccessControlLibrary.AccessController
{
    /// <summary>
    /// The Table attribute binds the class to dbo.UserAccess. Every mapped column except Picture
    /// keeps the default update check, so its original value goes into the UPDATE's WHERE clause. A
    /// row altered in the database since it was read then makes the submit report a change conflict
    /// instead of overwriting it.
    /// </summary>
    [global::System.Data.Linq.Mapping.TableAttribute(Name = "dbo.UserAccess")]
    public class UserAccess : INotifyPropertyChanging, INotifyPropertyChanged
    {

        /// <summary>
        /// This single static instance, with an empty property name, is reused for every
        /// PropertyChanging notification on every UserAccess. Listeners therefore cannot tell from
        /// this event which property is about to change.
        /// </summary>
        private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);

        /// <summary>
        /// Identity key field. It is 0 on a new object and is filled in by LINQ to SQL from the
        /// database-generated value once the insert has run.
        /// </summary>
        private int _UserID;

        /// <summary>
        /// Starts as null on a new object even though its column is NOT NULL, so it has to be set
        /// before the object is inserted; the same applies to _Surname.
        /// </summary>
        private string _Firstname;

        private string _Surname;

        private string _Email;

        private string _PhoneNumber;

        private string _PIN;

        /// <summary>
        /// Holds the image bytes as a LINQ to SQL Binary. Null means the row has no picture.
        /// </summary>
        private System.Data.Linq.Binary _Picture;

        /// <summary>
        /// Stored as a plain int that starts at 0 on a new object. This class attaches no range to
        /// the number.
        /// </summary>
        private int _Gender;

        private System.Nullable<System.DateTime> _Birthday;

        /// <summary>
        /// A non-nullable DateTime starts as DateTime.MinValue on a new object, and nothing in this
        /// class sets it automatically. The SQL Date column accepts that value and keeps only the
        /// date part.
        /// </summary>
        private System.DateTime _DateCreated;

        private bool _Enabled;

        private System.Nullable<int> _ResidentID;

        private string _VehiclePlate;

        private System.Nullable<int> _UserCategoryID;

        private System.Nullable<int> _AccessGroupID;

        private string _AddressLine1;

        private string _AddressLine2;

        private string _AddressLine3;

        private string _CityTown;

        private string _County;

        private string _PostCode;

        private System.Nullable<int> _LiftAccessGroupID;

        /// <summary>
        /// AccessGroupID and LiftAccessGroupID are nullable ints, but this group ID is stored as
        /// text. No numeric type check applies to it, and equality is by string contents.
        /// </summary>
        private string _CommunalAccessGroupID;

        /// <summary>
        /// Leaves every field at its default value. LINQ to SQL uses this parameterless constructor
        /// when it builds objects from query results.
        /// </summary>
        public UserAccess()
        {
        }

        /// <summary>
        /// IsDbGenerated and AutoSync.OnInsert leave this column out of the INSERT and copy the new
        /// identity back into _UserID afterwards. A value set by hand before insertion does not
        /// choose the key.
        /// </summary>
        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_UserID", AutoSync = AutoSync.OnInsert, DbType = "Int NOT NULL IDENTITY", IsPrimaryKey = true, IsDbGenerated = true)]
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

        /// <summary>
        /// CanBeNull = false tells the mapper the column holds no nulls, but the setter itself
        /// accepts null. A null left here only fails when the row is written to the NOT NULL
        /// column.
        /// </summary>
        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_Firstname", DbType = "NVarChar(MAX) NOT NULL", CanBeNull = false)]
        public string Firstname
        {
            get
            {
                return this._Firstname;
            }
            set
            {
                // String != compares contents, so re-assigning the same name from a different
                // string instance raises no events.
                if ((this._Firstname != value))
                {
                    this.SendPropertyChanging();
                    this._Firstname = value;
                    this.SendPropertyChanged("Firstname");
                }
            }
        }

        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_Surname", DbType = "NVarChar(MAX) NOT NULL", CanBeNull = false)]
        public string Surname
        {
            get
            {
                return this._Surname;
            }
            set
            {
                if ((this._Surname != value))
                {
                    this.SendPropertyChanging();
                    this._Surname = value;
                    this.SendPropertyChanged("Surname");
                }
            }
        }

        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_Email", DbType = "NVarChar(MAX)")]
        public string Email
        {
            get
            {
                return this._Email;
            }
            set
            {
                if ((this._Email != value))
                {
                    this.SendPropertyChanging();
                    this._Email = value;
                    this.SendPropertyChanged("Email");
                }
            }
        }

        /// <summary>
        /// NVarChar(50) limits the column to 50 characters. The setter does not check length, so
        /// longer input is passed through and left to the database when the row is written.
        /// </summary>
        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_PhoneNumber", DbType = "NVarChar(50)")]
        public string PhoneNumber
        {
            get
            {
                return this._PhoneNumber;
            }
            set
            {
                if ((this._PhoneNumber != value))
                {
                    this.SendPropertyChanging();
                    this._PhoneNumber = value;
                    this.SendPropertyChanged("PhoneNumber");
                }
            }
        }

        /// <summary>
        /// Mapped as free text like the other string columns. This class applies no format or
        /// length rule to it.
        /// </summary>
        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_PIN", DbType = "NVarChar(MAX)")]
        public string PIN
        {
            get
            {
                return this._PIN;
            }
            set
            {
                if ((this._PIN != value))
                {
                    this.SendPropertyChanging();
                    this._PIN = value;
                    this.SendPropertyChanged("PIN");
                }
            }
        }

        /// <summary>
        /// UpdateCheck.Never keeps this column out of the concurrency comparison in the UPDATE's
        /// WHERE clause, because SQL Server cannot compare Image values. A change made elsewhere to
        /// the picture alone does not cause a conflict.
        /// </summary>
        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_Picture", DbType = "Image", UpdateCheck = UpdateCheck.Never)]
        public System.Data.Linq.Binary Picture
        {
            get
            {
                return this._Picture;
            }
            set
            {
                // Changing from null to a picture, or from a picture back to null, always counts
                // as a change and raises both events.
                if ((this._Picture != value))
                {
                    this.SendPropertyChanging();
                    this._Picture = value;
                    this.SendPropertyChanged("Picture");
                }
            }
        }

        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_Gender", DbType = "Int NOT NULL")]
        public int Gender
        {
            get
            {
                return this._Gender;
            }
            set
            {
                if ((this._Gender != value))
                {
                    this.SendPropertyChanging();
                    this._Gender = value;
                    this.SendPropertyChanged("Gender");
                }
            }
        }

        /// <summary>
        /// DbType Date stores only the date part, so any time of day set here is dropped on write.
        /// The in-memory value keeps the time until the object is reloaded.
        /// </summary>
        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_Birthday", DbType = "Date")]
        public System.Nullable<System.DateTime> Birthday
        {
            get
            {
                return this._Birthday;
            }
            set
            {
                // The lifted DateTime comparison uses ticks and ignores Kind, so the same clock
                // value marked Local or Utc counts as equal and raises nothing. Null and any date
                // count as different.
                if ((this._Birthday != value))
                {
                    this.SendPropertyChanging();
                    this._Birthday = value;
                    this.SendPropertyChanged("Birthday");
                }
            }
        }

        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_DateCreated", DbType = "Date NOT NULL")]
        public System.DateTime DateCreated
        {
            get
            {
                return this._DateCreated;
            }
            set
            {
                if ((this._DateCreated != value))
                {
                    this.SendPropertyChanging();
                    this._DateCreated = value;
                    this.SendPropertyChanged("DateCreated");
                }
            }
        }

        /// <summary>
        /// A new object starts with Enabled false, and false is inserted unless the property is set
        /// before the changes are submitted.
        /// </summary>
        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_Enabled", DbType = "Bit NOT NULL")]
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
        /// A nullable int with no association attribute here. Setting it stores only the number; no
        /// related record is looked up or validated.
        /// </summary>
        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_ResidentID", DbType = "Int")]
        public System.Nullable<int> ResidentID
        {
            get
            {
                return this._ResidentID;
            }
            set
            {
                if ((this._ResidentID != value))
                {
                    this.SendPropertyChanging();
                    this._ResidentID = value;
                    this.SendPropertyChanged("ResidentID");
                }
            }
        }

        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_VehiclePlate", DbType = "NVarChar(MAX)")]
        public string VehiclePlate
        {
            get
            {
                return this._VehiclePlate;
            }
            set
            {
                if ((this._VehiclePlate != value))
                {
                    this.SendPropertyChanging();
                    this._VehiclePlate = value;
                    this.SendPropertyChanged("VehiclePlate");
                }
            }
        }

        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_UserCategoryID", DbType = "Int")]
        public System.Nullable<int> UserCategoryID
        {
            get
            {
                return this._UserCategoryID;
            }
            set
            {
                if ((this._UserCategoryID != value))
                {
                    this.SendPropertyChanging();
                    this._UserCategoryID = value;
                    this.SendPropertyChanged("UserCategoryID");
                }
            }
        }

        /// <summary>
        /// AccessGroupID, UserCategoryID and LiftAccessGroupID are independent nullable ints. This
        /// class puts no rule on which combinations may be set together.
        /// </summary>
        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_AccessGroupID", DbType = "Int")]
        public System.Nullable<int> AccessGroupID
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

        /// <summary>
        /// The address fields are separate nullable text columns. Nothing here requires them to be
        /// filled in order or all together.
        /// </summary>
        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_AddressLine1", DbType = "NVarChar(MAX)")]
        public string AddressLine1
        {
            get
            {
                return this._AddressLine1;
            }
            set
            {
                if ((this._AddressLine1 != value))
                {
                    this.SendPropertyChanging();
                    this._AddressLine1 = value;
                    this.SendPropertyChanged("AddressLine1");
                }
            }
        }

        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_AddressLine2", DbType = "NVarChar(MAX)")]
        public string AddressLine2
        {
            get
            {
                return this._AddressLine2;
            }
            set
            {
                if ((this._AddressLine2 != value))
                {
                    this.SendPropertyChanging();
                    this._AddressLine2 = value;
                    this.SendPropertyChanged("AddressLine2");
                }
            }
        }

        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_AddressLine3", DbType = "NVarChar(MAX)")]
        public string AddressLine3
        {
            get
            {
                return this._AddressLine3;
            }
            set
            {
                if ((this._AddressLine3 != value))
                {
                    this.SendPropertyChanging();
                    this._AddressLine3 = value;
                    this.SendPropertyChanged("AddressLine3");
                }
            }
        }

        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_CityTown", DbType = "NVarChar(MAX)")]
        public string CityTown
        {
            get
            {
                return this._CityTown;
            }
            set
            {
                if ((this._CityTown != value))
                {
                    this.SendPropertyChanging();
                    this._CityTown = value;
                    this.SendPropertyChanged("CityTown");
                }
            }
        }

        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_County", DbType = "NVarChar(MAX)")]
        public string County
        {
            get
            {
                return this._County;
            }
            set
            {
                if ((this._County != value))
                {
                    this.SendPropertyChanging();
                    this._County = value;
                    this.SendPropertyChanged("County");
                }
            }
        }

        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_PostCode", DbType = "NVarChar(MAX)")]
        public string PostCode
        {
            get
            {
                return this._PostCode;
            }
            set
            {
                if ((this._PostCode != value))
                {
                    this.SendPropertyChanging();
                    this._PostCode = value;
                    this.SendPropertyChanged("PostCode");
                }
            }
        }

        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_LiftAccessGroupID", DbType = "Int")]
        public System.Nullable<int> LiftAccessGroupID
        {
            get
            {
                return this._LiftAccessGroupID;
            }
            set
            {
                if ((this._LiftAccessGroupID != value))
                {
                    this.SendPropertyChanging();
                    this._LiftAccessGroupID = value;
                    this.SendPropertyChanged("LiftAccessGroupID");
                }
            }
        }

        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_CommunalAccessGroupID", DbType = "NVarChar(MAX)")]
        public string CommunalAccessGroupID
        {
            get
            {
                return this._CommunalAccessGroupID;
            }
            set
            {
                if ((this._CommunalAccessGroupID != value))
                {
                    this.SendPropertyChanging();
                    this._CommunalAccessGroupID = value;
                    this.SendPropertyChanged("CommunalAccessGroupID");
                }
            }
        }

        /// <summary>
        /// Raised before a field is overwritten, with the shared empty-name arguments. A handler
        /// that throws stops the assignment, and the matching PropertyChanged is never raised.
        /// </summary>
        public event PropertyChangingEventHandler PropertyChanging;

        /// <summary>
        /// Raised after the field holds its new value, with the changed property's name.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Virtual, so a subclass can intercept notifications. The null check skips raising the
        /// event when there are no subscribers.
        /// </summary>
        protected virtual void SendPropertyChanging()
        {
            if ((this.PropertyChanging != null))
            {
                this.PropertyChanging(this, emptyChangingEventArgs);
            }
        }

        /// <summary>
        /// New arguments are allocated per call, and only when someone is subscribed. Setters reach
        /// this method only after the equality check has found a real change.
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
