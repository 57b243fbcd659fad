/*
 * Runs SQL against one SqlConnection that is created from the connection string and kept for the
 * object's lifetime. Each call opens that connection, builds a command with parameters taken from
 * a name-to-value dictionary, runs it, and closes the connection in finally, so it is closed after
 * both success and failure. Because every call opens the same connection, calls on one instance
 * must not overlap.
 */
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;


namespace Telmevio.DocuwareExporterPlatform
{
    public class DatabaseProvider
    {
        private readonly SqlConnection _cn;

        public DatabaseProvider(string connectionString)
        {
            _cn = new SqlConnection(connectionString);

        }

        public DataTable GetDataTable(string query, Dictionary<string, object> parameters = null)
        {
            try
            {
                _cn.Open();
                using (SqlCommand cmd = new SqlCommand(query, _cn))
                {
                    SetCommandParameters(cmd, parameters);

                    SqlDataReader rdr = cmd.ExecuteReader();

                    // When the query yields no rows, this returns null rather than an empty table,
                    // so callers must check for null.
                    if (rdr.HasRows)
                    {
                        DataTable data = new DataTable();
                        data.Load(rdr);
                        return data;
                    }

                    return null;
                }
            }
            catch
            {
                throw;
            }
            finally
            {
                _cn?.Close();
            }
        }

        public void ExecuteCommand(string query, Dictionary<string, object> parameters = null)
        {
            try
            {
                _cn.Open();
                using (var command = new SqlCommand(query, _cn))
                {
                    SetCommandParameters(command, parameters);
                    command.ExecuteNonQuery();
                }
            }
            catch
            {
                throw;
            }
            finally
            {
                _cn?.Close();
            }
        }

        private void SetCommandParameters(SqlCommand command, Dictionary<string, object> parameters)
        {
            if (parameters == null)
                return;

            // Keys are used as parameter names exactly as given, for example "@Id". AddWithValue
            // infers the SQL type from the .NET type of each value.
            foreach (var parameter in parameters)
            {
                command.Parameters.AddWithValue(parameter.Key, parameter.Value);
            }
        }
    }
}
