/*
 * Builds a custom report column from button clicks. It keeps two texts side by side: a display
 * text that uses column captions and bracketed IF markers, and an executable text that uses column
 * expressions and CASE WHEN syntax. Several view-state flags record which kind of token may come
 * next. After each change, setControls turns those flags into enabled buttons. The executable text
 * is saved to view state in OnPreRender and restored at the start of Page_Load. btnOk_Click then
 * checks the result and either adds a new column to the report or replaces the column being
 * edited.
 */
using System;
using System.Web.UI.WebControls;
using System.Text.RegularExpressions;
using System.Collections.Generic;

namespace MATCH.ReportBuilder.Web.UI.Pages
{
    public class RBNewCustomColumn : BasePage
    {
        /// <summary>
        /// Report loaded afresh on every request in Page_Load through GetReport, which is inherited
        /// from BasePage; every handler below reads or changes its Columns.
        /// </summary>
        Engine.Report rpt;
        protected TextBox txtColumnCaption;
        protected TextBox txtConstant;
        protected TextBox txtColumnExpression;
        protected TextBox txtRealExpression;
        protected Button btnOk;
        protected Button btnIf;
        protected Button btnLOpLtEq;
        protected Button btnLOpGtEq;
        protected Button btnLOpLt;
        protected Button btnLOpGt;
        protected Button btnLOpEq;
        protected Button btnAdd;
        protected Button btnOpBrClose;
        protected Button btnOpBrOpen;
        protected Button btnOpDivide;
        protected Button btnOpMulitply;
        protected Button btnOpMinus;
        protected Button btnOpPlus;
        protected ListBox lbColumns;

        /// <summary>
        /// Expression type kept in view state as the enum name and parsed back on each read; it is
        /// Unknown until the first operand sets it. Only Numeric or Integer enable minus, multiply
        /// and divide in setControls.
        /// </summary>
        Engine.ColumnDataTypes dataType
        {
            get
            {
                Engine.ColumnDataTypes type = Engine.ColumnDataTypes.Unknown;
                if (ViewState["dataType"] != null)
                {
                    type = (Engine.ColumnDataTypes)Enum.Parse(typeof(Engine.ColumnDataTypes),
                                                                ViewState["dataType"].ToString());
                }
                return type;
            }
            set
            {
                ViewState["dataType"] = value.ToString();
            }
        }
        /// <summary>
        /// True right after an operand (column, constant, closing bracket, finished IF), so an
        /// operator is expected next; false when an operand is expected. btnOk_Click refuses to
        /// save while it is false.
        /// </summary>
        bool operatorReq
        {
            get
            {
                return (ViewState["operatorReq"] != null && (bool)ViewState["operatorReq"]);
            }
            set
            {
                ViewState["operatorReq"] = value;
            }
        }
        /// <summary>
        /// True between the IF click that inserts the template and the click that ends it with END
        /// IF.
        /// </summary>
        bool ifOn
        {
            get
            {
                return (ViewState["ifOn"] != null && (bool)ViewState["ifOn"]);
            }
            set
            {
                ViewState["ifOn"] = value;
            }
        }
        /// <summary>
        /// True after the first IF operand, while the display text still holds the
        /// [LogicalOperator] placeholder.
        /// </summary>
        bool logicalOpReq
        {
            get
            {
                return (ViewState["logicalOpReq"] != null && (bool)ViewState["logicalOpReq"]);
            }
            set
            {
                ViewState["logicalOpReq"] = value;
            }
        }
        /// <summary>
        /// True while the THEN branch is being filled; then the IF button reads ELSE.
        /// </summary>
        bool ifExpressionReq
        {
            get
            {
                return (ViewState["ifExpressionReq"] != null && (bool)ViewState["ifExpressionReq"]);
            }
            set
            {
                ViewState["ifExpressionReq"] = value;
            }
        }
        /// <summary>
        /// True while an IF operand (the [Operand1] or [Operand2] placeholder) is still to be
        /// chosen.
        /// </summary>
        bool ifOperandReq
        {
            get
            {
                return (ViewState["ifOperandReq"] != null && (bool)ViewState["ifOperandReq"]);
            }
            set
            {
                ViewState["ifOperandReq"] = value;
            }
        }
        /// <summary>
        /// True while the ELSE branch is being filled; then the IF button reads END IF.
        /// </summary>
        bool elseExpressionReq
        {
            get
            {
                return (ViewState["elseExpressionReq"] != null && (bool)ViewState["elseExpressionReq"]);
            }
            set
            {
                ViewState["elseExpressionReq"] = value;
            }
        }
        /// <summary>
        /// Count of "(" not yet closed; it is read as 0 when absent or not a number. btnOk_Click
        /// requires it to be exactly 0.
        /// </summary>
        int openBrackets
        {
            get
            {
                int result = 0;
                if (ViewState["ob"] != null && int.TryParse(ViewState["ob"].ToString(), out result))
                    return result;

                return 0;
            }
            set
            {
                ViewState["ob"] = value;
            }
        }
       
        /// <summary>
        /// Edit mode only when the "edit" query value equals "true" in any letter case.
        /// </summary>
        bool isEditMode
        {
            get
            {
                return (string.Compare(Request.QueryString["edit"], "true", true) == 0);
            }
        }

        /// <summary>
        /// Column to edit, looked up in the report by the "col" query value.
        /// </summary>
        Engine.Column editColumn
        {
            get
            {
                return rpt.Columns[Request.QueryString["col"]];
            }
        }
        /// <summary>
        /// Restores the executable text, runs any double-click postback, and on the first request
        /// fills the caption, the column list and, in edit mode, both expression texts.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            rpt = GetReport();
            if (Page.IsPostBack)
            {
                //the executable form is built on the server only, so take it from view state
                txtRealExpression.Text = ViewState["realExpr"] != null ? ViewState["realExpr"].ToString() : "";
            }
            // Runs after the executable text is restored, so a double-clicked column is appended
            // to the restored text and not to an empty one.
            handleCustomEvents();
            if (!Page.IsPostBack)
            {
                //set the edit controls if applicable
                if (!isEditMode)
                {
                    txtColumnCaption.Text = "NewColumn";
                }
                else
                {
                    btnOk.Text = "Edit Column";
                    txtColumnCaption.Text = editColumn.Caption;
                    txtColumnExpression.Text = getDisplayExpression(editColumn.GetExpression());
                    txtRealExpression.Text = editColumn.GetExpression();
                    txtColumnCaption.ReadOnly = false;
                    // A loaded expression counts as complete, so OK is allowed at once and only an
                    // operator may follow it.
                    operatorReq = true;
                }

                //populate the available columns
                foreach (Engine.Column col in rpt.Columns)
                {
                    // Hidden and filler columns are not offered as operands; items are added by
                    // caption, so the selected value is a caption.
                    if (!col.IsHidden && !col.IsFillerColumn)
                        lbColumns.Items.Add(col.Caption);
                }
                setControls();
            }
        }

        protected override void OnPreRender(EventArgs e)
        {
            // Saves the executable text after all handlers have run, so the next Page_Load sees
            // this request's final text.
            ViewState["realExpr"] = txtRealExpression.Text;
            base.OnPreRender(e);
        }

        /// <summary>
        /// Wraps text in single quotes and doubles any quote inside; null becomes ''. For example,
        /// it's becomes 'it''s'.
        /// </summary>
        private static string sqlLiteral(string value)
        {
            return "'" + (value ?? "").Replace("'", "''") + "'";
        }

        /// <summary>
        /// Turns a stored executable expression back into display text for edit mode. It cuts
        /// underscore-delimited pieces, unwraps aggregate and numeric-conversion calls through
        /// removePattern, maps CASE/WHEN/THEN/ELSE/END to bracketed markers, flattens line breaks,
        /// and rewrites datediff calls.
        /// </summary>
        private string getDisplayExpression(string ex)
        {
            //remove non user related parsing
            //sample - created by:
            //SUM([Re Deferred Product Revenue - USD (Client Amount)]) / SUM(CASE WHEN datediff(dd,convert(varchar(20),[Delivery Date],101) ,convert(varchar(20),[Deffered Date],101) ) <= 30 AND datediff(dd,convert(varchar(20),[Delivery Date],101) ,convert(varchar(20),[Deffered Date],101) ) >= 0 THEN [Re Deferred Product Revenue - USD (Client Amount)]ELSE 0 END)
            while (ex.Contains("_"))
            {
                // Each pass removes from six characters before the first underscore through the
                // next underscore. For "0123456789_AB_C", idx1 is 10 and the next underscore is at
                // 13, so idx2 is 14 and idx1 becomes 4; the result is "0123C".
                int idx1, idx2;
                idx1 = ex.IndexOf("_");
                idx2 = ex.IndexOf("_", idx1 + 1) + 1;
                idx1 -= 6;
                ex = ex.Substring(0, idx1) + ex.Substring(idx2);
            }
            //remove sum method and following bracket
            ex = removePattern(ex, @"sum\(", ")");
            ex = removePattern(ex, @"avg\(", ")");
            ex = removePattern(ex, @"count\(", ")");
            ex = removePattern(ex, @"max\(", ")");
            ex = removePattern(ex, @"min\(", ")");
            //remove the conversion logic text
            ex = removePattern(ex, @"convert\(numeric\(\d{2},\d\),", ")");
            //replace all conditional logic with specific words
            ex = ex.Replace("CASE ", "");
            // These replacements reverse the " CASE WHEN ", " THEN", " ELSE " and " END " text
            // that the IF handlers append to the executable expression.
            ex = ex.Replace("WHEN ", "[IF] ");
            ex = ex.Replace("THEN", " [THEN] ");
            ex = ex.Replace(" ELSE ", " [ELSE] ");
            ex = ex.Replace(" END", " [ENDIF]");
            //at the end as the whole query is on single line remove carriage returns and tabs
            ex = ex.Replace("\r\n", " ");
            ex = ex.Replace('\t', ' ');
            //replace datediff within innermost string
            while (ex.Contains("datediff(dd,"))
            {
                // Each pass cuts three pieces at fixed offsets from the commas and from the first
                // '0' after them. It then replaces the text from the datediff start through that
                // '0' with first date, last date and appended value joined together. The loop ends
                // only when no "datediff(dd," is left.
                int startIdx, endIdx;
                startIdx = ex.IndexOf("datediff(dd,");
                endIdx = ex.IndexOf(',', startIdx + 29);//12 more for datatype conversion and another 17 for control
                string firstDate, lastDate;
                string valuesAppended;
                valuesAppended = ex.Substring(startIdx + 29, endIdx - (startIdx + 29));//alias should be between
                startIdx = endIdx + 23;
                endIdx = ex.IndexOf(',', startIdx);
                firstDate = ex.Substring(startIdx, endIdx - startIdx);
                startIdx = endIdx + 6;
                endIdx = ex.IndexOf('0', startIdx);
                lastDate = ex.Substring(startIdx, endIdx - startIdx);
                startIdx = ex.IndexOf("datediff(dd,");
                ex = ex.Remove(startIdx, endIdx - startIdx + 1).Insert(startIdx, firstDate + lastDate + valuesAppended);
            }

            return ex;
        }

        /// <summary>
        /// Removes every case-insensitive match of startPattern and the bracket that closes it.
        /// Matching restarts on the changed text after each removal. For "SUM(a)+SUM((b))", it
        /// gives "a)+SUM((b))", then "a+SUM((b))", then "a+(b))", and finally "a+(b)". Brackets
        /// inside the matched pattern itself, as in "convert(numeric(", are removed with the match.
        /// </summary>
        string removePattern(string expression, string startPattern, string endPattern)
        {
            var regexStart = new System.Text.RegularExpressions.Regex(startPattern,
                                        System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            var strMatches = regexStart.Matches(expression);
            int startIdx = -1, endIdx = -1;
            var match = regexStart.Match(expression);
            while (match.Success)
            {
                //remove sum method
                expression = expression.Remove(match.Index, match.Length);
                startIdx = match.Index;
                // The scan starts where the match was and stops at the first ")" not paired with a
                // "(" met after that point; nested pairs are skipped by the counter.
                endIdx = expression.LastIndexOf(')') + 1;
                int count = 0;
                for (int x = startIdx; x < endIdx && x < expression.Length; x++)
                {
                    if (expression[x] == '(')
                        count++;
                    else if (expression[x] == ')' && count > 0)
                        count--;
                    else if (expression[x] == ')' && count == 0)
                    {
                        endIdx = x;
                        break;
                    }
                }
                //remove end bracket
                expression = expression.Remove(endIdx, endPattern.Length);
                //look for more matches
                match = regexStart.Match(expression);
            }

            return expression;
        }

        /// <summary>
        /// Maps the state flags to control states. While an IF is open in its operand or
        /// logical-operator stage, the IF button keeps its current label.
        /// </summary>
        void setControls()
        {
            if (ifOn)
            {
                if (ifExpressionReq)
                {
                    btnIf.Text = "ELSE";
                }
                else if (elseExpressionReq)
                {
                    btnIf.Text = "END IF";
                }
            }
            else
            {
                btnIf.Text = "IF";
            }
            // IF is enabled whenever an operand is expected, and also while a THEN or ELSE branch
            // is open, because there it advances to the next branch.
            btnIf.Enabled = (!operatorReq || ifExpressionReq || elseExpressionReq);
            btnLOpEq.Enabled = logicalOpReq;
            btnLOpGt.Enabled = logicalOpReq;
            btnLOpLt.Enabled = logicalOpReq;
            btnLOpGtEq.Enabled = logicalOpReq;
            btnLOpLtEq.Enabled = logicalOpReq;
            btnOpPlus.Enabled = operatorReq;
            // Plus is allowed for any type, but minus, multiply and divide only for Numeric or
            // Integer expressions, so nothing but plus can join string operands.
            btnOpMinus.Enabled = operatorReq && (dataType == Engine.ColumnDataTypes.Numeric || dataType == Engine.ColumnDataTypes.Integer);
            btnOpMulitply.Enabled = btnOpMinus.Enabled;
            btnOpDivide.Enabled = btnOpMinus.Enabled;
            // Operand inputs (columns, constants, Add, opening bracket) are enabled only when
            // neither an arithmetic nor a logical operator is awaited.
            lbColumns.Enabled = !operatorReq && !logicalOpReq;
            txtConstant.Enabled = lbColumns.Enabled;
            btnAdd.Enabled = lbColumns.Enabled;
            btnOpBrOpen.Enabled = lbColumns.Enabled;
            // A closing bracket needs an open one and a finished operand before it, so "()" and
            // "(a+)" cannot be built.
            btnOpBrClose.Enabled = (openBrackets > 0 && operatorReq);
        }
        /// <summary>
        /// Reads the posted event source and argument fields and raises the list double-click when
        /// the source is "lbColumns" and the argument is "ItemDblClicked".
        /// </summary>
        void handleCustomEvents()
        {
            string eventSource = Request.Form[postEventSourceID];
            string eventArgs = Request.Form[postEventArgumentID];

            if (eventSource == "lbColumns" && eventArgs == "ItemDblClicked")
            {
                lbColumns_ItemDoubleClicked(lbColumns, EventArgs.Empty);
            }
        }
        /// <summary>
        /// Resets every flag, the bracket count, the type and both texts, so the next token starts
        /// a new expression.
        /// </summary>
        protected void btnClear_Click(object sender, EventArgs e)
        {
            operatorReq = false;
            ifOn = false;
            ifOperandReq = false;
            logicalOpReq = false;
            ifExpressionReq = false;
            elseExpressionReq = false;
            openBrackets = 0;
            txtConstant.Text = "";
            txtColumnExpression.Text = "";
            txtRealExpression.Text = "";
            dataType = Engine.ColumnDataTypes.Unknown;
            setControls();
        }
        /// <summary>
        /// Removes the last token from both texts and restores the flags that were in force before
        /// it; each branch keys on how the trimmed display text ends.
        /// </summary>
        protected void btnBack_Click(object sender, EventArgs e)
        {
            string expr = txtColumnExpression.Text.Trim();
            string realexpr = txtRealExpression.Text;
            // An arithmetic operator is one character in both texts, so one character is cut from
            // each and an operand counts as last again.
            if (expr.EndsWith("+") || expr.EndsWith("-") || expr.EndsWith("*") || expr.EndsWith("/"))
            {
                expr = expr.Substring(0, expr.Length - 1);
                realexpr = realexpr.Substring(0, realexpr.Length - 1);
                operatorReq = true;
                setControls();
            }
            else if (expr.EndsWith(")"))
            {
                expr = expr.Substring(0, expr.Length - 1);
                realexpr = realexpr.Substring(0, realexpr.Length - 1);
                // Removing ")" reopens its bracket, and the operand before it is again the last
                // token.
                openBrackets += 1;
                operatorReq = true;
                setControls();
            }
            else if (expr.EndsWith("("))
            {
                expr = expr.Substring(0, expr.Length - 1);
                realexpr = realexpr.Substring(0, realexpr.Length - 1);
                // Removing "(" leaves the place where an operand was expected.
                openBrackets -= 1;
                operatorReq = false;
                setControls();
            }
            else if (expr.EndsWith("[ENDIF]"))
            {
                // A finished IF is removed whole: display back to its last "[IF]", executable back
                // to its last "CASE WHEN ". When nothing is left, the clear at the end resets
                // everything.
                expr = expr.Substring(0, expr.LastIndexOf("[IF]"));
                if (expr != "")
                    realexpr = realexpr.Substring(0, realexpr.LastIndexOf("CASE WHEN "));
                ifOn = false;
                ifOperandReq = false;
                ifExpressionReq = false;
                operatorReq = false;
                setControls();
            }
            else if (expr.EndsWith("'"))
            {
                //remove end quote
                expr = expr.Substring(0, expr.Length - 1);
                //remove text between quotes
                expr = expr.Substring(0, expr.LastIndexOf("'"));

                //remove end quote
                realexpr = realexpr.Substring(0, realexpr.Length - 1);
                //remove text between quotes, skipping doubled quotes inside the literal
                int quoteIdx = realexpr.LastIndexOf('\'');
                // Skips doubled quotes so the whole literal goes. For "'it''s'", after the end
                // quote is dropped, the last quote is at 4 and the one before it is a quote, so
                // the search jumps to 0, and the cut leaves "".
                while (quoteIdx > 1 && realexpr[quoteIdx - 1] == '\'')
                    quoteIdx = realexpr.LastIndexOf('\'', quoteIdx - 2);
                realexpr = realexpr.Substring(0, quoteIdx);

                operatorReq = false;
                setControls();
            }
            else
            {
                // Otherwise the last token is a column name or a number. The text is cut back to
                // just after the most recent +, -, * or / that appears. With no operator, the
                // index is -1 and the whole text is removed. A column caption that itself contains
                // an operator is removed as a whole.
                string fullExpr = expr, fullRealExpr = realexpr;
                int index = 0;
                if (expr.LastIndexOf("+") > expr.LastIndexOf("-") &&
                    expr.LastIndexOf("+") > expr.LastIndexOf("*") &&
                    expr.LastIndexOf("+") > expr.LastIndexOf("/"))
                    index = expr.LastIndexOf("+");
                else if (expr.LastIndexOf("-") > expr.LastIndexOf("+") &&
                    expr.LastIndexOf("-") > expr.LastIndexOf("*") &&
                    expr.LastIndexOf("-") > expr.LastIndexOf("/"))
                    index = expr.LastIndexOf("-");
                else if (expr.LastIndexOf("*") > expr.LastIndexOf("+") &&
                    expr.LastIndexOf("*") > expr.LastIndexOf("-") &&
                    expr.LastIndexOf("*") > expr.LastIndexOf("/"))
                    index = expr.LastIndexOf("*");
                else
                    index = expr.LastIndexOf("/");

                expr = expr.Substring(0, index + 1);

                if (realexpr.LastIndexOf("+") > realexpr.LastIndexOf("-") &&
                    realexpr.LastIndexOf("+") > realexpr.LastIndexOf("*") &&
                    realexpr.LastIndexOf("+") > realexpr.LastIndexOf("/"))
                    index = realexpr.LastIndexOf("+");
                else if (realexpr.LastIndexOf("-") > realexpr.LastIndexOf("+") &&
                    realexpr.LastIndexOf("-") > realexpr.LastIndexOf("*") &&
                    realexpr.LastIndexOf("-") > realexpr.LastIndexOf("/"))
                    index = realexpr.LastIndexOf("-");
                else if (realexpr.LastIndexOf("*") > realexpr.LastIndexOf("+") &&
                    realexpr.LastIndexOf("*") > realexpr.LastIndexOf("-") &&
                    realexpr.LastIndexOf("*") > realexpr.LastIndexOf("/"))
                    index = realexpr.LastIndexOf("*");
                else
                    index = realexpr.LastIndexOf("/");

                realexpr = realexpr.Substring(0, index + 1);
                foreach (Engine.Column col in rpt.Columns)
                {
                    // When the text ends in a caption and its expression, and cutting the caption
                    // leaves less than the operator cut, the caption cut is used. For "A+B-C" with
                    // caption "B-C", the operator cut keeps "A+B-" (4), and the caption cut keeps
                    // "A+" (5-3=2), so "A+" is kept.
                    if (fullExpr.EndsWith(col.Caption) && fullRealExpr.EndsWith(col.GetExpression()) &&
                        fullExpr.Length - col.Caption.Length < expr.Length)
                    {
                        expr = fullExpr.Substring(0, fullExpr.Length - col.Caption.Length);
                        realexpr = fullRealExpr.Substring(0, fullRealExpr.Length - col.GetExpression().Length);
                    }
                }
                operatorReq = false;
                setControls();
            }
            txtRealExpression.Text = realexpr;
            txtColumnExpression.Text = expr;

            // An empty display text means nothing is left, so all state is reset as by Clear.
            if (txtColumnExpression.Text == "")
                btnClear_Click(null, EventArgs.Empty);
        }
        /// <summary>
        /// Shared handler for the arithmetic buttons; the button text is the operator.
        /// </summary>
        protected void btnOp_Click(object sender, EventArgs e)
        {
            Button btn = (Button)sender;

            if (ifOn && (ifExpressionReq || elseExpressionReq))
                setIfElseExpressionText(btn.Text);
            else
            {
                // Inside a THEN or ELSE branch, the operator goes into the branch before its
                // closing marker; otherwise it is appended.
                txtColumnExpression.Text += btn.Text;
            }

            txtRealExpression.Text += btn.Text;
            operatorReq = false;
            setControls();
        }
        /// <summary>
        /// Adds the selected column as the next operand. Inside an IF, it fills the first or second
        /// operand or the open branch; outside, it checks the type and appends.
        /// </summary>
        protected void lbColumns_ItemDoubleClicked(object sender, EventArgs e)
        {
            // Columns are looked up by caption, because the list items were added by caption.
            Engine.Column col = rpt.Columns[lbColumns.SelectedValue];
            if (ifOn)
            {
                // The first operand starts the executable CASE WHEN; the display placeholder is
                // replaced instead, and a logical operator is awaited next.
                if (ifOperandReq && txtColumnExpression.Text.Contains("[Operand1]"))
                {
                    txtColumnExpression.Text = txtColumnExpression.Text.Replace("[Operand1]", col.Caption); //use the column expression which is same as column caption in db
                    txtRealExpression.Text += " CASE WHEN " + col.GetExpression() + " ";
                    operatorReq = false;
                    logicalOpReq = true;
                    ifOperandReq = false;
                    setControls();
                }
                else if (ifOperandReq && txtColumnExpression.Text.Contains("[Operand2]"))
                {
                    txtColumnExpression.Text = txtColumnExpression.Text.Replace("[Operand2]", col.Caption);
                    // The second operand closes the condition with THEN, and the THEN branch is
                    // filled next.
                    txtRealExpression.Text += " " + col.GetExpression() + " THEN";
                    operatorReq = false;
                    ifOperandReq = false;
                    ifExpressionReq = true;
                    setControls();
                }
                else if (ifExpressionReq || elseExpressionReq)
                {
                    setIfElseExpressionText(col.Caption);
                    txtRealExpression.Text += " " + col.GetExpression() + " ";
                    // Inside an IF, the column's own type is taken as is; outside, Integer is
                    // widened to Numeric.
                    if (dataType == Engine.ColumnDataTypes.Unknown)
                        dataType = col.DataType; //take the data type of operand and set for the whole expression
                    operatorReq = true;
                    setControls();
                }
            }
            else
            {
                //user can have the mix of column and constant in expression
                if (dataType == Engine.ColumnDataTypes.Unknown)
                {
                    // The first column outside an IF fixes the type: Integer or Numeric give
                    // Numeric, and anything else gives String.
                    if (col.DataType == Engine.ColumnDataTypes.Integer || col.DataType == Engine.ColumnDataTypes.Numeric)
                        dataType = Engine.ColumnDataTypes.Numeric;
                    else
                        dataType = Engine.ColumnDataTypes.String;
                }

                // A Numeric expression rejects a non-numeric column with a browser alert and
                // leaves both texts and all flags unchanged. A String expression accepts any
                // column.
                if (dataType == Engine.ColumnDataTypes.Numeric &&
                    col.DataType != Engine.ColumnDataTypes.Integer && col.DataType != Engine.ColumnDataTypes.Numeric)
                {
                    System.Web.UI.ScriptManager.RegisterStartupScript((System.Web.UI.Page)this, this.GetType(), "colDataTypeValidation", "alert('Column type mismatched. Kindly select a numeric or integer type column.')", true);
                    return;
                }

                txtColumnExpression.Text += col.Caption;
                txtRealExpression.Text += col.GetExpression();
                operatorReq = true;
                setControls();
            }
        }

        /// <summary>
        /// Puts text into the open THEN or ELSE branch of the display text. The first item replaces
        /// the placeholder, and later items are inserted before the space ahead of the closing
        /// marker.
        /// </summary>
        private void setIfElseExpressionText(string txt)
        {
            if (ifExpressionReq)
            {
                if (txtColumnExpression.Text.Contains("[THEN] [Column or Constant] [ELSE]"))
                {
                    txtColumnExpression.Text = txtColumnExpression.Text.Replace("[THEN] [Column or Constant] [ELSE]", "[THEN] " + txt + " [ELSE]");
                }
                else
                {
                    int index = txtColumnExpression.Text.LastIndexOf("[ELSE]");
                    // For "[THEN] A [ELSE]" and "+", inserting one place before "[ELSE]" gives
                    // "[THEN] A+ [ELSE]", so tokens accumulate inside the branch.
                    txtColumnExpression.Text = txtColumnExpression.Text.Insert(index - 1, txt);
                }
            }
            else if (elseExpressionReq)
            {
                if (txtColumnExpression.Text.Contains("[ELSE] [Column or Constant] [ENDIF]"))
                {
                    txtColumnExpression.Text = txtColumnExpression.Text.Replace("[ELSE] [Column or Constant] [ENDIF]", "[ELSE] " + txt + " [ENDIF]");
                }
                else
                {
                    int index = txtColumnExpression.Text.LastIndexOf("[ENDIF]");
                    txtColumnExpression.Text = txtColumnExpression.Text.Insert(index - 1, txt);
                }
            }
        }
        /// <summary>
        /// Adds the typed constant. Outside an IF, a Numeric expression needs a decimal value, and
        /// other types get a quoted literal. Inside an IF, operands are always string literals, and
        /// branch values are numeric when they parse as double.
        /// </summary>
        protected void btnAdd_Click(object sender, EventArgs e)
        {
            if (!ifOn && dataType == Engine.ColumnDataTypes.Numeric)
            {
                decimal result = 0;
                // The parsed decimal is written back, so the text is normalized; " +7 " is added
                // as "7".
                if (decimal.TryParse(txtConstant.Text, out result))
                {
                    txtColumnExpression.Text += result.ToString();
                    txtRealExpression.Text += result.ToString();
                    operatorReq = true;
                    setControls();
                }
                else
                    System.Web.UI.ScriptManager.RegisterStartupScript((System.Web.UI.Page)this, this.GetType(), "colDataTypeValidation", "alert('Column datatype is numeric. Only numeric and interger type constants are allwoed.')", true);
            }
            else if (ifOn)
            {
                if (ifOperandReq)
                {
                    //operand1 & operand2 are strings only
                    if (txtColumnExpression.Text.Contains("[Operand1]"))
                    {
                        txtColumnExpression.Text = txtColumnExpression.Text.Replace("[Operand1]", "'" + txtConstant.Text + "'");
                        // The display shows the raw text in quotes, while the executable text uses
                        // the escaped literal from sqlLiteral.
                        txtRealExpression.Text += " CASE WHEN " + sqlLiteral(txtConstant.Text) + " ";
                        logicalOpReq = true;
                        operatorReq = false;
                        ifOperandReq = false;
                        setControls();
                    }
                    else if (txtColumnExpression.Text.Contains("[Operand2]"))
                    {
                        txtColumnExpression.Text = txtColumnExpression.Text.Replace("[Operand2]", "'" + txtConstant.Text + "'");
                        txtRealExpression.Text += " " + sqlLiteral(txtConstant.Text) + " THEN ";
                        operatorReq = false;
                        ifOperandReq = false;
                        ifExpressionReq = true;
                        setControls();
                    }
                }
                else if (ifExpressionReq || elseExpressionReq)
                {
                    setIfElseExpressionText(txtConstant.Text);
                    double result = 0;
                    // A branch value that parses as double is appended unquoted and makes an
                    // Unknown type Numeric; any other value is quoted and makes it String.
                    if (double.TryParse(txtConstant.Text, out result))
                    {
                        txtRealExpression.Text += " " + txtConstant.Text + " ";
                        if (dataType == Engine.ColumnDataTypes.Unknown)
                            dataType = Engine.ColumnDataTypes.Numeric;
                    }
                    else
                    {
                        txtRealExpression.Text += " " + sqlLiteral(txtConstant.Text) + " ";
                        if (dataType == Engine.ColumnDataTypes.Unknown)
                            dataType = Engine.ColumnDataTypes.String;
                    }
                    operatorReq = true;
                    setControls();
                }
            }
            else
            {
                // Reached outside an IF when the type is String or Unknown; the type is not
                // changed here, so it stays Unknown until a column sets it.
                txtRealExpression.Text += sqlLiteral(txtConstant.Text);
                txtColumnExpression.Text += "'" + txtConstant.Text + "'";
                operatorReq = true;
                setControls();
            }
        }
        /// <summary>
        /// Opening a bracket counts it and expects an operand inside.
        /// </summary>
        protected void btnOpBrOpen_Click(object sender, EventArgs e)
        {
            txtColumnExpression.Text += "(";
            txtRealExpression.Text += "(";
            openBrackets += 1;
            operatorReq = false;
            setControls();
        }
        /// <summary>
        /// Closing a bracket ends an operand, so an operator or OK may follow.
        /// </summary>
        protected void btnOpBrClose_Click(object sender, EventArgs e)
        {
            txtColumnExpression.Text += ")";
            txtRealExpression.Text += ")";
            openBrackets -= 1;
            operatorReq = true;
            setControls();
        }
        /// <summary>
        /// Moves an IF through its stages. The first click inserts the template, the next ends
        /// THEN, and the last ends ELSE. In the operand and logical-operator stages, a click
        /// changes nothing.
        /// </summary>
        protected void btnIf_Click(object sender, EventArgs e)
        {
            if (!ifOn)
            {
                ifOn = true;
                ifOperandReq = true;
                logicalOpReq = false;
                ifExpressionReq = false;
                elseExpressionReq = false;
                operatorReq = false;
                // The template is appended to the display text, and the executable text is
                // left as it is.
                txtColumnExpression.Text += "[IF] [Operand1] [LogicalOperator] [Operand2] [THEN] [Column or Constant] [ELSE] [Column or Constant] [ENDIF]";
                setControls();
            }
            else if (ifExpressionReq)
            {
                if (txtColumnExpression.Text.Contains("[THEN] [Column or Constant] [ELSE]")) //THEN expression is not yet selected
                    System.Web.UI.ScriptManager.RegisterStartupScript((System.Web.UI.Page)this, this.GetType(), "ifValidation", "alert('If expresion not selected.');", true);
                else
                {
                    // ELSE is written to the executable text only once the THEN placeholder is
                    // gone.
                    txtRealExpression.Text += " ELSE ";
                    operatorReq = false;
                    ifExpressionReq = false;
                    elseExpressionReq = true;
                    setControls();
                }
            }
            else if (elseExpressionReq)
            {
                if (txtColumnExpression.Text.Contains("[ELSE] [Column or Constant] [ENDIF]")) //ELSE expression were not selected
                    System.Web.UI.ScriptManager.RegisterStartupScript((System.Web.UI.Page)this, this.GetType(), "ifValidation", "alert('Else expresion not selected.');", true);
                else
                {
                    // END closes the CASE; the whole IF then counts as one operand, so an operator
                    // or OK may follow.
                    txtRealExpression.Text += " END ";
                    ifOn = false;
                    operatorReq = true;
                    ifExpressionReq = false;
                    elseExpressionReq = false;
                    setControls();
                }
            }
        }
        /// <summary>
        /// Shared handler for the comparison buttons. The button text fills the [LogicalOperator]
        /// placeholder and is appended to the executable text. The second operand is expected next.
        /// </summary>
        protected void btnLOp_Click(object sender, EventArgs e)
        {
            Button btn = (Button)sender;
            txtColumnExpression.Text = txtColumnExpression.Text.Replace("[LogicalOperator]", btn.Text);
            txtRealExpression.Text += btn.Text;
            logicalOpReq = false;
            ifOperandReq = true;
            operatorReq = false;
            setControls();
        }

        /// <summary>
        /// Checks the expression, then saves it. The checks run in order: not blank, brackets
        /// balanced, ending on an operand. After that, the column being edited is replaced in
        /// place, or a caption not yet in use is added. Success registers a script that sets
        /// returnValue to true and closes the window.
        /// </summary>
        protected void btnOk_Click(object sender, EventArgs e)
        {
            if (txtColumnExpression.Text.Trim().Length == 0)
            {
                System.Web.UI.ScriptManager.RegisterStartupScript((System.Web.UI.Page)this, this.GetType(), "colValidation", "alert('Expression for custom column cannot be left blank. Please enter expression.');", true);
                txtColumnExpression.Focus();
            }
            else if (openBrackets != 0)
            {
                System.Web.UI.ScriptManager.RegisterStartupScript((System.Web.UI.Page)this, this.GetType(), "colValidation", "alert('Check all open and closed paranthesis.');", true);
            }
            else if (!operatorReq)
            {
                // A false flag means the last token was an operator, an opening bracket or an IF
                // placeholder.
                System.Web.UI.ScriptManager.RegisterStartupScript((System.Web.UI.Page)this, this.GetType(), "colValidation", "alert('An expression cannot end with an operator');", true);
            }
            else if (isEditMode)
            {
                // In edit mode, the old column's type replaces the built type. Caption clashes are
                // not checked on this path.
                dataType = editColumn.DataType;
                Engine.Column oldColumn = editColumn;
                int indx = rpt.Columns.IndexOf(oldColumn);
                rpt.Columns.RemoveAt(indx);
                Engine.Column col;
                try
                {
                    col = rpt.Columns.AddCustomColumn(txtColumnCaption.Text, txtRealExpression.Text, dataType);
                }
                catch (Engine.ValidationException)
                {
                    // An edited column whose replacement is refused is put back at its place.
                    rpt.Columns.Move(oldColumn, indx);
                    throw;
                }
                // The new column is moved to the removed column's index, so the report keeps its
                // column order.
                rpt.Columns.Move(col, indx); //to restore its position
                System.Web.UI.ScriptManager.RegisterStartupScript((System.Web.UI.Page)this, this.GetType(), "colAddedModify", "window.returnValue=true;window.close();", true);
            }
            else if (rpt.Columns.Contains(txtColumnCaption.Text))
            {
                System.Web.UI.ScriptManager.RegisterStartupScript((System.Web.UI.Page)this, this.GetType(), "colValidation", "alert('A column with same caption already exists. Enter different caption.');", true);
                txtColumnCaption.Focus();
            }
            else
            {
                // New columns get a width of 100 and are added after the duplicate-caption check
                // above.
                Engine.Column col = rpt.Columns.AddCustomColumn(txtColumnCaption.Text, txtRealExpression.Text, dataType);
                col.Width = 100;
                System.Web.UI.ScriptManager.RegisterStartupScript((System.Web.UI.Page)this, this.GetType(), "colAddedModify", "window.returnValue=true;window.close();", true);
            }
        }

    }
}
