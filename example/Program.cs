using System;
using System.Linq;
using Sellerix.UserRetention.DAL.Repository.NpgsqlEF.Repositories;

// Logs in the users given as arguments (1 and 2 by default) today, counts them into today's retention
// entries 1 and 7, saves, and prints what the database then holds. A second run updates the same rows.
var ids = args.Length > 0 ? args.Select(long.Parse).ToArray() : new long[] { 1, 2 };
var now = (int)DateTimeOffset.UtcNow.ToUnixTimeSeconds();
var day = now / 86400;
using (var library = new RepositoryLibrary())
{
    foreach (var id in ids)
    {
        var user = library.UserRepository.Find(id) ?? library.UserRepository.Create(id, now, day, now, day);
        user.Update(null, null, now, day);
    }
    foreach (var number in new[] { 1, 7 })
    {
        var entry = library.RetentionRepository.FindOrCreate(day, number);
        entry.Update(entry.Count + ids.Length);
    }
    library.SaveChanges();
    foreach (var user in library.UserRepository.Query().OrderBy(user => user.Id))
    {
        Console.WriteLine($"user {user.Id}: created {user.CreatedAt} (day {user.CreatedAtDay}), last login {user.LastLoginedAt} (day {user.LastLoginedAtDay})");
    }
    foreach (var entry in library.RetentionRepository.Query(date: day))
    {
        Console.WriteLine($"retention {entry.Date}/{entry.Number}: {entry.Count}");
    }
}
