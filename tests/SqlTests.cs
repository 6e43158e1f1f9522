/*
 * Integration tests of the raw SQL members of the non-generic repository. They cover execution and
 * scalar reads with anonymous-object parameters, DataTable and typed queries, bulk table insert,
 * and GetPaging, including dictionary parameters and conditions scoped to one paging query. Each
 * test starts from an empty Person table through Db.Scope.
 */
using ELROLIN.Core.Domain;
using ELROLIN.EntityFrameworkCore.Repositories;
using System.Data;
using Xunit;

namespace ELROLIN.EntityFrameworkCore.Tests
{
    public class SqlTests
    {
        [Fact]
        public void RawSqlExecutesAndQueries()
        {
            using var scope = Db.Scope();
            var repository = scope.Get<IRepository>();
            var code = Guid.NewGuid();
            // Properties of the anonymous object bind to the matching @ placeholders; one row is
            // inserted, so the result is 1.
            Assert.Equal(1, repository.ExecuteSqlRaw("INSERT INTO Person (Name, Age, Code, Score) VALUES (@Name, @Age, @Code, @Score)",
                new { Name = "Raw", Age = 7, Code = code, Score = 1.5 }));
            Assert.Equal(1, repository.SqlExecute("UPDATE Person SET Age = @Age WHERE Name = @Name", new { Age = 8, Name = "Raw" }));
            var table = repository.SqlQuery("SELECT Name, Age FROM Person WHERE Age = @Age", new { Age = 8 });
            Assert.Equal("Raw", table.Rows.Cast<DataRow>().Single()["Name"]);
            // SELECT * maps into Person, including the Guid and double columns.
            var person = repository.SqlQuery<Person>("SELECT * FROM Person").Single();
            Assert.Equal((8, code, 1.5), (person.Age, person.Code, person.Score));
            Assert.Equal(8, repository.ExecuteSqlScalar<int>("SELECT Age FROM Person WHERE Name = @Name", new { Name = "Raw" }));
            // A nullable target type reads the same value.
            Assert.Equal(8, repository.ExecuteSqlScalar<int?>("SELECT Age FROM Person WHERE Name = @Name", new { Name = "Raw" }));
        }

        [Fact]
        public void BulkInsertTableWritesEveryRow()
        {
            using var scope = Db.Scope();
            // Ages 1 to 3 follow list order, so sorting by Age lines the saved rows up with the
            // inputs; Id is left out of the comparison.
            var people = Enumerable.Range(1, 3).Select(i => new Person { Name = "Bulk" + i, Age = i, Code = Guid.NewGuid() }).ToList();
            scope.Get<IRepository>().BulkInsertTable("Person", people);
            var saved = scope.Get<IRepository<Person, int>>().AsNoTracking().OrderBy(p => p.Age).ToList();
            Assert.Equal(people.Select(p => (p.Name, p.Age, p.Code)), saved.Select(p => (p.Name, p.Age, p.Code)));
        }

        [Fact]
        public void GetPagingSortsPagesAndCounts()
        {
            using var scope = Db.Scope();
            // Ages 1 to 5 sorted descending are 5, 4, 3, 2, 1; page 1 of size 2 skips 5 and 4 and
            // returns P3 and P2, while totalRow counts all 5.
            scope.Get<IRepository<Person, int>>().InsertBulk(Enumerable.Range(1, 5).Select(i => new Person { Name = "P" + i, Age = i }), true);
            var result = scope.Get<IRepository>().GetPaging(new PagingInput
            {
                Tables = "Person",
                PagingFields = "Name, Age",
                Sort = "ORDER BY Age DESC",
                PageIndex = 1,
                PageSize = 2
            });
            Assert.True(result.Success);
            Assert.Equal(5, result.Data.totalRow);
            Assert.Equal(new[] { "P3", "P2" }, result.Data.pageData.Rows.Cast<DataRow>().Select(r => (string)r["Name"]));
        }

        [Fact]
        public void DictionaryParametersFilterRawQueriesAndPaging()
        {
            using var scope = Db.Scope();
            scope.Get<IRepository<Person, int>>().InsertBulk(Enumerable.Range(1, 6).Select(i => new Person { Name = "P" + i, Age = i }), true);
            var repository = scope.Get<IRepository>();
            // A dictionary also works as the parameter object.
            var row = repository.SqlQuery("SELECT Name FROM Person WHERE Age = @Age", new Dictionary<string, object> { ["Age"] = 4 });
            Assert.Equal("P4", row.Rows.Cast<DataRow>().Single()["Name"]);
            var input = new PagingInput { Tables = "Person", Sort = "ORDER BY Age", PageIndex = 1, PageSize = 2, SummaryFields = "SUM(Age)" };
            // The page condition keeps ages 2 to 6; ordered by Age, page 1 of size 2 is P4 and P5,
            // and totalRow 5 shows the count honours this condition.
            input.AddWhere(EnumPagingInputWhereType.分页, "Age > @MinAge", new Dictionary<string, object> { ["MinAge"] = 1 });
            // Only the summary condition applies to SUM(Age): ages 1, 2 and 3 give 6, so the page
            // condition does not reach the summary.
            input.AddWhere(EnumPagingInputWhereType.统计数据, "Age < @MaxAge", new Dictionary<string, object> { ["MaxAge"] = 4 });
            var result = repository.GetPaging(input);
            Assert.Equal(5, result.Data.totalRow);
            Assert.Equal(new[] { "P4", "P5" }, result.Data.pageData.Rows.Cast<DataRow>().Select(r => (string)r["Name"]));
            Assert.Equal(6m, Convert.ToDecimal(result.Data.totalData.Rows[0][0]));
        }
    }
}
