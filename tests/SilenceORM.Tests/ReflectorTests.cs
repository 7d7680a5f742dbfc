/*
 * Checks the two mapping readers on User and on a type without attributes. Reflector returns the
 * table attribute and a tuple for each property (name, type, and column attribute or null).
 * ReflectorHelper returns the table attribute and a column attribute keyed by property name.
 */
using SilenceORM.CommonUtility;
using SilenceORM.TableConfig;
using SilenceORM.Utility;
using System;
using System.Linq;
using TestConsole;
using Xunit;

namespace SilenceORM.Tests
{
    public class ReflectorTests
    {
        /// <summary>
        /// This type has no Table or Column attributes. The static and internal properties test
        /// which properties get read.
        /// </summary>
        public class Unmapped
        {
            public string Name { get; set; }

            public static int Count { get; set; }

            internal int Hidden { get; set; }
        }

        [Fact]
        public void ReflectorListsEachPublicPropertyWithItsTypeAndColumn()
        {
            var mapping = Reflector.GetPropertiesForModel<User>();

            Assert.Equal("TB_Profile", mapping.Key.TableName);
            // Properties come back in this order, and the index-based checks below rely on it.
            Assert.Equal(new[] { "Id", "RecordId", "UserName", "UserStatus", "UserFrom", "CreateTime", "IsDel" }, mapping.Value.Select(p => p.Item1));
            Assert.True(mapping.Value[0].Item3.IsIdentity);
            Assert.True(mapping.Value[1].Item3.IsPrimaryKey);
            Assert.Equal(typeof(DateTime?), mapping.Value[5].Item2);
            // UserName carries no Column attribute, so Reflector gives null for it.
            Assert.Null(mapping.Value[2].Item3);
        }

        [Fact]
        public void TableDefaultsToTheTypeNameAndOnlyPublicInstancePropertiesCount()
        {
            var mapping = Reflector.GetPropertiesForModel<Unmapped>();
            var helperMapping = ReflectorHelper.GetPropertiesForModel<Unmapped>();

            Assert.Equal("Unmapped", mapping.Key.TableName);
            Assert.Equal("Name", Assert.Single(mapping.Value).Item1);
            Assert.Equal("Unmapped", helperMapping.Key.TableName);
            Assert.Equal("Name", Assert.Single(helperMapping.Value).Key);
        }

        [Fact]
        public void ReflectorHelperGivesEveryPropertyAColumn()
        {
            var mapping = ReflectorHelper.GetPropertiesForModel<User>();

            Assert.Equal("TB_Profile", mapping.Key.TableName);
            Assert.Equal(7, mapping.Value.Count);
            // UserName, which Reflector maps to null, gets a column named after the property here,
            // while RecordId keeps the null ColumnName of its own attribute.
            Assert.Equal("UserName", mapping.Value["UserName"].ColumnName);
            Assert.True(mapping.Value["RecordId"].IsPrimaryKey);
            Assert.Null(mapping.Value["RecordId"].ColumnName);
            Assert.True(mapping.Value["Id"].IsIdentity);
        }
    }
}
