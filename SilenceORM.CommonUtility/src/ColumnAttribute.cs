using System;

namespace SilenceORM.TableConfig
{
    /// <summary>
    /// Maps a property to a column; without a ColumnName the property's name is used.
    /// </summary>
    public class ColumnAttribute : Attribute
    {
        public ColumnAttribute()
        {

        }

        public ColumnAttribute(string columnName)
        {
            this.ColumnName = columnName;
        }

        public string ColumnName { get; set; }

        public bool IsPrimaryKey { get; set; }

        public bool IsIdentity { get; set; }
    }
}
