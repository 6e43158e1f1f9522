/*
 * Unit of work tied to a DbContext, with one marker interface per database kind; per the tests, a
 * scope resolves one instance of each, shared by that kind's repositories.
 */
using ELROLIN.Core.UnitOfWork;
using Microsoft.EntityFrameworkCore;

namespace ELROLIN.EntityFrameworkCore.UnitOfWorks
{
    public interface IEfCoreUnitOfWorkBase : IUnitOfWork
    {
        /// <summary>
        /// 数据库上下文
        /// </summary>
        DbContext EfCoreDbContext { get; set; }
    }

    public interface IEfCoreUnitOfWork : IEfCoreUnitOfWorkBase
    {
    }

    public interface IEfCoreOtherUnitOfWork : IEfCoreUnitOfWorkBase
    {
    }

    public interface IEfCoreOpUnitOfWork : IEfCoreUnitOfWorkBase
    {
    }
}
