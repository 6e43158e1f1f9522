/*
 * Wraps one DbContext in a unit of work whose Begin, Commit and Rollback manage a single EF Core
 * database transaction, tracked by the IsTran flag. Begin opens the transaction. Commit calls
 * SaveChanges every time but commits only while IsTran is set, so without Begin it is a plain
 * save. Rollback acts only when IsTran is set and a transaction is current. RunInTransaction and
 * RunInTransactionAsync chain these calls and roll back on any exception.
 */
using ELROLIN.Core.UnitOfWork;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Storage;

namespace ELROLIN.EntityFrameworkCore.UnitOfWorks
{
    public abstract class EfCoreUnitOfWorkBase : IEfCoreUnitOfWorkBase
    {
        /// <summary>
        /// 当前事务id
        /// </summary>
        public Guid Id { get; } = Guid.NewGuid();

        /// <summary>
        /// 构造
        /// </summary>
        /// <param name="context"></param>
        public EfCoreUnitOfWorkBase(DbContext context)
        {
            EfCoreDbContext = context;
        }

        /// <summary>
        /// 是否开启大事务
        /// </summary>
        public bool IsTran { get; set; }


        /// <summary>
        /// 开启大事务 使用commit方法后才会提交
        /// </summary>
        public void Begin()
        {
            // IsTran is set before BeginTransaction, so if that call throws, Rollback finds no
            // CurrentTransaction and does nothing.
            IsTran = true;
            EfCoreDbContext.Database.BeginTransaction();
        }

        /// <summary>
        /// 开启大事务 使用commit方法后才会提交
        /// </summary>

        public Task BeginAsync()
        {
            IsTran = true;
            EfCoreDbContext.Database.BeginTransaction();
            return Task.CompletedTask;
        }

        /// <summary>
        /// 提交更改，持久化数据
        /// </summary>
        /// <returns></returns>
        public int Commit()
        {
            // SaveChanges runs inside the open transaction before the commit. If it throws, IsTran
            // stays true and the transaction stays open for Rollback.
            var result = EfCoreDbContext.SaveChanges();
            if (IsTran)
            {
                EfCoreDbContext.Database.CommitTransaction();
                IsTran = false;
            }
            return result;
        }

        /// <summary>
        /// 提交更改，持久化数据
        /// </summary>
        /// <returns></returns>
        public async Task<int> CommitAsync()
        {
            var result = await EfCoreDbContext.SaveChangesAsync();
            if (IsTran)
            {
                EfCoreDbContext.Database.CommitTransaction();
                IsTran = false;
            }
            return result;
        }

        public async Task RollbackAsync()
        {
            // Checking for a current transaction turns a rollback after a failed Begin or an
            // already finished transaction into a no-op.
            if (IsTran && EfCoreDbContext != null &&
                EfCoreDbContext.Database != null &&
                EfCoreDbContext.Database.CurrentTransaction != null)
            {
                EfCoreDbContext.Database.RollbackTransaction();
                IsTran = false;
            }
        }

        public void Rollback()
        {
            if (IsTran && EfCoreDbContext != null &&
                EfCoreDbContext.Database != null &&
                EfCoreDbContext.Database.CurrentTransaction != null)
            {
                EfCoreDbContext.Database.RollbackTransaction();
                IsTran = false;
            }
        }

        /// <summary>
        /// 在事务中执行
        /// </summary>
        /// <param name="action"></param>
        public void RunInTransaction(Action action)
        {
            try
            {
                Begin();
                action();
                Commit();
            }
            catch
            {
                Rollback();
                throw;
            }
        }

        /// <summary>
        /// 在事务中执行
        /// </summary>
        /// <param name="action"></param>
        public async Task<int> RunInTransactionAsync(Func<Task> action)
        {
            try
            {
                await BeginAsync();
                await action();
                // The returned count is the number that SaveChangesAsync reported.
                return await CommitAsync();
            }
            catch
            {
                Rollback();
                throw;
            }
        }

        /// <summary>
        /// 数据库上下文
        /// </summary>
        public DbContext EfCoreDbContext { get; set; }

    }
}
