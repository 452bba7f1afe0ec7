/*
 * Base for repositories that share one context, which is assigned after construction. DbSet asks
 * that context for the entity's set on each access. Added lists tracked entries of one type that
 * are pending insertion and not yet saved.
 */
using System.Collections.Generic;
using System.Data.Entity;
using System.Data.Entity.Infrastructure;
using System.Linq;

namespace Sellerix.DAL.Repositories
{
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
        public static IEnumerable<DbEntityEntry<TEntity>> Added<TEntity>(this DbContext context)
            where TEntity : class
        {
            return context.ChangeTracker.Entries<TEntity>()
                .Where(entry => entry.State == EntityState.Added);
        }
    }
}
