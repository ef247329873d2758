// Stand-in for System.Data.SqlClient: SQL Server can't be had here, so DAO's SQL runs unchanged on
// PostgreSQL through Npgsql. Only the members that DAO calls are here. Where PostgreSQL differs from
// SQL Server, this side gives SQL Server's behaviour (see also sqlserver.sql beside this file).
extern alias sysdata;
using System;
using System.Collections.Generic;
using Npgsql;
using NpgsqlTypes;
using DbConnectionStringBuilder = sysdata::System.Data.Common.DbConnectionStringBuilder;

namespace System.Data.SqlClient
{
    public class SqlException : Exception
    {
        public SqlException(string message, Exception inner) : base(message, inner)
        {
        }

        internal static T Wrap<T>(Func<T> call)
        {
            try
            {
                return call();
            }
            catch (NpgsqlException ex)
            {
                throw new SqlException(ex.Message, ex);
            }
        }
    }

    public class SqlConnection
    {
        private static readonly Dictionary<string, string> Keys = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            {"Data Source", "Host"}, {"Server", "Host"}, {"Initial Catalog", "Database"}, {"Database", "Database"},
            {"User ID", "Username"}, {"Password", "Password"}
        };

        internal readonly NpgsqlConnection Connection;

        public SqlConnection(string connectionString)
        {
            var sqlServer = new DbConnectionStringBuilder {ConnectionString = connectionString};
            var postgres = new NpgsqlConnectionStringBuilder();
            // Keys outside the table are dropped silently, whereas SqlClient rejects unsupported
            // keywords and honours the others, such as a timeout.
            foreach (string key in sqlServer.Keys)
            {
                if (Keys.ContainsKey(key))
                {
                    postgres[Keys[key]] = sqlServer[key];
                }
            }
            Connection = new NpgsqlConnection(postgres.ConnectionString);
        }

        public void Open()
        {
            SqlException.Wrap(() => { Connection.Open(); return 0; });
        }

        public void Close()
        {
            Connection.Close();
        }
    }

    public class SqlParameter
    {
        public string ParameterName { get; }
        public object Value { get; }

        public SqlParameter(string parameterName, object value)
        {
            ParameterName = parameterName;
            Value = value;
        }
    }

    public class SqlCommand
    {
        private readonly string _commandText;
        private readonly SqlConnection _connection;

        public List<SqlParameter> Parameters { get; } = new List<SqlParameter>();

        public SqlCommand(string commandText, SqlConnection connection)
        {
            _commandText = commandText;
            _connection = connection;
        }

        private NpgsqlCommand Command()
        {
            var command = new NpgsqlCommand(_commandText, _connection.Connection);
            foreach (var parameter in Parameters)
            {
                // As with SqlClient, a null value counts as a parameter that was not supplied.
                if (parameter.Value == null)
                {
                    throw new SqlException("The parameterized query expects the parameter '" +
                                           parameter.ParameterName + "', which was not supplied.", null);
                }
                // Text goes untyped, so that PostgreSQL converts it to the column's type as SQL Server does.
                if (parameter.Value is string || parameter.Value is char)
                {
                    command.Parameters.Add(new NpgsqlParameter(parameter.ParameterName, NpgsqlDbType.Unknown)
                        {Value = parameter.Value.ToString()});
                }
                else
                {
                    command.Parameters.Add(new NpgsqlParameter(parameter.ParameterName, parameter.Value));
                }
            }
            return command;
        }

        public int ExecuteNonQuery()
        {
            return SqlException.Wrap(() => Command().ExecuteNonQuery());
        }

        public object ExecuteScalar()
        {
            // SQL Server's COUNT is an int, PostgreSQL's a bigint.
            var value = SqlException.Wrap(() => Command().ExecuteScalar());
            // Any bigint result, not only a COUNT, becomes an int here, and Convert.ToInt32 throws
            // OverflowException past Int32.MaxValue; SqlClient returns a long for a bigint column.
            return value is long ? (object) Convert.ToInt32(value) : value;
        }

        public SqlDataReader ExecuteReader()
        {
            return new SqlDataReader(SqlException.Wrap(() => Command().ExecuteReader()));
        }
    }

    public class SqlDataReader
    {
        private readonly NpgsqlDataReader _reader;

        internal SqlDataReader(NpgsqlDataReader reader)
        {
            _reader = reader;
        }

        public bool Read()
        {
            return SqlException.Wrap(() => _reader.Read());
        }

        public object this[string name] => _reader[name];
    }
}
