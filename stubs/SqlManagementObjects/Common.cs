// Stand-in for SQL Server Management Objects (SMO), which is not served: the connection that the
// server object is given.
using System.Data.SqlClient;

namespace Microsoft.SqlServer.Management.Common
{
    /// <summary>
    /// Wraps the caller's connection; SMO objects read its connection string and open their own
    /// connections from it.
    /// </summary>
    public class ServerConnection
    {
        public ServerConnection(SqlConnection sqlConnection)
        {
            SqlConnectionObject = sqlConnection;
        }

        internal SqlConnection SqlConnectionObject { get; }
    }
}
