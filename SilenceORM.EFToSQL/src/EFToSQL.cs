/*
 * Builds parameterized SQL for select, insert, update and delete from a model instance and runs it
 * through the SqlContext singleton. Each public method passes the model and a statement prefix to
 * OperateSQL. OperateSQL reads the model's property-to-column map from ReflectorHelper, prefixes
 * the column names and asks PrepareSQL for the fragments and parameters of the properties that are
 * set. It returns the SQL text, the parameters and a property-to-column map, which Select uses to
 * copy reader columns back onto new model instances.
 */
using SilenceORM.DbUtility;
using SilenceORM.TableConfig;
using SilenceORM.CommonUtility;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Reflection;
using System.Data.Common;
using System.Data.SqlClient;


namespace SilenceORM.EFToSQL
{
    public static class EFToSQL
    {
        /// <summary>
        /// Each set property of the condition becomes an equality test, and the tests are joined by
        /// "and". A null condition skips the switch in OperateSQL and so runs a bare SELECT over
        /// the whole table. Each row becomes a new T whose properties are filled by reflection from
        /// the mapped columns.
        /// </summary>
        public static IList<T> Select<T>(T condition) where T : new()
        {
            var sqlParams = OperateSQL<T>(condition, Operate.SELECT, "SELECT * FROM {0}");
            using (var reader = SqlContext.GetInstance().ExecuteDataReader(sqlParams.Item1, sqlParams.Item2))
            {

                var lstResult = new List<T>();
                while (reader.Read())
                {
                    var model = new T();
                    foreach (string key in sqlParams.Item3.Keys)
                    {
                        // NULL columns are skipped, so those properties keep their default. The
                        // reader value is passed unconverted to the setter, so the column type has
                        // to fit the property type.
                        if (reader[sqlParams.Item3[key]] != null && reader[sqlParams.Item3[key]] != DBNull.Value)
                            model.GetType().InvokeMember(key, BindingFlags.SetProperty, null, model, new object[] { reader[sqlParams.Item3[key]] });
                    }
                    lstResult.Add(model);
                }
                return lstResult;
            }
        }          


        public static int Insert<T>(T model) where T : new()
        {
            // Without this check OperateSQL would skip its switch and return "INSERT INTO table"
            // with no columns.
            if (model == null)
                throw new ArgumentNullException("model");
            var sqlParams = OperateSQL<T>(model, Operate.INSERT, "INSERT INTO {0}");
            // Returns the affected-row count that ExecuteNonQuery reports.
            return SqlContext.GetInstance().ExecuteNonQuery(sqlParams.Item1, sqlParams.Item2);
        }



        /// <summary>
        /// SET takes the non-key, non-identity properties that are set and not left at their
        /// default. WHERE matches every primary-key property that is not null; keys are not
        /// default-skipped, so a key of 0 still takes part.
        /// </summary>
        public static int Update<T>(T model) where T : new()
        {
            if (model == null)
                throw new ArgumentNullException("model");
            var sqlParams = OperateSQL<T>(model, Operate.UPDATE, "UPDATE {0}");
            return SqlContext.GetInstance().ExecuteNonQuery(sqlParams.Item1, sqlParams.Item2);
        }


        /// <summary>
        /// Rows are matched on all set, non-default properties of the condition, joined by "and".
        /// </summary>
        public static int Delete<T>(T condition) where T : new()
        {
            if (condition == null)
                throw new ArgumentNullException("condition");
            var sqlParams = OperateSQL<T>(condition, Operate.DELETE, "DELETE FROM {0}");
            return SqlContext.GetInstance().ExecuteNonQuery(sqlParams.Item1, sqlParams.Item2);
        }

        /// <summary>
        /// Assigns the prefixed name into the ColumnAttribute objects it was given and returns the
        /// same dictionary. For example, prefix "t_" with no ColumnName on property Name gives
        /// "t_Name", and ColumnName "full_name" gives "t_full_name".
        /// </summary>
        static Dictionary<string, ColumnAttribute> GetPropertyMappColumn(string prefix, Dictionary<string, ColumnAttribute> properties)
        {
            foreach (string key in properties.Keys)
            {
                properties[key].ColumnName = string.Format("{0}{1}", prefix, properties[key].ColumnName ?? key);
            }
            return properties;
        }

        /// <summary>
        /// Runs on the dictionary that GetPropertyMappColumn changed in place, so key column names
        /// already carry the prefix.
        /// </summary>
        static Dictionary<string, ColumnAttribute> GetPrimaryKey(Dictionary<string, ColumnAttribute> properties)
        {
            return properties.Where(c => c.Value.IsPrimaryKey).ToDictionary(c => c.Key, c => c.Value);
        }



        /// <summary>
        /// The {0} in operateSql is replaced by the table name. The parameters come back in the
        /// order PrepareSQL added them.
        /// </summary>
        static Tuple<string, DbParameter[], Dictionary<string, string>> OperateSQL<T>(T model, Operate operate, string operateSql) where T : new()
        {
            var properties = ReflectorHelper.GetPropertiesForModel<T>();
            var pams = GetPropertyMappColumn(properties.Key.Prefix, properties.Value);

            var sqlBuild = new StringBuilder(100);
            var parms = new LinkedList<DbParameter>();
            sqlBuild.AppendFormat(operateSql, properties.Key.TableName);
            if (model != null)
                switch (operate)
                {
                    case Operate.SELECT:
                        // A model with no property set gives no condition and no WHERE, so it
                        // selects every row too.
                        var conditions = PrepareSQL<T>(model, pams, (colName, value) => string.Format("{0}=@{1}", colName, value), parms, true);
                        if (conditions.Count > 0)
                            sqlBuild.AppendFormat("\r\n WHERE ");
                        sqlBuild.Append(string.Join(" and ", conditions));
                        break;
                    case Operate.INSERT:
                        // Identity columns are left out so the database generates their values;
                        // the column list is built by PrepareSQL too, into parameters that are
                        // dropped, so null properties are left out of both lists alike.
                        var insertColumns = pams.Where(c => !c.Value.IsIdentity).ToDictionary(c => c.Key, c => c.Value);
                        sqlBuild.AppendFormat("({0})", string.Join(",", PrepareSQL<T>(model, insertColumns, (colName, value) => colName, new LinkedList<DbParameter>())));
                        sqlBuild.AppendFormat("\r\n VALUES({0})", string.Join(",", PrepareSQL<T>(model, insertColumns, (colName, value) => string.Format("@{0}", value), parms)));
                        break;
                    case Operate.UPDATE:
                        // SET parameters are added before the WHERE key parameters. Keys are
                        // excluded from SET, so no parameter name is added twice.
                        sqlBuild.AppendFormat(" SET {0}", string.Join(",", PrepareSQL<T>(model, pams.Where(c => !c.Value.IsIdentity && !c.Value.IsPrimaryKey).ToDictionary(c => c.Key, c => c.Value), (colName, proName) => string.Format("{0}=@{1}", colName, proName), parms, true)));
                        var primaryKey = GetPrimaryKey(properties.Value);
                        sqlBuild.AppendFormat(" WHERE {0}", string.Join(" and ", PrepareSQL<T>(model, primaryKey, (colName, proName) => string.Format("{0}=@{1}", colName, proName), parms)));
                        break;
                    case Operate.DELETE:
                        sqlBuild.Append("\r\n WHERE ");
                        sqlBuild.Append(string.Join(" and ", PrepareSQL<T>(model, pams, (colName, proName) => string.Format("{0}=@{1}", colName, proName), parms, true)));
                        break;
                }

            // The property-to-column map is what Select uses to read each property from its
            // prefixed column.
            return new Tuple<string, DbParameter[], Dictionary<string, string>>(sqlBuild.ToString(), parms.ToArray(), pams.ToDictionary(c => c.Key, c => c.Value == null ? c.Key : c.Value.ColumnName));
        }

        static LinkedList<string> PrepareSQL<T>(T model, Dictionary<string, ColumnAttribute> pmc, Func<string, string, string> condFormat, LinkedList<DbParameter> parms, bool skipDefault = false)
        {
            var cond = new LinkedList<string>();
            foreach (string key in pmc.Keys)
            {
                // Null property values are skipped, so only set properties become columns or
                // conditions. Value-type properties are never null; with skipDefault those left at
                // their default (0, false) count as not set, while a Nullable set to 0 still
                // counts. Each parameter is named after the property, not the column.
                PropertyInfo property = model.GetType().GetProperty(key);
                object v = property.GetValue(model);
                if (v == null)
                    continue;
                if (skipDefault && property.PropertyType.IsValueType && v.Equals(Activator.CreateInstance(property.PropertyType)))
                    continue;
                // With a null format only the parameter is added and no fragment is returned.
                if (condFormat != null)
                    cond.AddLast(condFormat(pmc[key].ColumnName, key));
                parms.AddLast(SqlContext.GetInstance().CreateParameter(string.Format("@{0}", key), v));
            }
            return cond;
        }

    }

    /// <summary>
    /// Picks the branch OperateSQL takes to build the statement body after the prefix.
    /// </summary>
    enum Operate
    {
        SELECT = 1,
        INSERT = 2,
        UPDATE = 3,
        DELETE = 4
    }
}
