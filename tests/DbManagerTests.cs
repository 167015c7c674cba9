/*
 * Each test starts a TdsServer on a free port, answering from XML files in its own data folder and
 * logging every call to calls.log. It registers that server's connection string with DbManager
 * under a fresh GUID code. Work items are tagged with the code and run through DbManager.Instance.
 * Answers are DataSets written with their schema; file names pair the procedure with, for
 * sp_Clients, the LIST mode it is called with. The tests check result sets, output and return
 * parameters, RAISERROR text and numbers, and a bulk upload that creates its table from column
 * extended properties.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Text;
using RENBEMEX.Match.Common.Db;
using RENBEMEX.Match.Common.Db.FileReader;
using SqlServerStandIn;
using Xunit;

namespace MATCH.Tests
{
    /// <summary>001's DbManager against the SQL Server stand-in on a loopback port.</summary>
    public sealed class DbManagerTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance per test, so each test gets its own folder, server and code.
        /// </summary>
        private readonly string data = TestFiles.NewFolder();
        private readonly TdsServer server;
        /// <summary>
        /// A fresh code keeps each test's connection registration apart in the shared DbManager
        /// singleton.
        /// </summary>
        private readonly string code = Guid.NewGuid().ToString();

        public DbManagerTests()
        {
            // The connection string below reads server.Port after Start, so it names whatever port
            // the server bound.
            server = new TdsServer(0, data, Path.Combine(data, "calls.log"));
            server.Start();
            // The password is given as clear text here, unlike the encrypted form that
            // GetInstanceFromConnString expects.
            DbManager.Instance.InitializeWithClearTextPwd("Data Source=127.0.0.1," + server.Port + ";Initial Catalog=MATCH;User Id=sa;Password=pw", code);
        }

        public void Dispose()
        {
            server.Dispose();
        }

        /// <summary>
        /// Read afresh on every access, so it shows all calls made up to that moment.
        /// </summary>
        private string Log { get { return File.ReadAllText(Path.Combine(data, "calls.log")); } }

        /// <summary>
        /// Sets the connection code before ExecuteDbTask and returns the same item, so a new item
        /// can be run and inspected in one line.
        /// </summary>
        private DbWorkItem Run(DbWorkItem item)
        {
            item.DbConnStrCode = code;
            DbManager.Instance.ExecuteDbTask(item);
            return item;
        }

        [Fact]
        public void StoredProcedureReturnsItsDataFileAndOutputParameters()
        {
            DataSet answer = new DataSet();
            DataTable clients = answer.Tables.Add("Clients");
            clients.Columns.Add("s_ClientCode", typeof(string));
            clients.Columns.Add("n_Limit", typeof(decimal));
            clients.Columns.Add("d_Opened", typeof(DateTime));
            clients.Rows.Add("C001", 2500000.50m, new DateTime(2024, 3, 1, 9, 30, 0));
            clients.Rows.Add("C002", DBNull.Value, new DateTime(2024, 3, 2));
            DataTable output = answer.Tables.Add("OutputParameters");
            output.Columns.Add("Pn_Count", typeof(int));
            output.Columns.Add("ReturnValue", typeof(int));
            output.Rows.Add(2, 5);
            // WriteSchema keeps column types, so the decimal, the DBNull and the DateTime come
            // back typed. The OutputParameters row supplies 2 for @Pn_Count and 5 for the return
            // value.
            answer.WriteXml(Path.Combine(data, "sp_Clients.LIST.xml"), XmlWriteMode.WriteSchema);

            DbWorkItem item = new DbWorkItem("sp_Clients");
            item.AddParameter("@Ps_Mode", SqlDbType.VarChar, "LIST");
            item.AddParameter("@Pd_AsOn", SqlDbType.DateTime, new DateTime(2024, 3, 5));
            item.AddParameter(new SqlParameter("@Pn_Count", SqlDbType.Int) { Direction = ParameterDirection.Output });
            // Added fourth, so its value is read from parameters[3].
            item.AddParameter(new SqlParameter("@RETURN_VALUE", SqlDbType.Int) { Direction = ParameterDirection.ReturnValue });
            item.ResultType = QueryType.DataSet;
            Run(item);

            Assert.Equal(0, item.ExecutionStatus.ReturnCode);
            DataTable result = ((DataSet)item.Result).Tables[0];
            Assert.Equal(2, result.Rows.Count);
            Assert.Equal("C001", result.Rows[0]["s_ClientCode"]);
            Assert.Equal(2500000.50m, result.Rows[0]["n_Limit"]);
            Assert.Equal(DBNull.Value, result.Rows[1]["n_Limit"]);
            Assert.Equal(new DateTime(2024, 3, 1, 9, 30, 0), result.Rows[0]["d_Opened"]);
            // parameters[2] is @Pn_Count, filled from the OutputParameters table.
            Assert.Equal(2, item.parameters[2].Value);
            Assert.Equal(5, item.parameters[3].Value);
            // The output parameter goes out as NULL OUTPUT, the return-value parameter is not
            // listed, and the DateTime is sent with milliseconds.
            Assert.Contains("RPC sp_Clients @Ps_Mode='LIST', @Pd_AsOn=2024-03-05 00:00:00.000, @Pn_Count=NULL OUTPUT", Log);
        }

        [Fact]
        public void RaisErrorBecomesTheWorkItemsErrorResult()
        {
            DataSet answer = new DataSet();
            DataTable error = answer.Tables.Add("Error");
            error.Columns.Add("Number", typeof(int));
            error.Columns.Add("Message", typeof(string));
            error.Rows.Add(50010, "Client C001 already exists.");
            answer.WriteXml(Path.Combine(data, "sp_SaveClient.xml"), XmlWriteMode.WriteSchema);

            DbWorkItem item = new DbWorkItem("sp_SaveClient");
            item.AddParameter("@Ps_ClientCode", SqlDbType.NVarChar, "C001");
            item.ResultType = QueryType.NonQuery;
            Run(item);

            Assert.NotEqual(0, item.ExecutionStatus.ReturnCode);
            Assert.Contains("Client C001 already exists.", item.ExecutionStatus.ErrorMessage);
            // ErrorMessage keeps the server's text, while DetailedErrorMessage also carries the
            // number.
            Assert.Contains("Error No: 50010", item.ExecutionStatus.DetailedErrorMessage);

            // No answer file exists for this procedure, so the error is 2812, SQL Server's number
            // for a stored procedure it cannot find.
            item = Run(new DbWorkItem("sp_NotThere"));
            Assert.Contains("Error No: 2812", item.ExecutionStatus.DetailedErrorMessage);
        }

        [Fact]
        public void DataFileIsReadByItsSchemaAndBulkCopiedIntoANewTable()
        {
            DataTable layout = new DataTable("tbl_TradeUpload");
            // These extended properties drive the table script: length 20 gives VARCHAR(20), and
            // Price takes precision 18 and scale 2. BCPRequiredColumnAttr marks every column for
            // the bulk copy.
            layout.Columns.Add("Symbol", typeof(string)).ExtendedProperties[DbManager.ColLengthAttr] = 20;
            layout.Columns.Add("Qty", typeof(int));
            layout.Columns.Add("Price", typeof(decimal)).ExtendedProperties[DbManager.ColPrecisionAttr] = 18;
            layout.Columns["Price"].ExtendedProperties[DbManager.ColScaleAttr] = 2;
            foreach (DataColumn c in layout.Columns)
                c.ExtendedProperties[DbManager.BCPRequiredColumnAttr] = true;
            DataSet input = new DataSet();
            input.Tables.Add(layout);
            DataFileSkeleton schema = (DataFileSkeleton)DataFileSkeleton.CreateDelimitedSchema(layout, "\\n", ",", false);
            schema.TargetTable = "tbl_TradeUpload";

            // No procedure name: the item reads InputDataStream by DataStreamSchema and bulk
            // copies into TargetTable. GenerateTableScript first creates that table from
            // InputData's layout.
            DbWorkItem item = new DbWorkItem(null);
            item.InputData = input;
            item.InputDataStream = new MemoryStream(Encoding.ASCII.GetBytes("NIFTY,50,21500.25\nINFY,-10,1450.5\n"));
            item.DataStreamSchema = schema;
            item.GenerateTableScript = true;
            Run(item);

            // The failure message joins the detailed error with the call log, so a failing run
            // shows what the server received.
            Assert.True(0 == item.ExecutionStatus.ReturnCode, item.ExecutionStatus.DetailedErrorMessage + Log);
            Assert.Equal(2, item.RecordsUploaded);
            string log = Log;
            Assert.Contains("SQL CREATE TABLE tbl_TradeUpload(Symbol   VARCHAR(20) NULL,", log);
            Assert.Contains("BULK tbl_TradeUpload (Symbol, Qty, Price) 'NIFTY', 50, 21500.25", log);
            // Scale 2 shows in the sent value 1450.50, though the file has 1450.5.
            Assert.Contains("BULK tbl_TradeUpload (Symbol, Qty, Price) 'INFY', -10, 1450.50", log);
        }
    }
}
