/*
 * Model for one user row: an id plus creation and last-login times, each also kept as a day
 * number. The full constructor goes through Update, where a null argument keeps the current value;
 * the example's Update(null, null, now, day) records a login and leaves the creation fields alone.
 */
namespace Sellerix.UserRetention.DAL.Models
{
    public class User
    {
        public User()
        {
        }

        /// <summary>
        /// All four time fields stay 0, which the tests expect for entries created by default.
        /// </summary>
        public User(long id)
        {
            Id = id;
        }

        public User(long id, int createdAt, int createdAtDay, int lastLoginedAt, int lastLoginedAtDay) : this(id)
        {
            Update(createdAt, createdAtDay, lastLoginedAt, lastLoginedAtDay);
        }

        public long Id { get; set; }

        public int CreatedAt { get; set; }

        public int CreatedAtDay { get; set; }

        public int LastLoginedAt { get; set; }

        public int LastLoginedAtDay { get; set; }

        public void Update(int? createdAt, int? createdAtDay, int? lastLoginedAt, int? lastLoginedAtDay)
        {
            CreatedAt = createdAt ?? CreatedAt;
            CreatedAtDay = createdAtDay ?? CreatedAtDay;
            LastLoginedAt = lastLoginedAt ?? LastLoginedAt;
            LastLoginedAtDay = lastLoginedAtDay ?? LastLoginedAtDay;
        }
    }
}
