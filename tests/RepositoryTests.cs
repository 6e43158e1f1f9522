/*
 * Integration tests of the repositories and units of work against real databases. Each test opens
 * a scope through Db.Scope, which starts from an empty Person table, and most read results from a
 * second scope, so each check comes from the database rather than from a context's tracked
 * entities. Together they pin down scoped sharing of units of work, model scanning, CRUD,
 * column-limited updates, transaction commit and rollback, and the routing of each repository kind
 * to its own database.
 */
using ELROLIN.Core.Exceptions;
using ELROLIN.EntityFrameworkCore.DbContexts;
using ELROLIN.EntityFrameworkCore.Repositories;
using ELROLIN.EntityFrameworkCore.UnitOfWorks;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace ELROLIN.EntityFrameworkCore.Tests
{
    public class RepositoryTests
    {
        /// <summary>
        /// Scoped lifetime: within a scope, one unit of work per kind is shared by plain and
        /// generic repositories and tied to the same context; a second scope gets another.
        /// </summary>
        [Fact]
        public void AScopeHasOneUnitOfWorkPerKindSharedByItsRepositories()
        {
            using var scope = Db.Scope();
            var unitOfWork = scope.Get<IEfCoreUnitOfWork>();
            Assert.Same(unitOfWork, scope.Get<IRepository>().UnitOfWork);
            Assert.Same(unitOfWork, scope.Get<IRepository<Person, int>>().UnitOfWork);
            Assert.Same(scope.Get<EfCoreDbContext>(), scope.Get<IRepository<Person, int>>().DbContext);
            Assert.Same(scope.Get<IEfCoreOtherUnitOfWork>(), scope.Get<IOtherRepository<Person, int>>().UnitOfWork);
            Assert.Same(scope.Get<EfCoreOpDbContext>(), scope.Get<IOpRepository>().DbContext);
            using var other = Db.Provider.CreateScope();
            Assert.NotSame(unitOfWork, other.Get<IEfCoreUnitOfWork>());
        }

        [Fact]
        public void EntitiesAreFoundAndNotMappedClassesSkipped()
        {
            using var scope = Db.Scope();
            var model = scope.Get<EfCoreDbContext>().Model;
            Assert.NotNull(model.FindEntityType(typeof(Person)));
            Assert.NotNull(model.FindEntityType(typeof(Tag)));
            // Draft implements IEntity<int> yet is absent because of [NotMapped].
            Assert.Null(model.FindEntityType(typeof(Draft)));
        }

        [Fact]
        public void GenericRepositoryInsertsGetsUpdatesCountsAndDeletes()
        {
            using var scope = Db.Scope();
            var people = scope.Get<IRepository<Person, int>>();
            var ann = new Person { Name = "Ann", Age = 30 };
            Assert.True(people.Insert(ann, true));
            Assert.True(people.Insert(new Person { Name = "Bob", Age = 40 }, true));
            // ann.Id was filled in by Insert.
            Assert.Equal("Ann", people.Get(ann.Id).Name);
            ann.Age = 31;
            Assert.True(people.Update(ann, true));
            Assert.True(people.Exist(p => p.Name == "Ann" && p.Age == 31));
            // Ann is now 31 and Bob is 40, both over 30, so the count is 2.
            Assert.Equal(2, people.Count(p => p.Age > 30));
            Assert.True(people.Delete(ann.Id, true));
            Assert.False(people.Exist(p => p.Name == "Ann"));
            // The row is already gone, so Delete reports false.
            Assert.False(people.Delete(ann.Id, true));
        }

        [Fact]
        public void UpdateWithPropertiesWritesOnlyThoseColumns()
        {
            var code = Guid.NewGuid();
            int id;
            using (var scope = Db.Scope())
            {
                var person = new Person { Name = "Ann", Age = 30, Code = code, Score = 2.5 };
                scope.Get<IRepository<Person, int>>().Insert(person, true);
                id = person.Id;
            }
            // Fresh scope, so the update's context has nothing tracked for this Id.
            using (var scope = Db.Provider.CreateScope())
            {
                // The new instance carries Code = Guid.Empty and Score = 0, but only Name and Age
                // are written, so the stored code and 2.5 survive.
                scope.Get<IRepository<Person, int>>().Update(new Person { Id = id, Name = "Bea", Age = 31 }, p => p.Name, p => p.Age);
            }
            using var check = Db.Provider.CreateScope();
            var saved = check.Get<IRepository<Person, int>>().Get(id);
            Assert.Equal(("Bea", 31, code, 2.5), (saved.Name, saved.Age, saved.Code, saved.Score));
        }

        [Fact]
        public void UnitOfWorkTransactionCommitsAndSyncRunRefusesAsyncAction()
        {
            using (var scope = Db.Scope())
            {
                var people = scope.Get<IRepository<Person, int>>();
                scope.Get<IEfCoreUnitOfWork>().RunInTransaction(() => people.Insert(new Person { Name = "Tx" }, true));
                // The async lambda converts to Action as async void, and the synchronous
                // RunInTransaction throws ELROLINException for it.
                Assert.Throws<ELROLINException>(() => people.RunInTransaction(async () => await Task.Yield()));
            }
            using var other = Db.Provider.CreateScope();
            // Read from a new scope to prove the insert inside RunInTransaction was committed.
            Assert.True(other.Get<IRepository<Person, int>>().Exist(p => p.Name == "Tx"));
        }

        [Fact]
        public void AFailedRunInTransactionRollsBackOnMySql()
        {
            using (var scope = Db.Scope())
            {
                var people = scope.Get<IRepository<Person, int>>();
                // Both the unit of work and the repository roll back the inserted row and rethrow
                // the action's exception.
                Assert.Throws<TimeoutException>(() => scope.Get<IEfCoreUnitOfWork>().RunInTransaction(() => { people.Insert(new Person { Name = "Lost" }, true); throw new TimeoutException(); }));
                Assert.Throws<TimeoutException>(() => people.RunInTransaction(() => { people.Insert(new Person { Name = "Lost" }, true); throw new TimeoutException(); }));
                // A later insert still succeeds, so the failed transactions leave the unit of work
                // usable.
                people.Insert(new Person { Name = "Kept" }, true);
            }
            using var other = Db.Provider.CreateScope();
            // Only Kept remains, because both Lost rows were rolled back.
            Assert.Equal(new[] { "Kept" }, other.Get<IRepository<Person, int>>().AsNoTracking().Select(p => p.Name).ToArray());
        }

        [Fact]
        public void AfterCommitTheUnitOfWorkSavesAsOutsideATransaction()
        {
            using var scope = Db.Scope();
            var unitOfWork = scope.Get<IEfCoreUnitOfWork>();
            var people = scope.Get<IRepository<Person, int>>();
            unitOfWork.Begin();
            people.Insert(new Person { Name = "A" }, true);
            unitOfWork.Commit();
            // autoCommit is false, yet after the Commit the row is already visible to another
            // scope.
            people.Insert(new Person { Name = "B" }, false);
            using var other = Db.Provider.CreateScope();
            Assert.True(other.Get<IRepository<Person, int>>().Exist(p => p.Name == "B"));
            // A second Commit with no transaction begun must not throw.
            unitOfWork.Commit();
        }

        [Fact]
        public void OtherAndOpRepositoriesWriteToTheirOwnDatabases()
        {
            using var scope = Db.Scope();
            scope.Get<IOtherRepository<Person, int>>().Insert(new Person { Name = "Other" }, true);
            scope.Get<IOpRepository<Person, int>>().Insert(new Person { Name = "Op" }, true);
            Assert.Equal("Other", scope.Get<IOtherRepository>().SqlQuery<Person>("SELECT * FROM Person").Single().Name);
            Assert.Equal("Op", scope.Get<IOpRepository>().SqlQuery<Person>("SELECT * FROM Person").Single().Name);
            // Each kind wrote only to its own database, so the default one stays empty.
            Assert.Empty(scope.Get<IRepository>().SqlQuery<Person>("SELECT * FROM Person"));
        }
    }
}
