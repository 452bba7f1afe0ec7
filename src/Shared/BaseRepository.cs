using System.Collections.Generic;
using System.Data.Entity;
using System.Data.Entity.Infrastructure;
using System.Linq;

namespace Sellerix.DAL.Repositories
{
    /// <summary>
    /// Gives a repository the set of its entity in the context that its RepositoryLibrary hands it.
    /// </summary>
    public abstract class BaseRepository<TEntity>
        where TEntity : class
    {
        protected internal DbContext Context { get; internal set; }

        protected DbSet<TEntity> DbSet
        {
            get { return Context.Set<TEntity>(); }
        }
    }

    public static class DbContextExtensions
    {
        /// <summary>
        /// The entries that the context tracks as added, that is, not saved yet.
        /// </summary>
        public static IEnumerable<DbEntityEntry<TEntity>> Added<TEntity>(this DbContext context)
            where TEntity : class
        {
            return context.ChangeTracker.Entries<TEntity>()
                .Where(entry => entry.State == EntityState.Added);
        }
    }
}
