/*
 * Unit of work whose transaction and save logic run on the Op database context passed in.
 */
using ELROLIN.EntityFrameworkCore.DbContexts;

namespace ELROLIN.EntityFrameworkCore.UnitOfWorks
{
    public class EfCoreOpUnitOfWork : EfCoreUnitOfWorkBase, IEfCoreOpUnitOfWork
    {
        public EfCoreOpUnitOfWork(EfCoreOpDbContext context) : base(context)
        {

        }
    }
}
