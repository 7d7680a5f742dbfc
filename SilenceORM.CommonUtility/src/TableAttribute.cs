using System;

namespace SilenceORM.TableConfig
{
    /// <summary>
    /// Maps a class to a table; Prefix is put before each of its column names.
    /// </summary>
    public class TableAttribute : Attribute
    {
        public TableAttribute()
        {

        }

        public TableAttribute(string tableName, string prefix)
        {
            this.TableName = tableName;
            this.Prefix = prefix;
        }

        public string TableName { get; set; }

        public string Prefix { get; set; }
    }
}
