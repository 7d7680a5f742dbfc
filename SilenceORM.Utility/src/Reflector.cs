using System;
using System.Collections.Generic;
using System.Reflection;
using SilenceORM.TableConfig;

namespace SilenceORM.Utility
{
    public class Reflector
    {
        /// <summary>
        /// The new() constraint is never used here.
        /// </summary>
        public static KeyValuePair<TableAttribute, IList<Tuple<string, Type, ColumnAttribute>>> GetPropertiesForModel<T>() where T: new()
        {
            KeyValuePair<TableAttribute, IList<Tuple<string, Type, ColumnAttribute>>> rList;
            Type m = typeof(T);

            // GetCustomAttribute returns null when T declares no TableAttribute; a default named
            // after the class is then built, so the returned key is never null.
            TableAttribute table = m.GetCustomAttribute<TableAttribute>();

            if (table == null)
                table = new TableAttribute(m.Name, "");

            rList = new KeyValuePair<TableAttribute, IList<Tuple<string, Type, ColumnAttribute>>>(table, new List<Tuple<string, Type, ColumnAttribute>>());
            // Only public instance properties are listed; static and non-public ones are skipped.
            PropertyInfo[] mProperties = m.GetProperties(BindingFlags.Instance | BindingFlags.Public);

            foreach(PropertyInfo mProperty in mProperties)
            {
                Tuple<string, Type, ColumnAttribute> tup = null;
                ColumnAttribute mColumn = mProperty.GetCustomAttribute<ColumnAttribute>();

                // A property without a column mapping still gets an entry, with null as its third
                // item.
                if (mColumn == null)
                {
                    tup = new Tuple<string, Type, ColumnAttribute>(mProperty.Name, mProperty.PropertyType, null);
                }
                else
                {
                    tup = new Tuple<string, Type, ColumnAttribute>(mProperty.Name, mProperty.PropertyType, mColumn);
                }

                rList.Value.Add(tup);
            }

            return rList;

        }
    }
}
