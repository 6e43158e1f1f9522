/*
 * Runnable example. It points the three contexts at three databases on one MySQL server, registers
 * the repositories, recreates the databases, inserts four books and prints the first page of them
 * sorted by price. Running it drops and recreates the three elrolin_example databases, so anything
 * stored in them is lost.
 */
using ELROLIN.Core.Domain;
using ELROLIN.Core.Entity;
using ELROLIN.EntityFrameworkCore.DbContexts;
using ELROLIN.EntityFrameworkCore.Extensions;
using ELROLIN.EntityFrameworkCore.Repositories;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using MySqlConnector;
using System.Data;

// Server and user: the first argument, else ELROLIN_MYSQL, else the local user of the README.
var connection = args.FirstOrDefault() ?? Environment.GetEnvironmentVariable("ELROLIN_MYSQL") ?? "Server=localhost;User ID=elrolin;Password=elrolin";
// AutoDetect connects to the server to read its version, so the server must be reachable before
// anything else runs.
var version = ServerVersion.AutoDetect(connection);
// Same server and credentials each time; only the database name changes.
string Database(string name) => new MySqlConnectionStringBuilder(connection) { Database = name }.ConnectionString;

var services = new ServiceCollection();
services.AddDbContext<EfCoreDbContext>(o => o.UseMySql(Database("elrolin_example"), version));
services.AddDbContext<EfCoreOtherDbContext>(o => o.UseMySql(Database("elrolin_example_other"), version));
services.AddDbContext<EfCoreOpDbContext>(o => o.UseMySql(Database("elrolin_example_op"), version));
services.AddEFCoreRespository();
using var provider = services.BuildServiceProvider();

using var scope = provider.CreateScope();
// EnsureDeleted followed by EnsureCreated leaves each database empty, with the current model's
// tables.
foreach (var context in new DbContext[] { scope.ServiceProvider.GetRequiredService<EfCoreDbContext>(),
    scope.ServiceProvider.GetRequiredService<EfCoreOtherDbContext>(), scope.ServiceProvider.GetRequiredService<EfCoreOpDbContext>() })
{
    context.Database.EnsureDeleted();
    context.Database.EnsureCreated();
}

var books = scope.ServiceProvider.GetRequiredService<IRepository<Book, int>>();
books.InsertBulk(new[]
{
    new Book { Title = "Dream of the Red Chamber", Price = 59.9m },
    new Book { Title = "Journey to the West", Price = 45.5m },
    new Book { Title = "Water Margin", Price = 39.0m },
    new Book { Title = "Romance of the Three Kingdoms", Price = 52.0m }
}, true);

// Four books by price descending are 59.9, 52.0, 45.5 and 39.0; page 0 of size 3 prints the first
// three, and totalRow is 4.
var page = books.GetPaging(new PagingInput { Tables = "Book", Sort = "ORDER BY Price DESC", PageIndex = 0, PageSize = 3 });
foreach (DataRow row in page.Data.pageData.Rows)
{
    Console.WriteLine($"{row["Id"]}\t{row["Title"]}\t{row["Price"]}");
}
Console.WriteLine($"total: {page.Data.totalRow}");

public class Book : IEntity<int>
{
    public int Id { get; set; }
    public string Title { get; set; }
    [Precision(10, 2)]
    public decimal Price { get; set; }
}
