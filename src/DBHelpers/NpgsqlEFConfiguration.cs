using System.Data.Entity;
using Npgsql;

namespace Sellerix.UserRetention.DAL.Repository.NpgsqlEF.DBHelpers
{
    /// <summary>
    /// Registers the Npgsql provider in code, as .NET reads no provider list from the config; EF finds it
    /// beside the context.
    /// </summary>
    public class NpgsqlEFConfiguration : DbConfiguration
    {
        public NpgsqlEFConfiguration()
        {
            SetProviderServices("Npgsql", NpgsqlServices.Instance);
            SetProviderFactory("Npgsql", NpgsqlFactory.Instance);
        }
    }
}
