/*
 * Computes option Greeks and implied volatilities for each exchange's contracts and writes them
 * back through one stored procedure. The constructor loads the exchange list once by calling
 * sp_GreekNeutralizer with no parameters, then adds @Pn_ExNo for the later per-exchange calls.
 * Each Worker run reads pricing settings from sp_GreekSettings. Then, for each exchange, it
 * selects rows in mode "S", fetches an underlying price, derives days to expiry and volatility,
 * calls the GreekCalcWrapper calculator, and updates each row in mode "U". The single connection
 * and procedure object are shared by all of these calls, so parameter values carry from one row to
 * the next.
 */
using System;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Data;
using System.IO;

namespace NewProtector.Services
{
    public class GreekNeutralizer : ProtectorService
    {
        /// <summary>
        /// Shared by the constructor and every Worker step; Worker closes it after reading settings
        /// and again in the finally block after each exchange.
        /// </summary>
        private ProtectorConnection con;
        /// <summary>
        /// Reused for the exchange-list query, the per-exchange select and every row update, so
        /// parameter values set for one call remain for the next.
        /// </summary>
        private StoredProcedure spGreekNeutralizer;
        /// <summary>
        /// Loaded once in the constructor; exchanges added to the database afterwards are not seen
        /// by this instance.
        /// </summary>
        private DataTable dtExchangeList;
        /// <summary>
        /// Overwritten with each exchange's select result before that exchange's rows are
        /// processed.
        /// </summary>
        private DataTable dtGreek;

        /// <summary>
        /// All setup runs inside one try block; a failure is only logged, so the fields assigned
        /// after the failing step stay unset.
        /// </summary>
        public GreekNeutralizer(string connectionKeyName, Form owner, ILogger logger, int interval)
            : base("Greek Vision", logger, owner)
        {
            try
            {

                GenericMethods.Gfn_WriteLog("Greek Service - Constructor called");
                this.interval = interval;
                con = new ProtectorConnection(connectionKeyName, true, true, logger);
                spGreekNeutralizer = new StoredProcedure("sp_GreekNeutralizer");
                serviceNo = (int)ProtectorServices.GreeksVision;
                currentState = CurrentStateEnum.Stopped;
                // Runs the procedure before any parameter is added, so this call returns the
                // exchange list; @Pn_ExNo is attached only afterwards.
                dtExchangeList = con.GetDataTable(spGreekNeutralizer);
                spGreekNeutralizer.AddParameter("@Pn_ExNo", SqlDbType.TinyInt, 0);
            }
            catch (Exception ex)
            {
                GenericMethods.Gfn_WriteLog("Error Message --> : " + ex.Message.ToString() + " Stack Trace --> " + ex.StackTrace.ToString());
            }
        }

        /// <summary>
        /// For every exchange, selects its option rows, prices each one and writes the results
        /// back; settings are read first, with their own open and close of the connection.
        /// </summary>
        protected override void Worker()
        {
            GenericMethods.Gfn_WriteLog("Greek Service - 1");

            DataTable dtSettings = null;
            StoredProcedure spGreekSettings = new StoredProcedure("sp_GreekSettings");
            con.Open();
            dtSettings = con.GetDataTable(spGreekSettings);
            con.Close();

            // Defaults used when sp_GreekSettings returns no rows, e.g. call and put volatilities
            // of 19 and 22 and an expiry-day value of 0.5.
            double nInterestRate = 10;
            double nDividentYield = 0.5;
            double nVolatilityCall = 19;
            double nVolatilityPut = 22;
            double nIVExpiry = 0.5;
            int nMethod = 0;
            int nBinomialSteps = 0;
            int nPriceType = 0;

            try
            {
                GenericMethods.Gfn_WriteLog("Greek Service - 2");
                // Only the first settings row is read. Fields are parsed one at a time, so a bad
                // value keeps the fields before it parsed and leaves the rest at their defaults;
                // the error is logged, not thrown.
                if (dtSettings != null && dtSettings.Rows.Count > 0)
                {
                    GenericMethods.Gfn_WriteLog("Greek Service - 3");
                    DataRow settings = dtSettings.Rows[0];
                    nInterestRate = double.Parse(settings["nInterestRate"].ToString());
                    nDividentYield = double.Parse(settings["nDividentYield"].ToString());
                    nVolatilityCall = double.Parse(settings["nVolatilityCall"].ToString());
                    nVolatilityPut = double.Parse(settings["nVolatilityPut"].ToString());
                    nMethod = int.Parse(settings["nMethod"].ToString());
                    nBinomialSteps = int.Parse(settings["nBinomialSteps"].ToString());
                    nPriceType = int.Parse(settings["nPriceType"].ToString());
                    nIVExpiry = double.Parse(settings["nIVExpiry"].ToString());
                    GenericMethods.Gfn_WriteLog("Greek Service - 4");
                }
            }
            catch (Exception ex)
            {
                GenericMethods.Gfn_WriteLog("Error Message --> : " + ex.Message.ToString() + " Stack Trace --> " + ex.StackTrace.ToString());
            }

            // The per-row index branch overwrites nInterestRate and nDividentYield. These copies
            // restore the settings values for each non-index row, which would otherwise keep zero
            // after any index row.
            double nSettingsInterestRate = nInterestRate;
            double nSettingsDividentYield = nDividentYield;

            for (int i = 0; i < dtExchangeList.Rows.Count; i++)
            {
                // Mode "S" is set again for each exchange because a row update leaves the
                // procedure in mode "U".
                spGreekNeutralizer["@Pn_ExNo"] = Convert.ToInt16(dtExchangeList.Rows[i]["ExNo"]);
                spGreekNeutralizer["@Ps_Mode"] = "S";
                try
                {
                    con.Open();
                    dtGreek = con.GetDataTable(spGreekNeutralizer);
                    GenericMethods.Gfn_WriteLog("Greek Service - 5");

                    for (int j = 0; j < dtGreek.Rows.Count; j++)
                    {
                        DataRow greek = dtGreek.Rows[j];

                        double nIndexPrice = 100;
                        double nStrikePrice = 0;
                        double nExpiryDays = 0;
                        double nVolatility = 0;
                        int nOption = 0;
                        double nDelta = 0;
                        double nGamma = 0;
                        double nVega = 0;
                        double nTheta = 0;
                        double nRho = 0;
                        double nTheoriticalPrice = 0;
                        double nImpliedValatility = 0;
                        double nBuyValatility = 0;
                        double nSellValatility = 0;

                        int iExNo = Convert.ToInt16(dtExchangeList.Rows[i]["ExNo"]);
                        int iAssetToken = Convert.ToInt32(greek["nAssetToken"].ToString());
                        int iToken = Convert.ToInt32(greek["nToken"].ToString());
                        double nBasePrice = Convert.ToDouble(greek["n_BasePrice"].ToString());
                        nStrikePrice = Convert.ToDouble(greek["nStrikePrice"].ToString());

                        StoredProcedure spGetIndexPrice = new StoredProcedure("sp_GetIndexPriceForGreek");
                        spGetIndexPrice.AddParameter("@Pn_ExNo", SqlDbType.Int, iExNo);
                        // Price type 0 looks the price up by the option's own token; any other
                        // value uses its asset token.
                        if (nPriceType == 0)
                        {
                            spGetIndexPrice.AddParameter("@Pn_Token", SqlDbType.Int, iToken);
                        }
                        else
                        {
                            spGetIndexPrice.AddParameter("@Pn_Token", SqlDbType.Int, iAssetToken);
                        }
                        spGetIndexPrice.AddParameter("@Pn_PriceType", SqlDbType.Int, nPriceType);
                        // An empty scalar result becomes 0, which the check further down replaces
                        // with the strike price.
                        string sIndexPrice = con.ExecuteScalar(spGetIndexPrice).ToString();
                        GenericMethods.Gfn_WriteLog("Greek Service - 6");
                        if (sIndexPrice == "")
                        {
                            sIndexPrice = "0";
                        }
                        nIndexPrice = Convert.ToDouble(sIndexPrice);

                        // One day is added before subtracting today's date, so a contract expiring
                        // today counts 1 day; an expiry two days from now gives 3.
                        DateTime xdtExpiryDate = Convert.ToDateTime(greek["dExpiryDate"].ToString());
                        xdtExpiryDate = xdtExpiryDate.AddDays(1);
                        nExpiryDays = xdtExpiryDate.Subtract(DateTime.Now.Date).Days;

                        // CE maps to option 0 with the call volatility and PE to 1 with the put
                        // volatility. Any other type gets option 0 and volatility 0, which is
                        // later replaced by the implied volatility.
                        if (greek["sOptionType"].ToString() == "CE")
                        {
                            nOption = 0;
                            nVolatility = nVolatilityCall;
                        }
                        else if (greek["sOptionType"].ToString() == "PE")
                        {
                            nOption = 1;
                            nVolatility = nVolatilityPut;
                        }
                        else
                        {
                            nOption = 0;
                            nVolatility = 0.0;
                        }

                        string sInstrumentType = greek["s_InstrumentType"].ToString();
                        GenericMethods.Gfn_WriteLog("Greek Service - 7");
                        //Instrument Type : IDX = Spot Page
                        if (sInstrumentType.Substring(sInstrumentType.Length - 3) == "IDX")
                        {
                            // Index contracts are priced with zero rate and yield; every other
                            // contract uses the settings values.
                            nInterestRate = 0;
                            nDividentYield = 0;
                        }
                        else
                        {
                            nInterestRate = nSettingsInterestRate;
                            nDividentYield = nSettingsDividentYield;
                        }
                        GenericMethods.Gfn_WriteLog("Greek Service - 8");

                        // With no underlying price, the strike is used, so the contract is priced
                        // as at the money.
                        if (nIndexPrice == 0)
                        {
                            nIndexPrice = nStrikePrice;
                        }
                        // A contract on its expiry day (count 1) is priced with the configured
                        // nIVExpiry instead, 0.5 by default.
                        if (nExpiryDays == 1)
                        {
                            nExpiryDays = nIVExpiry;
                        }

                        // The calculator is obtained from the wrapper's factory singleton for
                        // every row.
                        GreekCalcWrapper.Declaration oDeclaration = GreekCalcWrapper.DeclarationFactory.Instance.GetDeclaration();

                        double nLTPPrice = Convert.ToDouble(greek["n_LTPPrice"].ToString());
                        string sImpVola = "Passing Prameter for nImpliedValatility\r\n iToken = " + iToken
                            + "\r\n m_nIndexPrice = " + nIndexPrice.ToString()
                            + "\r\n m_nStrikePrice = " + nStrikePrice.ToString()
                            + "\r\n m_nInterestRate =" + nInterestRate.ToString()
                            + "\r\n m_nDaysUntilExpiration = " + nExpiryDays.ToString() + " ";
                        sImpVola += "\r\n n_LTPPrice = " + nLTPPrice
                            + "\r\n m_nOption = " + nOption.ToString()
                            + "\r\n m_nDividentYield = " + nDividentYield.ToString() + " ";
                        WriteApplicationLog(sImpVola);
                        GenericMethods.Gfn_WriteLog("Greek Service - 9");

                        // Implied volatility is solved from the last traded price; it feeds the
                        // Greek calculation only when no settings volatility applied, i.e. for
                        // types other than CE and PE.
                        nImpliedValatility = oDeclaration.ImpVolatility(nIndexPrice, nStrikePrice, nInterestRate, nExpiryDays, Convert.ToDouble(greek["n_LTPPrice"].ToString()), nOption, nDividentYield);
                        if (nVolatility == 0)
                        {
                            nVolatility = nImpliedValatility;
                        }
                        WriteApplicationLog("nImpliedValatility\r\niToken = " + iToken + "\r\n nImpliedValatility =" + nImpliedValatility);

                        string sGVParams = "Parmeters GreekCalculation \r\n iToken = " + iToken
                            + "\r\n m_nIndexPrice = " + nIndexPrice.ToString()
                            + "\r\n m_nStrikePrice = " + nStrikePrice.ToString()
                            + "\r\n m_nInterestRate = " + nInterestRate.ToString()
                            + "\r\n m_nDaysUntilExpiration = " + nExpiryDays.ToString()
                            + "\r\n m_nVolatility = " + nVolatility.ToString();
                        sGVParams += "\r\n m_nDividentYield = " + nDividentYield.ToString() + "\r\n m_nOption = " + nOption.ToString();
                        sGVParams += "\r\n m_nMethod = " + nMethod.ToString() + "\r\n m_nBinomialSteps = " + nBinomialSteps.ToString();
                        WriteApplicationLog(sGVParams);

                        // Fills the Greeks and theoretical price through ref arguments, using the
                        // method and binomial step count from settings; the returned flag is only
                        // written to the log.
                        bool blnRetVal = oDeclaration.GreekCalculation(nIndexPrice, nStrikePrice, nInterestRate, nExpiryDays, nVolatility, nDividentYield, nOption, ref nDelta, ref nGamma, ref nVega, ref nTheta, ref nRho, ref nTheoriticalPrice, false, nMethod, nBinomialSteps);

                        string sGVRes = "Result GreekCalculation  iToken = " + iToken
                            + "\r\n m_nIndexPrice = " + nIndexPrice.ToString()
                            + "\r\n m_nStrikePrice = " + nStrikePrice.ToString()
                            + "\r\n m_nInterestRate = " + nInterestRate.ToString()
                            + "\r\n m_nDaysUntilExpiration = " + nExpiryDays.ToString()
                            + "\r\n m_nVolatility = " + nVolatility.ToString();
                        sGVRes += "\r\n m_nDividentYield = " + nDividentYield.ToString()
                            + "\r\n m_nOption = " + nOption.ToString()
                            + "\r\n m_nDelta = " + nDelta.ToString()
                            + "\r\n m_nGamma = " + nGamma.ToString();
                        sGVRes += "\r\n m_nVega = " + nVega.ToString()
                            + "\r\n m_nTheta = " + nTheta.ToString()
                            + "\r\n m_nRho = " + nRho.ToString()
                            + "\r\n m_nTheoritical = " + nTheoriticalPrice.ToString()
                            + "\r\n m_nMethod = " + nMethod.ToString()
                            + "\r\n m_nBinomialSteps = " + nBinomialSteps.ToString()
                            + "\r\n n_BuyPrice = " + Convert.ToDouble(greek["n_BuyPrice"].ToString())
                            + "\r\nFlag =" + blnRetVal.ToString();
                        // The same implied-volatility solver then runs on the buy and sell prices
                        // with identical inputs; those results are stored but not fed into the
                        // Greeks.
                        WriteApplicationLog(sGVRes);

                        //Buy Value
                        nBuyValatility = oDeclaration.ImpVolatility(nIndexPrice, nStrikePrice, nInterestRate, nExpiryDays, Convert.ToDouble(greek["n_BuyPrice"].ToString()), nOption, nDividentYield);
                        WriteApplicationLog(" nBuyValatility \r\n iToken = " + iToken + "\r\n m_nOption = " + nOption + "\r\n nBuyValatility =" + nBuyValatility);

                        //Sell Value
                        nSellValatility = oDeclaration.ImpVolatility(nIndexPrice, nStrikePrice, nInterestRate, nExpiryDays, Convert.ToDouble(greek["n_SellPrice"].ToString()), nOption, nDividentYield);
                        WriteApplicationLog(" nSellValatility \r\n iToken = " + iToken + "\r\n nSellValatility =" + nSellValatility);

                        // A NaN delta skips the update for this row, leaving its stored values
                        // unchanged; its results appear only in the log.
                        if (nDelta.ToString().ToUpper() != "NAN")
                        {
                            spGreekNeutralizer["@Pn_ExNo"] = iExNo;
                            spGreekNeutralizer["@Ps_Mode"] = "U";
                            // The row is identified to the update by its nSrNo together with its
                            // token and exchange number.
                            spGreekNeutralizer["@nSrNo"] = Convert.ToInt32(greek["nSrNo"].ToString());
                            spGreekNeutralizer["@nToken"] = iToken;
                            spGreekNeutralizer["@nBasePrice"] = nBasePrice;

                            // Decimal parameters go through SetDecimalParameter because the
                            // parameter list is cleared after each update, so they are re-created
                            // with SqlDbType.Decimal for every row.
                            SetDecimalParameter("@nDelta", (decimal)nDelta);
                            SetDecimalParameter("@nGamma", (decimal)nGamma);
                            SetDecimalParameter("@nVega", (decimal)nVega);
                            SetDecimalParameter("@nTheta", (decimal)nTheta);
                            SetDecimalParameter("@nRho", (decimal)nRho);

                            spGreekNeutralizer["@nTheoriticalPrice"] = nTheoriticalPrice;
                            // A NaN implied, buy or sell volatility is stored as 0.0.
                            spGreekNeutralizer["@nImpliedValatility"] = (nImpliedValatility.ToString().ToUpper() != "NAN" ? nImpliedValatility : 0.0);
                            spGreekNeutralizer["@nBuyVolatility"] = (nBuyValatility.ToString().ToUpper() != "NAN" ? nBuyValatility : 0.0);
                            spGreekNeutralizer["@nSellVolatility"] = (nSellValatility.ToString().ToUpper() != "NAN" ? nSellValatility : 0.0);
                            con.ExecuteNonQuery(spGreekNeutralizer);
                            // Removes every parameter after each update, including the decimal
                            // ones that SetDecimalParameter adds again for the next row.
                            spGreekNeutralizer.SPCmd.Parameters.Clear();
                        }
                    }
                }
                catch (Exception ex)
                {
                    GenericMethods.Gfn_WriteLog("Error Message --> : " + ex.Message.ToString() + " Stack Trace --> " + ex.StackTrace.ToString());
                    // Logs and rethrows, so a failing exchange ends the whole run and the
                    // exchanges after it are not processed; the finally block still runs.
                    throw ex;
                }
                finally
                {
                    // Closes the connection only if it is still open, which covers both normal
                    // completion and the rethrow.
                    if (con != null && con.SqlConnection.State != ConnectionState.Closed)
                    {
                        con.Close();
                    }
                }
            }
        }

        /// <summary>
        /// Adds the parameter with SqlDbType.Decimal when it is absent, as it is after each clear,
        /// then assigns the value.
        /// </summary>
        private void SetDecimalParameter(string parameterName, decimal value)
        {
            if (!spGreekNeutralizer.SPCmd.Parameters.Contains(parameterName))
            {
                spGreekNeutralizer.AddParameter(parameterName, SqlDbType.Decimal);
            }
            spGreekNeutralizer[parameterName] = value;
        }

        /// <summary>
        /// Appends to a daily file named Log_ plus the yyyyMMdd date under ApplicationLog beside
        /// the executable. The folder is created when missing, and a new FileLogger is made for
        /// each message.
        /// </summary>
        private void WriteApplicationLog(string message)
        {
            if (!Directory.Exists(Application.StartupPath + "\\ApplicationLog"))
            {
                Directory.CreateDirectory(Application.StartupPath + "\\ApplicationLog");
            }
            ILogger log = new FileLogger(Application.StartupPath + "\\ApplicationLog\\Log_" + System.DateTime.Now.ToString("yyyyMMdd") + ".txt");
            log.Write(message);
        }

        /// <summary>
        /// Clears the status message and logs the start before handing over to the base service.
        /// </summary>
        public override void Start()
        {
            statusMessage = "";
            l.Write(MessageType.Information, "Greek Vision Service Started");
            base.Start();
        }

        public override void Stop()
        {
            l.Write(MessageType.Information, "Greek Vision Service Stopped");
            base.Stop();
        }

        public override DialogResult ShowSettingsDialog()
        {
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
