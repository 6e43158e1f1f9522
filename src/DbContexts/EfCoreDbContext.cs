/*
 * An EF Core context whose model is filled by the CreateModel extension, which adds the discovered
 * entity types before base OnModelCreating runs.
 */
using ELROLIN.EntityFrameworkCore.Extensions;
using Microsoft.EntityFrameworkCore;

namespace ELROLIN.EntityFrameworkCore.DbContexts
{
    public class EfCoreDbContext : DbContext
    {
        public EfCoreDbContext(DbContextOptions<EfCoreDbContext> options)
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
