/*
 * Declares an export callback taking a report file path and an email flag.
 */
namespace MATCH.ReportBuilder.Win.UI.Forms
{
    internal delegate void DelegateExport(string ReportFilePath, bool SendAsEmail);
}
