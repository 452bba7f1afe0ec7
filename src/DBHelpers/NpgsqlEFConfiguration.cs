using System.Data.Entity;
using Npgsql;

namespace Sellerix.UserRetention.DAL.Repository.NpgsqlEF.DBHelpers
{
    public class NpgsqlEFConfiguration : DbConfiguration
    {
        public NpgsqlEFConfiguration()
        {
            SetProviderServices("Npgsql", NpgsqlServices.Instance);
            SetProviderFactory("Npgsql", NpgsqlFactory.Instance);
        }
    }
}
