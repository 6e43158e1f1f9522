/*
 * Entity repository for T keyed by PrimaryKey, bound to the Op unit of work; the constructor
 * passes it to the base and also assigns UnitOfWork.
 */
using ELROLIN.EntityFrameworkCore.DbContexts;
using ELROLIN.EntityFrameworkCore.UnitOfWorks;
using ELROLIN.Core.Dependency;
using ELROLIN.Core.Entity;

namespace ELROLIN.EntityFrameworkCore.Repositories
{
    public class OpRepository<T, PrimaryKey> : RepositoryBase<T, PrimaryKey>, IOpRepository<T, PrimaryKey>
    where T : class, IEntity<PrimaryKey>
    {
        public OpRepository(IEfCoreOpUnitOfWork unitOfWork) : base(unitOfWork)
        {
            UnitOfWork = unitOfWork;
        }


    }
}
