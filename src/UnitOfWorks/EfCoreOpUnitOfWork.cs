using ELROLIN.EntityFrameworkCore.DbContexts;
using ELROLIN.EntityFrameworkCore.DbContexts.Entities;

namespace ELROLIN.EntityFrameworkCore.UnitOfWorks
{
    public class EfCoreOpUnitOfWork : EfCoreUnitOfWorkBase, IEfCoreOpUnitOfWork
    {
        public EfCoreOpUnitOfWork(EfCoreOpDbContext context) : base(context)
        {

        }
    }
}
