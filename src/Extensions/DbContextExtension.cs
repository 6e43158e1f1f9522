using ELROLIN.Core;
using ELROLIN.Core.Entity;
using Microsoft.EntityFrameworkCore;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;
using System.Reflection;

namespace ELROLIN.EntityFrameworkCore.Extensions
{
    /// <summary>
    /// Registers entity types found by reflection instead of DbSet properties.
    /// </summary>
    public static class DbContextExtension
    {
        public static void CreateModel(this DbContext context, ModelBuilder modelBuilder)
        {
            // Only types from assemblies matched by the "ELROLIN." prefix are used. Types marked
            // [NotMapped] on the type itself are excluded, and inherited attributes are not
            // checked.
            var entitys = AssemblyHelper.GetImplInterfaceTypes("ELROLIN.", typeof(IEntity)).Concat(AssemblyHelper.GetImplInterfaceTypes("ELROLIN.", typeof(IEntity<>)))
                .Distinct().Where(t => t.GetCustomAttribute<NotMappedAttribute>(false) == null).ToList();
            foreach (var entity in entitys)
            {
                // A type that implements both interfaces is listed once.
                modelBuilder.Model.AddEntityType(entity);
            }
        }
    }
}
