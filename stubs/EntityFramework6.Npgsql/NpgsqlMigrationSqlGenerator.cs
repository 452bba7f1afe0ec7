// Part of the stand-in for the EntityFramework6.Npgsql package: PostgreSQL statements for EF6 migrations.
using System;
using System.Collections.Generic;
using System.Data.Entity.Migrations.Model;
using System.Data.Entity.Migrations.Sql;
using System.Linq;

namespace Npgsql
{
    public class NpgsqlMigrationSqlGenerator : MigrationSqlGenerator
    {
        public override IEnumerable<MigrationStatement> Generate(IEnumerable<MigrationOperation> migrationOperations, string providerManifestToken)
        {
            ProviderManifest = NpgsqlServices.Instance.GetProviderManifest(providerManifestToken);
            return migrationOperations.SelectMany(Generate).Select(sql => new MigrationStatement { Sql = sql }).ToList();
        }

        private IEnumerable<string> Generate(MigrationOperation operation)
        {
            switch (operation)
            {
                case CreateTableOperation create:
                    return new[]
                    {
                        "CREATE TABLE " + Name(create.Name) + " (" + string.Join(", ", create.Columns.Select(Column))
                            + ", PRIMARY KEY (" + string.Join(", ", create.PrimaryKey.Columns.Select(NpgsqlSqlGenerator.Quote)) + "))"
                    };
                case HistoryOperation history:
                    return history.CommandTrees.Select(tree => new NpgsqlSqlGenerator(null).Generate(tree));
            }
            throw new NotSupportedException(operation.GetType().Name);
        }

        private static string Name(string name) =>
            string.Join(".", name.Split('.').Select(NpgsqlSqlGenerator.Quote));

        private string Column(ColumnModel column)
        {
            var type = ProviderManifest.GetStoreType(column.TypeUsage).EdmType.Name;
            return NpgsqlSqlGenerator.Quote(column.Name) + " " + type + (column.MaxLength == null ? "" : "(" + column.MaxLength + ")")
                + (column.IsNullable == false ? " NOT NULL" : "");
        }
    }
}
