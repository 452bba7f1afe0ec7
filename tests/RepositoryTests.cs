/*
 * Integration tests that run the repositories against a real PostgreSQL database, named by
 * BACKEND_TEST_DATABASE or else a local default. The static constructor drops that database once
 * per run so the schema is built afresh. Each test instance then empties both tables. Tests open
 * separate libraries, each on its own context, to tell entries that are only pending apart from
 * entries that are stored.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Npgsql;
using Sellerix.UserRetention.DAL.Models;
using Sellerix.UserRetention.DAL.Repository.NpgsqlEF.DBHelpers;
using Sellerix.UserRetention.DAL.Repository.NpgsqlEF.Repositories;
using Xunit;

public class RepositoryTests
{
    private static readonly string ConnectionString = Environment.GetEnvironmentVariable("BACKEND_TEST_DATABASE")
        ?? "Host=localhost;Username=postgres;Password=postgres;Database=user_retention_tests";

    static RepositoryTests()
    {
        var builder = new NpgsqlConnectionStringBuilder(ConnectionString);
        // The database name is quoted, and FORCE ends any sessions still connected so the drop can
        // proceed.
        var drop = $"DROP DATABASE IF EXISTS \"{builder.Database}\" WITH (FORCE)";
        // A database cannot be dropped over a connection to itself, so the command runs through
        // the postgres maintenance database.
        builder.Database = "postgres";
        using var source = NpgsqlDataSource.Create(builder);
        source.CreateCommand(drop).ExecuteNonQuery();
    }

    public RepositoryTests()
    {
        using var context = new NpgsqlEFContext(ConnectionString);
        // xUnit creates a new instance for every test, so every test starts with both tables
        // empty.
        context.Database.ExecuteSqlCommand("TRUNCATE \"Users\", \"Retentions\"");
    }

    /// <summary>
    /// Every call gets its own context, so a later library sees only what an earlier one saved.
    /// </summary>
    private static RepositoryLibrary Library() => new RepositoryLibrary(new NpgsqlEFContext(ConnectionString));

    [Fact]
    public void SchemaComesFromTheInitialMigration()
    {
        using var context = new NpgsqlEFContext(ConnectionString);
        // The history table holds one row per applied migration. Single requires exactly one, and
        // its id ends with the migration's class name.
        Assert.EndsWith("_InitialCreate", context.Database.SqlQuery<string>("SELECT \"MigrationId\" FROM \"__MigrationHistory\"").Single());
    }

    [Fact]
    public void OneSaveStoresUsersAndRetentionEntries()
    {
        using var library = Library();
        var (users, retentions) = (library.UserRepository, library.RetentionRepository);
        users.Create(1, 10, 11, 12, 13);
        users.CreateDefault(2);
        users.Add(new User(3));
        users.AddRange(new[] { new User(4) });
        retentions.Create(1, 1, 7);
        retentions.CreateDefault(1, 2);
        retentions.Add(new Retention(2, 1));
        retentions.AddRange(new[] { new Retention(2, 2) });
        // Four users and four retention entries, each added through a different call, make eight
        // inserted rows in one save.
        Assert.Equal(8, library.SaveChanges());
        Assert.Equal((4, 4), (users.Count(), retentions.Count()));
    }

    [Fact]
    public void CreateOrUpdateReusesTheUnsavedEntryAndKeepsWhatIsNull()
    {
        using (var library = Library())
        {
            library.UserRepository.CreateOrUpdate(1, 10, 11);
            library.UserRepository.FindOrCreate(1);
            library.RetentionRepository.CreateOrUpdate(1, 1, 5);
            library.RetentionRepository.FindOrCreate(1, 1);
            // FindOrCreate on a key already added in this context reuses that pending entry, so
            // only one user and one retention row are saved.
            Assert.Equal(2, library.SaveChanges());
        }
        using (var library = Library())
        {
            // Only lastLoginedAt is given. The expected values show 10 and 11 kept from the store,
            // 12 applied, and LastLoginedAtDay still 0 because it was never set.
            var user = library.UserRepository.CreateOrUpdate(1, lastLoginedAt: 12);
            // With no count given, the stored entry comes back with its count 5 unchanged.
            Assert.Equal(5, library.RetentionRepository.CreateOrUpdate(1, 1).Count);
            Assert.Equal((10, 11, 12, 0), (user.CreatedAt, user.CreatedAtDay, user.LastLoginedAt, user.LastLoginedAtDay));
            library.SaveChanges();
        }
        // A third context confirms that the value 12 was saved.
        Assert.Equal(12, Library().UserRepository.Find(1).LastLoginedAt);
    }

    [Fact]
    public async Task FindLooksInTheDatabaseAndFindAddedAmongUnsavedEntries()
    {
        using (var library = Library())
        {
            library.UserRepository.AddRange(new[] { new User(1, 10, 11, 12, 13), new User(3) });
            library.RetentionRepository.AddRange(new[] { new Retention(1, 1, 7), new Retention(1, 3) });
            library.SaveChanges();
        }
        using (var library = Library())
        {
            var (users, retentions) = (library.UserRepository, library.RetentionRepository);
            var (user, entry) = (users.CreateDefault(1), retentions.CreateDefault(1, 1));
            users.CreateDefault(2);
            retentions.CreateDefault(1, 2);
            // Keys 1 and (1, 1) are stored and also added again as defaults. The test expects the
            // stored values 13 and 7 back, not the defaults' zeros.
            Assert.Equal((13, 7), ((await users.FindAsync(1)).LastLoginedAtDay, (await retentions.FindAsync(1, 1)).Count));
            // Keys 2 and (1, 2) are only pending, and 3 and (1, 3) are only stored. Find and
            // FindAdded therefore each miss, and the whole chain is null.
            Assert.Null(users.Find(2) ?? users.FindAdded(3) ?? (object)retentions.Find(1, 2) ?? retentions.FindAdded(1, 3));
            // FindAll is expected to return the very entries added in this context for keys that
            // are also stored.
            Assert.Equal((user, entry), (users.FindAll(1), retentions.FindAll(1, 1)));
        }
    }

    [Fact]
    public async Task AnyAndCountSeeOnlyTheDatabaseAndAnyAddedOnlyUnsavedEntries()
    {
        using var library = Library();
        var (users, retentions) = (library.UserRepository, library.RetentionRepository);
        users.CreateDefault(1);
        retentions.CreateDefault(1, 1);
        library.SaveChanges();
        users.CreateDefault(2);
        retentions.CreateDefault(1, 2);
        // After saving 1 and adding 2, Any sees only the stored 1, and AnyAdded sees only the
        // pending 2.
        Assert.Equal((true, true, false, false, true), (users.Any(1), await users.AnyAsync(1), users.Any(2), users.AnyAdded(1), users.AnyAdded(2)));
        // Count(2) is 0 because 2 is unsaved, and CountAsync() with no key counts only the one
        // stored user.
        Assert.Equal((1, 0, 1, 1), (users.Count(1), users.Count(2), await users.CountAsync(1), await users.CountAsync()));
        Assert.Equal((true, true, false, false, true),
            (retentions.Any(1, 1), await retentions.AnyAsync(1, 1), retentions.Any(1, 2), retentions.AnyAdded(1, 1), retentions.AnyAdded(1, 2)));
        Assert.Equal((1, 0, 1, 1), (retentions.Count(1, 1), retentions.Count(1, 2), await retentions.CountAsync(1, 1), await retentions.CountAsync()));
    }

    [Fact]
    public void QueryNarrowsByEachGivenField()
    {
        using var library = Library();
        var (users, retentions) = (library.UserRepository, library.RetentionRepository);
        // For ids 1 to 5 this gives createdAt 1,1,1,1,2; createdAtDay 1,1,1,2,2; lastLoginedAt
        // 1,1,2,2,2; and lastLoginedAtDay 1,2,2,3,3.
        users.AddRange(Enumerable.Range(1, 5).Select(id => new User(id, id / 5 + 1, id / 4 + 1, id / 3 + 1, id / 2 + 1)));
        retentions.AddRange(new[] { new Retention(1, 1, 1), new Retention(1, 2, 1), new Retention(2, 2, 1), new Retention(2, 3, 2) });
        // createdAt 1 together with lastLoginedAt 2 matches only ids 3 and 4.
        Assert.Equal(2, users.QueryAdded(createdAt: 1, lastLoginedAt: 2).Count());
        // Only Retention(2, 2, 1) has count 1, date 2 and number 2.
        Assert.Single(retentions.QueryAdded(count: 1, date: 2, number: 2));
        library.SaveChanges();
        Assert.Empty(users.QueryAdded());
        // Each filter narrows the result: all 5 users, then ids 1-4 for createdAt 1, ids 1-3 for
        // createdAtDay 1, ids 1-2 for lastLoginedAt 1, and id 1 alone.
        Assert.Equal(new[] { 5, 4, 3, 2, 1 }, new[] { users.Query(), users.Query(createdAt: 1), users.Query(createdAtDay: 1),
            users.Query(lastLoginedAt: 1), users.Query(id: 1, lastLoginedAtDay: 1) }.Select(query => query.Count()));
        // All four entries, then two for date 1, three for count 1, and only (2, 2) for the
        // combined filter.
        Assert.Equal(new[] { 4, 2, 3, 1 }, new[] { retentions.Query(), retentions.Query(date: 1), retentions.Query(count: 1),
            retentions.Query(number: 2, count: 1, date: 2) }.Select(query => query.Count()));
    }

    [Fact]
    public void RemoveTakesStoredEntriesOnly()
    {
        using var library = Library();
        var (users, retentions) = (library.UserRepository, library.RetentionRepository);
        users.AddRange(new[] { new User(1), new User(2), new User(3) });
        retentions.AddRange(new[] { new Retention(1, 1), new Retention(1, 2), new Retention(1, 3) });
        library.SaveChanges();
        users.CreateDefault(4);
        retentions.CreateDefault(1, 4);
        // Remove gives null for entries that are only pending, such as 4 and (1, 4), and for null
        // arguments.
        Assert.Null(users.Remove(4) ?? users.Remove((User)null) ?? retentions.Remove(1, 4) ?? (object)retentions.Remove((Retention)null));
        Assert.Null(users.Remove((User[])null) ?? (object)retentions.Remove((Retention[])null));
        // Removing a stored key returns the entry that was removed.
        Assert.Equal((1, 1), (users.Remove(1).Id, retentions.Remove(1, 1).Number));
        users.Remove(users.Find(2));
        retentions.Remove(retentions.Query(number: 3).ToList());
        library.SaveChanges();
        // Users 3 and 4 remain, as do entries (1, 2) and (1, 4), because the pending entries that
        // Remove ignored are saved by this call.
        Assert.Equal((2, 2), (users.Count(), retentions.Count()));
    }
}
