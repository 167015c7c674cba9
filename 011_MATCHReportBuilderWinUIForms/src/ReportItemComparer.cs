/*
 * Orders ListView rows by the column in subItemIndex. Columns 0 and 1 compare the shown text,
 * ignoring case. Column 2 compares DateTime values held in each sub-item's Tag, and column 3
 * compares float values held there. The owning ListView's Sorting property picks the direction.
 */
using System;
using System.Collections;
using System.Windows.Forms;


namespace MATCH.ReportBuilder.Win.UI.Forms
{
    class ReportItemComparer:IComparer
    {
        /// <summary>
        /// Column to sort on, starting at 0. It is read on every Compare call, so it must be set
        /// before sorting starts.
        /// </summary>
        public int subItemIndex;
        public ReportItemComparer()
        {
            subItemIndex = 0;
        }

        public int Compare(object x, object y)
        {
            ListViewItem a = (ListViewItem)x;
            ListViewItem b = (ListViewItem)y;
            string v1, v2;
            DateTime dt1, dt2;
            float fil1, fil2;
            if (subItemIndex == 0 || subItemIndex == 1)
            {
                v1 = a.SubItems[subItemIndex].Text;
                v2 = b.SubItems[subItemIndex].Text;

                if (a.ListView.Sorting == SortOrder.Ascending)
                {
                    return string.Compare(v1, v2, StringComparison.InvariantCultureIgnoreCase);
                }

                if (a.ListView.Sorting == SortOrder.Descending)
                {
                    return string.Compare(v2, v1, StringComparison.InvariantCultureIgnoreCase);
                }
            }else if (subItemIndex == 2) //time
            {
                dt1 = (DateTime)a.SubItems[subItemIndex].Tag;
                dt2 = (DateTime)b.SubItems[subItemIndex].Tag;

                if (a.ListView.Sorting == SortOrder.Ascending)
                {
                    // The result is the gap in whole seconds, so items less than a second apart
                    // count as equal.
                    return (int)(dt1.Subtract(dt2).TotalSeconds);
                }

                if (a.ListView.Sorting == SortOrder.Descending)
                {
                    return (int)(dt2.Subtract(dt1).TotalSeconds);
                }
            }else if (subItemIndex == 3) 
            {
                fil1 = (float)a.SubItems[subItemIndex].Tag;
                fil2 = (float)b.SubItems[subItemIndex].Tag;

                // Scaling by 1024 keeps fractions alive through the int cast. For example, 1.5 and
                // 1.2 differ by 0.3, which becomes 307 rather than 0.
                fil1 = fil1 * 1024;
                fil2 = fil2 * 1024;

                if (a.ListView.Sorting == SortOrder.Ascending)
                {
                    return (int)(fil1-fil2);
                }

                if (a.ListView.Sorting == SortOrder.Descending)
                {
                    return (int)(fil2-fil1);
                }
            }

            // Reached for column indexes above 3 or when Sorting is None, so those rows are
            // treated as equal.
            return 0;
        }       
    }
}
