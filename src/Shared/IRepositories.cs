/*
 * Declares empty marker interfaces for both repositories.
 */
namespace Sellerix.DAL.IRepositories
{
    public interface IUserRepository
    {
    }

    public interface IRetentionRepository
    {
    }
}
