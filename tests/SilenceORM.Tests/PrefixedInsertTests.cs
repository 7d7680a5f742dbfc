/*
 * Checks that both fronts turn the Prefixed mapping into real column names on a scratch table. The
 * constructor creates T_Pre before each test and Dispose drops it afterwards, since xUnit builds a
 * new instance for each test.
 */
using SilenceORM.EF;
using SilenceORM.TableConfig;
using System;
using Xunit;
using Front = SilenceORM.EFToSQL.EFToSQL;

namespace SilenceORM.Tests
{
    /// <summary>
    /// INSERT and a reused model on a table with a prefix and a renamed column.
    /// </summary>
    public class PrefixedInsertTests : IDisposable
    {
        /// <summary>
        /// Prefix p_ goes before every column, so Key, Name and Stamp map to p_Key, p_nm and
        /// p_Stamp.
        /// </summary>
        [Table(TableName = "T_Pre", Prefix = "p_")]
        public class Prefixed
        {
            [Column(IsPrimaryKey = true)]
            public string Key { get; set; }

            [Column(ColumnName = "nm")]
            public string Name { get; set; }

            public DateTime? Stamp { get; set; }
        }

        public PrefixedInsertTests()
        {
            Db.Run("CREATE TABLE T_Pre(p_Key varchar PRIMARY KEY, p_nm varchar, p_Stamp timestamp)");
        }

        public void Dispose()
        {
            Db.Run("DROP TABLE T_Pre");
        }

        [Fact]
        public void InsertWritesTheMappedColumnNames()
        {
            Assert.Equal(1, EFContext.Insert(new Prefixed { Key = "a", Name = "ann", Stamp = DateTime.Now }));
            Assert.Equal(1, Front.Insert(new Prefixed { Key = "b", Name = "ben", Stamp = DateTime.Now }));

            // Filtering on p_Stamp IS NOT NULL confirms that Stamp reached its prefixed column for
            // both fronts.
            Assert.Equal(new[] { "a ann", "b ben" }, Db.Read("SELECT p_Key || ' ' || p_nm FROM T_Pre WHERE p_Stamp IS NOT NULL ORDER BY p_Key"));
        }

        [Fact]
        public void EFToSQLInsertLeavesNullPropertiesOutOfBothLists()
        {
            // Stamp is null here, yet the insert must succeed and leave p_Stamp NULL.
            Assert.Equal(1, Front.Insert(new Prefixed { Key = "e", Name = "eve" }));

            Assert.Equal(new[] { "e eve" }, Db.Read("SELECT p_Key || ' ' || p_nm FROM T_Pre WHERE p_Stamp IS NULL"));
        }

        [Fact]
        public void EFContextGivesAReusedModelTheSameColumnNames()
        {
            var model = new Prefixed { Key = "k", Name = "kim" };
            EFContext.Insert(model);
            model.Name = "kit";

            // The second call on the same instance must still resolve Name to p_nm and Key to
            // p_Key, or no row matches and kim stays.
            Assert.Equal(1, EFContext.Update(model));
            Assert.Equal(new[] { "kit" }, Db.Read("SELECT p_nm FROM T_Pre WHERE p_Key = @p0", "k"));
        }
    }
}
