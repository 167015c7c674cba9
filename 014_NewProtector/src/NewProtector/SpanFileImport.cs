/*
 * Base for SPAN importers. The constructor builds eight empty typed tables, and LoadFile loads the
 * XML and calls the five fill hooks in a fixed order. Each table that got rows then becomes a #
 * table of matching columns and is bulk-copied on the connection's transaction, before
 * UpdateSpanDetails runs. The base hooks do nothing, so only an exchange's overrides fill tables
 * or write anything. UpdateSpanDetails must run on the same session and must not assume a # table
 * exists for an empty table.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Xml;

namespace NewProtector
{
    /// <summary>
    /// Imports a SPAN risk file: the XML is read step by step into the tables of dsSpandata by
    /// the update methods an exchange's importer overrides, the filled tables go into session
    /// tables of the same names (#dtSpanContractDetails, …), and UpdateSpanDetails hands them to
    /// the database, all in one transaction.
    /// </summary>
    public class SpanFileImport : ImportExport
    {
        protected int totalSteps;
        protected int currentStep;
        protected DataSet dsSpandata;
        protected XmlDocument spanDoc;
        protected string fileType;
        protected ILogger logger;

        public SpanFileImport(string FilePath, int ExchangeNo, Form Owner, string FTPUserID, string FTPPassword, string ExName,
            ILogger Logger, ProtectorConnection Con, int UserNo, string FileType)
            : base(FilePath, ExchangeNo, Owner, FileType, ExName, UserNo, Con)
        {
            fileType = FileType;
            logger = Logger;
            dsSpandata = new DataSet("SpanData");
            // Scenarios returns one comma-joined string that AddTable splits. So this table gets
            // s_Symbol, n_SOMRate, n_ExNo and n_Scen1 to n_Scen16: 19 columns.
            AddTable("dtSpanUnderlyingDetails", "s_Symbol", "n_SOMRate", "n_ExNo", Scenarios());
            AddTable("dtSpanContractDetails", "s_Symbol", "n_ExNo", Scenarios());
            AddTable("dtNCDEXBMSContractLTP", "s_Symbol", "n_LTP", "n_SpreadCharge", "n_SpreadLTP", "n_ELM", "n_ImpliedVolatality", "n_CompositeDelta", "n_PreExpiryMultiplier");
            AddTable("dtGRF", "s_Symbol", "n_GRF");
            AddTable("dtNCDEXBMSContract", "s_TokenSymbol", "s_Symbol", "s_InstrumentType", "s_ExpiryDate", "n_Tier", "n_MFNMR", "n_MFDMR", "n_SpreadCharge", "n_ELM", "s_OptionType", "n_StrikePrice");
            AddTable("dtNCDEXContractLeg", "s_Symbol", "n_Leg", "n_Tier");
            AddTable("dtSpanMultiTierDetails", "s_Symbol", "n_ExNo", "n_Tier", "n_Leg1", "n_Leg2");
            AddTable("dtInterCommoditySpreadDetails", "n_ExNo", "n_Preference", "s_SymbolLeg1", "s_RelativeLeg1", "n_RatioLeg1", "s_SymbolLeg2", "s_RelativeLeg2", "n_RatioLeg2", "s_ChargeMethod", "n_Rate");
        }

        private static string Scenarios()
        {
            // Gives "n_Scen1,n_Scen2,…,n_Scen16".
            return string.Join(",", Enumerable.Range(1, 16).Select(i => "n_Scen" + i));
        }

        /// <summary>Columns named s_… hold text, n_… numbers.</summary>
        private void AddTable(string name, params string[] columns)
        {
            DataTable table = dsSpandata.Tables.Add(name);
            foreach (string column in columns.SelectMany(c => c.Split(',')))
                table.Columns.Add(column, column.StartsWith("s_") ? typeof(string) : typeof(decimal));
        }

        protected override void LoadFile(ProtectorConnection connection)
        {
            spanDoc = new XmlDocument();
            spanDoc.Load(filePath);
            updateUnderlyingDefinations();
            updateFutDefinations();
            updateOptDefinations();
            updateMultiTier();
            updateInterSpread();
            foreach (DataTable table in dsSpandata.Tables)
            {
                // An empty table gets no # table at all.
                if (table.Rows.Count == 0) continue;
                string name = "#" + table.TableName;
                // Strings become VARCHAR(100) and decimals NUMERIC(28, 8). Columns are listed in
                // DataTable order, so the bulk copy's default positional mapping lines up. Names
                // are not bracketed, so they must be plain identifiers.
                connection.ExecuteNonQuery("CREATE TABLE " + name + " (" + string.Join(", ", table.Columns.Cast<DataColumn>()
                    .Select(c => c.ColumnName + (c.DataType == typeof(string) ? " VARCHAR(100)" : " NUMERIC(28, 8)") + " NULL")) + ")");
                using (SqlBulkCopy bulkCopy = new SqlBulkCopy(connection.SqlConnection, SqlBulkCopyOptions.Default, connection.Transaction))
                {
                    bulkCopy.DestinationTableName = name;
                    bulkCopy.WriteToServer(table);
                }
            }
            // Runs only after every filled table has been copied, so the # tables are in place.
            UpdateSpanDetails(spanDoc);
        }

        protected virtual void updateUnderlyingDefinations() { }
        protected virtual void updateFutDefinations() { }
        protected virtual void updateOptDefinations() { }
        protected virtual void updateMultiTier() { }
        protected virtual void updateInterSpread() { }
        protected virtual void UpdateSpanDetails(XmlDocument spanDoc) { }
    }
}
