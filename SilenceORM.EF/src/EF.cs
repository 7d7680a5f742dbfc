using SilenceORM.DbUtility;
using SilenceORM.CommonUtility;
using SilenceORM.TableConfig;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Reflection;
using System.Text;

namespace SilenceORM.EF
{
    /// <summary>
    /// 操作类型
    /// </summary>
    enum Operate
    {
        /// <summary>
        /// 查询
        /// </summary>
        SELECT = 1,
        /// <summary>
        /// 新增
        /// </summary>
        INSERT,
        /// <summary>
        /// 修改
        /// </summary>
        UPDATE,
        /// <summary>
        /// 删除
        /// </summary>
        DELETE
    }

    public class EFContext
    {
        /// <summary>
        /// 查询
        /// </summary>
        /// <typeparam name="T">实体类</typeparam>
        /// <param name="condition">查询条件</param>
        /// <returns></returns>
        public static IList<T> Select<T>(T condition)where T:new()
        {
            var splitParm = EFToSQL<T>.OperateSQL(condition, Operate.SELECT, "SELECT * FROM {0}");
            using (IDataReader dr = SqlContext.GetInstance().ExecuteDataReader(splitParm.Item1, splitParm.Item2))
            {
                List<T> models = new List<T>();
                while (dr.Read())
                {
                    var model = new T();
                    foreach (var pmc in splitParm.Item3.Keys)
                    {
                        // DBNull is skipped so that assigning it to a property does not throw; the
                        // property keeps its default value.
                        if (dr[splitParm.Item3[pmc]] != DBNull.Value)//防止接收的实体类型和查询字段的类型不匹配
                            model.GetType().InvokeMember(pmc, BindingFlags.SetProperty, null, model, new object[] { dr[splitParm.Item3[pmc]] });
                    }
                    models.Add(model);
                }
                return models;
            }
        }

        /// <summary>
        /// 新增
        /// </summary>
        /// <typeparam name="T">实体类</typeparam>
        /// <param name="model">要新增的实体类型</param>
        /// <returns></returns>
        public static int Insert<T>(T model) where T : new()
        {
            if (model == null) throw new ArgumentNullException(nameof(model));
            var splitParm = EFToSQL<T>.OperateSQL(model, Operate.INSERT, "INSERT INTO {0}");

            return SqlContext.GetInstance().ExecuteNonQuery(splitParm.Item1, splitParm.Item2);
        }

        /// <summary>
        /// 修改
        /// </summary>
        /// <typeparam name="T">实体类</typeparam>
        /// <param name="model">要修改的实体</param>
        /// <returns></returns>
        public static int Update<T>(T model) where T : new()
        {
            if (model == null) throw new ArgumentNullException(nameof(model));
            var splitParm = EFToSQL<T>.OperateSQL(model, Operate.UPDATE, "UPDATE {0}");

            return SqlContext.GetInstance().ExecuteNonQuery(splitParm.Item1, splitParm.Item2);
        }

        /// <summary>
        /// 删除
        /// </summary>
        /// <typeparam name="T">实体类</typeparam>
        /// <param name="condition">要删除的条件</param>
        /// <returns></returns>
        public static int Delete<T>(T condition) where T : new()
        {
            if (condition == null) throw new ArgumentNullException(nameof(condition));
            var splitParm = EFToSQL<T>.OperateSQL(condition, Operate.DELETE, "DELETE FROM {0}");

            return SqlContext.GetInstance().ExecuteNonQuery(splitParm.Item1, splitParm.Item2);
        }
    }

    internal static class EFToSQL<T> where T:new()
    {
        //缓存已使用实体类的配置信息
        static ConcurrentDictionary<Type, KeyValuePair<TableAttribute, Dictionary<string, ColumnAttribute>>> caches =
            new ConcurrentDictionary<Type, KeyValuePair<TableAttribute, Dictionary<string, ColumnAttribute>>>();

        internal static Tuple<string, DbParameter[], Dictionary<string, string>>
            OperateSQL(T model, Operate operate, string operateSql)
        {
            //获取配置信息并转换
            var info = GetCache(model);
            // The mapped column names are copies; the ColumnAttribute objects stored in the cache
            // are left as they are.
            Dictionary<string, ColumnAttribute> propertyMappingColumns = GetPropertyMappColumn(info.Key.Prefix, info.Value);

            //获取SQL
            StringBuilder sqlBuilder = new StringBuilder(100);
            LinkedList<DbParameter> parms = new LinkedList<DbParameter>();
            sqlBuilder.AppendFormat(operateSql, info.Key.TableName);
            // A null model produces only the bare statement, with no clauses and no parameters.
            if (model != null)
            {
                switch (operate)
                {
                    case Operate.SELECT:
                        SelectSQL(model, propertyMappingColumns, sqlBuilder, parms);
                        break;
                    case Operate.INSERT:
                        InsertSQL(model, propertyMappingColumns, sqlBuilder, parms);
                        break;
                    case Operate.UPDATE:
                        UpdateSQL(model, propertyMappingColumns, sqlBuilder, parms);
                        break;
                    case Operate.DELETE:
                        DeleteSQL(model, propertyMappingColumns, sqlBuilder, parms);
                        break;
                }
            }

            return Tuple.Create<string, DbParameter[], Dictionary<string, string>>(
                sqlBuilder.ToString(),
                parms.ToArray(),
                   propertyMappingColumns.ToDictionary(c => c.Key, c => c.Value == null ? c.Key : c.Value.ColumnName)
                );
        }

        /// <summary>
        /// 将实体类的字段替换为配置文件的列名后返回
        /// </summary>
        /// <param name="prefix">列名前缀</param>
        /// <param name="properties">实体类的配置信息</param>
        /// <returns></returns>
        private static Dictionary<string, ColumnAttribute> GetPropertyMappColumn(string prefix,
            Dictionary<string, ColumnAttribute> properties)
        {
            // Copies are returned, so the cached mapping keeps its own column names and a reused
            // mapping gets the prefix once: with prefix "t_" and property "Id", always "t_Id".
            return properties.ToDictionary(c => c.Key, c => new ColumnAttribute(string.Format("{0}{1}", prefix, c.Value.ColumnName ?? c.Key))
            {
                IsPrimaryKey = c.Value.IsPrimaryKey,
                IsIdentity = c.Value.IsIdentity
            });
        }

        /// <summary>
        /// 获取主键
        /// </summary>
        /// <param name="properties">实体类的配置信息</param>
        /// <returns></returns>
        private static Dictionary<string,ColumnAttribute> GetPrimaryKey(Dictionary<string, ColumnAttribute> properties)
        {
            return properties.Where(c=>c.Value.IsPrimaryKey).ToDictionary(c => c.Key, c => c.Value);
        }

        /// <summary>
        /// 查询
        /// </summary>
        /// <param name="model">实体类</param>
        /// <param name="pmc">实体类的配置信息</param>
        /// <param name="sql">要构建的SQL</param>
        /// <param name="parms">要构建的参数</param>
        private static void SelectSQL(T model, Dictionary<string, ColumnAttribute> pmc
            , StringBuilder sql, LinkedList<DbParameter> parms)
        {
            var retInfo = ProvieParameter(model, pmc, (colName, value) => $"{colName}=@{value}", parms, true);
            // With no property set there is no condition and no WHERE, so every row is selected.
            if (retInfo.Item2.Count > 0) sql.Append("\r\n WHERE ");
            sql.Append(string.Join(" and ", retInfo.Item2));
        }

        /// <summary>
        /// 删除
        /// </summary>
        /// <param name="model">实体类</param>
        /// <param name="pmc">实体类的配置信息</param>
        /// <param name="sql">要构建的SQL</param>
        /// <param name="parms">要构建的参数</param>
        private static void DeleteSQL(T model, Dictionary<string, ColumnAttribute> pmc
            , StringBuilder sql, LinkedList<DbParameter> parms)
        {
            // Only primary key properties that are non-null form the condition, so the delete
            // targets rows matching those key values.
            var retInfo = ProvieParameter(model, pmc.Where(c => c.Value.IsPrimaryKey).ToDictionary(c => c.Key, c => c.Value)
                , (colName, value) => $"{colName}=@{value}", parms);
            sql.Append("\r\n WHERE ");
            sql.Append(string.Join(" and ", retInfo.Item2));
        }

        /// <summary>
        /// 插入
        /// </summary>
        /// <param name="model">实体类</param>
        /// <param name="pmc">实体类的配置信息</param>
        /// <param name="sql">要构建的SQL</param>
        /// <param name="parms">要构建的参数</param>
        private static void InsertSQL(T model, Dictionary<string, ColumnAttribute> pmc
            , StringBuilder sql, LinkedList<DbParameter> parms)
        {
            // Identity columns are left out so the database generates them; Item1 lists property
            // names, whose mapped column names make the column list.
            var retInfo = ProvieParameter(model, pmc.Where(c => !c.Value.IsIdentity).ToDictionary(c => c.Key, c => c.Value)
                , (colName, value) => $"@{value}", parms);
            sql.AppendFormat("({0})", string.Join(",", retInfo.Item1.Select(c => pmc[c].ColumnName)));
            sql.AppendFormat("\r\n VALUES({0})", string.Join(",", retInfo.Item2));
        }

        /// <summary>
        /// 修改
        /// </summary>
        /// <param name="model">实体类</param>
        /// <param name="pmc">实体类的配置信息</param>
        /// <param name="sql">要构建的SQL</param>
        /// <param name="parms">要构建的参数</param>
        private static void UpdateSQL(T model, Dictionary<string, ColumnAttribute> pmc
            , StringBuilder sql, LinkedList<DbParameter> parms)
        {
            //set语句只更新非主键字段
            var retInfo = ProvieParameter(model, pmc.Where(c => !c.Value.IsIdentity && !c.Value.IsPrimaryKey).ToDictionary(c => c.Key, c => c.Value)
                , (colName, proName) => $"{colName}=@{proName}", parms, true);
            // SET covers only non-key, non-identity properties that are set, so nulls and value
            // types left at their default leave the stored value unchanged.
            sql.AppendFormat(" SET {0}", string.Join(",", retInfo.Item2));
            //where语句只更新主键字段
            var primaryKeyInfo = GetPrimaryKey(pmc);//防止修改多条 
            // The WHERE clause uses only primary keys, which confines the update to the row with
            // these key values.
            var whereRetInfo = ProvieParameter(model, primaryKeyInfo, (colName, proName) => $"{colName}=@{proName}", parms);
            sql.AppendFormat(" WHERE {0}", string.Join(" and ", whereRetInfo.Item2));
        }

        /// <summary>
        /// 构建SQL
        /// </summary>
        /// <param name="model">实体类</param>
        /// <param name="pmc">实体类的配置信息</param>
        /// <param name="condFormat">SQL的格式化规则</param>
        /// <param name="parms">要构建的参数</param>
        /// <param name="skipDefault">值类型属性为默认值(0、false)时视为未设置</param>
        /// <returns></returns>
        private static Tuple<LinkedList<string>,LinkedList<string>> ProvieParameter(T model,
            Dictionary<string, ColumnAttribute> pmc, Func<string, string, string> condFormat, LinkedList<DbParameter> parms, bool skipDefault = false)
        {
            LinkedList<string> pms = new LinkedList<string>(), tmpSql = new LinkedList<string>();
            foreach (var pmKey in pmc.Keys)
            {
              var property = model.GetType().GetProperty(pmKey);
              var val = property.GetValue(model);
              // Null-valued properties are skipped, so they contribute no column, condition or
              // parameter; with skipDefault so are non-nullable value types left at their default,
              // which a new model cannot leave unset. A Nullable set to 0 still counts.
              if (val == null) continue;//只更新不为NULL的值
              if (skipDefault && property.PropertyType.IsValueType && val.Equals(Activator.CreateInstance(property.PropertyType))) continue;
                pms.AddLast(pmKey);
                // condFormat receives the column name and the property name, so a property "Id"
                // with column "t_Id" becomes "t_Id=@Id".
                if (condFormat != null) tmpSql.AddLast(condFormat(pmc[pmKey].ColumnName, pmKey));
                parms.AddLast(SqlContext.GetInstance()
                    .CreateParameter(string.Format("@{0}", pmKey), val));
            }
            return new Tuple<LinkedList<string>,LinkedList<string>>(pms, tmpSql);
        }

        /// <summary>
        /// 从缓存中获取实体的配置信息
        /// 没有则添加到缓存
        /// </summary>
        /// <param name="model">实体类</param>
        /// <returns></returns>
        private static KeyValuePair<TableAttribute, Dictionary<string, ColumnAttribute>> GetCache(T model)
        {
            // The mapping is cached by type, so every model of T, and a null one, shares it.
            KeyValuePair<TableAttribute, Dictionary<string, ColumnAttribute>> configInfo;
            caches.TryGetValue(typeof(T), out configInfo);

            // A missing key leaves configInfo as the default pair, whose Key and Value are both
            // null, so comparing with default distinguishes "not cached" from a cached mapping.
            if (!configInfo.Equals(default(KeyValuePair<TableAttribute, Dictionary<string, ColumnAttribute>>)))
            {
                return caches[typeof(T)];
            }
            else
            {
                // Each miss stores a freshly built mapping.
                caches[typeof(T)] = ReflectorHelper.GetPropertiesForModel<T>();
                return caches[typeof(T)];
            }
        }
    }
}
