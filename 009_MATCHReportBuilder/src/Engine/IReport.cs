/*
 * Declares what a report exposes: its base views, columns and relations, styles for grouped, odd
 * and even rows, name, caption and owner, plus save, export and close operations.
 */
using System;

namespace MATCH.ReportBuilder.Engine
{
    public interface IReport
    {
        BaseViewCollection BaseViews { get; }
        ColumnCollection Columns { get; }
        RelationCollection Relations { get; }
        Style GroupedRowStyle { get; set; }
        string Name { get; }
        string Caption { get; }
        Style OddRowStyle { get; set; }
        Style EvenRowStyle { get; set; }
        User Owner { get; }

        void Save();
        void Export(ReportBuilder.Engine.Export.ExportFormats Format, String FilePath);
        void Close();
    }
}
