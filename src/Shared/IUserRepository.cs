namespace Sellerix.DAL.IRepositories
{
    public interface IUserRepository
    {
    }
}
