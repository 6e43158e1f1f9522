/*
 * Context for the other database, whose connection the example and tests configure;
 * OnModelCreating builds its model through the shared CreateModel extension, as EfCoreOpDbContext
 * does.
 */
using ELROLIN.EntityFrameworkCore.Extensions;
using Microsoft.EntityFrameworkCore;

namespace ELROLIN.EntityFrameworkCore.DbContexts
{
    public class EfCoreOtherDbContext : DbContext
    {
        public EfCoreOtherDbContext(DbContextOptions<EfCoreOtherDbContext> options)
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
