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
            cmd.Parameters.Clear();
        }

        /// <summary>
        /// Quotes a table or column name, part by part, folded to lower case as PostgreSQL folds an unquoted name.
        /// </summary>
        public static string Quote(string name)
        {
            string[] parts = name.Trim().ToLowerInvariant().Split('.');
            for (int i = 0; i < parts.Length; i++)
                parts[i] = "\"" + parts[i].Replace("\"", "\"\"") + "\"";
            return string.Join(".", parts);
        }

        /// <summary>
        /// Adds a value written as in a command ('text', a number or null) to cmd, for the next ? of its text.
        /// </summary>
        public void AddValue(Object value)
        {
            string text = value.ToString().Trim();
            object parameter = text.ToLowerInvariant() == "null" ? (object)DBNull.Value : text;
            if (text.Length > 1 && text.StartsWith("'") && text.EndsWith("'"))
                parameter = text.Substring(1, text.Length - 2).Replace("''", "'");
            cmd.Parameters.AddWithValue("p" + cmd.Parameters.Count, parameter);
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
