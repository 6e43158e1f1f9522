/*
 * Repository without an entity type whose SQL helpers and transactions run against the Op unit of
 * work passed to the constructor.
 */
using ELROLIN.EntityFrameworkCore.DbContexts;
using ELROLIN.EntityFrameworkCore.UnitOfWorks;
using ELROLIN.Core.Dependency;
using IsolationLevel = System.Transactions.IsolationLevel;

namespace ELROLIN.EntityFrameworkCore.Repositories
{
    public class OpRepository : RepositoryBase, IOpRepository
    {
        public OpRepository(IEfCoreOpUnitOfWork unitOfWork) : base(unitOfWork)
        {

        }
    }
}
