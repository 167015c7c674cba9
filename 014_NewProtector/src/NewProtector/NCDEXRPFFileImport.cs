/*
 * Loads an XML file whose root element is named root into tables of the shared dsSpandata set:
 * contract master rows, contract legs and their leg priorities, and inter-commodity spreads. The
 * upload is then recorded through sp_SPANFileUpload. The futures, multi-tier and inter-spread
 * methods each increment currentStep and add to recordsUpdated, while the option and underlying
 * steps are empty. Spread rows are built only when exchangeNo is 6. Progress is raised for every
 * contract node, but only in steps of about 1% for spread nodes.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using System.IO;

namespace NewProtector
{
    /// <summary>
    /// Import for the file type BMS_RPF, which fills contract, leg and spread tables rather than
    /// scenario arrays.
    /// </summary>
    public class NCDEXRPFFileImport : SpanFileImport
    {
        public NCDEXRPFFileImport(String FilePath, int ExchangeNo, Form Owner, String FTPUserID, String FTPPassword, String ExName,
           ILogger logger, ProtectorConnection con, int UserNo, String FileType)
            : base(FilePath, ExchangeNo, Owner, FTPUserID, FTPPassword, ExName, logger, con, UserNo, FileType)
        {
            // fileType is fixed to BMS_RPF after the base constructor runs, replacing any value
            // the FileType argument may have set.
            this.fileType = "BMS_RPF";
            this.totalSteps = 1;
            this.currentStep = 1;
        }

        protected override void updateFutDefinations()
        {
            currentStep += 1;
            XmlNodeList BmsFuturesNodes = null;
            DataTable dtSpanContractDetails = dsSpandata.Tables["dtNCDEXBMSContract"];
            try
            {
                BmsFuturesNodes = this.spanDoc["root"].SelectNodes("OPM_CNTR_MSTR");
            }
            catch
            {
                // A missing root element makes SelectNodes throw, and that failure reaches the
                // caller as an invalid-file error.
                throw new Exception(" Invalid File. \r\n Please select the correct file.");
            }

            int index = 0;
            DataRow newSpanContractDetailsRow = null;
            foreach (XmlNode node in BmsFuturesNodes)
            {
                // Progress is raised for every node, but the percentage uses index before the
                // increment while the count passed uses it after; with 4 nodes the reports read
                // 0.00, 25.00, 50.00 and 75.00 % at counts 1 to 4.
                RaiseProgressChange(String.Format("[{0}/{1}] Updating futures definitions {2:##0.00} %...",
                   2, 2, ((double)index / (double)BmsFuturesNodes.Count) * 100), ++index, BmsFuturesNodes.Count);
                newSpanContractDetailsRow = dtSpanContractDetails.NewRow();
                newSpanContractDetailsRow["s_TokenSymbol"] = node["OCM_TOKN_NM"].InnerText;
                newSpanContractDetailsRow["s_Symbol"] = node["OCM_SMBL"].InnerText;
                newSpanContractDetailsRow["s_InstrumentType"] = node["OCM_INST_TYP"].InnerText;
                newSpanContractDetailsRow["s_ExpiryDate"] = node["OCM_EXP_DT"].InnerText;
                newSpanContractDetailsRow["n_Tier"] = node["OCM_TIER"].InnerText;
                newSpanContractDetailsRow["n_MFNMR"] = Convert.ToDouble(node["OCM_MF_NMR"].InnerText);
                newSpanContractDetailsRow["n_MFDMR"] = Convert.ToDouble(node["OCM_MF_DMR"].InnerText);
                newSpanContractDetailsRow["n_SpreadCharge"] = Convert.ToDouble(node["OCM_IM_MULT"].InnerText);
                newSpanContractDetailsRow["n_ELM"] = Convert.ToDouble(node["OCM_EXT_LOSS_MRGN"].InnerText);
                newSpanContractDetailsRow["s_OptionType"] = node["OCM_OPTN_TYP"].InnerText;
                newSpanContractDetailsRow["n_StrikePrice"] = Convert.ToDouble(node["OCM_STRK_PRC"].InnerText);
                dtSpanContractDetails.Rows.Add(newSpanContractDetailsRow);
                newSpanContractDetailsRow = null;
                recordsUpdated += 1;
            }
        }

        protected override void updateMultiTier()
        {
            currentStep += 1;

            // First pass: each OPM_CNTR_LEG node maps a symbol to a leg number and tier in
            // dtNCDEXContractLeg.
            DataTable dtNCDEXContractLeg = dsSpandata.Tables["dtNCDEXContractLeg"];
            XmlNodeList BmsNodes = this.spanDoc["root"].SelectNodes("OPM_CNTR_LEG");
            DataRow newRow = null;

            foreach (XmlNode node in BmsNodes)
            {
                newRow = dtNCDEXContractLeg.NewRow();
                newRow["s_Symbol"] = node["OCL_SMBL"].InnerText;
                newRow["n_Leg"] = Convert.ToInt32(node["OCL_LEG"].InnerText);
                newRow["n_Tier"] = Convert.ToInt32(node["OCL_TIER"].InnerText);
                dtNCDEXContractLeg.Rows.Add(newRow);
                newRow = null;
                recordsUpdated += 1;
            }


            DataTable dtMultiTierdetails = dsSpandata.Tables["dtSpanMultiTierDetails"];            
            // Second pass: each OPM_LEG_PRIO node stores its priority as n_Tier, together with the
            // pair of legs it links; both passes add to recordsUpdated, so the total is legs plus
            // priorities.
            XmlNodeList BmsMultiTierNodes = this.spanDoc["root"].SelectNodes("OPM_LEG_PRIO");
            DataRow newMultiTierRow = null;

            foreach (XmlNode node in BmsMultiTierNodes)
            {
                newMultiTierRow = dtMultiTierdetails.NewRow();
                newMultiTierRow["s_Symbol"] = node["OLP_SMBL"].InnerText;
                newMultiTierRow["n_ExNo"] = exchangeNo;
                newMultiTierRow["n_Tier"] = Convert.ToInt32(node["OLP_PRIO"].InnerText);
                newMultiTierRow["n_Leg1"] = Convert.ToInt32(node["OLP_LEG1"].InnerText);
                newMultiTierRow["n_Leg2"] = Convert.ToInt32(node["OLP_LEG2"].InnerText);
                dtMultiTierdetails.Rows.Add(newMultiTierRow);
                newMultiTierRow = null;
                recordsUpdated += 1;
            }
        }
        
        protected override void UpdateSpanDetails(System.Xml.XmlDocument spanDoc)
        {
            // Same stored procedure call as the RA import, but with net margin flag 0; the spanDoc
            // argument is not read, and both timestamps come from the local clock.
            StoredProcedure spSpanUpload = new StoredProcedure("sp_SPANFileUpload");
            spSpanUpload.AddParameter("@Pn_ExNo", SqlDbType.TinyInt, this.exchangeNo);
            spSpanUpload.AddParameter("@Ps_Mode", SqlDbType.VarChar, "U");
            spSpanUpload.AddParameter("@Ps_Version", SqlDbType.VarChar, "0");
            spSpanUpload.AddParameter("@Ps_CreationDate", SqlDbType.VarChar, DateTime.Now.ToString("yyyyMMddHHmm"));
            spSpanUpload.AddParameter("@Ps_PointInTime", SqlDbType.VarChar, DateTime.Now.ToString("yyyyMMdd"));
            spSpanUpload.AddParameter("@Ps_ExchangeCode", SqlDbType.VarChar, this.ExchangeName);
            spSpanUpload.AddParameter("@Ps_ClearingHouse", SqlDbType.VarChar, "");
            spSpanUpload.AddParameter("@Pn_NetMarginFlag", SqlDbType.Int, 0);
            spSpanUpload.AddParameter("@Ps_FileName", SqlDbType.VarChar, this.filePath);
            spSpanUpload.AddParameter("@Pb_IsFinal", SqlDbType.VarChar, "0");
            this.con.ExecuteNonQuery(spSpanUpload);
        }

        protected override void updateInterSpread()
        {
            XmlNodeList BmsInterSpreadNodes = null;
            currentStep += 1;
            int div = 1;
            int index = 0;
            // Spread nodes are selected only for exchangeNo 6.
            if (exchangeNo == 6) //For NCX
            {
                BmsInterSpreadNodes = this.spanDoc["root"].SelectNodes("OPM_INTR_CMDT_DTLS");
            }

            // Dividing the count by 100 gives roughly one progress report per 1%; for example, 250
            // nodes give div 2, so reports come at index 2, 4, 6 and so on.
            div = BmsInterSpreadNodes.Count / 100;
            DataTable dtInterCommoditySpreadDetails = dsSpandata.Tables["dtInterCommoditySpreadDetails"];
            foreach (XmlNode node in BmsInterSpreadNodes)
            {
                index++;
                if (div == 0 || index % div == 0) //if number of records are less than 100 then div will be 0 so progress bar will be fully refreshed
                {
                    // The percentage uses integer division before formatting, so index 333 of 1000
                    // shows as 33.00, and the last node always shows 100.00.
                    RaiseProgressChange(String.Format("[{0}/{1}] Updating Inter Spread definitions {2:##0.00} %...",
                    currentStep, totalSteps, ((index * 100) / BmsInterSpreadNodes.Count)), index, BmsInterSpreadNodes.Count);
                }
                DataRow newInterSpreadRow = dtInterCommoditySpreadDetails.NewRow();
                newInterSpreadRow["n_ExNo"] = exchangeNo;
                if (exchangeNo == 6) //For NCX
                {
                    if (BmsInterSpreadNodes.Count > 0)
                    {
                        newInterSpreadRow["n_Preference"] = Convert.ToInt32(node["OICD_PRIORITY"].InnerText); //Preference                        
                        newInterSpreadRow["s_SymbolLeg1"] = node["OICD_SMBL_1"].InnerText.ToString(); //Symbol1
                        // A leg is marked A only when its symbol is exactly GOLD, case-sensitive,
                        // and B for any other symbol; leg 2 follows the same rule.
                        newInterSpreadRow["s_RelativeLeg1"] = (node["OICD_SMBL_1"].InnerText.ToString() == "GOLD" ? "A" : "B"); // RelativeLeg1
                        newInterSpreadRow["n_RatioLeg1"] = Convert.ToDecimal(node["OICD_SPRD_NMR"].InnerText); // RatioLeg1                           
                        newInterSpreadRow["s_SymbolLeg2"] = node["OICD_SMBL_2"].InnerText.ToString(); //Sym2
                        newInterSpreadRow["s_RelativeLeg2"] = (node["OICD_SMBL_2"].InnerText.ToString() == "GOLD" ? "A" : "B"); // RelativeLeg2
                        newInterSpreadRow["n_RatioLeg2"] = Convert.ToDecimal(node["OICD_SPRD_DMR"].InnerText); // RatioLeg2
                        // Every spread row gets charge method W, and n_Rate is parsed as a decimal
                        // from OICD_CRDT_PRCN.
                        newInterSpreadRow["s_ChargeMethod"] = "W";
                        newInterSpreadRow["n_Rate"] = Convert.ToDecimal(node["OICD_CRDT_PRCN"].InnerText);
                        dtInterCommoditySpreadDetails.Rows.Add(newInterSpreadRow);
                    }
                    // Counted once per node inside the exchange 6 branch.
                    recordsUpdated += 1;
                }
            }
        }
        /// <summary>
        /// Left empty, so this file type produces no option rows.
        /// </summary>
        protected override void updateOptDefinations()
        {
        }

        protected override void updateUnderlyingDefinations()
        {
            // No need to import this
        }
    }
}
