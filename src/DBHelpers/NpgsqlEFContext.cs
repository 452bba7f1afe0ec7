/*
 * Defines the Entity Framework 6 context for the user and retention tables, and registers the
 * Npgsql provider. EF6 finds the configuration class in the context's assembly and uses it to map
 * the provider name "Npgsql" to its services and factory.
 */
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Entity;
using Npgsql;
using Sellerix.UserRetention.DAL.Models;

namespace Sellerix.UserRetention.DAL.Repository.NpgsqlEF.DBHelpers
{
    public class NpgsqlEFContext : DbContext
    {
        /// <summary>
        /// Reads the connection string named NpgsqlEFContext from the application's configuration
        /// file, so that entry must exist.
        /// </summary>
        public NpgsqlEFContext() : base("name=NpgsqlEFContext")
        {
        }

        /// <summary>
        /// The true argument hands the new connection to the context, so disposing the context also
        /// disposes the connection.
        /// </summary>
        public NpgsqlEFContext(string connectionString) : base(new NpgsqlConnection(connectionString), true)
        {
        }

        public DbSet<User> Users { get; set; }

        public DbSet<Retention> Retentions { get; set; }

        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            // Puts every table in the public schema, which matches the public.Users and
            // public.Retentions names in the initial migration.
            modelBuilder.HasDefaultSchema("public");
            // Without this, EF6's convention would make a long key named Id an identity column;
            // here an id set on a User is stored as given.
            modelBuilder.Entity<User>()
                .Property(entry => entry.Id)
                .HasDatabaseGeneratedOption(DatabaseGeneratedOption.None);
            // A composite key allows one retention row per Date and Number pair, such as day 20000
            // with number 7.
            modelBuilder.Entity<Retention>()
                .HasKey(entry => new { entry.Date, entry.Number });
        }
    }

    public class NpgsqlEFConfiguration : DbConfiguration
    {
        public NpgsqlEFConfiguration()
        {
            SetProviderServices("Npgsql", NpgsqlServices.Instance);
            SetProviderFactory("Npgsql", NpgsqlFactory.Instance);
        }
    }
}
