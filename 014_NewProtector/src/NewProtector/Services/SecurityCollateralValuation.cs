/*
 * Revalues collaterals on a timed worker thread by running sp_RevaluationOfCollaterals once per
 * pass with calling type "O" and user 0. The connection and the procedure with its parameters are
 * built once in the constructor and reused on every pass. The service has no settings: the dialog
 * and validation calls throw and the summary is empty.
 */
using System;
using System.Data;
using System.Data.OleDb;
using System.Windows.Forms;
using MATCH.ELVALIX.Common.Enums;

namespace NewProtector.Services
{
    public class SecurityCollateralValuation : ProtectorService
    {
        private ProtectorConnection con;
        private StoredProcedure spRevaluateCollateral;

        public SecurityCollateralValuation(string connectionKeyName, Form owner, ILogger logger, int interval)
            : base("Security Collateral Valuation", logger, owner)
        {
            this.interval = interval;
            // One connection object serves every pass.
            con = new ProtectorConnection(connectionKeyName, false, true, logger);
            spRevaluateCollateral = new StoredProcedure("sp_RevaluationOfCollaterals");
            spRevaluateCollateral.AddParameter("@Ps_CallingType", SqlDbType.VarChar, "O");
            spRevaluateCollateral.AddParameter("@Pn_UserNo", SqlDbType.Int, 0);
            serviceNo = (int)MATCH.ELVALIX.Common.Enums.Enums.ServiceNo.SecurityCollateral;
            // Assigning the state already runs the status update procedure during construction.
            currentState = CurrentStateEnum.Stopped;
        }
        protected override void Worker()
        {
            // Exceptions reach the base worker loop, which logs them and runs the next pass
            // without sleeping.
            con.ExecuteNonQuery(spRevaluateCollateral);
        }

        public override DialogResult ShowSettingsDialog()
        {
            // Throws on every call.
            throw new Exception("The method or operation is not implemented.");
        }

        public override string SettingString
        {
            get { return string.Empty; }
        }

        public override bool ValidateSettings()
        {
            throw new Exception("The method or operation is not implemented.");
        }
    }
}
