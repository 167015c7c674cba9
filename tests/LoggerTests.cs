/*
 * Writes a warning, an exception and an upload summary through FileLogger, then checks each line
 * in the file. Typed lines are timestamped and pipe-separated with the message type. The exception
 * line adds its type, and the rejected-records table is printed tab-indented with pipe-joined
 * columns.
 */
using System.Data;
using System.IO;
using MATCH.Logger;
using Xunit;

namespace MATCH.Tests
{
    public class LoggerTests
    {
        [Fact]
        public void FileLoggerAppendsTypedLinesAndUploadSummaries()
        {
            string path = Path.Combine(TestFiles.NewFolder(), "app.log");
            FileLogger logger = new FileLogger(path);
            logger.Write(MessageType.Warning, "disk low");
            logger.Write(new IOException("share gone"));
            DataTable errors = new DataTable();
            errors.Columns.Add("Line");
            errors.Columns.Add("Reason");
            errors.Rows.Add("7", "bad price");
            logger.Write("Upload trades.txt", 41, errors);

            string[] lines = File.ReadAllLines(path);
            // Typed lines begin with a date of two, two and four digits and a time, then
            // |Type|message.
            Assert.Matches(@"^\d\d-\d\d-\d{4} \d\d:\d\d:\d\d\|Warning\|disk low$", lines[0]);
            Assert.Contains("|Error|share gone||Exception Type:System.IO.IOException", lines[1]);
            // The summary's title has no timestamp. It is followed by the invalid-records line,
            // the table header, its rows, and the count line last.
            Assert.Equal("Upload trades.txt", lines[2]);
            Assert.EndsWith("|Info|Invalid Records:-", lines[3]);
            Assert.Equal("\tLine|Reason", lines[4]);
            Assert.Equal("\t7|bad price", lines[5]);
            Assert.EndsWith("|Info|41 records uploaded", lines[6]);
        }
    }
}
