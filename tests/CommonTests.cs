/*
 * Tests for the shared data-file reader and for connection-string parsing. A helper feeds ASCII
 * text through DataFileReader with a schema and collects each record as an object array. Two tests
 * build schemas: a delimited one from a DataTable's column types, and a fixed-width one from
 * template and column tables. Another checks that a malformed record's error names its line. The
 * last encrypts a password with TripleDES and checks that GetInstanceFromConnString decrypts it,
 * refuses plain text and requires a User Id.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Text;
using RENBEMEX.Match.Common;
using RENBEMEX.Match.Common.Db;
using RENBEMEX.Match.Common.Db.FileReader;
using Xunit;

namespace MATCH.Tests
{
    public class CommonTests
    {
        /// <summary>
        /// Drains the reader with Read and GetValue, copying FieldCount values per record, so each
        /// row keeps the types the schema converted to, such as int and decimal rather than text.
        /// </summary>
        private static List<object[]> ReadAll(string text, IDataFileSchema schema)
        {
            List<object[]> rows = new List<object[]>();
            // The text is encoded as ASCII, so test data must stay within ASCII characters.
            using (DataFileReader reader = new DataFileReader(new MemoryStream(Encoding.ASCII.GetBytes(text)), schema))
            {
                while (reader.Read())
                {
                    object[] values = new object[reader.FieldCount];
                    for (int i = 0; i < values.Length; i++)
                        values[i] = reader.GetValue(i);
                    rows.Add(values);
                }
            }
            return rows;
        }

        [Fact]
        public void ReadsDelimitedFileByItsSchemaIncludingAnEmptyFirstField()
        {
            DataTable layout = new DataTable();
            layout.Columns.Add("Client", typeof(string));
            layout.Columns.Add("Qty", typeof(int));
            layout.Columns.Add("Price", typeof(decimal));
            // The line delimiter is passed as the two characters backslash and n, while the data
            // itself uses real newline characters.
            IDataFileSchema schema = DataFileSkeleton.CreateDelimitedSchema(layout, "\\n", ",", false);

            List<object[]> rows = ReadAll("C001,10,1.5\n,20,2.25\n", schema);

            Assert.Equal(2, rows.Count);
            Assert.Equal(new object[] { "C001", 10, 1.5m }, rows[0]);
            // The second record starts with a comma, so its empty Client field comes back as null,
            // not as an empty string.
            Assert.Equal(new object[] { null, 20, 2.25m }, rows[1]);
        }

        [Fact]
        public void ReadsFixedWidthFileByItsTemplateSkippingHeaderLines()
        {
            DataTable template = new DataTable();
            foreach (string c in new[] { "TemplateName", "SkipLines", "OutputTableName", "ColumnsInSheet", "LineDelimiter", "ColumnDelimiter" })
                template.Columns.Add(c);
            // SkipLines "1" drops the header line "SYMBOL QTY  TIME". OutputTableName becomes
            // TargetTable, and ColumnsInSheet matches the three column rows.
            template.Rows.Add("Trades", "1", "tbl_Trades", "3", "\\n", "");
            DataTable columns = new DataTable();
            foreach (string c in new[] { "ColumnName", "DataType", "PrecisionLength" })
                columns.Columns.Add(c);
            // PrecisionLength is each column's width, 6+5+20 = 31 characters per line. "NIFTY "
            // trims to NIFTY, "00042" parses to 42, and "05 Jan 2024 09:15:00" fills exactly 20.
            columns.Rows.Add("Symbol", "System.String", "6");
            columns.Rows.Add("Qty", "System.Int32", "5");
            columns.Rows.Add("TradeTime", "System.DateTime", "20");
            DataFileSkeleton schema = new DataFileSkeleton(7);
            schema.LoadSchema(template, columns);
            // Fixed-length reading is switched on after LoadSchema; the template's ColumnDelimiter
            // is empty, so lines are cut by the widths.
            schema.IsFixedLength = true;

            List<object[]> rows = ReadAll("SYMBOL QTY  TIME\nNIFTY 0004205 Jan 2024 09:15:00\nINFY  0010005 Jan 2024 15:29:59\n", schema);

            Assert.Equal("tbl_Trades", schema.TargetTable);
            Assert.Equal(2, rows.Count);
            Assert.Equal(new object[] { "NIFTY", 42, new DateTime(2024, 1, 5, 9, 15, 0) }, rows[0]);
            Assert.Equal(new object[] { "INFY", 100, new DateTime(2024, 1, 5, 15, 29, 59) }, rows[1]);
        }

        [Fact]
        public void MalformedDelimitedRecordReportsItsLine()
        {
            DataTable layout = new DataTable();
            layout.Columns.Add("Client", typeof(string));
            layout.Columns.Add("Qty", typeof(int));
            IDataFileSchema schema = DataFileSkeleton.CreateDelimitedSchema(layout, "\\n", ",", false);

            // The second record uses a semicolon, so it cannot be split into two comma fields. The
            // exception counts lines from 1 and reports "Line Number: 2".
            ApplicationException ex = Assert.Throws<ApplicationException>(() => ReadAll("C001,1\nC002;2\n", schema));
            Assert.Contains("Line Number: 2", ex.Message);
        }

        [Fact]
        public void ConnectionStringPasswordIsDecryptedOrRefused()
        {
            // Both strings are filled through ref by EncryptText: cipher with the ciphertext, err
            // with any error text.
            string cipher = null, err = null;
            ZalsaLix.CEncryptDecrypt crypto = new ZalsaLix.CEncryptDecrypt(false);
            // The ciphertext is produced under ApplicationID "Match"; the parser must turn it back
            // into Sa#2024 for the asserts below to pass.
            crypto.ApplicationID = "Match";
            crypto.EncryptText(ZalsaLix.SymmetricAlgoType.TripleDES, "Sa#2024", ref cipher, ref err);

            DbConnectionParameters parameters = null;
            MethodExecResult result = DbConnectionParameters.GetInstanceFromConnString(
                "Data Source=127.0.0.1,1433;Initial Catalog=MATCH;User Id=sa;Password=" + cipher, ref parameters);
            Assert.Equal(ExecErrors.None, result.ReturnCode);
            Assert.Equal("Sa#2024", parameters.Password);
            // The rebuilt ConnectionString carries the decrypted password followed by a semicolon.
            Assert.Contains("Password=Sa#2024;", parameters.ConnectionString);

            // "plain" is not ciphertext, so parsing stops with Init_PasswordDecryptionFailed.
            result = DbConnectionParameters.GetInstanceFromConnString("Data Source=.;Initial Catalog=MATCH;User Id=sa;Password=plain", ref parameters);
            Assert.Equal(ExecErrors.Init_PasswordDecryptionFailed, result.ReturnCode);
            // "x" is not ciphertext either, yet the missing User Id is the error reported.
            result = DbConnectionParameters.GetInstanceFromConnString("Data Source=.;Initial Catalog=MATCH;Password=x", ref parameters);
            Assert.Equal(ExecErrors.Init_RequiredParamNotFoundInConString, result.ReturnCode);
        }
    }
}
