/*
 * Unit of work whose transaction and save logic run on the default database context passed in.
 */
using ELROLIN.EntityFrameworkCore.DbContexts;

namespace ELROLIN.EntityFrameworkCore.UnitOfWorks
{
    public class EfCoreUnitOfWork : EfCoreUnitOfWorkBase, IEfCoreUnitOfWork
    {
        public EfCoreUnitOfWork(EfCoreDbContext context) : base(context)
        {

        }
    }
}
