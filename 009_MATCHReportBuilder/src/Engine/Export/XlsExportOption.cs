/*
 * Holds a report's Excel export settings and moves them between these properties and the "XLS"
 * export option node of the report XML. The constructor reads each setting from a short attribute
 * on that node and falls back to a default when the attribute is absent. SaveToReportXmlDoc writes
 * the same attributes back, so the two methods must keep the same attribute keys.
 */
using System.Xml;

namespace MATCH.ReportBuilder.Engine.Export
{
    public class XLSExportOption
    {
        #region Private Data Members...
        private bool showHeader;
        private bool showFooter;
        private ShowAggregateValueInEnum showAggregateValueIn;
        private bool showOptionForm;
        /// <summary>
        /// Both margins default to 1 when the cm or rm attribute is missing.
        /// </summary>
        private int colMargin, rowMargin;
        private bool showGroupedRowHeader;
        #endregion

        #region Public Properties...
        public bool ShowHeader
        {
            get { return showHeader; }
            set { showHeader = value; }
        }
        public bool ShowFooter
        {
            get { return showFooter; }
            set { showFooter = value; }
        }
        public ShowAggregateValueInEnum ShowAggregateValueIn
        {
            get { return showAggregateValueIn; }
            set { showAggregateValueIn = value; }
        }
        public bool ShowOptionForm
        {
            get { return showOptionForm; }
            set { showOptionForm = value; }
        }

        public int ColumnMargin
        {
            get { return colMargin; }
            set { colMargin = value; }
        }
        public bool ShowGroupedRowHeader
        {
            get { return showGroupedRowHeader; }
            set { showGroupedRowHeader = value; }
        }
        public int RowMargin
        {
            get { return rowMargin; }
            set { rowMargin = value; }
        }
        #endregion

        public XLSExportOption(XmlDocument ReportXml)
        {
            XmlNode e = Report.GetExportOptionNode(ReportXml, "XLS");
            colMargin = Utility.getAttributeValue(e, "cm", 1);
            rowMargin = Utility.getAttributeValue(e, "rm", 1);
            showHeader = Utility.getAttributeValue(e, "sh", true);
            showGroupedRowHeader = Utility.getAttributeValue(e, "sg", true);
            // The aggregate placement is stored as a single character and cast to the enum, so the
            // enum values must be char codes. 'H' is used when the attribute is absent, and
            // SaveToReportXmlDoc casts back to char to write it.
            showAggregateValueIn = (ShowAggregateValueInEnum)Utility.getAttributeValue(e, "ap", 'H');
            showFooter = Utility.getAttributeValue(e, "sf", true);
        }
        public void SaveToReportXmlDoc(XmlDocument ReportXmlDoc)
        {
            XmlNode n = Report.GetExportOptionNode(ReportXmlDoc, "XLS");
            Utility.setAttributeValue(n, "cm", colMargin);
            Utility.setAttributeValue(n, "rm", rowMargin);
            Utility.setAttributeValue(n, "sh", showHeader);
            Utility.setAttributeValue(n, "sg", showGroupedRowHeader);
            Utility.setAttributeValue(n, "ap", (char)showAggregateValueIn);
            Utility.setAttributeValue(n, "sf", showFooter);
        }
    }
}
