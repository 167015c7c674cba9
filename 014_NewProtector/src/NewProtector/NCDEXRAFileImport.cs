/*
 * Loads an XML file whose root element is BMS into tables of the shared dsSpandata set, then
 * records the upload through a stored procedure. Underlying symbols become rows with their
 * scenario columns set to zero. RSK_ARY nodes are folded sixteen at a time into one contract row.
 * CNTR_LTP and OPM_UNDRLNG_TIER nodes fill the price and factor tables. The two methods that fill
 * tables each increment currentStep and add to recordsUpdated, while the option, multi-tier and
 * inter-spread steps are left empty.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using System.IO;
using System.Diagnostics;
using System.Reflection;

namespace NewProtector
{
    /// <summary>
    /// Margin-file import for this exchange's BMS layout, built on the SpanFileImport base and
    /// filling only the underlying and futures steps.
    /// </summary>
    public class NCDEXRAFileImport : SpanFileImport
    {
        public NCDEXRAFileImport(String FilePath, int ExchangeNo, Form Owner, String FTPUserID, String FTPPassword, String ExName,
           ILogger logger, ProtectorConnection con, int UserNo, String FileType)
            : base(FilePath, ExchangeNo, Owner, FTPUserID, FTPPassword, ExName, logger, con, UserNo, FileType)
        {
            // totalSteps is 2 to match the two update methods below that fill tables, and each of
            // them increments currentStep from this starting value.
            this.totalSteps = 2;
            this.currentStep = 1;
        }

        protected override void updateUnderlyingDefinations()
        {
            currentStep += 1;
            DataTable dtSpanUnderlyingDetails = dsSpandata.Tables["dtSpanUnderlyingDetails"];
            // The XmlDocument indexer returns null when there is no BMS root element, and
            // SelectNodes then throws NullReferenceException; unlike updateFutDefinations, this
            // lookup is not wrapped.
            XmlNodeList BmsUnderlyingNodes = this.spanDoc["BMS"].SelectNodes("OPM_UNDRLNG_MSTR");
            DataRow newSpanUnderlyingDetailsRow = null;

            foreach (XmlNode node in BmsUnderlyingNodes)
            {
                newSpanUnderlyingDetailsRow = dtSpanUnderlyingDetails.NewRow();
                newSpanUnderlyingDetailsRow["s_Symbol"] = node["OUM_SMBL"].InnerText;
                newSpanUnderlyingDetailsRow["n_SOMRate"] = node["OUM_SOM_CHRG"].InnerText;
                newSpanUnderlyingDetailsRow["n_ExNo"] = exchangeNo;
                // These rows carry no scenario values, so n_Scen1 through n_Scen16 are all set to
                // 0, the same sixteen slots that contract rows fill in updateFutDefinations.
                for (int index = 1; index <= 16; index++)
                {
                    newSpanUnderlyingDetailsRow["n_Scen" + index.ToString()] = 0;
                }
                dtSpanUnderlyingDetails.Rows.Add(newSpanUnderlyingDetailsRow);
                newSpanUnderlyingDetailsRow = null;
                recordsUpdated += 1;
            }            
        }

        protected override void updateFutDefinations()
        {
            currentStep += 1;
            XmlNodeList BmsFuturesNodes = null;
            DataTable dtSpanContractDetails = dsSpandata.Tables["dtSpanContractDetails"];
            DataTable dtSpanLTPDetails = dsSpandata.Tables["dtNCDEXBMSContractLTP"];
            DataTable dtGrfDetails = dsSpandata.Tables["dtGRF"];

            try
            {
                BmsFuturesNodes = this.spanDoc["BMS"].SelectNodes("RSK_ARY");
            }
            catch
            {
                throw new Exception(" Invalid File. \r\n Please select the correct file.");
            }

            try
            {

                int index = 0;
                int div = 1;
                DataRow newSpanContractDetailsRow = null;

                //For each node progress bar will be updated only once for every 1% e.g 1000/100 progress bar will be updted after 10 node.
                div = BmsFuturesNodes.Count / 100;

                for (int nodeIndex = 0; nodeIndex < BmsFuturesNodes.Count; nodeIndex++)
                {
                    XmlNode node = BmsFuturesNodes[nodeIndex];

                    // div is 0 when there are fewer than 100 nodes, so every node reports, and the
                    // div == 0 test comes first so the modulo never divides by zero; with 250
                    // nodes div is 2, and nodes 0, 2, 4 and so on report.
                    if (div == 0 || nodeIndex % div == 0)
                    {
                        RaiseProgressChange(String.Format("[{0}/{1}] Updating futures definitions {2:##0} %...",
                            2, 2, (double)nodeIndex / BmsFuturesNodes.Count * 100), nodeIndex, BmsFuturesNodes.Count);
                    }                    

                    // SCN_NO 0 marks a contract's first scenario, so the counter resets and a new
                    // row keyed by TOKN_NM starts; each contract's nodes must arrive in order,
                    // from 0 up to 15.
                    if (Convert.ToInt16(node["SCN_NO"].InnerText) == 0)
                    {
                        index = 0;
                        newSpanContractDetailsRow = dtSpanContractDetails.NewRow();
                        newSpanContractDetailsRow["s_Symbol"] = node["TOKN_NM"].InnerText;
                        newSpanContractDetailsRow["n_ExNo"] = exchangeNo;
                    }

                    // index runs 0 to 15 and maps to n_Scen1 to n_Scen16; for example, the node at
                    // index 3 writes n_Scen4.
                    newSpanContractDetailsRow["n_Scen" + (index + 1).ToString()] = Convert.ToDecimal(node["SCN_VAL"].InnerText);
                    // The sixteenth value completes the row, and only then is the row added to the
                    // table and counted in recordsUpdated.
                    if (index == 15)
                    {
                        dtSpanContractDetails.Rows.Add(newSpanContractDetailsRow);
                        newSpanContractDetailsRow = null;
                        recordsUpdated += 1;
                    }

                    index += 1;
                }

                // The node list and row variables are reused for last-traded-price data: each
                // CNTR_LTP node becomes one row of dtNCDEXBMSContractLTP, and every numeric child
                // is parsed with Convert.ToDecimal.
                BmsFuturesNodes = this.spanDoc["BMS"].SelectNodes("CNTR_LTP");

                foreach (XmlNode node in BmsFuturesNodes)
                {
                    newSpanContractDetailsRow = dtSpanLTPDetails.NewRow();
                    newSpanContractDetailsRow["s_Symbol"] = node["TOKN_NM"].InnerText;
                    newSpanContractDetailsRow["n_LTP"] = Convert.ToDecimal(node["LTP"].InnerText);
                    newSpanContractDetailsRow["n_SpreadCharge"] = Convert.ToDecimal(node["OCM_IM_MULT"].InnerText);
                    newSpanContractDetailsRow["n_SpreadLTP"] = Convert.ToDecimal(node["OCM_IMC_LTP"].InnerText);
                    newSpanContractDetailsRow["n_ELM"] = Convert.ToDecimal(node["OCM_EXT_LOSS_MRG"].InnerText);
                    newSpanContractDetailsRow["n_ImpliedVolatality"] = Convert.ToDecimal(node["OCM_IMPLD_VLT"].InnerText);
                    newSpanContractDetailsRow["n_CompositeDelta"] = Convert.ToDecimal(node["CMPST_DLT"].InnerText);
                    newSpanContractDetailsRow["n_PreExpiryMultiplier"] = Convert.ToDecimal(node["OCM_OPT_PE_MULT"].InnerText);
                    dtSpanLTPDetails.Rows.Add(newSpanContractDetailsRow);
                }

                // Each OPM_UNDRLNG_TIER node adds a symbol and its OUT_GRAD_RED_FACT value to
                // dtGRF; rows here and in the LTP table are not counted in recordsUpdated.
                BmsFuturesNodes = this.spanDoc["BMS"].SelectNodes("OPM_UNDRLNG_TIER");

                foreach (XmlNode node in BmsFuturesNodes)
                {
                    newSpanContractDetailsRow = dtGrfDetails.NewRow();
                    newSpanContractDetailsRow["s_Symbol"] = node["OUT_TOKN_NM"].InnerText;
                    newSpanContractDetailsRow["n_GRF"] = Convert.ToDecimal(node["OUT_GRAD_RED_FACT"].InnerText);
                    dtGrfDetails.Rows.Add(newSpanContractDetailsRow);
                }              
            }
            catch (Exception ex)
            {
                // The error is reported and logged but not rethrown, so rows added before the
                // failing node stay in the tables and the method returns normally.
                RaiseError("Error occured while importing SPAN File", ex);
                GenericMethods.Gfn_WriteLog(MethodBase.GetCurrentMethod().Name + " ---> Error Message: " + ex.Message.ToString() + " ---> Error StackTrace: " + ex.StackTrace.ToString());
            }
        }
         
        /// <summary>
        /// Left empty, so this file type adds no option, multi-tier or inter-spread rows.
        /// </summary>
        protected override void updateOptDefinations()
        {
        }

        protected override void updateMultiTier()
        {
        }

        protected override void updateInterSpread()
        {
        }

        protected override void UpdateSpanDetails(System.Xml.XmlDocument spanDoc)
        {
            // Records the upload in mode U, with the creation time formatted as yyyyMMddHHmm and
            // the point in time as yyyyMMdd, both from the local clock; the net margin flag is 1
            // here, where the RPF import passes 0, and the spanDoc argument is not read.
            StoredProcedure spSpanUpload = new StoredProcedure("sp_SPANFileUpload");
            spSpanUpload.AddParameter("@Pn_ExNo", SqlDbType.TinyInt, this.exchangeNo);
            spSpanUpload.AddParameter("@Ps_Mode", SqlDbType.VarChar, "U");
            spSpanUpload.AddParameter("@Ps_Version", SqlDbType.VarChar, "0");
            spSpanUpload.AddParameter("@Ps_CreationDate", SqlDbType.VarChar, DateTime.Now.ToString("yyyyMMddHHmm"));
            spSpanUpload.AddParameter("@Ps_PointInTime", SqlDbType.VarChar, DateTime.Now.ToString("yyyyMMdd"));
            spSpanUpload.AddParameter("@Ps_ExchangeCode", SqlDbType.VarChar, this.ExchangeName);
            spSpanUpload.AddParameter("@Ps_ClearingHouse", SqlDbType.VarChar, "");
            spSpanUpload.AddParameter("@Pn_NetMarginFlag", SqlDbType.Int, 1);
            spSpanUpload.AddParameter("@Ps_FileName", SqlDbType.VarChar, this.filePath);
            spSpanUpload.AddParameter("@Pb_IsFinal", SqlDbType.VarChar, "0");
            this.con.ExecuteNonQuery(spSpanUpload);
        }
    }
}
