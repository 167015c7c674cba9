/*
 * Builds an editable filter grid for the report returned by GetReport and writes the user's
 * choices back into the report's columns. On first load, Page_Load adds one table row per
 * non-hidden column, with a filter checkbox, a value editor chosen by data type, and checkboxes
 * for save, show and grouping, plus an aggregate dropdown. Each control ID is a prefix plus the
 * column's index in rpt.Columns, such as "cbFilter_3". btnNext_Click uses the same keys to read
 * Request.Form, validates dates and numbers, and updates each column's filter value, operator,
 * grouping, aggregate and flags. It then calls SetReport and redirects to the viewer only when
 * ValidateReport returns true. The aggregate dropdown items and aggregatesList share one order,
 * which maps the selection both ways.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using MatchINT.WebUI.UserControls;
using Calendar = MatchINT.WebUI.UserControls.Calendar;

namespace MATCH.ReportBuilder.Web.UI.Pages
{
    public partial class ReportFilter : BasePage
    {
        /// <summary>
        /// Loaded in Page_Load on every request, postbacks included, so the click handlers, which
        /// run after Page_Load, work on this same instance.
        /// </summary>
        private Engine.Report rpt;

        /// <summary>
        /// Rows are built only when the request is not a postback. The dynamic controls are
        /// therefore absent on postback, which is why btnNext_Click reads posted values from
        /// Request.Form by name rather than from control properties.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            // The container height is the client height minus a fixed offset: 380 when the product
            // is PMS and 433 otherwise. A client height of 900 gives 520px or 467px.
            if (ReportBuilder.Product == PMS)
            {
                divFiltersContainer.Attributes.CssStyle.Add(HtmlTextWriterStyle.Height, string.Format("{0}px", ClientResolution.Height - 380));
            }
            else
            {
                divFiltersContainer.Attributes.CssStyle.Add(HtmlTextWriterStyle.Height, string.Format("{0}px", ClientResolution.Height - 433));
            }


            // Runs before the IsPostBack check so that rpt is also set when a button click is
            // being handled.
            rpt = GetReport();
            // Applied on every request, so the Back button never renders for PMS.
            if (ReportBuilder.Product == PMS) btnBack.Visible = false;
            if (!Page.IsPostBack)
            {
                #region Filter Columns
                Title = rpt.Caption;
                // This checkbox starts checked when the report has SQL grouping. Its state gates
                // every row's grouping checkbox and aggregate dropdown built in the loop below, so
                // it must be set first.
                cbInternal.Checked = rpt.ContainsSqlGrouping;
                cbInternal.InputAttributes.Add("onpropertychange", "cbInternal_Checked(this)");
                lblReportCaption.Text = HttpUtility.HtmlEncode(rpt.Caption);
                // Labels are 2 units narrower than their header cells. A 150px header gives a
                // 148px label.
                Unit labelWidth = new Unit(thBaseView.Width.Value - 2);
                Unit labelColWidth = new Unit(thColumn.Width.Value - 2);

                Engine.Column c;
                string strIndex;
                TableRow tr;
                TableCell cell;
                TableCell tCell2;
                TableCell tCell3;
                TableCell tCell6;
                TableCell tCell7;
                TableCell tCell8;
                TableCell tCell9;
                TableCell tCell10;
                Label label;
                Label label2;
                CheckBox cbFilter;
                Calendar dtpicker;
                string[] fromAndTo;
                Calendar dtpFrom;
                Calendar dtpTo;
                DropDownList numericddOperator;
                TextBox numberTextBox;
                DropDownList stringddOperator;
                TextBox stringTextBox;
                DropDownList aggrddOperator;
                string[] timeValues;
                TextBox fromTimeBox;
                TextBox toTimeBox;
                TextBox helpTextBox;
                TextBox parameterTextBox;
                CheckBox cbShowInResults;
                CheckBox cbSaveFilterValue;
                CheckBox cbGrouping;
                DropDownList ddAggregates;
                // The index i is the column's position in rpt.Columns, not the row number. Hidden
                // columns make no row, so if column 0 is hidden, the first row's controls end in
                // "_1".
                for (int i = 0; i < rpt.Columns.Count; i++)
                {
                    #region Loop Each Column
                    c = rpt.Columns[i];
                    strIndex = i.ToString();
                    if (c.IsHidden)
                    {
                        continue;
                    }
                    tr = new TableRow();
                    cell = new TableCell();
                    tCell2 = new TableCell();
                    tCell3 = new TableCell();
                    tCell6 = new TableCell();
                    tCell7 = new TableCell();
                    tCell8 = new TableCell();
                    tCell9 = new TableCell();
                    tCell10 = new TableCell();
                    // Only the first row gets widths copied from the header cells. Later rows
                    // share the table's column layout.
                    if (tbFilter.Rows.Count == 0)
                    {
                        cell.Width = thBaseView.Width;
                        tCell2.Width = thColumn.Width;
                        tCell3.Width = thFilter.Width;
                        tCell6.Width = thFilterValue.Width;
                        tCell7.Width = thSave.Width;
                        tCell8.Width = thShow.Width;
                        tCell9.Width = thGrouped.Width;
                        tCell10.Width = thAggregate.Width;
                    }
                    // Cells are appended in the same order as the header cells: base view, column,
                    // filter, value, save, show, grouped, aggregate.
                    tbFilter.Rows.Add(tr);
                    tr.Cells.Add(cell);
                    tr.Cells.Add(tCell2);
                    tr.Cells.Add(tCell3);
                    tr.Cells.Add(tCell6);
                    tr.Cells.Add(tCell7);
                    tr.Cells.Add(tCell8);
                    tr.Cells.Add(tCell9);
                    tr.Cells.Add(tCell10);
                    tCell3.CssClass = "td-checkbox";
                    tCell6.CssClass = "td-nopadding";
                    tCell7.CssClass = "td-checkbox";
                    tCell8.CssClass = "td-checkbox";
                    tCell9.CssClass = "td-checkbox";
                    tCell10.CssClass = "td-nopadding";

                    // Captions are HTML-encoded because Label.Text is written into the page as
                    // markup.
                    label = new Label(); label.Width = labelWidth; label.Text = HttpUtility.HtmlEncode(c.BaseViewCaption); cell.Controls.Add(label);
                    label2 = new Label(); label2.ID = "lblColCaption_" + strIndex; label2.Width = labelColWidth; label2.Text = HttpUtility.HtmlEncode(c.Caption); tCell2.Controls.Add(label2);

                    // Column Selection Checkbox
                    cbFilter = new CheckBox(); cbFilter.Checked = c.IsFilterCompulsary || c.SaveFilterValue; cbFilter.ID = "cbFilter_" + strIndex; cbFilter.Enabled = !c.IsFilterCompulsary;
                    // The filterType attribute holds the column's DataType value cast to a char,
                    // for the client script to read.
                    cbFilter.InputAttributes.Add("onclick", "onChkBoxFilterChanged(this,event)");
                    cbFilter.InputAttributes.Add("filterType", ((char)c.DataType).ToString());
                    tCell3.Controls.Add(cbFilter);

                    // Filter Value
                    if (c.HasFilterHelp == false && (c.DataType == Engine.ColumnDataTypes.RangeDate || c.DataType == Engine.ColumnDataTypes.SingleDate || c.DataType == Engine.ColumnDataTypes.Time
                        || !c.IsParameter && (c.DataType == Engine.ColumnDataTypes.String || c.DataType == Engine.ColumnDataTypes.Numeric || c.DataType == Engine.ColumnDataTypes.Integer)))
                    {
                        // The outer condition picks a typed editor when the column has no filter
                        // help. It covers dates and Time always, and String, Numeric and Integer
                        // only when the column is not a parameter. A parameter String column
                        // without help falls through to the txtValue_ box, and any column with
                        // help gets the ddValue_ box.
                        if (c.DataType == Engine.ColumnDataTypes.SingleDate)
                        {
                            dtpicker = new Calendar();
                            dtpicker.ID = "dtpicker_" + strIndex;
                            dtpicker.TextBox.CssClass = "td-textbox";
                            dtpicker.Width = Unit.Pixel((int)thFilterValue.Width.Value - 5);
                            tCell6.Controls.Add(dtpicker);
                            // Each editor uses the same rule as the filter checkbox's initial
                            // Checked state, so an editor starts enabled exactly when its filter
                            // starts checked.
                            dtpicker.Enabled = c.IsFilterCompulsary || c.SaveFilterValue;
                            if (!string.IsNullOrEmpty(c.FilterValue))
                            {
                                // Stored dates use dd-MM-yyyy with '-' separators. The picker
                                // shows them with '/', and btnNext_Click swaps '/' back to '-'
                                // before parsing.
                                dtpicker.Text = c.FilterValue.Replace('-', '/');
                            }
                        }
                        else if (c.DataType == Engine.ColumnDataTypes.RangeDate)
                        {
                            // A range is stored as "from|to". An empty value gives a one-element
                            // array, and a value without '|' also has length 1, so the Length == 2
                            // checks leave both pickers blank.
                            fromAndTo = string.IsNullOrEmpty(c.FilterValue) ? new string[] { "" } : c.FilterValue.Split('|');
                            dtpFrom = new Calendar();
                            dtpFrom.ShowCurrentDate = true;
                            dtpFrom.TextBox.CssClass = "td-textbox";
                            // Each picker takes half the header width minus 4. A 300px header
                            // gives 146px per picker.
                            dtpFrom.Width = new Unit(thFilterValue.Width.Value / 2d - 4d);
                            dtpFrom.ID = "dtpFrom_" + strIndex;
                            if (!string.IsNullOrEmpty(c.FilterValue) && fromAndTo.Length == 2) dtpFrom.TextBox.Text = fromAndTo[0].Replace('-', '/');
                            dtpFrom.Enabled = c.IsFilterCompulsary || c.SaveFilterValue;
                            tCell6.Controls.Add(dtpFrom);
                            dtpTo = new Calendar();
                            dtpTo.ShowCurrentDate = true;
                            dtpTo.TextBox.CssClass = "td-textbox";
                            dtpTo.Width = new Unit(thFilterValue.Width.Value / 2d - 4d);
                            dtpTo.ID = "dtpTo_" + strIndex;
                            if (!string.IsNullOrEmpty(c.FilterValue) && fromAndTo.Length == 2) dtpTo.TextBox.Text = fromAndTo[1].Replace('-', '/');
                            dtpTo.Enabled = c.IsFilterCompulsary || c.SaveFilterValue;
                            tCell6.Controls.Add(dtpTo);
                            // The client IDs of both pickers are put on the filter checkbox's
                            // input so client script can reach them from that checkbox.
                            cbFilter.InputAttributes.Add("dtpFromId", dtpFrom.ClientID);
                            cbFilter.InputAttributes.Add("dtpToId", dtpTo.ClientID);
                        }
                        else if (c.DataType == Engine.ColumnDataTypes.Integer || c.DataType == Engine.ColumnDataTypes.Numeric)
                        {
                            // The ID prefix "ddOperators_" is the same for numeric, string and
                            // time columns, and btnNext_Click reads it back under that one key.
                            // Item values equal their text, so FilterOperator is matched against
                            // the strings listed here.
                            numericddOperator = new DropDownList();
                            numericddOperator.ID = "ddOperators_" + strIndex;
                            numericddOperator.Items.Add("=");
                            numericddOperator.Items.Add("<");
                            numericddOperator.Items.Add(">");
                            numericddOperator.Items.Add("<=");
                            numericddOperator.Items.Add(">=");
                            numericddOperator.Items.Add("<>");
                            numericddOperator.Items.Add("Between");
                            numericddOperator.Enabled = c.IsFilterCompulsary || c.SaveFilterValue;
                            numericddOperator.Text = c.FilterOperator;
                            tCell6.Controls.Add(numericddOperator);
                            numberTextBox = new TextBox();
                            numberTextBox.CssClass = "td-textbox";
                            numberTextBox.ID = "txtFilterValue_" + strIndex;
                            // The text box is the header width minus 76. A 300px header gives
                            // 224px.
                            numberTextBox.Width = new Unit(thFilterValue.Width.Value - 76);
                            numberTextBox.Enabled = c.IsFilterCompulsary || c.SaveFilterValue;
                            if (!string.IsNullOrEmpty(c.FilterValue)) numberTextBox.Text = c.FilterValue;
                            tCell6.Controls.Add(numberTextBox);
                        }
                        else if (c.DataType == Engine.ColumnDataTypes.String)
                        {
                            stringddOperator = new DropDownList();
                            stringddOperator.ID = "ddOperators_" + strIndex;
                            stringddOperator.Items.Add("Equals");
                            stringddOperator.Items.Add("Like");
                            stringddOperator.Items.Add("In");
                            stringddOperator.Items.Add("Not Equals");
                            stringddOperator.Items.Add("Not Like");
                            stringddOperator.Items.Add("Not In");
                            stringddOperator.Items.Add("Between");
                            stringddOperator.Enabled = c.IsFilterCompulsary || c.SaveFilterValue;
                            stringddOperator.Text = c.FilterOperator;
                            tCell6.Controls.Add(stringddOperator);
                            stringTextBox = new TextBox();
                            stringTextBox.CssClass = "td-textbox";
                            stringTextBox.ID = "txtFilterValue_" + strIndex;
                            stringTextBox.Width = new Unit(thFilterValue.Width.Value - 76);
                            stringTextBox.Enabled = c.IsFilterCompulsary || c.SaveFilterValue;
                            // Unlike the numeric box, Text is assigned even when FilterValue is
                            // empty.
                            stringTextBox.Text = c.FilterValue;
                            // A filler column has every control disabled and its filter unchecked,
                            // overriding the states set above. Because cbFilter ends unchecked,
                            // the save checkbox built below is also disabled.
                            if (c.IsFillerColumn)
                            {
                                stringddOperator.Enabled = false;
                                cbFilter.Enabled = false;
                                cbFilter.Checked = false;
                                stringTextBox.Enabled = false;
                            }
                            tCell6.Controls.Add(stringTextBox);
                        }
                        else if (c.DataType == Engine.ColumnDataTypes.Time)
                        {
                            // Time columns offer the numeric operators except "<>".
                            aggrddOperator = new DropDownList();
                            aggrddOperator.ID = "ddOperators_" + strIndex;
                            aggrddOperator.Items.Add("=");
                            aggrddOperator.Items.Add("<");
                            aggrddOperator.Items.Add(">");
                            aggrddOperator.Items.Add("<=");
                            aggrddOperator.Items.Add(">=");
                            aggrddOperator.Items.Add("Between");
                            tCell6.Controls.Add(aggrddOperator);
                            // The time value uses the same "from|to" form as date ranges. The
                            // second part fills the to-box only when exactly two parts exist.
                            timeValues = c.FilterValue.Split('|');
                            fromTimeBox = new TextBox();
                            fromTimeBox.CssClass = "td-textbox";
                            fromTimeBox.ID = "mtxtTimeFrom_" + strIndex;
                            fromTimeBox.Text = timeValues[0];
                            fromTimeBox.Width = new Unit(thFilterValue.Width.Value - 76); 
                            tCell6.Controls.Add(fromTimeBox);
                            toTimeBox = new TextBox();
                            toTimeBox.CssClass = "td-textbox";
                            toTimeBox.ID = "mtxtTimeTo_" + strIndex;
                            // The to-box starts hidden with CSS display:none.
                            toTimeBox.Attributes.CssStyle.Add(HtmlTextWriterStyle.Display, "none");
                            toTimeBox.Text = timeValues.Length == 2 ? timeValues[1] : "";
                            tCell6.Controls.Add(toTimeBox);
                            aggrddOperator.Enabled = c.IsFilterCompulsary || c.SaveFilterValue;
                            fromTimeBox.Enabled = c.IsFilterCompulsary || c.SaveFilterValue;
                            aggrddOperator.Text = c.FilterOperator;
                        }
                    }
                    else if (c.HasFilterHelp)
                    {
                        // For a column with filter help, the value box carries the column caption
                        // and an empty lastCode attribute, and runs showHideColHelpButton on
                        // focus.
                        helpTextBox = new TextBox();
                        helpTextBox.ID = "ddValue_" + strIndex;
                        helpTextBox.Width = Unit.Pixel((int)thFilterValue.Width.Value - 5);
                        helpTextBox.Enabled = c.IsFilterCompulsary || c.SaveFilterValue;
                        helpTextBox.CssClass = "td-textbox";
                        helpTextBox.Attributes.Add("caption", c.Caption);
                        helpTextBox.Attributes.Add("lastCode", string.Empty);
                        helpTextBox.Attributes.Add("onfocus", "showHideColHelpButton(this,true)");
                        tCell6.Controls.Add(helpTextBox);
                        if (!string.IsNullOrEmpty(c.FilterValue)) helpTextBox.Text = c.FilterValue;
                    }
                    else if (c.IsParameter)
                    {
                        parameterTextBox = new TextBox();
                        parameterTextBox.CssClass = "td-textbox";
                        parameterTextBox.ID = "txtValue_" + strIndex;
                        // Width is set as an inline CSS style from the header width's string form
                        // rather than through the Width property.
                        parameterTextBox.Attributes.CssStyle.Add(HtmlTextWriterStyle.Width, thFilterValue.Width.ToString());
                        parameterTextBox.Enabled = c.IsFilterCompulsary || c.SaveFilterValue;
                        if (!string.IsNullOrEmpty(c.FilterValue)) parameterTextBox.Text = c.FilterValue;
                        tCell6.Controls.Add(parameterTextBox);
                    }

                    // Save Filter Value Checkbox
                    cbSaveFilterValue = new CheckBox();
                    cbSaveFilterValue.ID = "cbSaveFilter_" + strIndex;
                    cbSaveFilterValue.Text = "";
                    // The box is disabled through a raw HTML attribute. A disabled input is not
                    // posted, so btnNext_Click reads SaveFilterValue as false unless client script
                    // enables the box and the user checks it.
                    if (!cbFilter.Checked) cbSaveFilterValue.InputAttributes.Add("disabled", "true");
                    cbSaveFilterValue.Checked = c.SaveFilterValue;
                    tCell7.Controls.Add(cbSaveFilterValue);

                    // Display Column Checkbox
                    cbShowInResults = new CheckBox();
                    cbShowInResults.ID = "cbShowIn_" + strIndex;
                    cbShowInResults.Text = "";
                    // Checked unless the column is filter-only. For pivot tables it is forced
                    // checked and disabled.
                    cbShowInResults.Checked = !c.IsFilterOnly;
                    if (rpt.Type == PivotTable)
                    {
                        cbShowInResults.Checked = true;
                        cbShowInResults.InputAttributes.Add("disabled", "true");
                    }
                    tCell8.Controls.Add(cbShowInResults);

                    // Grouping Checkbox and Aggregate Dropdown
                    cbGrouping = new CheckBox();
                    cbGrouping.ID = "cbGroup_" + strIndex;
                    cbGrouping.Text = "";
                    // Only SqlGrouping or Both show as checked. A column with GridGrouping alone
                    // starts unchecked.
                    cbGrouping.Checked = c.GroupingType == Engine.GroupingTypes.SqlGrouping || c.GroupingType == Engine.GroupingTypes.Both;
                    // Grouping can be changed only while the report-level cbInternal box is
                    // checked.
                    if (!cbInternal.Checked)
                        cbGrouping.InputAttributes.Add("disabled", "true");
                    tCell9.Controls.Add(cbGrouping);

                    // Item order must match aggregatesList, because SelectedIndex below is found
                    // by position in that array. The dropdown stays disabled except for numeric
                    // and integer columns.
                    ddAggregates = new DropDownList();
                    ddAggregates.Enabled = false;
                    ddAggregates.ID = "ddAggregate_" + strIndex;
                    ddAggregates.Items.Add("NONE");
                    ddAggregates.Items.Add("AVG");
                    ddAggregates.Items.Add("COUNT");
                    ddAggregates.Items.Add("MAX");
                    ddAggregates.Items.Add("MIN");
                    ddAggregates.Items.Add("SUM");
                    tCell10.Controls.Add(ddAggregates);
                    // The click handler receives the aggregate dropdown's client ID so it can act
                    // on that row's dropdown.
                    cbGrouping.InputAttributes.Add("onclick", String.Format("cbGroup_Checked(this,'{0}')", ddAggregates.ClientID));

                    if (c.DataType == Engine.ColumnDataTypes.Integer || c.DataType == Engine.ColumnDataTypes.Numeric)
                    {
                        ddAggregates.Attributes.Add("aggAllowed", "1");
                        ddAggregates.Enabled = cbInternal.Checked;
                        // The index comes from aggregatesList. For example, Count is at index 2,
                        // which selects "COUNT".
                        ddAggregates.SelectedIndex = Array.IndexOf(aggregatesList, c.SqlAggregateType);
                    }
                    
                    #endregion
                }
                
                #endregion
            }
        }

        /// <summary>
        /// Removes the relation filters, then, for every column, hidden ones included, resets the
        /// filter value and operator and rebuilds them from the posted form. The first invalid
        /// input shows a message and returns at once. Columns handled before it are already
        /// changed, and SetReport is not reached.
        /// </summary>
        protected void btnNext_Click(object sender, EventArgs e)
        {
            #region Next Button Click

            rpt.Relations.RemoveFilters();

            for (int j = 0; j < rpt.Columns.Count; j++)
            {
                Engine.Column c = rpt.Columns[j];
                string colIndex = j.ToString();

                // Default, not filter
                c.FilterValue = String.Empty;
                // This reset happens before the hidden check, so hidden columns also lose any
                // earlier filter value and operator.
                c.FilterOperator = String.Empty;

                if (!c.IsHidden)
                {
                    // Should this column be filtered.
                    if (string.IsNullOrEmpty(Request.Form["cbFilter_" + colIndex]))
                    {
                        // An unchecked or disabled checkbox is not posted, so a missing key means
                        // the column is left unfiltered.
                        c.FilterValue = String.Empty;
                    }
                    else
                    {
                        if (c.HasFilterHelp == false && (c.DataType == Engine.ColumnDataTypes.RangeDate || c.DataType == Engine.ColumnDataTypes.SingleDate || c.DataType == Engine.ColumnDataTypes.Time
                            || !c.IsParameter && (c.DataType == Engine.ColumnDataTypes.String || c.DataType == Engine.ColumnDataTypes.Numeric || c.DataType == Engine.ColumnDataTypes.Integer)))
                        {
                            if (c.DataType == Engine.ColumnDataTypes.SingleDate)
                            {
                                // The form key is the picker ID plus "$txtDate", the name under
                                // which the Calendar's inner text box posts. '/' is turned into
                                // '-' so the exact dd-MM-yyyy parse accepts what the picker shows.
                                string dateValue = Request.Form["dtpicker_" + colIndex + "$txtDate"].Replace('/', '-');
                                DateTime date = DateTime.Now;
                                bool parsed;
                                parsed = DateTime.TryParseExact(dateValue, "dd-MM-yyyy", System.Globalization.DateTimeFormatInfo.InvariantInfo,
                                    System.Globalization.DateTimeStyles.None, out date);
                                if (parsed == false)
                                {
                                    ShowMessageBox(String.Format(
                                        "Incorrect date format or date not entered in \\'{0}\\' column filter value.", c.Caption));
                                    return;
                                }
                                // The date is reformatted with the invariant culture, so the
                                // stored value is always in canonical dd-MM-yyyy form.
                                c.FilterValue = date.ToString("dd-MM-yyyy", System.Globalization.DateTimeFormatInfo.InvariantInfo);
                            }
                            else if (c.DataType == Engine.ColumnDataTypes.RangeDate)
                            {
                                // Each end of the range is parsed the same way as a single date,
                                // and each has its own error message.
                                string fromDateValue = Request.Form["dtpFrom_" + colIndex + "$txtDate"].Replace('/', '-');
                                DateTime fromDate;
                                bool parsed;
                                parsed = DateTime.TryParseExact(fromDateValue, "dd-MM-yyyy", System.Globalization.DateTimeFormatInfo.InvariantInfo,
                                    System.Globalization.DateTimeStyles.None, out fromDate);
                                if (parsed == false)
                                {
                                    ShowMessageBox(
                                        String.Format(
                                            "Incorrect from date format or from date not entered in \\'{0}\\' column filter value.",
                                            c.Caption));
                                    return;
                                }

                                string toDateValue =
                                    Request.Form["dtpTo_" + colIndex + "$txtDate"].Replace('/', '-');
                                DateTime toDate;
                                parsed = DateTime.TryParseExact(toDateValue, "dd-MM-yyyy", System.Globalization.DateTimeFormatInfo.InvariantInfo,
                                    System.Globalization.DateTimeStyles.None, out toDate);
                                if (parsed == false)
                                {
                                    ShowMessageBox(
                                        String.Format(
                                            "Incorrect to date format or to date not entered in \\'{0}\\' column filter value.",
                                            c.Caption));
                                    return;
                                }

                                // The range is rejected only when the to date is earlier than the
                                // from date. Equal dates give 0 days and pass.
                                if (toDate.Subtract(fromDate).TotalDays < 0)
                                {
                                    ShowMessageBox(
                                        string.Format(
                                            "From date cannot be less than to Date in \\'{0}\\' column filter value.",
                                            c.Caption));
                                    return;
                                }

                                // The range is stored as "from|to", the form Page_Load splits on
                                // '|'.
                                c.FilterValue = fromDate.ToString("dd-MM-yyyy", System.Globalization.DateTimeFormatInfo.InvariantInfo)
                                                + "|"
                                                + toDate.ToString("dd-MM-yyyy", System.Globalization.DateTimeFormatInfo.InvariantInfo);
                            }
                            else if (c.DataType == Engine.ColumnDataTypes.Integer || c.DataType == Engine.ColumnDataTypes.Numeric)
                            {
                                double tmp = 0;
                                // The value is parsed as a double and stored as tmp.ToString(), so
                                // it is normalized. For example, "007" is stored as "7".
                                if (!Double.TryParse(Request.Form["txtFilterValue_" + colIndex], out tmp))
                                {
                                    ShowMessageBox(
                                        String.Format(
                                            "Invalid numeric value entered or value not entered in '{0}' column filter value",
                                            c.Caption));
                                    return;
                                }

                                // The operator is taken as posted, with no check against the item
                                // list.
                                c.FilterOperator = Request.Form["ddOperators_" + colIndex];
                                c.FilterValue = tmp.ToString();
                            }
                            else if (c.DataType == Engine.ColumnDataTypes.String)
                            {
                                string tmp = Request.Form["txtFilterValue_" + colIndex];
                                // Only an empty or missing value is rejected. Any other text is
                                // stored as typed.
                                if (String.IsNullOrEmpty(tmp))
                                {
                                    ShowMessageBox(String.Format("Filter value cannot be left blank in '{0}' column filter.",
                                                                 c.Caption));
                                    return;
                                }

                                c.FilterOperator = Request.Form["ddOperators_" + colIndex];
                                c.FilterValue = tmp;
                            }
                            else if (c.DataType == Engine.ColumnDataTypes.Time)
                            {
                                throw new Exception("Not implemented");
                            }
                        }
                        else if (c.HasFilterHelp)
                        {
                            // The help and parameter values are stored exactly as posted, with no
                            // validation. A missing field gives null.
                            c.FilterValue = Request.Form["ddValue_" + colIndex];
                        }
                        else if (c.IsParameter)
                        {
                            c.FilterValue = Request.Form["txtValue_" + colIndex];
                        }
                    }
                }

                // A hidden column has no controls on the page (Page_Load skips it), so its settings
                // below are kept as they are.
                if (c.IsHidden)
                    continue;

                // A checked box adds SQL grouping: GridGrouping becomes Both, and None becomes
                // SqlGrouping. An unchecked box turns SqlGrouping into None. A Both value is never
                // changed here, and GridGrouping stays as it is when the box is unchecked.
                if (c.GroupingType == Engine.GroupingTypes.GridGrouping)
                {
                    if (!string.IsNullOrEmpty(Request.Form["cbGroup_" + colIndex]))
                    {
                        c.GroupingType = Engine.GroupingTypes.Both;
                    }
                }
                else if (c.GroupingType == Engine.GroupingTypes.SqlGrouping)
                {
                    if (string.IsNullOrEmpty(Request.Form["cbGroup_" + colIndex]))
                    {
                        c.GroupingType = Engine.GroupingTypes.None;
                    }
                }
                else if (c.GroupingType == Engine.GroupingTypes.None)
                {
                    if (!string.IsNullOrEmpty(Request.Form["cbGroup_" + colIndex]))
                    {
                        c.GroupingType = Engine.GroupingTypes.SqlGrouping;
                    }
                }
                // A disabled dropdown, such as one on a non-numeric column, is not posted. Its
                // null value falls to the default case and gives None.
                c.SqlAggregateType = getAggregateType(Request.Form["ddAggregate_" + colIndex]);
                // A missing show checkbox marks the column as filter-only.
                c.IsFilterOnly = string.IsNullOrEmpty(Request.Form["cbShowIn_" + colIndex]);
                c.SaveFilterValue = !string.IsNullOrEmpty(Request.Form["cbSaveFilter_" + colIndex]);
            }

            // The report is stored before validation, so the edited columns are saved even when
            // validation fails or throws.
            SetReport(rpt);
            try
            {
                // A false result without an exception leaves the user on this page with no
                // message.
                if (rpt.ValidateReport())
                {
                    // The current ReportId query value is passed on unchanged to the viewer.
                    Redirect("RBReportViewer.aspx?ReportId=" + Request.QueryString["ReportId"], true);
                }
            }
            catch (Engine.ValidationException ex)
            {
                ShowMessageBox(ex.Message);
            }
            catch (Exception ex)
            {
                ShowMessageBox(ex.Message);
            }

            #endregion
        }

        /// <summary>
        /// Positions match the dropdown items NONE, AVG, COUNT, MAX, MIN, SUM, so index 3 is Max
        /// and shows "MAX".
        /// </summary>
        private Engine.AggregateTypes[] aggregatesList = new Engine.AggregateTypes[] { Engine.AggregateTypes.None, Engine.AggregateTypes.Average, Engine.AggregateTypes.Count, Engine.AggregateTypes.Max, Engine.AggregateTypes.Min, Engine.AggregateTypes.Sum };
        /// <summary>
        /// Maps dropdown text back to the enum. Null or unknown text reaches the default case and
        /// gives None.
        /// </summary>
        private Engine.AggregateTypes getAggregateType(string aggregateText)
        {
            switch (aggregateText)
            {
                case "NONE":
                    return Engine.AggregateTypes.None;
                case "AVG":
                    return Engine.AggregateTypes.Average;
                case "MAX":
                    return Engine.AggregateTypes.Max;
                case "MIN":
                    return Engine.AggregateTypes.Min;
                case "SUM":
                    return Engine.AggregateTypes.Sum;
                case "COUNT":
                    return Engine.AggregateTypes.Count;
                default:
                    return Engine.AggregateTypes.None;
            }
        }

        protected void btnBack_Click(object sender, EventArgs e)
        {
            // Goes back to the column selection page with the same ReportId.
            Redirect("RBColumnSelect.aspx?ReportId=" + Request.QueryString["ReportId"], true);

        }

        protected void btnCancel_Click(object sender, EventArgs e)
        {
        }
    }
}
