using System;
using System.Data;
using System.Data.SqlClient;

namespace NewProtector
{
    /// <summary>
    /// A stored-procedure call and its parameters, run through ProtectorConnection.
    /// </summary>
    public class StoredProcedure : IDisposable
    {
        private readonly SqlCommand spCmd;

        public StoredProcedure(string name)
        {
            spCmd = new SqlCommand(name);
            spCmd.CommandType = CommandType.StoredProcedure;
        }

        public SqlCommand SPCmd
        {
            get { return spCmd; }
        }

        /// <summary>Sets a parameter's value, adding the parameter when it is not there yet.</summary>
        public object this[string parameterName]
        {
            get { return spCmd.Parameters[parameterName].Value; }
            set
            {
                if (spCmd.Parameters.Contains(parameterName))
                    spCmd.Parameters[parameterName].Value = value ?? DBNull.Value;
                else
                    spCmd.Parameters.AddWithValue(parameterName, value ?? DBNull.Value);
            }
        }

        public SqlParameter AddParameter(string parameterName, SqlDbType type, object value)
        {
            SqlParameter parameter = spCmd.Parameters.Add(parameterName, type);
            parameter.Value = value ?? DBNull.Value;
            return parameter;
        }

        /// <summary>Adds a parameter whose value is set later through the indexer.</summary>
        public SqlParameter AddParameter(string parameterName, SqlDbType type)
        {
            return spCmd.Parameters.Add(parameterName, type);
        }

        public void Dispose()
        {
            spCmd.Dispose();
        }
    }
}
