/*
 * Test fixture. It builds one service provider the way the example does, against the elrolin_test
 * databases, and drops and recreates them on first use. Scope hands each test a fresh DI scope
 * after truncating Person in all three databases, and Get resolves services from a scope. The
 * entity classes here feed the model-scanning test.
 */
using ELROLIN.Core.Entity;
using ELROLIN.EntityFrameworkCore.DbContexts;
using ELROLIN.EntityFrameworkCore.Extensions;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using MySqlConnector;
using System.ComponentModel.DataAnnotations.Schema;
using Xunit;

// The tests share the three MariaDB databases, so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ELROLIN.EntityFrameworkCore.Tests
{
    /// <summary>
    /// Columns of type int, string, Guid and double let the SQL tests check type mapping.
    /// </summary>
    public class Person : IEntity<int>
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public int Age { get; set; }
        public Guid Code { get; set; }
        public double Score { get; set; }
    }

    /// <summary>
    /// Also marked with plain IEntity; the tests expect it in the model.
    /// </summary>
    public class Tag : IEntity, IEntity<int>
    {
        public int Id { get; set; }
    }

    /// <summary>
    /// Implements IEntity&lt;int&gt; but carries [NotMapped], so the model must leave it out.
    /// </summary>
    [NotMapped]
    public class Draft : IEntity<int>
    {
        public int Id { get; set; }
    }

    /// <summary>
    /// The library registered as an application does it, over the databases elrolin_test,
    /// elrolin_test_other and elrolin_test_op (server and user from ELROLIN_MYSQL).
    /// </summary>
    public static class Db
    {
        /// <summary>
        /// Static initialisation: the databases are recreated once per test run, the first time Db
        /// is touched.
        /// </summary>
        public static readonly ServiceProvider Provider = Build();

        private static ServiceProvider Build()
        {
            var connection = Environment.GetEnvironmentVariable("ELROLIN_MYSQL") ?? "Server=localhost;User ID=elrolin;Password=elrolin";
            var version = ServerVersion.AutoDetect(connection);
            string Database(string name) => new MySqlConnectionStringBuilder(connection) { Database = name }.ConnectionString;
            var services = new ServiceCollection();
            services.AddDbContext<EfCoreDbContext>(o => o.UseMySql(Database("elrolin_test"), version));
            services.AddDbContext<EfCoreOtherDbContext>(o => o.UseMySql(Database("elrolin_test_other"), version));
            services.AddDbContext<EfCoreOpDbContext>(o => o.UseMySql(Database("elrolin_test_op"), version));
            services.AddEFCoreRespository();
            var provider = services.BuildServiceProvider();
            // The scope is needed only to resolve the contexts for recreation; the provider
            // outlives it.
            using var scope = provider.CreateScope();
            foreach (var context in Contexts(scope))
            {
                context.Database.EnsureDeleted();
                context.Database.EnsureCreated();
            }
            return provider;
        }

        private static DbContext[] Contexts(IServiceScope scope) =>
            new DbContext[] { scope.Get<EfCoreDbContext>(), scope.Get<EfCoreOtherDbContext>(), scope.Get<EfCoreOpDbContext>() };

        /// <summary>
        /// A new scope over empty tables.
        /// </summary>
        public static IServiceScope Scope()
        {
            var scope = Provider.CreateScope();
            foreach (var context in Contexts(scope))
            {
                // TRUNCATE empties Person and resets its AUTO_INCREMENT counter, so tests cannot
                // see each other's rows; other tables keep theirs.
                context.Database.ExecuteSqlRaw("TRUNCATE TABLE Person");
            }
            return scope;
        }

        /// <summary>
        /// GetRequiredService throws if the service is not registered.
        /// </summary>
        public static T Get<T>(this IServiceScope scope) where T : notnull => scope.ServiceProvider.GetRequiredService<T>();
    }
}
