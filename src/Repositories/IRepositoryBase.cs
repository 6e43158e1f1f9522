/*
 * Members shared by every repository. The non-generic base runs raw SQL on its DbContext, taking
 * parameters from an anonymous object or a dictionary as the tests pass them, and adds
 * transactions, bulk table insert and paging. The generic base adds LINQ queries and CRUD for one
 * entity type keyed by PrimaryKey.
 */
using ELROLIN.Core.Domain;
using ELROLIN.Core.Entity;
using ELROLIN.EntityFrameworkCore.UnitOfWorks;
using Microsoft.EntityFrameworkCore;
using System.Data;
using System.Linq.Expressions;

namespace ELROLIN.EntityFrameworkCore.Repositories
{
    public interface IRepositoryBase
    {
        DbContext DbContext { get; }
        /// <summary>
        /// Same instance for every repository of one kind within a scope, per the tests.
        /// </summary>
        IEfCoreUnitOfWorkBase UnitOfWork { get; set; }
        /// <summary>
        /// Rows come back as T1 objects; the tests read int, string, Guid and double columns this
        /// way.
        /// </summary>
        List<T1> SqlQuery<T1>(string sql, params object[] parameters) where T1 : class, new();
        DataTable SqlQuery(string sql, params object[] parameters);
        DataTable SqlQuery(string sql, int timeout = 0, params object[] parameters);
        /// <summary>
        /// Passing t lets the caller's anonymous type be inferred as T1, since such a type cannot
        /// be named in code.
        /// </summary>
        List<T1> SqlQueryAnonymousType<T1>(string sql, T1 t, params object[] parameters) where T1 : class;
        T1 SqlFirstOrDefaultAnonymousType<T1>(string sql, T1 t, params object[] parameters) where T1 : class;
        void RunInTransaction(Action action);
        Task RunInTransactionAsync(Func<Task> action);
        /// <summary>
        /// Returns the affected row count: 1 for the tests' single-row insert.
        /// </summary>
        int ExecuteSqlRaw(string sql, object parameters = null);
        T ExecuteSqlScalar<T>(string sql, object parameters = null);
        int SqlExecute(string sql, params object[] parameters);
        void BulkInsertTable<T>(string tableName, IEnumerable<T> entities);
        PagingCallResult GetPaging(PagingInput input);
    }

    public interface IRepositoryBase<T, PrimaryKey> : IRepositoryBase where T : class, IEntity<PrimaryKey>
    {
        IQueryable<T> Entities { get; }
        IQueryable<T> AsNoTracking();
        IQueryable<T> AsTracking();
        T FirstOrDefault(Expression<Func<T, bool>> predicate);
        Task<T> FirstOrDefaultAsync(Expression<Func<T, bool>> predicate);
        T First(Expression<Func<T, bool>> predicate);
        Task<T> FirstAsync(Expression<Func<T, bool>> predicate);
        IEnumerable<T> GetList(Expression<Func<T, bool>> predicate);
        Task<IEnumerable<T>> GetListAsync(Expression<Func<T, bool>> predicate);
        /// <summary>
        /// With autoCommit true, the row is saved at once and Insert sets the generated Id on
        /// entity, per the tests.
        /// </summary>
        bool Insert(T entity, bool autoCommit);
        Task<bool> InsertAsync(T entity, bool autoCommit);
        bool InsertBulk(IEnumerable<T> entities, bool autoCommit);
        Task<bool> InsertBulkAsync(IEnumerable<T> entities, bool autoCommit);
        bool Update(T entity, bool autoCommit);
        /// <summary>
        /// Writes only the listed columns; the tests update Name and Age from a new instance
        /// carrying just Id, and Code and Score keep their stored values.
        /// </summary>
        int Update(T entity, params Expression<Func<T, object>>[] properties);
        Task<int> UpdateAsync(T entity, params Expression<Func<T, object>>[] properties);
        Task<bool> UpdateAsync(T entity, bool autoCommit);
        bool UpdateBulk(IEnumerable<T> entities, bool autoCommit);
        Task<bool> UpdateBulkAsync(IEnumerable<T> entities, bool autoCommit);
        bool Delete(T entity, bool autoCommit);
        /// <summary>
        /// Returns false when no row has that key, as the second delete of one Id in the tests
        /// shows.
        /// </summary>
        bool Delete(PrimaryKey primaryKey, bool autoCommit);
        bool Delete(Expression<Func<T, bool>> predicate, bool autoCommit);
        Task<bool> DeleteAsync(T entity, bool autoCommit);
        Task<bool> DeleteAsync(PrimaryKey primaryKey, bool autoCommit);
        Task<bool> DeleteAsync(Expression<Func<T, bool>> predicate, bool autoCommit);
        bool Exist(Expression<Func<T, bool>> predicate);
        Task<bool> ExistAsync(Expression<Func<T, bool>> predicate);
        int Count(Expression<Func<T, bool>> predicate);
        Task<int> CountAsync(Expression<Func<T, bool>> predicate);
        T Get(PrimaryKey primaryKey);
        Task<T> GetAsync(PrimaryKey primaryKey);
    }
}
