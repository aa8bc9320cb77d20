/*
 * Entity Framework context that exposes the directory tables (Buildings, Groups, Networks,
 * Residents and Rooms) as sets, connecting through the configuration connection string named
 * ConciergeDirectoryEntities.
 */
#pragma warning disable 1591

namespace ConciergeDatabase.v2.Directory
{
    using System.Data.Entity;
    using System.Data.Entity.Infrastructure;
    
    public class ConciergeDirectoryEntities : DbContext
    {
        public ConciergeDirectoryEntities()
            : base("name=ConciergeDirectoryEntities")
        {
        }
    
        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            // Throws so the context runs only when the named connection string supplies a mapped
            // model; building the model from classes is refused.
            throw new UnintentionalCodeFirstException();
        }
    
        public virtual DbSet<Building> Buildings { get; set; }
        public virtual DbSet<Group> Groups { get; set; }
        public virtual DbSet<Network> Networks { get; set; }
        public virtual DbSet<Resident> Residents { get; set; }
        public virtual DbSet<Room> Rooms { get; set; }
    }
}
