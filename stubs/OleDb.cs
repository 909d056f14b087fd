// Stand-in for the System.Data.OleDb classes that WebLib uses (Mono has no OleDb, and there is no Jet
// engine here): the connection string's Data Source is opened as a SQLite database through
// Mono.Data.Sqlite, and "?" parameters pass through in order. Only what WebLib calls.
using Mono.Data.Sqlite;
using System.Data.Common;
using System.IO;

namespace System.Data.OleDb
{
    public class OleDbConnection
    {
        private string dataSource;

        internal SqliteConnection Connection { get; private set; }

        public OleDbConnection(string connectionString)
        {
            DbConnectionStringBuilder builder = new DbConnectionStringBuilder();
            builder.ConnectionString = connectionString;
            dataSource = builder["Data Source"].ToString().Replace('\\', Path.DirectorySeparatorChar);
        }

        /// <summary>Opens the database; a missing file is an error, never a new empty database.</summary>
        public void Open()
        {
            if (!File.Exists(dataSource))
                throw new OleDbException("Could not find file '" + dataSource + "'.");
            Connection = new SqliteConnection("Data Source=" + dataSource);
            Connection.Open();
        }
    }

    public class OleDbCommand
    {
        private SqliteCommand command;

        public OleDbCommand(string cmdText, OleDbConnection connection)
        {
            command = new SqliteCommand(cmdText, connection.Connection);
            Parameters = new OleDbParameterCollection(command.Parameters);
        }

        public OleDbParameterCollection Parameters { get; }

        public OleDbDataReader ExecuteReader()
        {
            return new OleDbDataReader(command.ExecuteReader());
        }

        public int ExecuteNonQuery()
        {
            return command.ExecuteNonQuery();
        }
    }

    public class OleDbParameterCollection
    {
        private SqliteParameterCollection parameters;

        internal OleDbParameterCollection(SqliteParameterCollection sqliteParameters)
        {
            parameters = sqliteParameters;
        }

        /// <summary>OleDb binds by position, so the name is not used.</summary>
        public void AddWithValue(string parameterName, object value)
        {
            parameters.Add(new SqliteParameter { Value = value });
        }
    }

    public class OleDbDataReader
    {
        private SqliteDataReader reader;

        internal OleDbDataReader(SqliteDataReader sqliteReader)
        {
            reader = sqliteReader;
        }

        public bool Read() { return reader.Read(); }
        public object GetValue(int ordinal) { return reader.GetValue(ordinal); }
        public void Close() { reader.Close(); }
    }

    public class OleDbError
    {
        internal OleDbError(string message)
        {
            Message = message;
        }

        public string Message { get; }
    }

    public class OleDbException : Exception
    {
        internal OleDbException(string message) : base(message)
        {
            Errors = new OleDbError[] { new OleDbError(message) };
        }

        public OleDbError[] Errors { get; }
    }
}
