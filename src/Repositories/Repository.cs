/*
 * Default repository without an entity type, marked with IDependency, whose SQL helpers and
 * transactions run on the default EF Core unit of work.
 */
using ELROLIN.EntityFrameworkCore.DbContexts;
using ELROLIN.EntityFrameworkCore.UnitOfWorks;
using ELROLIN.Core.Dependency;
using IsolationLevel = System.Transactions.IsolationLevel;

namespace ELROLIN.EntityFrameworkCore.Repositories
{
    public class Repository : RepositoryBase, IRepository, IDependency
    {
        public Repository(IEfCoreUnitOfWork unitOfWork) : base(unitOfWork)
        {

        }
    }
}
