/*
 * Stores and looks up Retention entries keyed by date and number, through the DbSet and Context
 * inherited from BaseRepository. Lookups take one of two paths. Query builds a database query.
 * QueryAdded filters in memory over the entities the context holds as added but not yet saved.
 * FindAll tries the pending entities first and the database second, and FindOrCreate and
 * CreateOrUpdate build on it, so repeated calls for one key in the same context reuse the pending
 * entry. Add, Create and Remove only change the context; this class never calls a save.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using Sellerix.DAL.IRepositories;
using Sellerix.DAL.Repositories;
using Sellerix.UserRetention.DAL.Models;
using Sellerix.UserRetention.DAL.Repository.NpgsqlEF.DBHelpers;

namespace Sellerix.UserRetention.DAL.Repository.NpgsqlEF.Repositories
{
    public class RetentionRepository :
        BaseRepository<Retention>,
        IRetentionRepository
    {
        #region Validate

        /// <summary>
        /// Checks stored rows only, because a DbSet query does not return entities that were added
        /// but not yet saved; AnyAdded covers those.
        /// </summary>
        public bool Any(int date, int number)
        {
            return Query(date, number)
                .Any();
        }

        /// <summary>
        /// A null token is replaced with CancellationToken.None before the query runs.
        /// </summary>
        public async Task<bool> AnyAsync(int date, int number, CancellationToken? cancellationToken = null)
        {
            return await Query(date, number)
                .AnyAsync(cancellationToken ?? CancellationToken.None);
        }

        /// <summary>
        /// Runs in memory over the context's added entries, so it sees unsaved entities but no
        /// stored rows.
        /// </summary>
        public bool AnyAdded(int date, int number)
        {
            return QueryAdded(date, number)
                .Any();
        }

        #endregion


        #region Count

        public int Count(int date, int number)
        {
            return Query(date, number)
                .Count();
        }

        public async Task<int> CountAsync(int date, int number, CancellationToken? cancellationToken = null)
        {
            return await Query(date, number)
                .CountAsync(cancellationToken ?? CancellationToken.None);
        }

        /// <summary>
        /// With no arguments Query applies no filter, so this counts every stored row.
        /// </summary>
        public int Count()
        {
            return Query()
                .Count();
        }

        public async Task<int> CountAsync(CancellationToken? cancellationToken = null)
        {
            return await Query()
                .CountAsync(cancellationToken ?? CancellationToken.None);
        }

        #endregion


        #region Add

        /// <summary>
        /// Registers the entry with the DbSet and returns what DbSet.Add returns; nothing is
        /// written to the database until the context is saved.
        /// </summary>
        public Retention Add(Retention entry)
        {
            return DbSet.Add(entry);
        }

        public void AddRange(IEnumerable<Retention> entries)
        {
            DbSet.AddRange(entries);
        }

        public Retention Create(int date, int number, int count)
        {
            return Add(new Retention(date, number, count));
        }

        /// <summary>
        /// Uses the two-argument Retention constructor, so the count is whatever that constructor
        /// sets.
        /// </summary>
        public Retention CreateDefault(int date, int number)
        {
            return Add(new Retention(date, number));
        }

        /// <summary>
        /// Example: CreateOrUpdate(5, 3, 10) reuses a pending or stored entry for date 5 and number
        /// 3, or adds a default one, then hands 10 to its Update; count may be null, and Update
        /// decides what that means.
        /// </summary>
        public Retention CreateOrUpdate(int date, int number, int? count = null)
        {
            var entry = FindOrCreate(date, number);
            entry.Update(count);
            return entry;
        }

        #endregion


        #region Find

        /// <summary>
        /// Returns the first stored match or null; an entry added in this context but not yet saved
        /// is not found here.
        /// </summary>
        public Retention Find(int date, int number)
        {
            return Query(date, number)
                .FirstOrDefault();
        }

        public async Task<Retention> FindAsync(int date, int number, CancellationToken? cancellationToken = null)
        {
            return await Query(date, number)
                .FirstOrDefaultAsync(cancellationToken ?? CancellationToken.None);
        }

        public Retention FindAdded(int date, int number)
        {
            return QueryAdded(date, number)
                .FirstOrDefault();
        }

        /// <summary>
        /// Pending additions are checked before the database, so an entry added earlier in the same
        /// context is returned instead of being missed.
        /// </summary>
        public Retention FindAll(int date, int number)
        {
            return FindAdded(date, number) ?? Find(date, number);
        }

        /// <summary>
        /// Adds a default entry only when neither the pending entries nor the database hold the
        /// key.
        /// </summary>
        public Retention FindOrCreate(int date, int number)
        {
            return FindAll(date, number) ?? CreateDefault(date, number);
        }

        #endregion


        #region Query

        /// <summary>
        /// Each supplied value adds an equality filter, and the filters combine as AND. For
        /// example, Query(5, 3) keeps rows with Date 5 and Number 3, while Query() keeps all. The
        /// query is returned unexecuted.
        /// </summary>
        public IQueryable<Retention> Query(
            int? date = null, int? number = null, int? count = null)
        {
            var queryable = DbSet.AsQueryable();

            if (date.HasValue)
            {
                queryable = queryable
                    .Where(entry => entry.Date == date.Value);
            }

            if (number.HasValue)
            {
                queryable = queryable
                    .Where(entry => entry.Number == number.Value);
            }

            if (count.HasValue)
            {
                queryable = queryable
                    .Where(entry => entry.Count == count.Value);
            }

            return queryable;
        }

        /// <summary>
        /// Applies the same filters as Query, but with LINQ to Objects over the entities taken from
        /// Context.Added, so no database round trip is made.
        /// </summary>
        public IEnumerable<Retention> QueryAdded(
            int? date = null, int? number = null, int? count = null)
        {
            IEnumerable<Retention> entities = Context.Added<Retention>()
                .Select(entry => entry.Entity);

            if (date.HasValue)
            {
                entities = entities.Where(entry => entry.Date == date.Value);
            }

            if (number.HasValue)
            {
                entities = entities.Where(entry => entry.Number == number.Value);
            }

            if (count.HasValue)
            {
                entities = entities.Where(entry => entry.Count == count.Value);
            }

            return entities;
        }

        #endregion


        #region Remove

        /// <summary>
        /// Matches through Find, so only stored rows count; if none exists, the null passes to
        /// Remove(Retention), which returns null.
        /// </summary>
        public Retention Remove(int date, int number)
        {
            return Remove(Find(date, number));
        }

        public Retention Remove(Retention entry)
        {
            if (entry == null)
            {
                return null;
            }
            return DbSet.Remove(entry);
        }

        /// <summary>
        /// A null sequence returns null; otherwise DbSet.RemoveRange marks each entry for deletion,
        /// and its result is returned.
        /// </summary>
        public IEnumerable<Retention> Remove(IEnumerable<Retention> entries)
        {
            if (entries == null)
            {
                return null;
            }
            return DbSet.RemoveRange(entries);
        }

        #endregion
    }
}
