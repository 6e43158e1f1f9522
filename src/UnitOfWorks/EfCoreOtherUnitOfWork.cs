using ELROLIN.EntityFrameworkCore.DbContexts;
using ELROLIN.EntityFrameworkCore.DbContexts.Entities;

namespace ELROLIN.EntityFrameworkCore.UnitOfWorks
{
    public class EfCoreOtherUnitOfWork : EfCoreUnitOfWorkBase, IEfCoreOtherUnitOfWork
    {
        public EfCoreOtherUnitOfWork(EfCoreOtherDbContext context) : base(context)
        {

        }
    }
}
