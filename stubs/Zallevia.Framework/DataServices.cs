// Stand-in for the host platform's data services (UserCredentials, DataAction), running on MariaDB
// in place of SQL Server. Not the host's code: only the members that the parts call.
using System;
using System.Data;
using System.Text.RegularExpressions;
using MySqlConnector;

namespace Zallevia.Framework.DataServices
{
    /// <summary>
    /// The signed-in user's credentials; here they only carry the database connection string,
    /// taken from the environment variable ZALLEVIA_DB.
    /// </summary>
    public class UserCredentials
    {
        public string ConnectionString { get; set; } =
            Environment.GetEnvironmentVariable("ZALLEVIA_DB") ??
            "Server=127.0.0.1;Port=" + (Environment.GetEnvironmentVariable("ZALLEVIA_DB_PORT") ?? "3307") + ";User ID=root;Database=Zallevia;AllowUserVariables=true";

        public UserCredentials Clone(bool keepSession)
        {
            return (UserCredentials)MemberwiseClone();
        }
    }

    public interface IZalleviaDataAction
    {
        enum DSLCacheSetting { NoCache }
    }

    /// <summary>
    /// Runs the given SQL on MariaDB. SQL Server forms in it are mapped here: db..proc and
    /// db.dbo.view to db.proc / db.view, TOP n to LIMIT n, WITH(NOLOCK) dropped, [name] through
    /// the session's sql_mode MSSQL, and a bare procedure name run as a procedure call.
    /// </summary>
    public class DataAction : IZalleviaDataAction
    {
        private readonly UserCredentials m_oCredentials;

        public DataAction(UserCredentials credentials)
        {
            m_oCredentials = credentials ?? new UserCredentials();
        }

        public IDataParameter GetDataParameter(string name, SqlDbType type, object value)
        {
            return GetDataParameter(name, value);
        }

        public IDataParameter GetDataParameter(string name, object value)
        {
            return new MySqlParameter(name, value ?? DBNull.Value);
        }

        public DataTable GetDataTable(string sql)
        {
            return GetDataTableParametrized(sql, CommandType.Text);
        }

        public DataTable GetDataTable(string sql, IZalleviaDataAction.DSLCacheSetting cacheSetting)
        {
            return GetDataTable(sql);
        }

        public DataTable GetDataTableParametrized(string sql, CommandType type, params IDataParameter[] parameters)
        {
            DataSet ds = GetDataSetParametrized(sql, type, parameters);
            return ds.Tables.Count > 0 ? ds.Tables[0] : new DataTable();
        }

        public DataSet GetDataSetParametrized(string sql, CommandType type, params IDataParameter[] parameters)
        {
            return Run(sql, type, parameters, cmd =>
            {
                DataSet ds = new DataSet();
                new MySqlDataAdapter(cmd).Fill(ds);
                return ds;
            });
        }

        public object ExecuteScalarParametrized(string sql, CommandType type, params IDataParameter[] parameters)
        {
            return Run(sql, type, parameters, cmd => cmd.ExecuteScalar());
        }

        public int ExecuteNonQueryParametrized(string sql, CommandType type, params IDataParameter[] parameters)
        {
            return Run(sql, type, parameters, cmd => cmd.ExecuteNonQuery());
        }

        private T Run<T>(string sql, CommandType type, IDataParameter[] parameters, Func<MySqlCommand, T> action)
        {
            sql = Regex.Replace(sql.Trim(), @"(\w+)\.(dbo)?\.(\w+)", "$1.$3");
            if (type == CommandType.Text && Regex.IsMatch(sql, @"^[\w.]+$"))
                type = CommandType.StoredProcedure;
            if (type == CommandType.Text)
            {
                sql = Regex.Replace(sql, @"WITH\s*\(\s*NOLOCK\s*\)", "", RegexOptions.IgnoreCase);
                Match top = Regex.Match(sql, @"\bTOP\s+(\d+)\s", RegexOptions.IgnoreCase);
                if (top.Success)
                    sql = sql.Remove(top.Index, top.Length) + " LIMIT " + top.Groups[1].Value;
                if (sql.Contains("["))
                    sql = "SET sql_mode='MSSQL'; " + sql;
            }
            using (MySqlConnection connection = new MySqlConnection(m_oCredentials.ConnectionString))
            {
                connection.Open();
                using (MySqlCommand cmd = new MySqlCommand(sql, connection))
                {
                    cmd.CommandType = type;
                    foreach (IDataParameter parameter in parameters ?? new IDataParameter[0])
                        cmd.Parameters.Add((MySqlParameter)parameter);
                    try
                    {
                        return action(cmd);
                    }
                    finally
                    {
                        cmd.Parameters.Clear();
                    }
                }
            }
        }
    }
}
