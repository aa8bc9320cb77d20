/*
 * Gives LINQ to SQL access to the access-control database: each property returns the Table<T> for
 * one entity class, and that class's Table and Column attributes decide which table and columns
 * are used. Constructors differ only in where the connection and the mapping come from. Queries
 * run when they are enumerated, and changes to loaded entities are sent to the database on
 * SubmitChanges.
 */
using System;
using System.Linq.Expressions;
using System.Data;
using System.Data.Linq;
using System.Data.Linq.Mapping;

namespace AccessControlLibrary.AccessController
{
    [global::System.Data.Linq.Mapping.DatabaseAttribute(Name = "AccessController")]
    public class AccessControlDataClassesDataContext : DataContext
    {
        /// <summary>
        /// Built once and shared by every instance that does not supply its own source, so the
        /// model read from the entity attributes is not rebuilt for each context.
        /// </summary>
        private static System.Data.Linq.Mapping.MappingSource mappingSource = new AttributeMappingSource();

        /// <summary>
        /// Takes the connection string from the library's application settings.
        /// </summary>
        public AccessControlDataClassesDataContext() :
            base(global::AccessControlLibrary.Properties.Settings.Default.AccessControllerConnectionString, mappingSource)
        {
        }

        /// <summary>
        /// Accepts a connection string or, as the base DataContext allows, a database file path.
        /// </summary>
        public AccessControlDataClassesDataContext(string connection) :
            base(connection, mappingSource)
        {
        }

        /// <summary>
        /// Wraps an existing connection instead of opening one from a string.
        /// </summary>
        public AccessControlDataClassesDataContext(System.Data.IDbConnection connection) :
            base(connection, mappingSource)
        {
        }

        /// <summary>
        /// For callers that supply their own mapping, such as an XML mapping source, in place of
        /// the attribute one.
        /// </summary>
        public AccessControlDataClassesDataContext(string connection, System.Data.Linq.Mapping.MappingSource mappingSource) :
            base(connection, mappingSource)
        {
        }

        public AccessControlDataClassesDataContext(System.Data.IDbConnection connection, MappingSource mappingSource) :
            base(connection, mappingSource)
        {
        }

        public System.Data.Linq.Table<AccessGroup> AccessGroups {
            get {
                return this.GetTable<AccessGroup>();
            }
        }

        public System.Data.Linq.Table<UserCategory> UserCategories {
            get {
                return this.GetTable<UserCategory>();
            }
        }

        public System.Data.Linq.Table<AlarmEvent> AlarmEvents {
            get {
                return this.GetTable<AlarmEvent>();
            }
        }

        public System.Data.Linq.Table<Area> Areas {
            get {
                return this.GetTable<Area>();
            }
        }

        public System.Data.Linq.Table<CardSwipeEvent> CardSwipeEvents {
            get {
                return this.GetTable<CardSwipeEvent>();
            }
        }

        public System.Data.Linq.Table<DoorAccess> DoorAccesses {
            get {
                return this.GetTable<DoorAccess>();
            }
        }

        /// <summary>
        /// Fully qualified because the using System directive would otherwise make TimeZone
        /// ambiguous with System.TimeZone.
        /// </summary>
        public System.Data.Linq.Table<AccessControlLibrary.AccessController.TimeZone> TimeZones
        {
            get
            {
                return this.GetTable<AccessControlLibrary.AccessController.TimeZone>();
            }
        }

        public System.Data.Linq.Table<EventType> EventTypes {
            get {
                return this.GetTable<EventType>();
            }
        }

        public System.Data.Linq.Table<CardType> CardTypes {
            get {
                return this.GetTable<CardType>();
            }
        }

        public System.Data.Linq.Table<Card> Cards {
            get {
                return this.GetTable<Card>();
            }
        }

        public System.Data.Linq.Table<Controller> Controllers {
            get {
                return this.GetTable<Controller>();
            }
        }

        public System.Data.Linq.Table<UserAccess> UserAccesses {
            get {
                return this.GetTable<UserAccess>();
            }
        }

        public System.Data.Linq.Table<Door> Doors {
            get {
                return this.GetTable<Door>();
            }
        }
    }
}
