namespace Sellerix.UserRetention.DAL.Models
{
    public class User
    {
        public User()
        {
        }

        public User(long id)
        {
            Id = id;
        }

        public User(long id, int createdAt, int createdAtDay, int lastLoginedAt, int lastLoginedAtDay) : this(id)
        {
            Update(createdAt, createdAtDay, lastLoginedAt, lastLoginedAtDay);
        }

        public long Id { get; private set; }

        public int CreatedAt { get; private set; }

        public int CreatedAtDay { get; private set; }

        public int LastLoginedAt { get; private set; }

        public int LastLoginedAtDay { get; private set; }

        public void Update(int? createdAt, int? createdAtDay, int? lastLoginedAt, int? lastLoginedAtDay)
        {
            CreatedAt = createdAt ?? CreatedAt;
            CreatedAtDay = createdAtDay ?? CreatedAtDay;
            LastLoginedAt = lastLoginedAt ?? LastLoginedAt;
            LastLoginedAtDay = lastLoginedAtDay ?? LastLoginedAtDay;
        }
    }
}
