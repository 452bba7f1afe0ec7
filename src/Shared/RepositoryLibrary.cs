/*
 * Bundles one context with a user repository and a retention repository that both work on it.
 * Changes from either repository are written together by one SaveChanges call, which returns the
 * number of rows written. The library owns the context, so after Dispose the repositories can no
 * longer be used.
 */
using System;
using System.Data.Entity;
using System.Threading;
using System.Threading.Tasks;
using Sellerix.UserRetention.DAL.Repository.NpgsqlEF.Repositories;

namespace Sellerix.DAL.Repositories
{
    public class RepositoryLibrary<TContext> : IDisposable
        where TContext : DbContext, new()
    {
        private readonly TContext context;

        /// <summary>
        /// Builds the context with its parameterless constructor; for NpgsqlEFContext this reads
        /// the named connection string.
        /// </summary>
        public RepositoryLibrary() : this(new TContext())
        {
        }

        public RepositoryLibrary(TContext context)
        {
            this.context = context;
            UserRepository = new UserRepository { Context = context };
            RetentionRepository = new RetentionRepository { Context = context };
        }

        public UserRepository UserRepository { get; }

        public RetentionRepository RetentionRepository { get; }

        public int SaveChanges()
        {
            return context.SaveChanges();
        }

        public Task<int> SaveChangesAsync(CancellationToken? cancellationToken = null)
        {
            // A null token means the save cannot be cancelled.
            return context.SaveChangesAsync(cancellationToken ?? CancellationToken.None);
        }

        public void Dispose()
        {
            context.Dispose();
        }
    }
}
