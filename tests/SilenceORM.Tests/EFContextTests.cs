/*
 * Tests the EFContext front against the live TB_Profile table. Each test seeds rows through Db
 * with fixed Ids and RecordIds starting "{efc-", calls one EFContext method, and checks the result
 * and the stored rows with plain SQL. xUnit builds a new instance for each test, so Dispose clears
 * those rows after every test.
 */
using SilenceORM.EF;
using System;
using TestConsole;
using Xunit;

namespace SilenceORM.Tests
{
    public class EFContextTests : IDisposable
    {
        public void Dispose()
        {
            Db.RemoveUsers("{efc-");
        }

        [Fact]
        public void SelectReturnsTheRowsMatchingEverySetProperty()
        {
            Db.AddUser(900011, "{efc-1}", "alice");
            Db.AddUser(900012, "{efc-2}", "bob");

            // Only Id is set, so the filter narrows the result to alice, while an empty model
            // below matches every row.
            var users = EFContext.Select(new User { Id = 900011 });

            User user = Assert.Single(users);
            Assert.Equal("{efc-1}", user.RecordId);
            Assert.Equal("alice", user.UserName);
            Assert.Null(user.CreateTime);
            Assert.Contains(EFContext.Select(new User()), u => u.RecordId == "{efc-2}");
        }

        [Fact]
        public void InsertLeavesTheIdentityToTheDatabase()
        {
            // Id and UserFrom are left unset. The expected "carol 2 0" shows UserFrom stored as 0,
            // and the last check shows Id was not stored as 0.
            int count = EFContext.Insert(new User { RecordId = "{efc-3}", UserName = "carol", UserStatus = 2, CreateTime = DateTime.Now });

            Assert.Equal(1, count);
            Assert.Equal(new[] { "carol 2 0" }, Db.UserNames("{efc-3}"));
            Assert.NotEqual(new[] { "0" }, Db.Read("SELECT Id FROM TB_Profile WHERE RecordId = @p0", "{efc-3}"));
        }

        [Fact]
        public void InsertOfNullThrows()
        {
            Assert.Throws<ArgumentNullException>(() => EFContext.Insert<User>(null));
        }

        [Fact]
        public void UpdateChangesOnlyTheRowWithThePrimaryKey()
        {
            Db.AddUser(900013, "{efc-4}", "dave");
            Db.AddUser(900014, "{efc-5}", "erin");

            // The model holds 0 for UserFrom, yet the row keeps 5, and erin's row is untouched.
            int count = EFContext.Update(new User { RecordId = "{efc-4}", UserName = "dave2", UserStatus = 3 });

            Assert.Equal(1, count);
            Assert.Equal(new[] { "dave2 3 5" }, Db.UserNames("{efc-4}"));
            Assert.Equal(new[] { "erin 0 5" }, Db.UserNames("{efc-5}"));
        }

        [Fact]
        public void DeleteRemovesOnlyTheRowWithThePrimaryKey()
        {
            Db.AddUser(900015, "{efc-6}", "frank");
            Db.AddUser(900016, "{efc-7}", "grace");

            // UserName differs from the stored row, so the match rests on RecordId alone.
            int count = EFContext.Delete(new User { RecordId = "{efc-6}", UserName = "someone else" });

            Assert.Equal(1, count);
            Assert.Empty(Db.UserNames("{efc-6}"));
            Assert.Single(Db.UserNames("{efc-7}"));
        }
    }
}
