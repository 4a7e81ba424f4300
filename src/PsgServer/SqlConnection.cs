using System;
using System.Data.Odbc;

namespace PsgServer
{
    /// <summary>
    /// The server's ODBC connection, with the command and adapter that run on it.
    /// </summary>
    public class SqlConnection
    {
        private Server server;

        public OdbcConnection conn = new OdbcConnection();
        public OdbcCommand cmd;
        public OdbcDataAdapter adapter = new OdbcDataAdapter();
        public string sqlcommand = string.Empty;
        public string connectionString = string.Empty;

        public SqlConnection(Server _server)
        {
            server = _server;
            cmd = conn.CreateCommand();
        }

        public void Open()
        {
            conn.ConnectionString = string.IsNullOrEmpty(connectionString) ? server.main_connection : connectionString;
            conn.Open();
        }

        public void Close()
        {
            conn.Close();
        }

        public void filters(Object[] param, int start)
        {
            for (int i = start; i < param.Length; i++)
            {
                if (param[i] != null && param[i].ToString() != string.Empty)
                    sqlcommand += " and " + param[i];
            }
        }
    }
}
