using ELROLIN.EntityFrameworkCore.DbContexts;
using ELROLIN.EntityFrameworkCore.DbContexts.Entities;

namespace ELROLIN.EntityFrameworkCore.UnitOfWorks
{
    public class EfCoreUnitOfWork : EfCoreUnitOfWorkBase, IEfCoreUnitOfWork
    {
        public EfCoreUnitOfWork(EfCoreDbContext context) : base(context)
        {

        }
    }
}
