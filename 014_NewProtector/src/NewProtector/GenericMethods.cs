using System;
using System.Data;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace NewProtector
{
    /// <summary>
    /// Helpers shared by the screens: messages, the log, system parameters, the user's exchanges,
    /// the database version and date, and the password rule.
    /// </summary>
    public static class GenericMethods
    {
        /// <summary>Shows a message over the owner form, as an error when isError is set.</summary>
        public static void FlashMessage(string message, Form owner, bool isError)
        {
            MessageBox.Show(owner, message, Application.ProductName, MessageBoxButtons.OK,
                isError ? MessageBoxIcon.Error : MessageBoxIcon.Information);
        }

        public static void Gfn_WriteLog(string message)
        {
            if (GlobalVariables.logger != null)
                GlobalVariables.logger.Write(MessageType.Error, message);
        }

        /// <summary>
        /// Loads the system parameters (number and text value). "True" and "False" become bools;
        /// every other value stays text.
        /// </summary>
        public static void FillSysParamDictionery()
        {
            DataTable dt = GlobalVariables.Connection.GetDataTable("exec sp_GetInlineQueryData 'SysParam'");
            GlobalVariables.SystemParam.Clear();
            foreach (DataRow row in dt.Rows)
            {
                string value = row["s_SysParamValue"].ToString();
                bool flag;
                GlobalVariables.SystemParam[Convert.ToInt32(row["n_SysParamNo"])] = bool.TryParse(value, out flag) ? (object)flag : value;
            }
        }

        /// <summary>Loads the exchanges the user may use (number and name).</summary>
        public static void FillExchangeDictionery(int userNo)
        {
            StoredProcedure sp = new StoredProcedure("sp_GetParametrizedInlineQueryData");
            sp["@Ps_QueryName"] = "UserExchanges";
            sp["@Pn_Param1"] = userNo;
            DataTable dt = GlobalVariables.Connection.GetDataTable(sp);
            GlobalVariables.Exchanges.Clear();
            foreach (DataRow row in dt.Rows)
                GlobalVariables.Exchanges[Convert.ToInt32(row["n_ExNo"])] = row["s_Name"].ToString();
        }

        public static void LoadDBVersion()
        {
            GlobalVariables.DBVersion = new Version(GlobalVariables.Connection.ExecuteScalar("exec sp_GetInlineQueryData 'DBVersion'").ToString());
        }

        /// <summary>True when the database's version matches this program's (major, minor, build).</summary>
        public static bool Gfn_VersionControl()
        {
            Version program = new Version(Application.ProductVersion);
            Version database = GlobalVariables.DBVersion;
            return program.Major == database.Major && program.Minor == database.Minor && program.Build == database.Build;
        }

        public static DateTime GetServerDate()
        {
            StoredProcedure sp = new StoredProcedure("stp_GetDatabaseServerDate");
            sp["@pn_UserNo"] = GlobalVariables.iUserNo;
            return Convert.ToDateTime(GlobalVariables.Connection.ExecuteScalar(sp));
        }

        /// <summary>A password must hold a letter, a digit and a character that is neither.</summary>
        public static bool Gfn_PwdCharCheck(string password, ref string message)
        {
            if (Regex.IsMatch(password, "[A-Za-z]") && Regex.IsMatch(password, "[0-9]") && Regex.IsMatch(password, "[^A-Za-z0-9]"))
                return true;
            message = "Password must contain at least one letter, one digit and one special character.";
            return false;
        }
    }
}
