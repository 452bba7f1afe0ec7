// Stand-in for the EntityFramework6.Npgsql package, which no registry here serves: EF6 provider services and
// migration SQL for PostgreSQL that hand connections and commands on to the real Npgsql package.
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.Entity.Core;
using System.Data.Entity.Core.Common;
using System.Data.Entity.Core.Common.CommandTrees;
using System.Data.Entity.Core.Metadata.Edm;
using System.Data.Entity.Infrastructure.DependencyResolution;
using System.Data.Entity.Migrations.Model;
using System.Data.Entity.Migrations.Sql;
using System.IO;
using System.Linq;
using System.Xml;

namespace Npgsql
{
    public class NpgsqlServices : DbProviderServices
    {
        public static readonly NpgsqlServices Instance = new NpgsqlServices();

        private NpgsqlServices()
        {
            AddDependencyResolver(new SingletonDependencyResolver<Func<MigrationSqlGenerator>>(
                () => new NpgsqlMigrationSqlGenerator(), "Npgsql"));
        }

        protected override string GetDbProviderManifestToken(DbConnection connection) =>
            "PostgreSQL";

        protected override DbProviderManifest GetDbProviderManifest(string manifestToken) =>
            new NpgsqlProviderManifest();

        protected override DbCommandDefinition CreateDbCommandDefinition(DbProviderManifest providerManifest, DbCommandTree commandTree)
        {
            var command = new NpgsqlCommand();
            command.CommandText = new NpgsqlSqlGenerator(command.Parameters).Generate(commandTree);
            foreach (var parameter in commandTree.Parameters)
            {
                command.Parameters.Add(new NpgsqlParameter { ParameterName = parameter.Key });
            }
            return CreateCommandDefinition(command);
        }

        protected override bool DbDatabaseExists(DbConnection connection, int? commandTimeout, StoreItemCollection storeItemCollection) =>
            (bool)OnServer(connection, name => "SELECT EXISTS (SELECT 1 FROM pg_database WHERE datname = @name)");

        protected override void DbCreateDatabase(DbConnection connection, int? commandTimeout, StoreItemCollection storeItemCollection)
        {
            OnServer(connection, name => "CREATE DATABASE " + NpgsqlSqlGenerator.Quote(name));
        }

        // Runs sql in the maintenance database, with the connection's database name as @name.
        private static object OnServer(DbConnection connection, Func<string, string> sql)
        {
            var builder = new NpgsqlConnectionStringBuilder(connection.ConnectionString);
            var name = builder.Database;
            builder.Database = "postgres";
            using (var maintenance = new NpgsqlConnection(builder.ConnectionString))
            using (var command = new NpgsqlCommand(sql(name), maintenance))
            {
                command.Parameters.AddWithValue("name", name);
                maintenance.Open();
                return command.ExecuteScalar();
            }
        }
    }

    internal class NpgsqlProviderManifest : DbXmlEnabledProviderManifest
    {
        /// <summary>
        /// Declares only four store types: int4, int8, varchar and bytea. Properties of other
        /// kinds, such as bool or DateTime, therefore have no mapping in this stub, unlike the real
        /// provider manifest, which covers PostgreSQL's common types.
        /// </summary>
        private const string Xml =
            "<ProviderManifest Namespace=\"Npgsql\" xmlns=\"http://schemas.microsoft.com/ado/2006/04/edm/providermanifest\"><Types>" +
            "<Type Name=\"int4\" PrimitiveTypeKind=\"Int32\"/><Type Name=\"int8\" PrimitiveTypeKind=\"Int64\"/>" +
            "<Type Name=\"varchar\" PrimitiveTypeKind=\"String\"><FacetDescriptions><MaxLength Minimum=\"1\" Maximum=\"10485760\" Constant=\"false\"/>" +
            "<Unicode DefaultValue=\"true\" Constant=\"true\"/><FixedLength DefaultValue=\"false\" Constant=\"true\"/></FacetDescriptions></Type>" +
            "<Type Name=\"bytea\" PrimitiveTypeKind=\"Binary\"><FacetDescriptions>" +
            "<MaxLength DefaultValue=\"1073741823\" Constant=\"true\"/><FixedLength DefaultValue=\"false\" Constant=\"true\"/>" +
            "</FacetDescriptions></Type></Types></ProviderManifest>";

        internal NpgsqlProviderManifest() : base(XmlReader.Create(new StringReader(Xml)))
        {
        }

        public override TypeUsage GetEdmType(TypeUsage storeType) =>
            TypeUsage.CreateDefaultTypeUsage(
                PrimitiveType.GetEdmPrimitiveType(((PrimitiveType)storeType.EdmType).PrimitiveTypeKind));

        public override TypeUsage GetStoreType(TypeUsage edmType)
        {
            var kind = ((PrimitiveType)edmType.EdmType).PrimitiveTypeKind;
            var storeType = GetStoreTypes().FirstOrDefault(type => type.PrimitiveTypeKind == kind)
                ?? throw new ProviderIncompatibleException("No PostgreSQL type for " + kind);
            return TypeUsage.CreateDefaultTypeUsage(storeType);
        }

        protected override XmlReader GetDbInformation(string informationType)
        {
            throw new NotSupportedException(informationType);
        }
    }

    public class NpgsqlMigrationSqlGenerator : MigrationSqlGenerator
    {
        public override IEnumerable<MigrationStatement> Generate(IEnumerable<MigrationOperation> migrationOperations, string providerManifestToken)
        {
            ProviderManifest = NpgsqlServices.Instance.GetProviderManifest(providerManifestToken);
            return migrationOperations.SelectMany(Generate).Select(sql => new MigrationStatement { Sql = sql }).ToList();
        }

        /// <summary>
        /// Only table creation and history operations produce SQL. Any other operation, including
        /// the drops in a migration's Down, throws NotSupportedException here, while the real
        /// package's generator also writes SQL for those.
        /// </summary>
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
