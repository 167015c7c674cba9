/*
 * Options for exporting reports: how cell borders are drawn, the target format as a letter code,
 * an IExport contract that writes to a given path, and which aggregate rows show values.
 */
namespace MATCH.ReportBuilder.Engine.Export
{
    public enum ExcelExportCellBorder
    {
        NoBorder = 0,
        AllBorder = 1,
        VerticalBordersOnly = 2,
        HorizontalBordersOnly = 3
    }

    public enum ExportFormats
    {
        CSV = ((int)('C')), XLS = ((int)('X')), TXT = ((int)('T')), HTM = ((int)('H')), PDF = ((int)('P'))
    }

    public interface IExport
    {
        void Export(string FilePath);
    }

    public enum ShowAggregateValueInEnum
    {
        HeaderRowOnly = ((int)('H')),
        FooterRowOnly = ((int)('F')),
        BothHeaderAndFooterRow = ((int)('B'))
    }
}
