/*
 * Entity Framework context for the settings database, built from the configuration entry named
 * ConciergeSettingsEntities, exposing camera feeds and preset messages.
 */
using System.Data.Entity;
using System.Data.Entity.Infrastructure;

namespace ConciergeDatabase.v2.Settings
{
    public class ConciergeSettingsEntities : DbContext
    {
        public ConciergeSettingsEntities()
            : base("name=ConciergeSettingsEntities")
        {
        }

        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            // Runs only if Entity Framework tries to build the model from code, which this context
            // refuses.
            throw new UnintentionalCodeFirstException();
        }

        public virtual DbSet<CameraFeed> CameraFeeds { get; set; }
        public virtual DbSet<PresetMessage> PresetMessages { get; set; }
    }
}
