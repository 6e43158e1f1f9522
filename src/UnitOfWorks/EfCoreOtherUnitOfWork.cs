/*
 * Unit of work whose transaction and save logic run on the Other database context passed in.
 */
using ELROLIN.EntityFrameworkCore.DbContexts;

namespace ELROLIN.EntityFrameworkCore.UnitOfWorks
{
    public class EfCoreOtherUnitOfWork : EfCoreUnitOfWorkBase, IEfCoreOtherUnitOfWork
    {
        public EfCoreOtherUnitOfWork(EfCoreOtherDbContext context) : base(context)
        {

        }
    }
}
