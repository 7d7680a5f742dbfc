using SilenceORM.DbUtility;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;

namespace SilenceORM.Tests
{
    /// <summary>
    /// Plain SQL through SqlContext, to make and check rows apart from the fronts under test;
    /// values are passed as @p0, @p1, ...
    /// </summary>
    static class Db
    {
        public static int Run(string sql, params object[] values)
        {
            return SqlContext.GetInstance().ExecuteNonQuery(sql, Parameters(values));
        }

        public static List<string> Read(string sql, params object[] values)
        {
            var rows = new List<string>();
            using (IDataReader reader = SqlContext.GetInstance().ExecuteDataReader(sql, Parameters(values)))
            {
                while (reader.Read())
                {
                    rows.Add(reader[0].ToString());
                }
            }
            return rows;
        }

        /// <summary>
        /// Adds a TB_Profile row with UserStatus 0, UserFrom 5, IsDel false and no CreateTime.
        /// </summary>
        public static void AddUser(int id, string recordId, string userName)
        {
            Run("INSERT INTO TB_Profile(Id, RecordId, UserName, UserStatus, UserFrom, IsDel) VALUES(@p0, @p1, @p2, @p3, @p4, @p5)", id, recordId, userName, 0, 5, false);
        }

        public static List<string> UserNames(string recordId)
        {
            return Read("SELECT UserName || ' ' || UserStatus || ' ' || UserFrom FROM TB_Profile WHERE RecordId = @p0", recordId);
        }

        public static void RemoveUsers(string recordIdPrefix)
        {
            Run("DELETE FROM TB_Profile WHERE RecordId LIKE @p0", recordIdPrefix + "%");
        }

        static DbParameter[] Parameters(object[] values)
        {
            return values.Select((v, i) => SqlContext.GetInstance().CreateParameter("@p" + i, v)).ToArray();
        }
    }
}
