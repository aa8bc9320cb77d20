/*
 * Entity Framework context that exposes one DbSet for each table of the lift-controller model. It
 * connects through the configuration entry named LiftControllerEntities unless a subclass replaces
 * the string.
 */
using System;
using System.Data.Entity;
using System.Data.Entity.Infrastructure;

namespace AccessControlLibrary.LiftController
{
    public class LiftControllerEntities : DbContext
    {
        public LiftControllerEntities()
            : base("name=LiftControllerEntities")
        {
        }

        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            // Blocks code-first model building, so the model must come from the metadata named in
            // the connection string.
            throw new UnintentionalCodeFirstException();
        }

        public virtual DbSet<EventRecord> EventRecords { get; set; }
        public virtual DbSet<Floor> Floors { get; set; }
        public virtual DbSet<LiftAccess> LiftAccesses { get; set; }
        public virtual DbSet<LiftAccessGroup> LiftAccessGroups { get; set; }
        public virtual DbSet<TimeZone> TimeZones { get; set; }
        public virtual DbSet<LiftController> LiftControllers { get; set; }
    }
}
