/*
 * Turns a comma-separated file into a DataTable whose columns come from its header line. It then
 * creates a session table of the same shape with text columns, bulk-copies the rows into it on the
 * connection's own transaction, and lets the import procedure work from it. #tmpPositions exists
 * only in the server session, so the CREATE, the bulk copy and the procedure call must all run on
 * one open connection. The updated count is rows sent minus rows returned, so it is right only
 * when the procedure's result holds just the rejected records.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;

namespace NewProtector
{
    /// <summary>
    /// Imports a position file: comma-separated, its first line naming the columns. The rows go
    /// into the session table #tmpPositions, then sp_ImportPositions takes them over for the
    /// exchange, entity level, file subtype and user. Rows the procedure returns are the rejected
    /// records; the logger gets the upload summary.
    /// </summary>
    public class PosFileImport : ImportExport
    {
        private readonly ILogger logger;
        private readonly EntityEnum entity;
        private readonly string subType;

        public PosFileImport(string FilePath, int ExNo, Form Owner, string ExName, int UserNo, ILogger Logger, EntityEnum Entity, string FileType, string SubType)
            : base(FilePath, ExNo, Owner, FileType, ExName, UserNo, null)
        {
            logger = Logger;
            entity = Entity;
            subType = SubType;
        }

        protected override void LoadFile(ProtectorConnection connection)
        {
            // Whitespace-only lines are dropped, so lines[0] is the first non-blank line. An empty
            // file gives an empty array, and lines[0] throws.
            string[] lines = File.ReadAllLines(filePath).Where(l => l.Trim().Length > 0).ToArray();
            DataTable positions = new DataTable("#tmpPositions");
            // Every comma separates, so neither names nor values may contain one. A repeated
            // header name makes Columns.Add throw.
            foreach (string column in lines[0].Split(','))
                positions.Columns.Add(column.Trim());
            for (int i = 1; i < lines.Length; i++)
                positions.Rows.Add(lines[i].Split(',').Select(v => (object)v.Trim()).ToArray());

            StringBuilder create = new StringBuilder("CREATE TABLE #tmpPositions (");
            // Every column is VARCHAR(255) NULL, in brackets, so values reach the server as text
            // up to 255 characters whatever the file's column names are.
            create.Append(string.Join(", ", positions.Columns.Cast<DataColumn>().Select(c => "[" + c.ColumnName + "] VARCHAR(255) NULL")));
            create.Append(")");
            connection.ExecuteNonQuery(create.ToString());
            // Passing the connection's transaction puts the copy in the same transaction as the
            // commands around it. When there is none, null is passed.
            using (SqlBulkCopy bulkCopy = new SqlBulkCopy(connection.SqlConnection, SqlBulkCopyOptions.Default, connection.Transaction))
            {
                // No column mappings are added, so columns map by position, which matches because
                // the CREATE lists them in DataTable order.
                bulkCopy.DestinationTableName = positions.TableName;
                bulkCopy.WriteToServer(positions);
            }

            StoredProcedure sp = new StoredProcedure("sp_ImportPositions");
            sp.AddParameter("@ConnectionId", SqlDbType.SmallInt, ConnectionId);
            sp.AddParameter("@Exchange", SqlDbType.TinyInt, exchangeNo);
            sp.AddParameter("@EntityType", SqlDbType.TinyInt, (int)entity);
            sp["@FileType"] = subType;
            sp["@User"] = userNo;
            errorRecords = connection.GetDataTable(sp);
            // For example, 100 data rows with 3 rows returned gives 97 updated.
            recordsUpdated = positions.Rows.Count - errorRecords.Rows.Count;
            if (logger != null)
                logger.Write("Position file " + Path.GetFileName(filePath) + " (" + exchangeName + ")", recordsUpdated, errorRecords);
        }
    }
}
