/*
 * Builds a mapping description for model type T: its table attribute, or a default one, paired
 * with a dictionary that maps public instance property names to column attributes.
 */
using SilenceORM.TableConfig;
using System;
using System.Reflection;
using System.Collections.Generic;

namespace SilenceORM.CommonUtility
{
    public class ReflectorHelper
    {
        public static KeyValuePair<TableAttribute, Dictionary<string, ColumnAttribute>> GetPropertiesForModel<T>() where T : new()
        {
            Type type = typeof(T);

            TableAttribute tableConfig = type.GetCustomAttribute<TableAttribute>();

            // Without a table attribute, the type name becomes the table name; for example, class
            // Order maps to table Order.
            if (tableConfig == null)
                tableConfig = new TableAttribute(type.Name, "");

            var Result = new KeyValuePair<TableAttribute, Dictionary<string, ColumnAttribute>>(tableConfig, new Dictionary<string, ColumnAttribute>());

            foreach (PropertyInfo property in type.GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                if (property.GetType().IsClass)
                {
                    ColumnAttribute columnConfig = property.GetCustomAttribute<ColumnAttribute>();
                    // Properties without a column attribute get one named after the property.
                    Result.Value.Add(property.Name, columnConfig ?? new ColumnAttribute(property.Name));
                }
            }

            return Result;
        }
    }
}
