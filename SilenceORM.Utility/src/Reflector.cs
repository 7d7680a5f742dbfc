/*
 * Describes a model type by reflection: the type's TableAttribute paired with one name/type/column
 * tuple per public instance property. Each call builds a new list and caches nothing.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using SilenceORM.TableConfig;

namespace SilenceORM.Utility
{
    public class Reflector
    {
        public static KeyValuePair<TableAttribute, IList<Tuple<string, Type, ColumnAttribute>>> GetPropertiesForModel<T>() where T: new()
        {
            KeyValuePair<TableAttribute, IList<Tuple<string, Type, ColumnAttribute>>> result;
            Type type = typeof(T);

            TableAttribute table = type.GetCustomAttribute<TableAttribute>();

            // Without a TableAttribute the table is named after the type, so a class `User` yields
            // `TableAttribute("User", "")`.
            if (table == null)
                table = new TableAttribute(type.Name, "");

            result = new KeyValuePair<TableAttribute, IList<Tuple<string, Type, ColumnAttribute>>>(table, new List<Tuple<string, Type, ColumnAttribute>>());
            // Inherited public instance properties are included too, and static or non-public ones
            // are not.
            PropertyInfo[] properties = type.GetProperties(BindingFlags.Instance | BindingFlags.Public);

            foreach(PropertyInfo property in properties)
            {
                Tuple<string, Type, ColumnAttribute> tup = null;
                ColumnAttribute column = property.GetCustomAttribute<ColumnAttribute>();

                // Properties without a ColumnAttribute still get an entry, with a null third item.
                if (column == null)
                {
                    tup = new Tuple<string, Type, ColumnAttribute>(property.Name, property.PropertyType, null);
                }
                else
                {
                    tup = new Tuple<string, Type, ColumnAttribute>(property.Name, property.PropertyType, column);
                }

                result.Value.Add(tup);
            }

            return result;

        }
    }
}
