// Stands in for Borland's data provider (BDP), which no registry serves: only the members that
// src/System.cs calls, written from those callers, handing on to FirebirdClient.
namespace Borland.Data.Provider
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using FirebirdSql.Data.FirebirdClient;

    /// <summary>
    /// Opens Firebird connections from BDP-style settings and runs commands on them. Open joins the
    /// connection string and options, splits them into case-insensitive name=value pairs, and maps
    /// database HOST:PATH, username, password, sqldialect and rolename onto an
    /// FbConnectionStringBuilder. Every execute and Prepare call first points the wrapped FbCommand
    /// at the BdpConnection's FbConnection, which stays null until that connection's Open has run.
    /// </summary>
    public class BdpConnection
    {
        public string ConnectionString;
        public string ConnectionOptions;
        internal FbConnection FbConnection;

        // Opens the database=HOST:PATH of the connection string as its username, with the options' dialect and role.
        public void Open()
        {
            Dictionary<string, string> settings = Settings(this.ConnectionString + ";" + this.ConnectionOptions);
            string database = settings["database"];
            int colon = database.IndexOf(':');
            FbConnectionStringBuilder builder = new FbConnectionStringBuilder();
            builder.DataSource = database.Substring(0, colon);
            builder.Database = database.Substring(colon + 1);
            builder.UserID = settings["username"];
            builder.Password = settings["password"];
            builder.Dialect = int.Parse(settings["sqldialect"]);
            builder.Role = settings["rolename"];
            this.FbConnection = new FbConnection(builder.ConnectionString);
            this.FbConnection.Open();
        }

        public void Close()
        {
            if (this.FbConnection != null)
            {
                this.FbConnection.Close();
            }
        }

        private static Dictionary<string, string> Settings(string text)
        {
            Dictionary<string, string> settings = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (string setting in text.Split(';'))
            {
                int equals = setting.IndexOf('=');
                if (equals > 0)
                {
                    settings[setting.Substring(0, equals).Trim()] = setting.Substring(equals + 1);
                }
            }
            return settings;
        }
    }

    // Runs its CommandText, with its ? parameters, on its connection.
    public class BdpCommand : IDbCommand
    {
        private readonly FbCommand command = new FbCommand();
        public string CommandOptions;
        public int ParameterCount;
        public string SchemaName;
        public BdpConnection Connection;

        public string CommandText
        {
            get { return this.command.CommandText; }
            set { this.command.CommandText = value; }
        }

        public CommandType CommandType
        {
            get { return this.command.CommandType; }
            set { this.command.CommandType = value; }
        }

        public int CommandTimeout
        {
            get { return this.command.CommandTimeout; }
            set { this.command.CommandTimeout = value; }
        }

        public IDbTransaction Transaction
        {
            get { return this.command.Transaction; }
            set { this.command.Transaction = (FbTransaction)value; }
        }

        public UpdateRowSource UpdatedRowSource
        {
            get { return this.command.UpdatedRowSource; }
            set { this.command.UpdatedRowSource = value; }
        }

        public IDataParameterCollection Parameters
        {
            get { return this.command.Parameters; }
        }

        IDbConnection IDbCommand.Connection
        {
            get { return this.Connection.FbConnection; }
            set { throw new NotSupportedException("A BdpCommand runs on a BdpConnection."); }
        }

        public IDbDataParameter CreateParameter()
        {
            return this.command.CreateParameter();
        }

        public object ExecuteScalar()
        {
            return this.Connected().ExecuteScalar();
        }

        public int ExecuteNonQuery()
        {
            return this.Connected().ExecuteNonQuery();
        }

        public IDataReader ExecuteReader()
        {
            return this.Connected().ExecuteReader();
        }

        public IDataReader ExecuteReader(CommandBehavior behavior)
        {
            return this.Connected().ExecuteReader(behavior);
        }

        public void Prepare()
        {
            this.Connected().Prepare();
        }

        public void Cancel()
        {
            this.command.Cancel();
        }

        public void Dispose()
        {
            this.command.Dispose();
        }

        private FbCommand Connected()
        {
            this.command.Connection = this.Connection.FbConnection;
            return this.command;
        }
    }
}
