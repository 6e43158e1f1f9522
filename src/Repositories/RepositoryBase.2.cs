using ELROLIN.Core.Entity;
using ELROLIN.Core.Exceptions;
using ELROLIN.EntityFrameworkCore.UnitOfWorks;
using Microsoft.EntityFrameworkCore;

namespace ELROLIN.EntityFrameworkCore.Repositories
{
    /// <summary>
    /// EFCore仓储
    /// </summary>
    public abstract class RepositoryBase : IRepositoryBase
    {
        /// <summary>
        /// The unit of work passed in must be a DbContext subclass, or DbContext access throws
        /// InvalidCastException.
        /// </summary>
        public RepositoryBase(IEfCoreUnitOfWorkBase unitOfWork)
        {
            UnitOfWork = unitOfWork;
        }
        /// <summary>
        /// 工作单元
        /// </summary>
        public IEfCoreUnitOfWorkBase UnitOfWork { get; set; }
        /// <summary>
        /// <para>获取 EFCore 数据上下文对象（DbContext）。</para>
        /// </summary>
        public DbContext DbContext => (DbContext)UnitOfWork;
    }
}
