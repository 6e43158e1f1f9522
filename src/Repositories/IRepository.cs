/*
 * Marker interfaces that pick a database. The plain, Other and Op forms each bind to their own
 * unit of work and context, as the tests check, while all share the IRepositoryBase members.
 */
using ELROLIN.Core.Entity;

namespace ELROLIN.EntityFrameworkCore.Repositories
{
    /// <summary>
    /// 默认数据库的仓储
    /// </summary>
    public interface IRepository : IRepositoryBase
    {
    }

    /// <summary>
    /// Resolved with the entity and its key type, for example IRepository&lt;Person, int&gt;.
    /// </summary>
    public interface IRepository<T, PrimaryKey> : IRepositoryBase<T, PrimaryKey> where T : class, IEntity<PrimaryKey>
    {
    }

    /// <summary>
    /// 非默认数据库的仓储
    /// </summary>
    public interface IOtherRepository : IRepositoryBase
    {
    }

    public interface IOtherRepository<T, PrimaryKey> : IRepositoryBase<T, PrimaryKey> where T : class, IEntity<PrimaryKey>
    {
    }

    /// <summary>
    /// 操作数据库的仓储
    /// </summary>
    public interface IOpRepository : IRepositoryBase
    {
    }

    public interface IOpRepository<T, PrimaryKey> : IRepositoryBase<T, PrimaryKey> where T : class, IEntity<PrimaryKey>
    {
    }
}
