/*
 * Context for the op database, whose connection the example and tests configure; OnModelCreating
 * builds its model through the shared CreateModel extension, as EfCoreOtherDbContext does.
 */
using ELROLIN.EntityFrameworkCore.Extensions;
using Microsoft.EntityFrameworkCore;

namespace ELROLIN.EntityFrameworkCore.DbContexts
{
    public class EfCoreOpDbContext : DbContext
    {
        public EfCoreOpDbContext(DbContextOptions<EfCoreOpDbContext> options)
            : base(options)
        {

        }

        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            this.CreateModel(modelBuilder);
            base.OnModelCreating(modelBuilder);
        }
    }
}
