// Stand-in for Microsoft.ApplicationBlocks.Data: calls a stored procedure with its parameter values in order;
// on PostgreSQL a procedure that returns rows is a function, read with SELECT, and one that returns none is CALLed.
using System.Data;
using System.Linq;
using DotNetNuke.Data;
using Npgsql;

namespace Microsoft.ApplicationBlocks.Data
{
    public sealed class SqlHelper
    {
        public static IDataReader ExecuteReader(string connectionString, string spName, params object[] parameterValues)
        {
            var connection = new NpgsqlConnection(connectionString);
            connection.Open();
            return Call(connection, "SELECT * FROM ", spName, parameterValues).ExecuteReader(CommandBehavior.CloseConnection);
        }

        public static int ExecuteNonQuery(string connectionString, string spName, params object[] parameterValues)
        {
            using (var connection = new NpgsqlConnection(connectionString))
            {
                connection.Open();
                return Call(connection, "CALL ", spName, parameterValues).ExecuteNonQuery();
            }
        }

        static NpgsqlCommand Call(NpgsqlConnection connection, string verb, string spName, object[] values)
        {
            return Database.Command(connection, verb + spName + "(" + string.Join(", ", values.Select((v, i) => "@" + i)) + ")", values);
        }
    }
}
