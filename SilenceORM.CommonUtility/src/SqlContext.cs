using Npgsql;
using System;
using System.Data;
using System.Data.Common;

namespace SilenceORM.DbUtility
{
    /// <summary>
    /// Runs the SQL that both fronts build. SQL Server is not on these machines, so PostgreSQL
    /// stands in for it through Npgsql; the connection string is read from SILENCEORM_CONNECTION.
    /// </summary>
    public class SqlContext
    {
        private static readonly SqlContext instance = new SqlContext();

        private readonly string connectionString = Environment.GetEnvironmentVariable("SILENCEORM_CONNECTION");

        public static SqlContext GetInstance()
        {
            return instance;
        }

        /// <summary>
        /// The reader closes its connection when it is disposed.
        /// </summary>
        public IDataReader ExecuteDataReader(string sql, DbParameter[] parms)
        {
            NpgsqlConnection connection = new NpgsqlConnection(connectionString);
            try
            {
                NpgsqlCommand command = new NpgsqlCommand(sql, connection);
                command.Parameters.AddRange(parms);
                connection.Open();
                return command.ExecuteReader(CommandBehavior.CloseConnection);
            }
            catch
            {
                connection.Dispose();
                throw;
            }
        }

        /// <summary>
        /// Returns the number of rows affected.
        /// </summary>
        public int ExecuteNonQuery(string sql, DbParameter[] parms)
        {
            using (NpgsqlConnection connection = new NpgsqlConnection(connectionString))
            using (NpgsqlCommand command = new NpgsqlCommand(sql, connection))
            {
                command.Parameters.AddRange(parms);
                connection.Open();
                return command.ExecuteNonQuery();
            }
        }

        public DbParameter CreateParameter(string name, object value)
        {
            return new NpgsqlParameter(name, value);
        }
    }
}
