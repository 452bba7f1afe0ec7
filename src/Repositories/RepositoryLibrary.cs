/*
 * Binds the shared generic repository library to NpgsqlEFContext, passing either no context or a
 * supplied one straight to the base constructor.
 */
using Sellerix.DAL.IRepositories;
using Sellerix.UserRetention.DAL.Models;
using Sellerix.UserRetention.DAL.Repository.NpgsqlEF.DBHelpers;

namespace Sellerix.UserRetention.DAL.Repository.NpgsqlEF.Repositories
{
    public class RepositoryLibrary :
        Sellerix.DAL.Repositories.RepositoryLibrary<NpgsqlEFContext>
    {
        public RepositoryLibrary() : base() { }

        public RepositoryLibrary(NpgsqlEFContext context) : base(context) { }
    }
}
