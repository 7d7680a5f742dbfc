/*
 * Runs the same cases against the EFToSQL front, with RecordIds starting "{e2s-" that Dispose
 * removes after each test. It adds a null model to Select and differs from EFContext on Delete.
 */
using System;
using System.Linq;
using TestConsole;
using Xunit;
using Front = SilenceORM.EFToSQL.EFToSQL;

namespace SilenceORM.Tests
{
    public class EFToSQLTests : IDisposable
    {
        public void Dispose()
        {
            Db.RemoveUsers("{e2s-");
        }

        [Fact]
        public void SelectOfNullOrAnEmptyModelReturnsEveryRowAndAFilterItsRows()
        {
            Db.AddUser(900021, "{e2s-1}", "alice");
            Db.AddUser(900022, "{e2s-2}", "bob");

            // A null model gives no filter, so every row comes back, these two included.
            var users = Front.Select<User>(null);

            Assert.Equal("alice", users.Single(u => u.RecordId == "{e2s-1}").UserName);
            Assert.Equal(900022, users.Single(u => u.RecordId == "{e2s-2}").Id);
            Assert.Contains(Front.Select(new User()), u => u.RecordId == "{e2s-1}");
            Assert.Equal("{e2s-2}", Assert.Single(Front.Select(new User { Id = 900022 })).RecordId);
        }

        [Fact]
        public void InsertLeavesTheIdentityToTheDatabase()
        {
            int count = Front.Insert(new User { RecordId = "{e2s-3}", UserName = "carol", UserStatus = 2, CreateTime = DateTime.Now });

            Assert.Equal(1, count);
            // A count of 1 and "carol 2 0" show the insert succeeded with no Id on the model and
            // with UserFrom stored as 0.
            Assert.Equal(new[] { "carol 2 0" }, Db.UserNames("{e2s-3}"));
        }

        [Fact]
        public void UpdateChangesOnlyTheRowWithThePrimaryKey()
        {
            Db.AddUser(900023, "{e2s-4}", "dave");
            Db.AddUser(900024, "{e2s-5}", "erin");

            // UserFrom stays 5 although the model holds 0.
            int count = Front.Update(new User { RecordId = "{e2s-4}", UserName = "dave2", UserStatus = 3 });

            Assert.Equal(1, count);
            Assert.Equal(new[] { "dave2 3 5" }, Db.UserNames("{e2s-4}"));
            Assert.Equal(new[] { "erin 0 5" }, Db.UserNames("{e2s-5}"));
        }

        [Fact]
        public void DeleteRemovesTheRowsMatchingEverySetProperty()
        {
            Db.AddUser(900025, "{e2s-6}", "frank");
            Db.AddUser(900026, "{e2s-7}", "frank");

            // Both rows are named frank, so the Id is what singles one out. Every set property
            // joins the filter here, unlike EFContext.Delete, which matches on the key alone.
            int count = Front.Delete(new User { Id = 900025, UserName = "frank" });

            Assert.Equal(1, count);
            Assert.Empty(Db.UserNames("{e2s-6}"));
            Assert.Single(Db.UserNames("{e2s-7}"));
        }
    }
}
