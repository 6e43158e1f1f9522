/*
 * Transaction contract: Begin, then Commit or Rollback, brackets work, and RunInTransaction wraps
 * an action; the EF Core unit-of-work interfaces extend it.
 */
namespace ELROLIN.Core.UnitOfWork
{
    /// <summary>
    /// 工作单元
    /// </summary>
    public interface IUnitOfWork
    {
        Guid Id { get; }
        bool IsTran { get; set; }
        void Begin();
        Task BeginAsync();
        int Commit();
        Task<int> CommitAsync();
        Task RollbackAsync();
        void Rollback();
        void RunInTransaction(Action action);
        Task<int> RunInTransactionAsync(Func<Task> action);
    }
}
