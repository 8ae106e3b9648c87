using System;
using System.Data;
using System.Data.SqlClient;

namespace BrateVex.Models
{
    /// <summary>
    /// Runs one SQL text or stored procedure on its own connection; exceptions reach the caller.
    /// </summary>
    public class SqlHelper
    {
        //This Method is used to fill a Dataset from a SQL text
        public static DataSet ExecuteDataset(string ConnectionString, CommandType commandType, string commandText)
        {
            using (SqlConnection connection = new SqlConnection(ConnectionString))
            {
                SqlCommand command = new SqlCommand(commandText, connection);
                command.CommandType = commandType;
                return Fill(command);
            }
        }

        //This Method is used to fill a Dataset from a stored procedure, the values going to its parameters in order
        public static DataSet ExecuteDataset(string ConnectionString, string spName, params object[] parameterValues)
        {
            using (SqlConnection connection = new SqlConnection(ConnectionString))
            {
                SqlCommand command = new SqlCommand(spName, connection);
                command.CommandType = CommandType.StoredProcedure;
                connection.Open();
                SqlCommandBuilder.DeriveParameters(command);
                int index = 0;
                foreach (SqlParameter parameter in command.Parameters)
                {
                    if (parameter.Direction != ParameterDirection.ReturnValue && index < parameterValues.Length)
                    {
                        parameter.Value = parameterValues[index++] ?? DBNull.Value;
                    }
                }
                return Fill(command);
            }
        }

        //This Method is used to get the first column of the first row
        public static object ExecuteScalar(string ConnectionString, CommandType commandType, string commandText)
        {
            using (SqlConnection connection = new SqlConnection(ConnectionString))
            {
                SqlCommand command = new SqlCommand(commandText, connection);
                command.CommandType = commandType;
                connection.Open();
                return command.ExecuteScalar();
            }
        }

        //This Method is used to Execute Non Query
        public static int ExecuteNonQuery(string ConnectionString, CommandType commandType, string commandText)
        {
            using (SqlConnection connection = new SqlConnection(ConnectionString))
            {
                SqlCommand command = new SqlCommand(commandText, connection);
                command.CommandType = commandType;
                connection.Open();
                return command.ExecuteNonQuery();
            }
        }

        private static DataSet Fill(SqlCommand command)
        {
            DataSet ds = new DataSet();
            new SqlDataAdapter(command).Fill(ds);
            return ds;
        }
    }
}
