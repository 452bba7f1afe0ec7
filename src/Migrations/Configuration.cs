using System.Data.Entity.Migrations;
using Sellerix.UserRetention.DAL.Repository.NpgsqlEF.DBHelpers;

namespace Sellerix.UserRetention.DAL.Repository.NpgsqlEF.Migrations
{
    /// <summary>
    /// Конфигурационный класс EF миграций
    /// </summary>
    internal sealed class Configuration : DbMigrationsConfiguration<NpgsqlEFContext>
    {
        /// <summary>
        /// Конфигурационный конструктор
        /// </summary>
        public Configuration()
        {
            // Model changes reach the database only through explicit migration classes; updating
            // with unmigrated model changes fails instead of altering the schema.
            this.AutomaticMigrationsEnabled = false;
        }

        /// <summary>
        /// Метод для единичного добавления данных в БД
        /// </summary>
        protected override void Seed(NpgsqlEFContext context)
        {
        }
    }
}
