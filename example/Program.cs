using System;
using System.Linq;
using Sellerix.UserRetention.DAL.Repository.NpgsqlEF.Repositories;

// Logs in the users given as arguments (default 1 and 2), counts them into today's retention entries 1 and 7,
// and prints what is stored; a second run updates the same rows.
var ids = args.Length > 0 ? args.Select(long.Parse).ToArray() : new long[] { 1, 2 };
var now = (int)DateTimeOffset.UtcNow.ToUnixTimeSeconds();
var day = now / 86400;
using var library = new RepositoryLibrary();
foreach (var id in ids)
{
    (library.UserRepository.Find(id) ?? library.UserRepository.Create(id, now, day, now, day)).Update(null, null, now, day);
}
foreach (var number in new[] { 1, 7 })
{
    var entry = library.RetentionRepository.FindOrCreate(day, number);
    entry.Update(entry.Count + ids.Length);
}
library.SaveChanges();
foreach (var user in library.UserRepository.Query())
{
    Console.WriteLine($"user {user.Id}: created {user.CreatedAt}, last login {user.LastLoginedAt}");
}
foreach (var entry in library.RetentionRepository.Query(date: day))
{
    Console.WriteLine($"retention {entry.Date}/{entry.Number}: {entry.Count}");
}
