/*
 * Stores and looks up User entities by id and by four integer fields, through the DbSet and
 * Context inherited from BaseRepository. Query filters stored rows through the database.
 * QueryAdded filters, in memory, entities the context has added but not yet saved. FindAll
 * combines both, pending first, and FindOrCreate and CreateOrUpdate rely on it, so repeated calls
 * for one id within a context act on a single pending entity. Add, Create and Remove only register
 * changes with the context, and nothing here saves them.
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
    public class UserRepository :
        BaseRepository<User>,
        IUserRepository
    {
        #region Validate

        /// <summary>
        /// Looks only at stored rows; a user added in this context but not yet saved is reported by
        /// AnyAdded instead.
        /// </summary>
        public bool Any(long id)
        {
            return Query(id)
                .Any();
        }

        /// <summary>
        /// Passing no token makes the query run with CancellationToken.None.
        /// </summary>
        public async Task<bool> AnyAsync(long id, CancellationToken? cancellationToken = null)
        {
            return await Query(id)
                .AnyAsync(cancellationToken ?? CancellationToken.None);
        }

        /// <summary>
        /// Evaluated in memory over the context's pending additions, with no database query.
        /// </summary>
        public bool AnyAdded(long id)
        {
            return QueryAdded(id)
                .Any();
        }

        #endregion


        #region Count

        /// <summary>
        /// Counts stored rows with this id; unsaved additions are not included.
        /// </summary>
        public int Count(long id)
        {
            return Query(id)
                .Count();
        }

        public async Task<int> CountAsync(long id, CancellationToken? cancellationToken = null)
        {
            return await Query(id)
                .CountAsync(cancellationToken ?? CancellationToken.None);
        }

        /// <summary>
        /// Query() with no arguments adds no filter, so every stored user is counted.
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
        /// Hands the entity to DbSet.Add and returns its result; the insert happens only when the
        /// context is saved.
        /// </summary>
        public User Add(User entry)
        {
            return DbSet.Add(entry);
        }

        public void AddRange(IEnumerable<User> entries)
        {
            DbSet.AddRange(entries);
        }

        /// <summary>
        /// All five values go to the User constructor as given; no range or consistency checks are
        /// made here.
        /// </summary>
        public User Create(long id, int createdAt, int createdAtDay, int lastLoginedAt, int lastLoginedAtDay)
        {
            return Add(new User(id, createdAt, createdAtDay, lastLoginedAt, lastLoginedAtDay));
        }

        /// <summary>
        /// Uses the id-only User constructor, so the other fields keep whatever that constructor
        /// leaves.
        /// </summary>
        public User CreateDefault(long id)
        {
            return Add(new User(id));
        }

        /// <summary>
        /// Example: CreateOrUpdate(7, lastLoginedAt: 100) finds user 7 among pending or stored
        /// entities, or adds a default one, then calls Update with null for createdAt, createdAtDay
        /// and lastLoginedAtDay and 100 for lastLoginedAt; Update decides how nulls are treated.
        /// </summary>
        public User CreateOrUpdate(long id, int? createdAt = null, int? createdAtDay = null, int? lastLoginedAt = null, int? lastLoginedAtDay = null)
        {
            var entry = FindOrCreate(id);
            entry.Update(createdAt, createdAtDay, lastLoginedAt, lastLoginedAtDay);
            return entry;
        }

        #endregion


        #region Find

        /// <summary>
        /// Returns the first stored user with this id, or null; pending additions are not seen.
        /// </summary>
        public User Find(long id)
        {
            return Query(id)
                .FirstOrDefault();
        }

        public async Task<User> FindAsync(long id, CancellationToken? cancellationToken = null)
        {
            return await Query(id)
                .FirstOrDefaultAsync(cancellationToken ?? CancellationToken.None);
        }

        /// <summary>
        /// Searches only the entities the context holds as added.
        /// </summary>
        public User FindAdded(long id)
        {
            return QueryAdded(id)
                .FirstOrDefault();
        }

        /// <summary>
        /// Checking the pending set first returns the in-memory entity when this id was added
        /// earlier in the same context.
        /// </summary>
        public User FindAll(long id)
        {
            return FindAdded(id) ?? Find(id);
        }

        /// <summary>
        /// Creates a default user only when FindAll returns null, so an existing pending or stored
        /// user is reused.
        /// </summary>
        public User FindOrCreate(long id)
        {
            return FindAll(id) ?? CreateDefault(id);
        }

        #endregion


        #region Query

        /// <summary>
        /// Every non-null argument adds one equality filter, and the filters are combined with AND.
        /// For example, Query(7, createdAtDay: 20) keeps rows with Id 7 and CreatedAtDay 20, while
        /// Query() keeps all. Nothing runs until the query is enumerated.
        /// </summary>
        public IQueryable<User> Query(
            long? id = null, int? createdAt = null, int? createdAtDay = null, int? lastLoginedAt = null, int? lastLoginedAtDay = null)
        {
            var queryable = DbSet.AsQueryable();

            if (id.HasValue)
            {
                queryable = queryable
                    .Where(entry => entry.Id == id.Value);
            }

            if (createdAt.HasValue)
            {
                queryable = queryable
                    .Where(entry => entry.CreatedAt == createdAt.Value);
            }

            if (createdAtDay.HasValue)
            {
                queryable = queryable
                    .Where(entry => entry.CreatedAtDay == createdAtDay.Value);
            }

            if (lastLoginedAt.HasValue)
            {
                queryable = queryable
                    .Where(entry => entry.LastLoginedAt == lastLoginedAt.Value);
            }

            if (lastLoginedAtDay.HasValue)
            {
                queryable = queryable
                    .Where(entry => entry.LastLoginedAtDay == lastLoginedAtDay.Value);
            }

            return queryable;
        }

        /// <summary>
        /// Mirrors Query's filters over Context.Added, but as an in-memory IEnumerable, so it is
        /// evaluated each time it is enumerated.
        /// </summary>
        public IEnumerable<User> QueryAdded(
            long? id = null, int? createdAt = null, int? createdAtDay = null, int? lastLoginedAt = null, int? lastLoginedAtDay = null)
        {
            IEnumerable<User> entities = Context.Added<User>()
                .Select(entry => entry.Entity);

            if (id.HasValue)
            {
                entities = entities.Where(entry => entry.Id == id.Value);
            }

            if (createdAt.HasValue)
            {
                entities = entities.Where(entry => entry.CreatedAt == createdAt.Value);
            }

            if (createdAtDay.HasValue)
            {
                entities = entities.Where(entry => entry.CreatedAtDay == createdAtDay.Value);
            }

            if (lastLoginedAt.HasValue)
            {
                entities = entities.Where(entry => entry.LastLoginedAt == lastLoginedAt.Value);
            }

            if (lastLoginedAtDay.HasValue)
            {
                entities = entities.Where(entry => entry.LastLoginedAtDay == lastLoginedAtDay.Value);
            }

            return entities;
        }

        #endregion


        #region Remove

        /// <summary>
        /// Relies on Find, so only a stored user can be removed by id; when none is found, null is
        /// returned.
        /// </summary>
        public User Remove(long id)
        {
            return Remove(Find(id));
        }

        /// <summary>
        /// A null entry is returned as null without touching the DbSet.
        /// </summary>
        public User Remove(User entry)
        {
            if (entry == null)
            {
                return null;
            }
            return DbSet.Remove(entry);
        }

        /// <summary>
        /// Returns null for a null sequence; otherwise every entry is marked deleted through
        /// DbSet.RemoveRange, which is applied on the next save.
        /// </summary>
        public IEnumerable<User> Remove(IEnumerable<User> entries)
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
