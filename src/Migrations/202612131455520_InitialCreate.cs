/*
 * Creates the tables the context maps: Retentions, keyed by Date and Number, and Users, keyed by
 * Id, with every column a non-null integer. Up creates them and Down drops them in reverse order.
 */
namespace Sellerix.UserRetention.DAL.Repository.NpgsqlEF.Migrations
{
    using System;
    using System.Data.Entity.Migrations;

    public partial class InitialCreate : DbMigration
    {
        public override void Up()
        {
            CreateTable(
                "public.Retentions",
                c => new
                    {
                        Date = c.Int(nullable: false),
                        Number = c.Int(nullable: false),
                        Count = c.Int(nullable: false),
                    })
                .PrimaryKey(t => new { t.Date, t.Number });

            // Users.Id is 64-bit with no identity, matching the context. In the example, the other
            // columns hold Unix seconds and seconds divided by 86400.
            CreateTable(
                "public.Users",
                c => new
                    {
                        Id = c.Long(nullable: false),
                        CreatedAt = c.Int(nullable: false),
                        CreatedAtDay = c.Int(nullable: false),
                        LastLoginedAt = c.Int(nullable: false),
                        LastLoginedAtDay = c.Int(nullable: false),
                    })
                .PrimaryKey(t => t.Id);

        }

        public override void Down()
        {
            DropTable("public.Users");
            DropTable("public.Retentions");
        }
    }
}
