/*
 * Calls a SQL Server stored procedure that checks a user's product logon against token, terminal
 * and process ids, and reports the result as a numeric status plus a message. The single method
 * opens its own connection from the given string, sends the inputs, reads back the output status,
 * and turns failures and exceptions into message text instead of throwing.
 */
using System;
using System.Data;
using System.Data.SqlClient;

namespace SydeLio
{
    public class Passport
    {
        /// <summary>
        /// Returns 0 when the procedure reports success; any other value is a failure code, and -2
        /// is kept when the call throws before a status is read. sMessage is emptied first and
        /// stays empty only on 0.
        /// </summary>
        public long VerifyUser(byte nProductNo
            , int nRecordNo
            , string sUserId
            , string sTokenId
            , string sTerminalId
            , string sProcessId
            , string sConStr
            , ref string sMessage)
        {
            sMessage = "";
            long nStatus = -2;

            try
            {

                // The using block disposes the connection on every exit, including when an
                // exception is caught below.
                using (SqlConnection con = new SqlConnection(sConStr))
                {
                    con.Open();
                    SqlCommand cmd = new SqlCommand("stp_VerifyMatchProductUserLogon", con);
                    cmd.CommandType = CommandType.StoredProcedure;

                    SqlParameter parProductNo = new SqlParameter("@nProductNo", nProductNo);
                    SqlParameter parRecordNo = new SqlParameter("@nRecordNo", nRecordNo);
                    SqlParameter parUserId = new SqlParameter("@sUserId", sUserId);
                    SqlParameter parTokenId = new SqlParameter("@sTokenId", sTokenId);
                    SqlParameter parTerminalId = new SqlParameter("@sTerminalId", sTerminalId);
                    SqlParameter parProcessId = new SqlParameter("@sProcessId", sProcessId);
                    SqlParameter parStatus = new SqlParameter("@nStatus", SqlDbType.BigInt);
                    parStatus.Size = 4;
                    // Output direction lets the procedure write the status back into
                    // parStatus.Value once ExecuteNonQuery returns.
                    parStatus.Direction = ParameterDirection.Output;


                    cmd.Parameters.AddRange(new SqlParameter[] {parProductNo, parRecordNo, parUserId, parTokenId, parTerminalId, parProcessId, parStatus});

                    cmd.ExecuteNonQuery();

                    // DBNull is checked because a procedure that leaves the output unset yields
                    // DBNull, which Convert.ToInt32 cannot turn into a number.
                    if(parStatus.Value != null && parStatus.Value != DBNull.Value)
                    {
                        nStatus = Convert.ToInt32(parStatus.Value);
                    }
                    else
                    {
                        sMessage = "Passport verification failed. Return status undefined.";
                    }

                    if (nStatus != 0)
                    {
                        sMessage = "Passport verification failed. Status Code: " + nStatus;   
                    } 

                }

            }
            catch (SqlException ex)
            {
                // Database errors carry the "Db Exc:" prefix, so callers can tell them apart from
                // other exceptions, which carry "Exc:".
                sMessage = "Db Exc: " + ex.Message;
            }
            catch (Exception ex)
            {
                sMessage = "Exc: " + ex.Message;
            }

            return nStatus;
        }
    }
}
