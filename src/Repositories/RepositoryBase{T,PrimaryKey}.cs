/*
 * A generic repository over one entity type, reading and writing through DbContext.Set<T>() of the
 * base RepositoryBase's DbContext and saving through its unit of work. Queries go straight to EF
 * Core. Each write stages the change in the context, then checks UnitOfWork.IsTran: inside a
 * transaction, autoCommit chooses between saving now and leaving the change for a later save;
 * outside one, the result comes from UnitOfWork.Commit. The Update overloads taking property
 * expressions skip that check and save immediately.
 */
using ELROLIN.Core.Entity;
using ELROLIN.Core.Exceptions;
using ELROLIN.EntityFrameworkCore.UnitOfWorks;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace ELROLIN.EntityFrameworkCore.Repositories
{
    /// <summary>
    /// EFCore仓储
    /// </summary>
    /// <typeparam name="T"></typeparam>
    /// <typeparam name="PrimaryKey"></typeparam>
    public abstract class RepositoryBase<T, PrimaryKey> : RepositoryBase, IRepositoryBase<T, PrimaryKey> where T : class, IEntity<PrimaryKey>
    {
        /// <summary>
        /// Entity access goes through the DbContext of the unit of work.
        /// </summary>
        public RepositoryBase(IEfCoreUnitOfWorkBase unitOfWork)
            : base(unitOfWork)
        { }
        #region 属性
        /// <summary>
        /// <para>获取 EFCore的 DbSet。</para>
        /// </summary>
        private DbSet<T> table => DbContext.Set<T>();

        /// <summary>
        /// 获取实体
        /// </summary>
        public IQueryable<T> Entities => table.AsQueryable();
        #endregion

        #region 函数
        /// <summary>
        /// 不跟踪状态
        /// </summary>
        /// <returns></returns>
        public IQueryable<T> AsNoTracking()
            => table.AsNoTracking();
        /// <summary>
        /// 跟踪状态
        /// </summary>
        /// <returns></returns>
        public IQueryable<T> AsTracking()
            => table.AsTracking();
        #region 查询
        /// <summary>
        /// <para>尝试获取一个实体，如果没有，返回 null。</para>
        /// </summary>
        /// <param name="predicate">指定的 lambda 表达式。</param>
        /// <returns></returns>
        public virtual T FirstOrDefault(Expression<Func<T, bool>> predicate)
            => table.FirstOrDefault(predicate);
        /// <summary>
        /// <para>尝试获取一个实体，如果没有，返回 null。</para>
        /// </summary>
        /// <param name="predicate">指定的 lambda 表达式。</param>
        /// <returns></returns>
        public virtual Task<T> FirstOrDefaultAsync(Expression<Func<T, bool>> predicate)
            => table.FirstOrDefaultAsync(predicate);
        /// <summary>
        /// <para>获取一个实体，如果不存在，将引发异常。</para>
        /// </summary>
        /// <param name="predicate">指定的 lambda 表达式。</param>
        /// <returns></returns>
        public virtual T First(Expression<Func<T, bool>> predicate)
            => table.First(predicate);
        /// <summary>
        /// <para>获取一个实体，如果不存在，将引发异常。</para>
        /// </summary>
        /// <param name="predicate">指定的 lambda 表达式。</param>
        /// <returns></returns>
        public virtual Task<T> FirstAsync(Expression<Func<T, bool>> predicate)
            => table.FirstAsync(predicate);
        /// <summary>
        /// <para>根据指定条件获取一个实体列表。</para>
        /// </summary>
        /// <param name="predicate">指定的 lambda 表达式。</param>
        /// <returns></returns>
        public virtual IEnumerable<T> GetList(Expression<Func<T, bool>> predicate)
            => table.Where(predicate).AsEnumerable();
        /// <summary>
        /// <para>根据指定条件获取一个实体列表。</para>
        /// </summary>
        /// <param name="predicate">指定的 lambda 表达式。</param>
        /// <returns></returns>
        public virtual Task<IEnumerable<T>> GetListAsync(Expression<Func<T, bool>> predicate)
            => Task.FromResult(GetList(predicate));
        #endregion

        #region 添加
        /// <summary>
        /// <para>插入单个实体。</para>
        /// </summary>
        /// <param name="entity">要插入的实体模型。</param>
        /// <param name="autoCommit">是否自动提交当前事务。</param>
        /// <returns></returns>
        public virtual bool Insert(T entity, bool autoCommit)
        {
            table.Add(entity);
            // Inside a transaction, autoCommit false returns true without saving, leaving the
            // added entity pending. True saves and reports whether any row was written. Any IsTran
            // value other than true takes the Commit path, where a commit count of 0 gives false.
            if (UnitOfWork.IsTran == true)
            {
                return autoCommit == false || DbContext.SaveChanges() > 0;
            }
            else
                return UnitOfWork.Commit() > 0;
        }
        /// <summary>
        /// <para>插入单个实体。</para>
        /// </summary>
        /// <param name="entity">要插入的实体模型。</param>
        /// <param name="autoCommit">是否自动提交当前事务。</param>
        /// <returns></returns>
        public virtual async Task<bool> InsertAsync(T entity, bool autoCommit)
        {
            // Same branching as Insert, with the saves awaited.
            table.Add(entity);
            if (UnitOfWork.IsTran == true)
            {
                return autoCommit == false || await DbContext.SaveChangesAsync() > 0;
            }
            else
                return await UnitOfWork.CommitAsync() > 0;
        }
        /// <summary>
        /// <para>插入一组实体。</para>
        /// </summary>
        /// <param name="entities">实体列表。</param>
        /// <param name="autoCommit">是否自动提交当前事务。</param>
        public virtual bool InsertBulk(IEnumerable<T> entities, bool autoCommit)
        {
            // An empty sequence stages nothing, so the save returns 0 and the result is false,
            // unless autoCommit is false inside a transaction.
            table.AddRange(entities);
            if (UnitOfWork.IsTran == true)
            {
                return autoCommit == false || DbContext.SaveChanges() > 0;
            }
            else
                return UnitOfWork.Commit() > 0;
        }
        /// <summary>
        /// <para>插入一组实体。</para>
        /// </summary>
        /// <param name="entities">实体列表。</param>
        /// <param name="autoCommit">是否自动提交当前事务。</param>
        public virtual async Task<bool> InsertBulkAsync(IEnumerable<T> entities, bool autoCommit)
        {
            // Only adding the entities is awaited here; the branching matches InsertBulk.
            await table.AddRangeAsync(entities);
            if (UnitOfWork.IsTran == true)
            {
                return autoCommit == false || await DbContext.SaveChangesAsync() > 0;
            }
            else
                return await UnitOfWork.CommitAsync() > 0;
        }
        #endregion

        #region 更新
        /// <summary>
        /// <para>更新单个实体。</para>
        /// </summary>
        /// <param name="entity">要更新的实体对象。</param>
        /// <param name="autoCommit">是否自动提交当前事务。</param>
        public virtual bool Update(T entity, bool autoCommit)
        {
            // Update attaches an untracked entity and marks all its properties modified, so every
            // column is written.
            table.Update(entity);
            if (UnitOfWork.IsTran == true)
            {
                return autoCommit == false || DbContext.SaveChanges() > 0;
            }
            else
                return UnitOfWork.Commit() > 0;
        }
        /// <summary>
        /// Setting the entry to Unchanged discards modifications already tracked for this entity
        /// before the listed members are flagged. Update(user, x =&gt; x.Name, x =&gt; x.Age)
        /// writes only Name and Age. Bodies that are not a member access, like x =&gt; x.Name + "",
        /// are skipped, and with none left nothing of this entity is written.
        /// </summary>
        public int Update(T entity, params System.Linq.Expressions.Expression<Func<T, object>>[] properties)
        {
            var entry = DbContext.Entry(entity);
            // Attached unchanged, so only the listed properties below are written.
            entry.State = EntityState.Unchanged;
            foreach (var p in properties)
            {
                // A value-type member such as x => x.Age comes wrapped in a boxing Convert.
                if ((p.Body is UnaryExpression { NodeType: ExpressionType.Convert } convert ? convert.Operand : p.Body) is not MemberExpression exp)
                    continue;
                entry.Property(exp.Member.Name).IsModified = true;
            }
            // The count covers every pending change in the context, not only this entity.
            return DbContext.SaveChanges();
        }

        /// <summary>
        /// Same steps as the synchronous Update with properties, ending in SaveChangesAsync.
        /// </summary>
        public virtual Task<int> UpdateAsync(T entity, params System.Linq.Expressions.Expression<Func<T, object>>[] properties)
        {
            var entry = DbContext.Entry(entity);
            entry.State = EntityState.Unchanged;
            foreach (var p in properties)
            {
                if ((p.Body is UnaryExpression { NodeType: ExpressionType.Convert } convert ? convert.Operand : p.Body) is not MemberExpression exp)
                    continue;
                entry.Property(exp.Member.Name).IsModified = true;
            }
            return DbContext.SaveChangesAsync();
        }
        /// <summary>
        /// <para>更新单个实体。</para>
        /// </summary>
        /// <param name="entity">要更新的实体对象。</param>
        /// <param name="autoCommit">是否自动提交当前事务。</param>
        public virtual async Task<bool> UpdateAsync(T entity, bool autoCommit)
        {
            table.Update(entity);
            if (UnitOfWork.IsTran == true)
            {
                return autoCommit == false || await DbContext.SaveChangesAsync() > 0;
            }
            else
                return await UnitOfWork.CommitAsync() > 0;
        }
        /// <summary>
        /// <para>更新一组实体。</para>
        /// </summary>
        /// <param name="entities">要更新的实体列表。</param>
        /// <param name="autoCommit">是否自动提交当前事务。</param>
        public bool UpdateBulk(IEnumerable<T> entities, bool autoCommit)
        {
            // UpdateRange applies Update's rules to each entity, then the usual transaction
            // branching follows.
            table.UpdateRange(entities);
            if (UnitOfWork.IsTran == true)
            {
                return autoCommit == false || DbContext.SaveChanges() > 0;
            }
            else
                return UnitOfWork.Commit() > 0;
        }
        /// <summary>
        /// <para>更新一组实体。</para>
        /// </summary>
        /// <param name="entities">要更新的实体列表。</param>
        /// <param name="autoCommit">是否自动提交当前事务。</param>
        public async Task<bool> UpdateBulkAsync(IEnumerable<T> entities, bool autoCommit)
        {
            table.UpdateRange(entities);
            if (UnitOfWork.IsTran == true)
            {
                return autoCommit == false || await DbContext.SaveChangesAsync() > 0;
            }
            else
                return await UnitOfWork.CommitAsync() > 0;
        }
        #endregion

        #region 删除
        /// <summary>
        /// <para>删除单个实体。</para>
        /// </summary>
        /// <param name="entity">要删除的实体模型。</param>
        /// <param name="autoCommit">是否自动提交当前事务。</param>
        public virtual bool Delete(T entity, bool autoCommit)
        {
            // Remove attaches an untracked entity before marking it Deleted, so an instance
            // carrying only the key is enough.
            table.Remove(entity);
            if (UnitOfWork.IsTran == true)
            {
                return autoCommit == false || DbContext.SaveChanges() > 0;
            }
            else
                return UnitOfWork.Commit() > 0;
        }
        /// <summary>
        /// <para>根据指定主键删除一个实体。</para>
        /// </summary>
        /// <param name="primaryKey">实体主键。</param>
        /// <param name="autoCommit">是否自动提交当前事务。</param>
        public virtual bool Delete(PrimaryKey primaryKey, bool autoCommit)
        {
            // Find returns an entity already tracked by the context without a query. A key with no
            // row returns false without touching the unit of work.
            var entity = table.Find(primaryKey);
            if (entity == null)
                return false;
            return Delete(entity, autoCommit);
        }
        /// <summary>
        /// <para>根据指定条件,删除多个实体。</para>
        /// </summary>
        /// <param name="predicate">实体删除条件。</param>
        /// <param name="autoCommit">是否自动提交当前事务。</param>
        public virtual bool Delete(Expression<Func<T, bool>> predicate, bool autoCommit)
        {
            // RemoveRange enumerates the query, loading every matching entity into the context
            // before marking each Deleted. With no match nothing is saved, so the result is false
            // unless autoCommit is false inside a transaction.
            var entities = table.Where(predicate);
            table.RemoveRange(entities);
            if (UnitOfWork.IsTran == true)
            {
                return autoCommit == false || DbContext.SaveChanges() > 0;
            }
            else
                return UnitOfWork.Commit() > 0;
        }
        /// <summary>
        /// <para>删除单个实体。</para>
        /// </summary>
        /// <param name="entity">要删除的实体模型。</param>
        /// <param name="autoCommit">是否自动提交当前事务。</param>
        public virtual Task<bool> DeleteAsync(T entity, bool autoCommit)
            => Task.FromResult(Delete(entity, autoCommit));
        /// <summary>
        /// <para>根据指定主键删除一个实体。</para>
        /// </summary>
        /// <param name="primaryKey">实体主键。</param>
        /// <param name="autoCommit">是否自动提交当前事务。</param>
        public virtual Task<bool> DeleteAsync(PrimaryKey primaryKey, bool autoCommit)
            => Task.FromResult(Delete(primaryKey, autoCommit));
        /// <summary>
        /// <para>根据指定条件,删除多个实体。</para>
        /// </summary>
        /// <param name="predicate">实体删除条件。</param>
        /// <param name="autoCommit">是否自动提交当前事务。</param>
        public virtual async Task<bool> DeleteAsync(Expression<Func<T, bool>> predicate, bool autoCommit)
        {
            // The matching rows load synchronously inside RemoveRange; only the save is awaited.
            var entities = table.Where(predicate);
            table.RemoveRange(entities);
            if (UnitOfWork.IsTran == true)
            {
                return autoCommit == false || await DbContext.SaveChangesAsync() > 0;
            }
            else
                return await UnitOfWork.CommitAsync() > 0;
        }
        #endregion

        #region Exist
        /// <summary>
        /// 是否存在
        /// </summary>
        /// <param name="predicate"></param>
        /// <returns></returns>
        public bool Exist(System.Linq.Expressions.Expression<Func<T, bool>> predicate)
        {
            // Any is translated into a database query, so entities added to the context but not
            // yet saved are not seen.
            return Entities.Any(predicate);
        }
        /// <summary>
        /// 是否存在
        /// </summary>
        /// <param name="predicate"></param>
        /// <returns></returns>
        public Task<bool> ExistAsync(System.Linq.Expressions.Expression<Func<T, bool>> predicate)
        {
            // Any runs synchronously, so the returned task is already complete.
            return Task.FromResult(Entities.Any(predicate));
        }
        #endregion
        #region Count
        /// <summary>
        /// 统计数量
        /// </summary>
        /// <param name="predicate"></param>
        /// <returns></returns>
        public int Count(System.Linq.Expressions.Expression<Func<T, bool>> predicate)
        {
            // The count comes from the database and excludes unsaved changes in the context.
            return Entities.Count(predicate);
        }
        /// <summary>
        /// 统计数量
        /// </summary>
        /// <param name="predicate"></param>
        /// <returns></returns>
        public Task<int> CountAsync(System.Linq.Expressions.Expression<Func<T, bool>> predicate)
        {
            // Unlike ExistAsync, this awaits EF Core's asynchronous query.
            return Entities.CountAsync(predicate);
        }
        #endregion
        #region Get
        /// <summary>
        /// <para>根据主键，返回实体。</para>
        /// </summary>
        /// <param name="primaryKey">实体主键。</param>
        public virtual T Get(PrimaryKey primaryKey)
        {
            // Returns null when no row matches; an entity already tracked for that key is returned
            // without a query.
            return table.Find(primaryKey);
        }
        /// <summary>
        /// <para>根据主键，返回实体。</para>
        /// </summary>
        /// <param name="primaryKey">实体主键。</param>
        public virtual Task<T> GetAsync(PrimaryKey primaryKey)
        {
            // FindAsync returns a ValueTask, which AsTask turns into the Task this signature
            // requires.
            return table.FindAsync(primaryKey).AsTask();
        }
        #endregion
        #endregion
    }
}
