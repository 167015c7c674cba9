/*
 * Export and ExportOnline share Write and differ only in the prefix. Write creates the folder,
 * then writes each non-empty table to its own file, overwriting any earlier one. It builds one log
 * line as it goes and appends it at the end. Files are named by table index, not table name. For
 * example, prefix RMS, exchange 1, batch 42 and the third table give RMS_1_42_2.csv.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;

namespace ProtectorBase.GenericModules
{
    /// <summary>
    /// Writes an Auto RMS batch to the export folder: every result table that has rows as a
    /// comma-separated file RMS_&lt;exchange&gt;_&lt;batch&gt;_&lt;table&gt;.csv (ONLINE_… for the online RMS), and a
    /// line per batch in RMSLog_&lt;exchange&gt;_&lt;yyyyMMdd&gt;.txt with the start and end times and the
    /// row counts.
    /// </summary>
    public class ExportPendingTradesAndLog
    {
        private readonly DataSet data;
        private readonly int batchNo;
        private readonly string exportPath;
        private readonly DateTime startTime;
        private readonly short exchangeNo;

        public ExportPendingTradesAndLog(DataSet data, int batchNo, string exportPath, DateTime startTime, short exchangeNo)
        {
            this.data = data;
            this.batchNo = batchNo;
            this.exportPath = exportPath;
            this.startTime = startTime;
            this.exchangeNo = exchangeNo;
        }

        public void Export()
        {
            Write("RMS");
        }

        public void ExportOnline()
        {
            Write("ONLINE");
        }

        private void Write(string prefix)
        {
            Directory.CreateDirectory(exportPath);
            StringBuilder log = new StringBuilder();
            // Fields are start time, end time, prefix and batch, separated by "|". Each written
            // table adds "|table i: n rows".
            log.AppendFormat("{0:dd-MM-yyyy HH:mm:ss}|{1:dd-MM-yyyy HH:mm:ss}|{2}|Batch {3}", startTime, DateTime.Now, prefix, batchNo);
            for (int i = 0; i < data.Tables.Count; i++)
            {
                DataTable table = data.Tables[i];
                if (table.Rows.Count == 0) continue;
                string file = Path.Combine(exportPath, string.Format("{0}_{1}_{2}_{3}.csv", prefix, exchangeNo, batchNo, i));
                // false overwrites a file left by an earlier run of the same batch.
                using (StreamWriter writer = new StreamWriter(file, false))
                {
                    writer.WriteLine(string.Join(",", table.Columns.Cast<DataColumn>().Select(c => Csv(c.ColumnName))));
                    foreach (DataRow row in table.Rows)
                        writer.WriteLine(string.Join(",", row.ItemArray.Select(v => Csv(Convert.ToString(v)))));
                }
                log.AppendFormat("|table {0}: {1} rows", i, table.Rows.Count);
            }
            // The log file's date comes from the time of writing, not startTime. Each call appends
            // one line.
            File.AppendAllText(Path.Combine(exportPath, string.Format("RMSLog_{0}_{1:yyyyMMdd}.txt", exchangeNo, DateTime.Now)), log + Environment.NewLine);
        }

        private static string Csv(string value)
        {
            // Quotes only values containing a comma, quote or newline, doubling inner quotes: a"b
            // becomes "a""b".
            return value.IndexOfAny(new[] { ',', '"', '\n' }) < 0 ? value : "\"" + value.Replace("\"", "\"\"") + "\"";
        }
    }
}
