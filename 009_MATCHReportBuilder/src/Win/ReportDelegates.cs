/*
 * Callback shapes for loading a report and for binding a grid to a DataView.
 */
using System.Data;

namespace MATCH.ReportBuilder.Win
{
    internal delegate void autoLoadReport(bool callDependentProcs);
    internal delegate void bindGrid(DataView dv);
}
