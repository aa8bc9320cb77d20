/*
 * Entity Framework context for the event-log database, with one set per log table, reading its
 * connection from the ConciergeEventLogsEntities configuration entry.
 */
namespace ConciergeDatabase.v2.Events
{
    using System.Data.Entity;
    using System.Data.Entity.Infrastructure;
    using System.ComponentModel.DataAnnotations.Schema;
    
    public class ConciergeEventLogsEntities : DbContext
    {
        public ConciergeEventLogsEntities()
            : base("name=ConciergeEventLogsEntities")
        {
        }
    
        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            // Throwing stops EF from building a model from the classes, so the model must come
            // from mapping metadata in the connection string.
            throw new UnintentionalCodeFirstException();
        }
    
        public virtual DbSet<CallLog> CallLogs { get; set; }
        public virtual DbSet<ErrorLog> ErrorLogs { get; set; }
        public virtual DbSet<EventLog> EventLogs { get; set; }
        public virtual DbSet<MessageLog> MessageLogs { get; set; }
        public virtual DbSet<AlarmLog> AlarmLogs { get; set; }
    }
}
