// Replacement of System.Data.SqlServerCe (SQL Server Compact is not served): connection, command,
// parameters and data reader with only the members the parts call, handing the work to SQLite
// (Microsoft.Data.Sqlite over the system's sqlite3 library). "Data Source" names the database file;
// |DataDirectory| stands for the program's folder, as in SQL Server Compact. A database file that does
// not exist yet is created from the SQL script of the same name with the extension .sql beside it.
using System.Data.Common;
using System.IO;
using Microsoft.Data.Sqlite;

namespace System.Data.SqlServerCe
{
    public sealed class SqlCeConnection : IDisposable
    {
        internal readonly SqliteConnection Inner;
        private readonly string file;

        public SqlCeConnection(string connectionString)
        {
            var cs = new DbConnectionStringBuilder { ConnectionString = connectionString };
            string source = (string)cs["Data Source"];
            if (source.StartsWith("|DataDirectory|", StringComparison.OrdinalIgnoreCase))
            {
                string dir = AppDomain.CurrentDomain.GetData("DataDirectory") as string ?? AppDomain.CurrentDomain.BaseDirectory;
                source = Path.Combine(dir, source.Substring("|DataDirectory|".Length).TrimStart('\\', '/'));
            }
            file = source;
            Inner = new SqliteConnection(new SqliteConnectionStringBuilder { DataSource = file }.ToString());
        }

        public void Open()
        {
            bool create = !File.Exists(file);
            Inner.Open();
            string script = Path.ChangeExtension(file, ".sql");
            if (create && File.Exists(script))
            {
                using (var cmd = Inner.CreateCommand())
                {
                    cmd.CommandText = File.ReadAllText(script);
                    cmd.ExecuteNonQuery();
                }
            }
        }

        public void Close()
        {
            Inner.Close();
        }

        public void Dispose()
        {
            Inner.Dispose();
        }
    }

    public sealed class SqlCeCommand : IDisposable
    {
        private readonly SqliteCommand inner;

        public SqlCeCommand(string commandText, SqlCeConnection connection)
        {
            inner = new SqliteCommand(commandText, connection.Inner);
            Parameters = new SqlCeParameterCollection(inner.Parameters);
        }

        public SqlCeParameterCollection Parameters { get; private set; }

        public CommandType CommandType
        {
            get { return inner.CommandType; }
            set { inner.CommandType = value; }
        }

        public int ExecuteNonQuery()
        {
            return inner.ExecuteNonQuery();
        }

        public SqlCeDataReader ExecuteReader()
        {
            return new SqlCeDataReader(inner.ExecuteReader());
        }

        public void Dispose()
        {
            inner.Dispose();
        }
    }

    public sealed class SqlCeParameterCollection
    {
        private readonly SqliteParameterCollection inner;

        internal SqlCeParameterCollection(SqliteParameterCollection inner)
        {
            this.inner = inner;
        }

        public DbParameter AddWithValue(string parameterName, object value)
        {
            return inner.AddWithValue(parameterName, value);
        }
    }

    public sealed class SqlCeDataReader
    {
        private readonly SqliteDataReader inner;

        internal SqlCeDataReader(SqliteDataReader inner)
        {
            this.inner = inner;
        }

        public bool Read()
        {
            return inner.Read();
        }

        /// <summary>
        /// A DATETIME column is handed out as DateTime, as SQL Server Compact does; SQLite keeps it as text.
        /// </summary>
        public object this[string name]
        {
            get
            {
                int i = inner.GetOrdinal(name);
                if (!inner.IsDBNull(i) && string.Equals(inner.GetDataTypeName(i), "DATETIME", StringComparison.OrdinalIgnoreCase))
                    return inner.GetDateTime(i);
                return inner.GetValue(i);
            }
        }

        public string GetString(int i)
        {
            return inner.GetString(i);
        }

        public int GetInt32(int i)
        {
            return inner.GetInt32(i);
        }

        public void Close()
        {
            inner.Close();
        }
    }
}
