/*
 * Default entity repository for T keyed by PrimaryKey; the constructor passes the default unit of
 * work to the base and also assigns UnitOfWork.
 */
using ELROLIN.EntityFrameworkCore.DbContexts;
using ELROLIN.EntityFrameworkCore.UnitOfWorks;
using ELROLIN.Core.Dependency;
using ELROLIN.Core.Entity;

namespace ELROLIN.EntityFrameworkCore.Repositories
{
    public class Repository<T, PrimaryKey> : RepositoryBase<T, PrimaryKey>, IRepository<T, PrimaryKey>
    where T : class, IEntity<PrimaryKey>
    {
        public Repository(IEfCoreUnitOfWork unitOfWork) : base(unitOfWork)
        {
            UnitOfWork = unitOfWork;
        }


    }
}
