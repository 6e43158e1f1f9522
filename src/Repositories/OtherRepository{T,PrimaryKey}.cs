/*
 * Entity repository for T keyed by PrimaryKey, bound to the Other unit of work; the constructor
 * passes it to the base and also assigns UnitOfWork.
 */
using ELROLIN.EntityFrameworkCore.DbContexts;
using ELROLIN.EntityFrameworkCore.UnitOfWorks;
using ELROLIN.Core.Dependency;
using ELROLIN.Core.Entity;

namespace ELROLIN.EntityFrameworkCore.Repositories
{
    public class OtherRepository<T, PrimaryKey> : RepositoryBase<T, PrimaryKey>, IOtherRepository<T, PrimaryKey>
    where T : class, IEntity<PrimaryKey>
    {
        public OtherRepository(IEfCoreOtherUnitOfWork unitOfWork) : base(unitOfWork)
        {
            UnitOfWork = unitOfWork;
        }


    }
}
