namespace Sellerix.DAL.IRepositories
{
    public interface IRetentionRepository
    {
    }
}
