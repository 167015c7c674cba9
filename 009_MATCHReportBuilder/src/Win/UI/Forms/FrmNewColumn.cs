/*
 * Dialog that builds a custom report column from clicks on columns, constants, operators and the
 * IF, SubString, ToText, CurrentDate and DateDiff tools. Every click appends to two texts kept in
 * step: txtBoxExpression shows captions and placeholders to the user, and the hidden
 * txtBoxRealExpression collects the formula text built from each column's GetExpression or Name. A
 * set of boolean fields tracks which step of which construct is pending, and each handler changes
 * the texts and flags and then calls SetControls, which enables or disables controls to match. On
 * Add the formula is checked, wrapped in ISNULL and added to the report's columns, or swapped in
 * place of the edited column. In edit mode the Load handler turns the stored column Name back into
 * the display form.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows.Forms;
using C1.Win.C1TrueDBGrid;
using MATCH.ReportBuilder.Engine;
using System.Text.RegularExpressions;
using Application = System.Windows.Forms.Application;

namespace MATCH.ReportBuilder.Win.UI.Forms
{
    public partial class FrmNewColumn : Form
    {
		/// <summary>
		/// True only when the two-argument constructor ran; the Load handler then refills the form
		/// from oldColumn, and Add replaces that column instead of appending a new one.
		/// </summary>
		bool editMode = false;
		/// <summary>
		/// The column being edited; it is left out of the column list and its index in rpt.Columns
		/// is reused for the replacement.
		/// </summary>
		Column oldColumn;
		
		/// <summary>
		/// Type of the expression built so far, Unknown until the first element is added; it
		/// decides which columns, constants and functions are accepted and which ISNULL default Add
		/// uses.
		/// </summary>
		ColumnDataTypes ColumnDataType = ColumnDataTypes.Unknown;
        /// <summary>
        /// Count of '(' not yet closed, raised by the open-bracket button and lowered by the
        /// close-bracket button; Back moves it the other way. Add refuses while it is not zero.
        /// </summary>
        int OpenBrackets = 0;
        /// <summary>
        /// Set by the ABS button; the next column double-clicked gets the closing ')' appended to
        /// both texts and the flag is cleared.
        /// </summary>
        bool ABSpressed = false;
        /// <summary>
        /// True when the expression ends in an operand, so the next input must be an operator;
        /// false after an operator, an open bracket or a function start. Add accepts the formula
        /// only when it is true.
        /// </summary>
        bool OpRequired = false;
        /// <summary>
        /// True from the first SubString click until End Substring; while set, the constants box is
        /// disabled.
        /// </summary>
        bool SubStringOn = false;
        /// <summary>
        /// True once a column is placed inside SubString; from then on the two up-down controls
        /// rewrite the ",start,length" tail of the display text.
        /// </summary>
        bool SubStringSetParameter = false;

        //ifConstruct
        bool ifOn = false;
        /// <summary>
        /// The IF construct moves through these flags in order: first operand, logical operator,
        /// second operand, then the THEN and ELSE branches; SetControls reads them to pick the
        /// placeholder to highlight.
        /// </summary>
        bool ifOperand1Req = false;
        /// <summary>
        /// Type of the first IF operand; the second operand must have the same type, with Numeric
        /// and Integer accepted together, and SingleDate switches the comparison to a datediff
        /// form.
        /// </summary>
        ColumnDataTypes ifOperand1Datatype = ColumnDataTypes.Unknown;
        bool ifLogOpReq = false;
        bool ifOperand2Req = false;
        /// <summary>
        /// True for both the THEN and the ELSE branch; ifElseOn tells them apart.
        /// </summary>
        bool ifExpressionReq = false;
        /// <summary>
        /// False while the THEN branch is filled, true once ELSE was pressed and the ELSE branch is
        /// filled.
        /// </summary>
        bool ifElseOn = false;
        /// <summary>
        /// Kept only when the first IF operand is a SingleDate column, because its text is written
        /// later, inside the datediff comparison built when the date constant is added.
        /// </summary>
        Column Operand1Column = null;
        /// <summary>
        /// Comparison operator held back for a date operand; it is placed after the datediff call
        /// and before the 0 it is compared with.
        /// </summary>
        string opForDateColumn = "";

        /// <summary>
        /// True while a ToText placeholder waits for a column; the next double-click fills it.
        /// </summary>
        bool ToText = false;

        /// <summary>
        /// DateDiff steps run in order: unit (dateDiffInReq), start date (dateDiffParam1Req), end
        /// date (dateDiffParam2Req); when dateDiffOn is still set with no step flag left,
        /// SetControls closes the call.
        /// </summary>
        bool dateDiffOn = false;
        bool dateDiffInReq = false;
        bool dateDiffParam1Req = false;
        bool dateDiffParam2Req = false;

		/// <summary>
		/// Report whose Columns feed the column list and receive the new or edited custom column.
		/// </summary>
		Report rpt;
		/// <summary>
		/// Chains to the single-argument constructor first, so InitializeComponent runs and
		/// editMode is set false before this body switches it to true.
		/// </summary>
		public FrmNewColumn(Report Report, Column ColumnToEdit) : this(Report)
		{
			oldColumn = ColumnToEdit;
			editMode = true;
		}

        public FrmNewColumn(Report Report)
        {
            InitializeComponent();
			editMode = false;
			rpt = Report;
        }

        /// <summary>
        /// The designer gives this button DialogResult.Cancel, so closing here ends the dialog with
        /// Cancel.
        /// </summary>
        private void btnCancel_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// The designer gives btnAdd DialogResult.OK, so the dialog closes after this handler
        /// unless a check sets DialogResult back to None, which each failing check does to keep the
        /// form open.
        /// </summary>
        private void btnAdd_Click(object sender, EventArgs e)
        {
			// Only the visible text is checked for emptiness; the hidden formula is built
			// alongside it.
			if(txtBoxExpression.Text.Trim().Length == 0)
			{
				MessageBox.Show("Expression for custom column cannot be left blank. Please enter expression.", Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1);
				txtBoxExpression.Focus();
				DialogResult = DialogResult.None;
				return;
			}

            if (OpenBrackets != 0)
            {
                MessageBox.Show("Check all open and closed paranthesis.", Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
				DialogResult = DialogResult.None;
                return;
            }

            // OpRequired is false when the last element was an operator, an open bracket or an
            // unfinished function, so the formula cannot be complete.
            if (!OpRequired)
            {
                MessageBox.Show("An expression cannot end with an operator", Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
				DialogResult = DialogResult.None;
                return;
            }

			// The hidden formula, not the display text, becomes the column expression.
			string expression = txtBoxRealExpression.Text;
			// Numeric results default to 0 and all others, dates included, to an empty string; for
			// example a numeric "a*b" becomes "ISNULL(a*b,0)".
			if(ColumnDataType == ColumnDataTypes.Integer || ColumnDataType == ColumnDataTypes.Numeric)
			{
				expression = String.Format("ISNULL({0},0)", expression);
			}
			else
			{
				expression = String.Format("ISNULL({0},'')", expression);
			}

			// Stays -1 until the old column has been removed, which lets the catch block tell
			// whether there is a position to put it back at.
			int colindex = -1;
			try
			{
				if(editMode)
				{
					// The old column is removed before the new one is added, then the new one,
					// appended at the end, is moved to the old index; an old column at index 3
					// ends with its replacement at index 3.
					colindex = rpt.Columns.IndexOf(oldColumn);
					rpt.Columns.RemoveAt(colindex);
					Column c = rpt.Columns.AddCustomColumn(txtBoxColumnName.Text, expression, ColumnDataType);
					rpt.Columns.Move(c, colindex);
				}
				else
				{
					rpt.Columns.AddCustomColumn(txtBoxColumnName.Text, expression, ColumnDataType);
				}
			}
			catch(ValidationException ex)
			{
				// An edited column whose replacement is refused is put back at its place.
				if(colindex >= 0)
					rpt.Columns.Move(oldColumn, colindex);
				// Any ValidationException from AddCustomColumn or Move keeps the dialog open with
				// focus on the caption box.
				MessageBox.Show(ex.Message, Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1);
				txtBoxColumnName.Focus();
				DialogResult = DialogResult.None;
				return;
			}
        }

        private void txtBoxColumnName_KeyPress(object sender, KeyPressEventArgs e)
        {
			// These characters would clash with the expression and hence must be disallowed.
			// '_' would clash with the _[{0}] syntax which is used to represent table.column names
			// '.' would clash since it represents the decimal point
			string disallowed = rpt.Type == ReportTypes.UserBaseView ? " _[].," : "_[].,";
			// Setting Handled drops the typed key; for UserBaseView reports a space is refused as
			// well.
			if(Utility.ContainsAnyChar(e.KeyChar.ToString(),disallowed))
			{
				e.Handled = true;
				return;
			}
        }

        /// <summary>
        /// Sets the default caption, resets all state and fills the list with usable columns; in
        /// edit mode it then turns the stored formula back into the display form.
        /// </summary>
        private void frmNewColumn_Load(object sender, EventArgs e)
        {
            this.txtBoxColumnName.Text = "NewColumn";
            reset();
			
			//add col captions in list on this form.
			foreach(Column col in rpt.Columns)
			{
				// The edited column is matched by caption, so it cannot be used inside its own
				// formula.
				if(editMode && col.Caption==oldColumn.Caption)
					continue;
				if(col.IsFillerColumn || col.IsHidden || col.IsFilterOnly)
					continue;
				// The list holds Column objects; the designer sets DisplayMember to Caption, and
				// the double-click handler casts SelectedItem back to Column.
				listBoxColumnCaptions.Items.Add(col);
			}
			
			//fill for edit mode
			if(editMode)
			{
				// The old column's Name holds its formula text; it is copied unchanged into the
				// hidden expression and then stripped step by step for display.
				string colname = oldColumn.Name;
				this.Text = "Edit Column";
				btnAdd.Text = "Edit Columm";
				txtBoxColumnName.Text = oldColumn.Caption;
				txtBoxRealExpression.Text = colname;
				// The caption is fixed while editing, because the column is found again by that
				// caption.
				txtBoxColumnName.Enabled = false;
								
				//remove all _[TblName].ColName, convert(numeric(..),col) and aggregate functions
				int start,end;
				// Each pass removes one span that starts six characters before an underscore and
				// ends at the next underscore, inclusive; the loop relies on underscores coming in
				// pairs with at least six characters before the first.
				while(colname.Contains("_"))
				{
					start = colname.IndexOf(@"_");
					end = (colname.IndexOf(@"_",start+1)+1);
					start-=6; //length of _[TblN
					colname = colname.Substring(0,start) + colname.Substring(end);
				}
				// removePattern strips each wrapper and its matching ')' but keeps the inner text;
				// for example "sum(Qty)+1" becomes "Qty+1".
				colname = removePattern(colname,@"sum\(", @")");
				colname = removePattern(colname,@"avg\(", @")");
				colname = removePattern(colname,@"count\(", @")");
				colname = removePattern(colname,@"max\(", @")");
				colname = removePattern(colname,@"min\(", @")");
				// Same stripping for numeric conversions of the form convert(numeric(dd,d),x),
				// leaving x.
				colname = removePattern(colname,@"convert\(numeric\(\d{2},\d\),", @")");
				
				//fill all if cases
				colname = colname.Replace("CASE ","");
				// Traced on "CASE WHEN a=1 THEN b ELSE c END": the replacements give "[IF] a=1
				// [THEN]  b [ELSE] c [ENDIF]", matching the markers the IF button writes.
				colname = colname.Replace("WHEN ","[IF] ");
				colname = colname.Replace("THEN"," [THEN] ");
				colname = colname.Replace(" ELSE "," [ELSE] ");
				colname = colname.Replace(" END"," [ENDIF]");
				// Line breaks and tabs become spaces, since the ENDIF button writes " END \r\n"
				// into the formula.
				colname = colname.Replace("\r\n"," ");
				colname = colname.Replace('\t',' ');
				
				//convert datediff()
				string oldcolname,firstdate,seconddate,temp;
				// Each pass reads three pieces at fixed offsets from the match and from the
				// following commas and '0', removes that whole span and inserts the pieces back in
				// place; the offsets assume the exact datediff text that addConstantWhenIfOn
				// writes for a date comparison.
				while(colname.Contains("datediff(dd,"))
				{
					start = colname.IndexOf("datediff(dd,");
					end = colname.IndexOf(',',start + 29);
					oldcolname = colname.Substring(start + 29,end - start - 29);
					
					//first date
					start = end + 23;
					end = colname.IndexOf(',',start);
					firstdate = colname.Substring(start,end - start);
					
					//second date
					start = end + 6;
					end = colname.IndexOf('0',start);
					seconddate = colname.Substring(start,end - start);
					
					//remove pattern
					start = colname.IndexOf("datediff(dd,");
					temp = colname.Remove(start,end - start+1);
					colname = temp.Insert(start,firstdate + seconddate + oldcolname);
				}
				// Leading and trailing spaces left by the replacements are trimmed from the
				// display.
				txtBoxExpression.Text = colname.Trim();
				this.ColumnDataType = oldColumn.DataType;
				// A loaded formula is complete, so Add is allowed and the next input must be an
				// operator.
				this.OpRequired = true;				
                SetControls();
			}
        }
		
		//removes each match of the start pattern together with its matching end pattern
		private string removePattern(string expression,string startPattern,string endPattern)
		{
			// The pattern is matched case-insensitively, so "SUM(" and "sum(" are both stripped.
			Regex rx = new Regex(@startPattern, RegexOptions.IgnoreCase);
			MatchCollection matches = rx.Matches(expression);

			int startIndex = -1;
			int endIndex = -1;
			int offset;
			// Matching starts again from the beginning after each removal, because the removals
			// shift every later index.
			Match m = rx.Match(expression);
			while (m.Success)
			{
				// The opening pattern is removed first, so the scan below starts at the first
				// character inside the wrapper.
				expression = expression.Remove(m.Index, m.Length);
				
				//get the pattern bound
				startIndex = m.Index;
				// The last ')' in the text bounds the scan; when no depth-zero ')' is found before
				// it, endIndex keeps this value.
				endIndex = expression.LastIndexOf(')') + 1;
				offset = 0;
				// Inner brackets raise and lower offset, so the first ')' met at depth zero is the
				// wrapper's own; for "sum(a*(b+c))+1" the scan over "a*(b+c))+1" stops at index 7
				// and the result is "a*(b+c)+1".
				for(int i=startIndex;i<endIndex && i<expression.Length;i++)
				{
					if(expression[i]=='(')
					{
						offset++;
					}
					else if( expression[i]==')' && offset>0)
					{
						offset--;
					}
					else if( expression[i]==')' && offset==0)
					{
						endIndex = i;
						break;
					}
				}
				// endPattern.Length characters are removed at the found position, which is one ')'
				// for every call in this form.
				expression = expression.Remove(endIndex, endPattern.Length);
				
				//find next bracket
				m = rx.Match(expression);
			}
			return expression;
		}
		
        // Adds the double-clicked column to the expression
        private void listBoxColumnCaptions_MouseDoubleClick(object sender, MouseEventArgs e)
        {
			// A double-click is routed by the pending construct in this order: DateDiff
			// parameters, ToText placeholder, IF operands, ABS check, then the type checks and the
			// normal append.
			Column col = ((Column)listBoxColumnCaptions.SelectedItem);
			// Nothing happens, apart from the message, when nothing is selected or when the report
			// uses SQL grouping and the column carries an aggregate.
			if(col == null || (rpt.ContainsSqlGrouping && col.SqlAggregateType != AggregateTypes.None))
			{
				MessageBox.Show("A column with interal aggregate cannot be used in Custom column formula.\r\nTo create a custom column using such column remove internal grouping, create custom column \r\nand then set internal grouping and aggregates.", Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
				return;
			}
			
			// An Integer expression widens to Numeric once a Numeric column joins it.
			if(ColumnDataType == ColumnDataTypes.Integer && col.DataType == ColumnDataTypes.Numeric)
			{
				ColumnDataType = ColumnDataTypes.Numeric;
			}
			// While DateDiff is open only date columns are accepted; the first fills <StartDate>,
			// the second <EndDate>, each written as Convert(datetime,Name,105) using the column
			// Name.
			if(dateDiffOn)
			{
				if(dateDiffParam1Req || dateDiffParam2Req)
				{
					if(col.DataType == ColumnDataTypes.RangeDate || col.DataType == ColumnDataTypes.SingleDate)
					{
						if (this.dateDiffParam1Req)
						{
							this.txtBoxExpression.Text = txtBoxExpression.Text.Replace("<StartDate>", col.Caption);
							// The trailing comma separates the start date from the end date that
							// follows.
							this.txtBoxRealExpression.Text += String.Format("Convert(datetime,{0},105),",col.Name);
							this.dateDiffParam1Req = false;
							this.dateDiffParam2Req = true;
							SetControls();
							return;
						}						
						if(this.dateDiffParam2Req)
						{
							this.txtBoxExpression.Text = txtBoxExpression.Text.Replace("<EndDate>", col.Caption);
							this.txtBoxRealExpression.Text += String.Format("Convert(datetime,{0},105)",col.Name);
							// With both step flags cleared but dateDiffOn still set, the
							// SetControls call below closes the datediff call with ')'.
							this.dateDiffParam1Req = false;
							this.dateDiffParam2Req = false;
							SetControls();
							return;
						}
					}
					else
					{
						MessageBox.Show("Only Date Type value are accepted by the paramter.", Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
					}
				}
				// Any double-click while DateDiff waits for its unit, or with a non-date column,
				// adds nothing.
				return;
			}
            // ToText fills the <Column> placeholder with the caption and turns the expression into
            // text, so later input must fit a String expression.
            if (ToText)
            {
                this.txtBoxExpression.Text = txtBoxExpression.Text.Replace("<Column>", col.Caption);

				// Trailing zeros are removed only for Numeric columns, not Integer ones, and the
				// box is unchecked after one use.
				if(col.DataType == ColumnDataTypes.Numeric && chkBoxRemoveZeros.Checked)
				{
					this.txtBoxRealExpression.Text += String.Format("dbo.RemoveTrailingZeros({0})", col.GetExpression());
					chkBoxRemoveZeros.Checked = false;
				}
				else
				{
					this.txtBoxRealExpression.Text += "Convert(varchar(255)," + col.GetExpression() + ")";
				}
				ColumnDataType = ColumnDataTypes.String;
				ToText = false;
				OpRequired = true;
				SetControls();
                return;
            }
            // During the condition part of IF, columns go to addColWhenIfOn; in the THEN and ELSE
            // branches they fall through to the normal path below.
            if (ifOn && !ifExpressionReq)
            {
                addColWhenIfOn(col);
                return;
            }
            // ABS takes only numeric columns; the expression type is forced to Numeric and the
            // column is refused.
            if (ABSpressed && col.DataType != ColumnDataTypes.Numeric && col.DataType != ColumnDataTypes.Integer)
            {
                ColumnDataType = ColumnDataTypes.Numeric;
                MessageBox.Show("Cannot use absolute function with this column. Please choose numeric type column", Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1);
                return;
            }
            // A numeric expression accepts only Numeric or Integer columns.
            if (ColumnDataType == ColumnDataTypes.Numeric || ColumnDataType == ColumnDataTypes.Integer)
            {
                if (col.DataType != ColumnDataTypes.Numeric && col.DataType != ColumnDataTypes.Integer)
                {
                    MessageBox.Show("This column cannot be merged with a numeric type expression", Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1);
                    return;
                }
            }
            // A text expression refuses numeric columns; date and text columns pass.
            if (ColumnDataType == ColumnDataTypes.String)
            {
				// SingleDate can be concatenated
                if (col.DataType == ColumnDataTypes.Numeric || col.DataType == ColumnDataTypes.Integer)
                {
                    MessageBox.Show("Numeric type column cannot be merged with a non numeric type expression", Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1);
                    return;
                }
            }
            // && binds tighter than ||, so this reads: numeric column in numeric expression, or
            // date or text column in text expression, or any column when the type is still
            // Unknown.
            if((col.DataType == ColumnDataTypes.Numeric || col.DataType == ColumnDataTypes.Integer)
            && (ColumnDataType == ColumnDataTypes.Numeric || ColumnDataType == ColumnDataTypes.Integer) 
            || (col.DataType == ColumnDataTypes.RangeDate || col.DataType == ColumnDataTypes.SingleDate || col.DataType == ColumnDataTypes.String) 
            && ColumnDataType == ColumnDataTypes.String
            || ColumnDataType == ColumnDataTypes.Unknown)
            {
                //check if user is sure about adding brackets for non numeric elements in the formula
                if(col.DataType != ColumnDataTypes.Numeric && col.DataType != ColumnDataTypes.Integer && OpenBrackets > 0)
                {
                    // Yes clears both texts and the bracket count and then adds the column to the
                    // empty expression; No leaves everything unchanged.
                    if (MessageBox.Show("You have selected a text field and brackets are not required for non numeric expression. Do you want to remove brackets from the expression?", Application.ProductName, MessageBoxButtons.YesNo, MessageBoxIcon.Asterisk) == DialogResult.Yes)
                    {
                        txtBoxExpression.Text = "";
                        txtBoxRealExpression.Text = "";
                        OpenBrackets = 0;
                    }
                    else
                    {
                        //user keeps the brackets in formula for non numeric types
                        return;
                    }
                }
                // Outside IF branches the caption goes to the display and the column's expression
                // to the formula; both Round and Truncate columns append the expression as it is.
                if (!ifExpressionReq)
                {
                    if (col.IsCustomColumn)
                    {
                        if (col.DataType == ColumnDataTypes.Numeric || col.DataType == ColumnDataTypes.Integer)
                        {
                            this.txtBoxExpression.Text += col.Caption;
							if(col.RoundingType == RoundingTypes.Round)
							{
								this.txtBoxRealExpression.Text += col.GetExpression();
							}
							else if(col.RoundingType == RoundingTypes.Truncate)
							{
								this.txtBoxRealExpression.Text += col.GetExpression();
							}
							else
							{
								// A numeric custom column without rounding is wrapped in brackets
								// so its own operators keep their precedence; a custom "a+b" times
								// 2 becomes "(a+b)*2".
								this.txtBoxRealExpression.Text += "(" + col.GetExpression() + ")";
							}
						}
                        else
                        {
                            this.txtBoxRealExpression.Text += col.GetExpression();
                            this.txtBoxExpression.Text += col.Caption;
                        }
                    }
                    else
                    {
                        this.txtBoxExpression.Text += col.Caption;
                        if (col.RoundingType == RoundingTypes.Round)
                        {
                            this.txtBoxRealExpression.Text += col.GetExpression();
                        }
                        else if (col.RoundingType == RoundingTypes.Truncate)
                        {
                            this.txtBoxRealExpression.Text += col.GetExpression();
                        }
                        else
                        {
                            this.txtBoxRealExpression.Text += col.GetExpression();
                        }
                    }
                }
                else//if ifExpressionReq == true
                {
                    // The branch placeholder is cleared on the first element, and each caption is
                    // inserted just before the branch's closing marker, while the formula is
                    // simply appended because it is built in order.
                    if (!this.ifElseOn)
                    {
                        this.txtBoxExpression.Text = this.txtBoxExpression.Text.Replace("[THEN] <Column or Constant> [ELSE]", "[THEN]  [ELSE]");
                    }
                    else
                    {
                        this.txtBoxExpression.Text = this.txtBoxExpression.Text.Replace("[ELSE] <Column or Constant> [ENDIF]", "[ELSE]  [ENDIF]");
                    }
                    // The last occurrence of the marker is used, so an IF added after an earlier
                    // IF targets its own branch.
                    string tempStr = ifElseOn ? " [ENDIF]" : " [ELSE]";
                    int index = this.txtBoxExpression.Text.LastIndexOf(tempStr);
                    if (col.IsCustomColumn)
                    {
                        if (col.DataType == ColumnDataTypes.Numeric || col.DataType == ColumnDataTypes.Integer)
                        {
							if(col.RoundingType == RoundingTypes.Round)
							{
								this.txtBoxRealExpression.Text += col.GetExpression();
							}
							else if(col.RoundingType == RoundingTypes.Truncate)
							{
								this.txtBoxRealExpression.Text += col.GetExpression();
							}
							else
							{
								this.txtBoxRealExpression.Text += "(" + col.GetExpression() + ")";
							}
                            this.txtBoxExpression.Text = this.txtBoxExpression.Text.Insert(index, col.Caption);
						}
                        else
                        {

                            this.txtBoxRealExpression.Text += col.GetExpression();
                            this.txtBoxExpression.Text = this.txtBoxExpression.Text.Insert(index, col.Caption);
                        }
                    }
                    else
                    {
						if(col.RoundingType == RoundingTypes.Round)
						{
							this.txtBoxRealExpression.Text += col.GetExpression();
						}
						else if(col.RoundingType == RoundingTypes.Truncate)
						{
							this.txtBoxRealExpression.Text += col.GetExpression();
						}
						else
						{
							this.txtBoxRealExpression.Text += col.GetExpression();
						}
                        this.txtBoxExpression.Text = this.txtBoxExpression.Text.Insert(index, col.Caption);
                    }
                }
                // The ABS opened by the ABS button closes right after its one column.
                if (ABSpressed)
                {
                    this.txtBoxExpression.Text += ")";
                    this.txtBoxRealExpression.Text += ")";
                    ABSpressed = false;
                }
                //if sub string function is on then
                if (SubStringOn)
                {
                    // The start and length are shown in the display only; they reach the formula
                    // when End Substring is pressed.
                    this.txtBoxExpression.Text = this.txtBoxExpression.Text + "," + this.numSubStrStart.Value.ToString() + "," + this.numSubStrlen.Value.ToString();
                    SubStringSetParameter = true;
                    this.btnSubString.Enabled = true;
                    SetControls();
                }
                // The first column sets the expression type, with both date types recorded as
                // SingleDate.
                if (this.ColumnDataType == ColumnDataTypes.Unknown)
                {
                    this.ColumnDataType = getDataType(col.DataType);
                }
                // In a text expression '+' is the only operator offered, used for concatenation.
                if (ColumnDataType == ColumnDataTypes.String)
                {
                    this.btnOp1.Enabled = true;//set + enabled
                }
                // The column is an operand, so the next input must be an operator.
                this.OpRequired = true;
                SetControls();
            }
        }
        /// <summary>
        /// Maps both date column types to SingleDate; all other types are returned unchanged.
        /// </summary>
        /// <param name="colDataType"></param>
        /// <returns></returns>
        private ColumnDataTypes getDataType(ColumnDataTypes colDataType)
        {
            if(colDataType == ColumnDataTypes.RangeDate ||colDataType ==  ColumnDataTypes.SingleDate)
            {
                return ColumnDataTypes.SingleDate;
            }
            return colDataType;
        }

        /// <summary>
        /// Fills the first or second IF operand with a column and moves the construct to its next
        /// step; when neither operand is pending, nothing is added.
        /// </summary>
        private void addColWhenIfOn(Column operandCol)
        {
            if (this.ifOperand1Req)
            {
                this.txtBoxExpression.Text = txtBoxExpression.Text.Replace("<Operand1>",operandCol.Caption);
                this.ifOperand1Datatype = operandCol.DataType;
                // A date operand is held back, because the comparison is written as a datediff
                // call once the date constant is known.
                if(ifOperand1Datatype == ColumnDataTypes.SingleDate)
                {
                    this.Operand1Column = operandCol;
                }
                else
                {
                    // For other types the CASE is opened here, with the operand written right
                    // after WHEN.
                    this.txtBoxRealExpression.Text += " CASE WHEN " + operandCol.GetExpression();
                }
                this.ifOperand1Req = false;
                this.ifLogOpReq = true;
                SetControls();
                return;
            }
            if (this.ifOperand2Req)
            {
                // Types must match exactly, except that Numeric and Integer may be mixed.
                if (operandCol.DataType == this.ifOperand1Datatype ||
                    (operandCol.DataType==ColumnDataTypes.Numeric && ifOperand1Datatype == ColumnDataTypes.Integer)||
                     (operandCol.DataType==ColumnDataTypes.Integer && ifOperand1Datatype == ColumnDataTypes.Numeric))
                {
                    this.txtBoxExpression.Text = txtBoxExpression.Text.Replace("<Operand2>",operandCol.Caption);
                    if(operandCol.IsCustomColumn)
                    {
                        // A custom column is wrapped in brackets so its own operators cannot merge
                        // with the comparison.
                        this.txtBoxRealExpression.Text += " (" + operandCol.GetExpression()+")"+ " THEN ";
                    }
                    else
                    {
                        this.txtBoxRealExpression.Text += " " + operandCol.GetExpression()+ " THEN ";
                    }
                    
                    this.ifOperand2Req = false;
                    this.ifExpressionReq = true;
                    SetControls();
                    return;
                }
                // On a type mismatch the step stays on the second operand so another choice can be
                // made.
                MessageBox.Show("Operand1 and Operand2 must be of same type.", Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1);
              
            }
        }

        /// <summary>
        /// Routes the constant to the IF construct or to DateDiff first; otherwise the typed text
        /// is added as a number or a quoted text depending on the expression type.
        /// </summary>
        private void btnConstantAdd_Click(object sender, EventArgs e)
        {
            if (ifOn)
            {
                addConstantWhenIfOn();
                return;
            }
            if (dateDiffOn)
            {
                if (this.dateDiffParam1Req)
                {
                    // The date is shown as dd-MM-yyyy but written into the formula as a quoted
                    // yyyy-MM-dd literal.
                    this.txtBoxExpression.Text = txtBoxExpression.Text.Replace("<StartDate>", dtpConstant.Value.ToString("dd-MM-yyyy"));
                    this.txtBoxRealExpression.Text += "'" + dtpConstant.Value.ToString("yyyy-MM-dd") + "',";
                    this.dateDiffParam1Req = false;
                    this.dateDiffParam2Req = true;
                    SetControls();
                    return;
                }
                if (this.dateDiffParam2Req)
                {
                    this.txtBoxExpression.Text = txtBoxExpression.Text.Replace("<EndDate>", dtpConstant.Value.ToString("dd-MM-yyyy"));
                    this.txtBoxRealExpression.Text += "'" + dtpConstant.Value.ToString("yyyy-MM-dd") + "'";
                    this.dateDiffParam1Req = false;
                    this.dateDiffParam2Req = false;
                    SetControls();
                    return;
                }
                // While DateDiff waits for its unit, a constant adds nothing.
                return;
            }
            double D;
            try
            {
                D = 0;
                //sucessfull in convert - means numeric constant
                if (Double.TryParse(txtBoxConstant.Text.Trim(),out D))
                {
                    // A number in a numeric or new expression is written bare in both texts and
                    // makes the type Numeric; for example "12.5" with type Unknown gives "12.5"
                    // and Numeric.
                    if (ColumnDataType == ColumnDataTypes.Numeric || ColumnDataType == ColumnDataTypes.Unknown || ColumnDataType == ColumnDataTypes.Integer)
                    {
                        this.txtBoxExpression.Text += D.ToString();
                        this.txtBoxRealExpression.Text += D.ToString();
                        ColumnDataType = ColumnDataTypes.Numeric;
                        OpRequired = true;
                        SetControls();
                        txtBoxConstant.Text = "";
                    }
                    else
                    {
                        this.txtBoxExpression.Text += D.ToString();
                        // A number added to a text expression is quoted in the formula only, so
                        // "7" shows as 7 and is written as '7'.
                        this.txtBoxRealExpression.Text += "'" + D.ToString() + "'";
                        ColumnDataType = ColumnDataTypes.String;
                        OpRequired = true;
                        SetControls();
                        txtBoxConstant.Text = "";
                    }
                }
                else
                {
                    // Non-numeric text is quoted in both texts; "abc" becomes 'abc' and the type
                    // becomes String, and '+' is enabled for concatenation.
                    if (ColumnDataType == ColumnDataTypes.String || ColumnDataType == ColumnDataTypes.Unknown)
                    {
                        this.txtBoxExpression.Text += "'" + txtBoxConstant.Text + "'";
                        this.txtBoxRealExpression.Text += "'" + txtBoxConstant.Text + "'";
                        ColumnDataType = ColumnDataTypes.String;
                        OpRequired = true;
                        SetControls();
                        this.btnOp1.Enabled = true;
                        txtBoxConstant.Text = "";
                    }
                    else
                    {
                        // Text cannot join a numeric expression; the typed text stays in the box.
                        MessageBox.Show("Cannot add text constant in a numeric formula.", Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1);
                    }

                }
            }
            catch (FormatException) { }
        }

        /// <summary>
        /// Adds the typed constant as the second IF operand or as part of the THEN or ELSE branch;
        /// the checks run in order and the first match wins.
        /// </summary>
        private void addConstantWhenIfOn()
        {
            String temp = this.txtBoxConstant.Text;
            double constant = 0;
            // The constant counts as numeric whenever the trimmed text parses as a double, even
            // inside a text comparison.
            bool isNumericConst = double.TryParse(temp.Trim(), out constant);

            // A numeric constant is accepted as the second operand only when the first operand is
            // Numeric or Integer.
            if (this.ifOperand2Req)
            {
                if (isNumericConst && (this.ifOperand1Datatype == ColumnDataTypes.Numeric || this.ifOperand1Datatype == ColumnDataTypes.Integer))
                {
                    this.txtBoxExpression.Text = txtBoxExpression.Text.Replace("<Operand2>", constant.ToString());
                    this.txtBoxRealExpression.Text += constant.ToString() + " THEN ";
                    this.ifOperand2Req = false;
                    this.ifExpressionReq = true;
                    SetControls();
                    txtBoxConstant.Text = "";
                    return;
                }
            }
            // Against a text operand any input is used as a quoted text, numbers included.
            if (this.ifOperand2Req && this.ifOperand1Datatype == ColumnDataTypes.String)
            {
                this.txtBoxExpression.Text = txtBoxExpression.Text.Replace("<Operand2>", "'" + temp.ToString() + "'");
                this.txtBoxRealExpression.Text += "'" + temp.ToString() + "' THEN ";
                this.ifOperand2Req = false;
                this.ifExpressionReq = true;
                SetControls();
                txtBoxConstant.Text = "";
                return;
            }
            // Against a date operand the date picker value is used; the picker replaces the hidden
            // text box, whose empty text fails parsing so this branch is taken.
            if (this.ifOperand2Req && !isNumericConst && this.ifOperand1Datatype == ColumnDataTypes.SingleDate)
            {
                temp = this.dtpConstant.Value.ToString("dd-MM-yyyy");
                this.txtBoxExpression.Text = txtBoxExpression.Text.Replace("<Operand2>", "'" + temp.ToString() + "'");
                // The comparison becomes datediff(dd,constant,column) compared with 0 by the
                // deferred operator; in SQL Server style 105 reads dd-mm-yyyy, matching the format
                // used for the constant.
                this.txtBoxRealExpression.Text +=  String.Format(@" CASE WHEN datediff(dd,convert(datetime,'{0}',105),convert(datetime,{1},105)){2}0 THEN ",temp.ToString(), Operand1Column.GetExpression(),opForDateColumn);
                this.ifOperand2Req = false;
                this.ifExpressionReq = true;
                SetControls();
                txtBoxConstant.Text = "";
                // The date picker is swapped back for the text box once the date comparison is
                // written.
                txtBoxConstant.Visible = true;
                dtpConstant.Visible = false;
                return;
            }
            // A text constant against a numeric or integer operand is refused and the step stays
            // on the second operand.
            if (this.ifOperand2Req && !isNumericConst)
            {
                MessageBox.Show("Cannot compare a text constant with a numeric type column.", Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1);
                return;
            }
            // In a branch, the constant is inserted before the branch's closing marker in the
            // display and appended to the formula.
            if (this.ifExpressionReq)
            {
                //first replace any empty then statement from textBoxExpression and corresponding string on
                //textBoxRealExpression
                if (!this.ifElseOn)
                {
                    this.txtBoxExpression.Text = this.txtBoxExpression.Text.Replace("[THEN] <Column or Constant> [ELSE]", "[THEN]  [ELSE]");
                }
                else
                {
                    this.txtBoxExpression.Text = this.txtBoxExpression.Text.Replace("[ELSE] <Column or Constant> [ENDIF]", "[ELSE]  [ENDIF]");
                }

                // The ELSE marker is searched with spaces on both sides here, as the IF button
                // writes it.
                int index = ifElseOn ? txtBoxExpression.Text.LastIndexOf(" [ENDIF]") : txtBoxExpression.Text.LastIndexOf(" [ELSE] ");

                if (isNumericConst)
                {
                    this.txtBoxExpression.Text = this.txtBoxExpression.Text.Insert(index, constant.ToString());
                    this.txtBoxRealExpression.Text += constant.ToString();
                    // The first branch value sets the type of a new expression; later values leave
                    // it as is.
                    if (ColumnDataType == ColumnDataTypes.Unknown)
                        ColumnDataType = ColumnDataTypes.Numeric;
                }
                else
                {
                    this.txtBoxExpression.Text = this.txtBoxExpression.Text = this.txtBoxExpression.Text.Insert(index, "'" + temp.ToString() + "'");
                    this.txtBoxRealExpression.Text += "'" + temp.ToString() + "'";
                    if (ColumnDataType == ColumnDataTypes.Unknown)
                        ColumnDataType = ColumnDataTypes.String;
                }
                OpRequired = true;
                SetControls();
                txtBoxConstant.Text = "";
                
            }
            

        }

        /// <summary>
        /// Opens ABS( in both texts and forces a numeric expression; the double-click handler
        /// closes it after the next column.
        /// </summary>
        private void button6_Click(object sender, EventArgs e)
        {
            //ABS pressed
            this.txtBoxExpression.Text += "ABS(";
            this.txtBoxRealExpression.Text += "ABS(";
            ColumnDataType = ColumnDataTypes.Numeric;
            ABSpressed = true;
            this.OpRequired = false;
            SetControls();
        }

        /// <summary>
        /// Recomputes which controls are enabled from the state flags, and must run after every
        /// flag change; its DateDiff done branch also appends the closing ')' to the formula and
        /// calls itself again once the flags are cleared.
        /// </summary>
        private void SetControls()
        {
            // Functions start only where an operand is expected; later branches override these
            // defaults.
            btnCurrentDate.Enabled = !OpRequired;
            btnToText.Enabled =!OpRequired;
            btnSubString.Enabled = SubStringOn || !OpRequired;
            btnDateDiff.Enabled = !OpRequired;
            numSubStrlen.Enabled = SubStringSetParameter;
            numSubStrStart.Enabled = SubStringSetParameter;
            // Constants are blocked inside SubString, so only a column can be placed there.
            groupBoxAddConstant.Enabled = !SubStringOn;            
            // Brackets and ABS are hidden for the whole IF construct.
            btnOp5.Visible = !ifOn;
            btnOp6.Visible = !ifOn;
            btnABS.Visible = !ifOn;
            // The unit list is enabled only while DateDiff waits for its unit.
            cboDateDiffIn.Enabled = false;
            if (dateDiffOn)
            {               
                btnSubString.Enabled = false;
                btnToText.Enabled = false;
                chkBoxRemoveZeros.Enabled = false;
                numSubStrStart.Enabled = false;
                numSubStrlen.Enabled = false;
                           
                // While the unit is chosen, only the list and the DateDiff button are usable, and
                // that button now confirms the unit.
                if(dateDiffInReq)
                {
                    cboDateDiffIn.Enabled = true;
                    btnDateDiff.Text = "Start Date";
                    gbColumns.Enabled = false;
                    gbOperators.Enabled = false;
                    groupBoxAddConstant.Enabled = false;
                    gbCondition.Enabled = false;
                    selectText("<DiffIn>");
                    btnCurrentDate.Enabled = false;
                    return;
                }
                
                // For the start date, columns, the date picker and Current Date are offered.
                if(dateDiffParam1Req)
                {
                    btnDateDiff.Text = "End Date";
                    gbColumns.Enabled = true;
                    gbOperators.Enabled = false;
                    gbCondition.Enabled = false;
                    btnCurrentDate.Enabled = true;
                    dtpConstant.Visible = true;
                    selectText("<StartDate>");
                    return;
                }
                // For the end date the button reads Done and the <EndDate> placeholder is
                // highlighted.
                if (dateDiffParam2Req)
                {
                    btnDateDiff.Text = "Done";
                    btnCurrentDate.Enabled = true;
                    dtpConstant.Visible = true;
                    selectText("<EndDate>");
                    return;
                }
                else//done pressed
                {
                    // Reached when dateDiffOn is still set with no step pending: the flags are
                    // cleared before the recursive call so the ')' below is appended only once.
                    btnDateDiff.Text = "Date Difference";
                    this.dateDiffOn = false;
                    this.dateDiffInReq = false;
                    this.dateDiffParam1Req = false;
                    this.dateDiffParam2Req = false;
                    this.txtBoxRealExpression.Text += ")";
                    SetControls();                    
                }
                return;
                
            }//exit if datediff is on
            // Outside DateDiff the button label and step flags are set back to their start values.
            btnDateDiff.Text = "Date Difference";
            this.dateDiffInReq = false;
            this.dateDiffParam1Req = false;
            this.dateDiffParam2Req = false;
            // During IF, Add stays disabled until ENDIF, and the column list is open only while an
            // operand or branch value is expected.
            if (ifOn)
            {
                this.btnAdd.Enabled = false;
                this.gbOperators.Enabled = false;
                this.listBoxColumnCaptions.Enabled = ifOperand1Req || ifOperand2Req || ifExpressionReq;
                this.btnLOp1.Enabled = ifLogOpReq;
                // '=' works for every type; the ordering comparisons are offered only for numeric,
                // integer and date first operands.
                this.btnLOp2.Enabled = ifLogOpReq && (ifOperand1Datatype==ColumnDataTypes.Numeric || ifOperand1Datatype == ColumnDataTypes.Integer || ifOperand1Datatype == ColumnDataTypes.SingleDate);
                this.btnLOp3.Enabled = this.btnLOp2.Enabled;
                this.btnLOp4.Enabled = this.btnLOp2.Enabled;
                this.btnLOp5.Enabled = this.btnLOp2.Enabled;
                // Constants are accepted for the second operand and the branches, never for the
                // first operand.
                this.txtBoxConstant.Enabled = ifOperand2Req || ifExpressionReq;
                this.btnConstantAdd.Enabled = this.txtBoxConstant.Enabled;

                // The placeholder for the pending step is highlighted so the user sees what the
                // next click fills.
                string required = ""; int start = 0; int length = 0;
                if (ifOperand1Req)
                {
                    required = "<Operand1>";
                }
                else if (ifLogOpReq)
                {
                    required = "<LogicalOperator>";
                }
                else if (ifOperand2Req)
                {
                    required = "<Operand2>";
                }
                else if (ifExpressionReq)
                {
                    // In a branch the highlight runs from just after "[THEN] " or "[ELSE] ", seven
                    // characters each, up to the branch's closing marker, covering its placeholder
                    // or current content.
                    start = this.ifElseOn ? txtBoxExpression.Text.LastIndexOf("[ELSE] ") + 7 : txtBoxExpression.Text.LastIndexOf("[THEN] ") + 7;
                    length = (this.ifElseOn ? txtBoxExpression.Text.LastIndexOf(" [ENDIF]") : txtBoxExpression.Text.LastIndexOf(" [ELSE]")) - start;
                }
                if (required != "")
                {
                    start = this.txtBoxExpression.Text.IndexOf(required);
                    // The length works out to required.Length, so exactly the placeholder is
                    // selected.
                    length = this.txtBoxExpression.Text.IndexOf(required) + required.Length - start;
                }
                this.txtBoxExpression.Select(start, length);
                // In a branch arithmetic is allowed again, and the IF button becomes ELSE or
                // ENDIF.
                if (ifExpressionReq)
                {
                    this.gbOperators.Enabled = true;
                    this.btnIf.Text = this.ifElseOn ? "ENDIF" : "ELSE";
                    this.btnIf.Enabled = true;
                    // In a numeric branch the four operators follow an operand, '(' is offered
                    // where an operand is expected, and ')' only while brackets are open.
                    if (this.ColumnDataType == ColumnDataTypes.Numeric || this.ColumnDataType == ColumnDataTypes.Integer)
                    {
                        this.btnOp1.Enabled = OpRequired;//set + enabled
                        this.btnOp2.Enabled = OpRequired;
                        this.btnOp3.Enabled = OpRequired;
                        this.btnOp4.Enabled = OpRequired;
                        this.btnOp5.Enabled = !OpRequired;
                        if (OpenBrackets > 0)
                            this.btnOp6.Enabled = true;
                        else
                            this.btnOp6.Enabled = false;
                    }
                    else if (this.ColumnDataType == ColumnDataTypes.Integer)
                    {
                        this.btnOp5.Enabled = true;
                        this.btnABS.Enabled = true;
                        this.btnOp6.Enabled = false;
                    }
                    else
                    {
                        this.btnOp2.Enabled = false;
                        this.btnOp3.Enabled = false;
                        this.btnOp4.Enabled = false;
                        this.btnOp5.Enabled = false;
                        this.btnABS.Enabled = false;
                    }
                }//if ifExpressionReq
                return;
            }
            // Outside IF the comparison buttons and the date picker are off.
            this.btnLOp1.Enabled = false;
            this.btnLOp2.Enabled = false;
            this.btnLOp3.Enabled = false;
            this.btnLOp4.Enabled = false;
            this.btnLOp5.Enabled = false;
            dtpConstant.Visible = false;
            // Add is enabled only when the expression ends in an operand.
            this.btnAdd.Enabled = OpRequired;
            this.btnIf.Enabled = true;
            this.gbOperators.Enabled = true;
            // IF, columns, ABS and constants are offered only where an operand is expected, and
            // '+' only after one.
            this.gbCondition.Enabled = !OpRequired;
            this.listBoxColumnCaptions.Enabled = !OpRequired;
            this.btnABS.Enabled = !OpRequired;
            this.btnOp1.Enabled = OpRequired;//set + enabled
            this.btnConstantAdd.Enabled = !OpRequired;
            this.txtBoxConstant.Enabled = !OpRequired;
            this.btnToText.Enabled = !OpRequired;

            
            // A numeric expression disables the text and date functions.
            if (ColumnDataType == ColumnDataTypes.Numeric || ColumnDataType == ColumnDataTypes.Integer)
            {
                this.gbFunctions.Enabled = false;
                this.btnOp5.Enabled = !OpRequired;
                this.btnOp2.Enabled = OpRequired;
                this.btnOp3.Enabled = OpRequired;
                this.btnOp4.Enabled = OpRequired;
                if (OpenBrackets > 0)
                    this.btnOp6.Enabled = true;
                else
                    this.btnOp6.Enabled = false;
            }
            else if (ColumnDataType == ColumnDataTypes.Unknown)
            {
                this.gbFunctions.Enabled = true;
                this.btnOp5.Enabled = true;
                this.btnABS.Enabled = true;
                this.btnOp6.Enabled = false;
            }
            else
            {
                // Text and date expressions allow only '+' among the operators.
                this.btnOp2.Enabled = false;
                this.btnOp3.Enabled = false;
                this.btnOp4.Enabled = false;
                this.btnOp5.Enabled = false;
                this.btnABS.Enabled = false;
                this.gbFunctions.Enabled = true;
            }
            // While ToText waits for a column, IF and constants are blocked and the caret is left
            // on the highlighted placeholder.
            if (ToText)
            {
                this.btnIf.Enabled = false;
                this.groupBoxAddConstant.Enabled = false;
                return;
            }
            // The caret moves to the end so the next element reads as appended.
            this.txtBoxExpression.SelectionStart = this.txtBoxExpression.Text.Length;

        }

        private void btnOp5_Click(object sender, EventArgs e)
        {
            //open bracket pressed
            this.txtBoxExpression.Text = this.txtBoxExpression.Text + "(";
            this.txtBoxRealExpression.Text = this.txtBoxRealExpression.Text + "(";
            // The open count is what Add and the ')' button check.
            OpenBrackets += 1;
            this.OpRequired = false;
            SetControls();
        }

        private void btnOp6_Click(object sender, EventArgs e)
        {
            //close bracket pressed
            if (!OpRequired)
            {
                // A ')' right after an operator or '(' would close an empty sub-expression.
                MessageBox.Show("Expression is incomplete. Please add a column are constant before closing the sub expression", Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                return;
            }
            txtBoxExpression.Text += ")";
            txtBoxRealExpression.Text += ")";
            OpenBrackets -= 1;
            // Once every bracket is closed, '(' is disabled.
            if (OpenBrackets == 0)
            {
                btnOp5.Enabled = false;
            }
            OpRequired = true;
            SetControls();
        }

        private void btnOp2_Click(object sender, EventArgs e)
        {
            // - pressed
            this.txtBoxExpression.Text += "-";
            this.txtBoxRealExpression.Text += "-";
            this.OpRequired = false;
            SetControls();
        }

        private void btnOp3_Click(object sender, EventArgs e)
        {
            // * pressed
            this.txtBoxExpression.Text += "*";
            this.txtBoxRealExpression.Text += "*";
            this.OpRequired = false;
            SetControls();
        }

        private void btnOp4_Click(object sender, EventArgs e)
        {
            // / pressed
            this.txtBoxExpression.Text += "/";
            this.txtBoxRealExpression.Text = this.txtBoxRealExpression.Text + "/";
            this.OpRequired = false;
            SetControls();
        }

        private void btnReset_Click(object sender, EventArgs e)
        {
            reset();
        }

        /// <summary>
        /// Clears every construct flag, the type and the bracket count, refreshes the controls, and
        /// then empties both texts.
        /// </summary>
        private void reset()
        {
            ToText = false;
            this.btnIf.Text = "IF";
            this.groupBox1.Enabled = true;
            this.SubStringOn = false;
            this.btnSubString.Enabled = true;
            this.SubStringSetParameter = false;
            this.numSubStrStart.Enabled = false;
            this.numSubStrlen.Enabled = false;
            this.btnSubString.Text = "SubString";
            this.btnIf.Enabled = true;
            this.ifOn = false;
            this.ifOperand1Req = false;
            this.ifLogOpReq = false;
            this.ifOperand2Req = false;
            this.ifOperand1Datatype = ColumnDataTypes.Unknown;
            this.ifExpressionReq = false;
            ColumnDataType = ColumnDataTypes.Unknown;
            ABSpressed = false;
            OpenBrackets = 0;
            OpRequired = false;
            this.dateDiffOn = false;
            dateDiffInReq = false;
            dateDiffParam1Req = false;
            dateDiffParam2Req = false;
            // SetControls runs while dateDiffOn is already false, so its done branch cannot append
            // a ')' to the text about to be cleared.
            SetControls();
            txtBoxExpression.Text = "";
            txtBoxRealExpression.Text = "";
        }

        /// <summary>
        /// Shared by the four arithmetic buttons, which the designer wires here; the button's own
        /// Text is the operator written.
        /// </summary>
        private void btnOp_Click(object sender, EventArgs e)
        {
            if (this.ifOn && this.ifExpressionReq)
            {
                // Inside a branch the operator goes before the branch's closing marker in the
                // display but is appended to the formula.
                int index = this.ifElseOn ? txtBoxExpression.Text.LastIndexOf(" [ENDIF]") : txtBoxExpression.Text.LastIndexOf(" [ELSE]");
                this.txtBoxExpression.Text = this.txtBoxExpression.Text.Insert(index,((Button)sender).Text);
                this.txtBoxRealExpression.Text += ((Button)sender).Text;
                OpRequired = false;
                SetControls();
            }
            else
            {
                this.txtBoxExpression.Text += ((Button)sender).Text;
                this.txtBoxRealExpression.Text += ((Button)sender).Text;
                OpRequired = false;
                SetControls();
            }
        }

        /// <summary>
        /// Back removes the last element by looking at how the trimmed display ends and cutting
        /// both texts to match, then restores the flags that element set; an empty result runs
        /// reset.
        /// </summary>
        private void button1_Click(object sender, EventArgs e)
        {
            //back
            String exp = txtBoxExpression.Text.Trim();
            String realexp = txtBoxRealExpression.Text;
            
            if (exp.EndsWith("+") || exp.EndsWith("-") || exp.EndsWith("*") || exp.EndsWith("/"))
            {
                // One character is cut from each text, which assumes the formula ends in the same
                // operator.
                exp = exp.Substring(0, exp.Length - 1);
                realexp = realexp.Substring(0, realexp.Length - 1);
                OpRequired = true;
                SetControls();
            }
            
            else if (exp.EndsWith(")"))
            {
                // The text before the last '(' shows which construct the ')' closes: ABS,
                // SubString, ToText or a plain bracket.
                if (exp.Substring(0, exp.LastIndexOf("(")).EndsWith("ABS"))
                {
                    exp = exp.Substring(0, exp.LastIndexOf("ABS("));
                    realexp = realexp.Substring(0, realexp.LastIndexOf("ABS("));
                    OpRequired = false;
                    ABSpressed = false;
                    SetControls();

                }
                else if (exp.Substring(0, exp.LastIndexOf("(")).EndsWith("SubString"))
                {
                    exp = exp.Substring(0, exp.LastIndexOf("SubString"));
                    realexp = realexp.Substring(0, realexp.LastIndexOf("SubString("));
                    OpRequired = false;
                    SubStringOn = false;
                    SubStringSetParameter = false;
                    SetControls();
                }
                else if (exp.Substring(0, exp.LastIndexOf("(")).EndsWith("ToText"))
                {
                    exp = exp.Substring(0, exp.LastIndexOf("ToText("));
                    // While ToText is still pending nothing was written to the formula yet, so
                    // only the display is cut; otherwise the later of the two possible wrappers
                    // marks the cut.
                    if (!ToText)
                        realexp = realexp.Substring(0, Math.Max(realexp.LastIndexOf("Convert(varchar(255),"), realexp.LastIndexOf("dbo.RemoveTrailingZeros(")));
                    ToText = false;
                    OpRequired = false;
                    SetControls();
                }
                else
                {
                    exp = exp.Substring(0, exp.Length - 1);
                    realexp = realexp.Substring(0, realexp.Length - 1);
                    OpenBrackets += 1;
                    OpRequired = true;
                    SetControls();
                }
            }
            else if (exp.EndsWith("("))
            {
                // A trailing '(' is an unfinished SubString, an unfinished ABS or a plain bracket,
                // and the bracket count drops for the last.
                if (exp.EndsWith("SubString("))
                {
                    exp = exp.Substring(0, exp.LastIndexOf("SubString"));
                    realexp = realexp.Substring(0, realexp.LastIndexOf("SubString("));
                    OpRequired = false;
                    SubStringOn = false;
                    SubStringSetParameter = false;
                    SetControls();
                }
                else if (exp.EndsWith("ABS("))
                {
                    exp = exp.Substring(0, exp.LastIndexOf("ABS("));
                    realexp = realexp.Substring(0, realexp.LastIndexOf("ABS("));
                    OpRequired = false;
                    ABSpressed = false;
                    SetControls();
                }
                else
                {
                    exp = exp.Substring(0, exp.Length - 1);
                    realexp = realexp.Substring(0, realexp.Length - 1);
                    OpenBrackets -= 1;
                    OpRequired = false;
                    SetControls();
                }
            }
            else if (exp.EndsWith("[ENDIF]"))
            {
                // The whole IF construct is removed; the formula is cut only if display text
                // remains, since otherwise reset clears both.
                exp = exp.Substring(0, exp.LastIndexOf("[IF]"));
                if (exp != "")
                {
                    realexp = realexp.Substring(0, realexp.LastIndexOf(@"CASE WHEN "));
                }
                ifOn = false;
                ifOperand1Datatype = ColumnDataTypes.Unknown;
                ifOperand2Req = false;
                ifLogOpReq = false;
                ifExpressionReq = false;
                OpRequired = false;
                SetControls();

            }
            else if (exp.EndsWith(@"'"))
            {
                // A quoted constant is removed by dropping the final quote and cutting at the one
                // before it: "Name+'abc'" becomes "Name+".
                exp = exp.Substring(0, exp.Length - 1);
                exp = exp.Substring(0, exp.LastIndexOf(@"'"));
                realexp = realexp.Substring(0, realexp.Length - 1);
                realexp = realexp.Substring(0, realexp.LastIndexOf(@"'"));
                OpRequired = false;
                SetControls();
            }
            else
            {
                // In the fallback case, both strings are cut back to just after their last
                // arithmetic operator, each string on its own. Example: "Qty*Price" becomes
                // "Qty*". With no operator, the index is -1 and the text becomes empty, so reset()
                // runs below. A column caption that itself contains an operator is removed as a
                // whole.
                string fullExp = exp, fullRealExp = realexp;
                int temp = 0;

                if (exp.LastIndexOf("+") > exp.LastIndexOf("-") && exp.LastIndexOf("+") > exp.LastIndexOf("*") && exp.LastIndexOf("+") > exp.LastIndexOf("/"))
                {
                    temp = exp.LastIndexOf("+");
                }
                else if (exp.LastIndexOf("-") > exp.LastIndexOf("+") && exp.LastIndexOf("-") > exp.LastIndexOf("*") && exp.LastIndexOf("-") > exp.LastIndexOf("/"))
                {
                    temp = exp.LastIndexOf("-");
                }
                else if (exp.LastIndexOf("*") > exp.LastIndexOf("+") && exp.LastIndexOf("*") > exp.LastIndexOf("-") && exp.LastIndexOf("*") > exp.LastIndexOf("/"))
                {
                    temp = exp.LastIndexOf("*");
                }
                else
                {
                    temp = exp.LastIndexOf("/");
                }
                exp = exp.Substring(0, temp + 1);

                if (realexp.LastIndexOf("+") > realexp.LastIndexOf("-") && realexp.LastIndexOf("+") > realexp.LastIndexOf("*") && realexp.LastIndexOf("+") > realexp.LastIndexOf("/"))
                {
                    temp = realexp.LastIndexOf("+");
                }
                else if (realexp.LastIndexOf("-") > realexp.LastIndexOf("+") && realexp.LastIndexOf("-") > realexp.LastIndexOf("*") && realexp.LastIndexOf("-") > realexp.LastIndexOf("/"))
                {
                    temp = realexp.LastIndexOf("-");
                }
                else if (realexp.LastIndexOf("*") > realexp.LastIndexOf("+") && realexp.LastIndexOf("*") > realexp.LastIndexOf("-") && realexp.LastIndexOf("*") > realexp.LastIndexOf("/"))
                {
                    temp = realexp.LastIndexOf("*");
                }
                else
                {
                    temp = realexp.LastIndexOf("/");
                }
                realexp = realexp.Substring(0, temp + 1);
                foreach (Column col in rpt.Columns)
                {
                    // A column added in brackets, as numeric custom columns are, is matched with
                    // its brackets.
                    string colRealExp = fullRealExp.EndsWith("(" + col.GetExpression() + ")") ? "(" + col.GetExpression() + ")" : col.GetExpression();
                    // With "Qty*Unit-Price" and a caption "Unit-Price", the operator cut gives
                    // "Qty*Unit-" (9 characters) and the caption cut "Qty*" (4), and 4 < 9 so
                    // "Qty*" wins; for "Qty*Price" both give 4, so the operator cut stays.
                    if (fullExp.EndsWith(col.Caption) && fullRealExp.EndsWith(colRealExp) &&
                        fullExp.Length - col.Caption.Length < exp.Length)
                    {
                        exp = fullExp.Substring(0, fullExp.Length - col.Caption.Length);
                        realexp = fullRealExp.Substring(0, fullRealExp.Length - colRealExp.Length);
                    }
                }
                OpRequired = false;
                SetControls();
            }
            // Both texts are written back together, so they stay in step.
            this.txtBoxRealExpression.Text = realexp;
            this.txtBoxExpression.Text = exp;
            txtBoxExpression.SelectionStart = txtBoxExpression.Text.Length;
            if (txtBoxExpression.Text == "")
            {
                reset();
            }
        }

        private void txtBoxConstant_KeyPress(object sender, KeyPressEventArgs e)
        {
            // Only letters, digits, whitespace, '.', '-' and backspace (character 8) reach the
            // box; any other key is dropped.
            if (!char.IsWhiteSpace(e.KeyChar) && e.KeyChar != '.' && e.KeyChar != '-' && e.KeyChar != 8)
            {
                if (!char.IsLetterOrDigit(e.KeyChar) || char.IsWhiteSpace(e.KeyChar))
                {
                    e.Handled = true;
                    return;
                }
            }
        }

        /// <summary>
        /// The same button reads IF, then ELSE, then ENDIF: the first press inserts the template,
        /// the second closes THEN, and the third closes ELSE and the CASE.
        /// </summary>
        private void btnIf_Click(object sender, EventArgs e)
        {
            if (ifExpressionReq && ifElseOn)
            {
                // ENDIF is refused while the ELSE part still holds its placeholder.
                if (this.txtBoxExpression.Text.Substring(this.txtBoxExpression.Text.LastIndexOf("[ELSE]")).Contains("<Column or Constant>"))
                {
                    MessageBox.Show("ELSE expression cannot be left empty", Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                    return;
                }
                // With END written the IF counts as one operand, so an operator may follow.
                this.txtBoxRealExpression.Text = this.txtBoxRealExpression.Text + " END \r\n";
                this.btnIf.Text = "IF";
                this.ifOn = false;
                this.ifExpressionReq = false;
                this.ifElseOn = false;
                OpRequired = true;
                SetControls();
            }
            else if (ifExpressionReq && !ifElseOn)
            {
                // ELSE is refused while the THEN part, before the last [ELSE], still holds its
                // placeholder.
                if (this.txtBoxExpression.Text.Substring(0, this.txtBoxExpression.Text.LastIndexOf("[ELSE]")).Contains("<Column or Constant>"))
                {
                    MessageBox.Show("IF expression cannot be left empty", Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                    return;
                }
                this.txtBoxRealExpression.Text = this.txtBoxRealExpression.Text + " ELSE ";
                this.btnIf.Text = "ENDIF";
                this.ifExpressionReq = true;
                this.OpRequired = false;
                this.ifElseOn = true;
                SetControls();
            }
            else
            {
                this.ifOn = true;
                this.OpRequired = false;
                this.btnIf.Enabled = false;
                // The template holds every placeholder that later steps replace or highlight, in
                // the order they are filled.
                txtBoxExpression.Text += "[IF] <Operand1> <LogicalOperator> <Operand2> [THEN] <Column or Constant> [ELSE] <Column or Constant> [ENDIF]";
                int start = txtBoxExpression.Text.IndexOf("<Operand1>");
                // SetControls below selects the <Operand1> placeholder again from the flags.
                txtBoxExpression.Select(start, start + 10);
                this.ifOperand1Req = true;
                this.OpRequired = false;
                SetControls();
            }
        }

        private void btnLOp_Click(object sender, EventArgs e)
        {
            // The button's Text is the operator written.
            string logOp = ((Button)sender).Text;
            this.txtBoxExpression.Text = txtBoxExpression.Text.Replace("<LogicalOperator>", logOp);
            // For a date operand the operator is held back for the datediff comparison and the
            // constant input switches to the date picker.
            if (this.ifOperand1Datatype == ColumnDataTypes.SingleDate)
            {
                this.opForDateColumn = ((Button)sender).Text;
                this.txtBoxConstant.Visible = false;
                this.dtpConstant.Visible = true;
            }
            else
            {
                // For other types the operator follows the first operand already written in the
                // formula.
                this.txtBoxRealExpression.Text += ((Button)sender).Text;
            }            
            this.ifLogOpReq = false;
            this.ifOperand2Req = true;
            SetControls();
        }

        /// <summary>
        /// Two-phase toggle: the first press opens SubString, the second closes it and writes the
        /// start and length from the up-down controls.
        /// </summary>
        private void btnSubString_Click(object sender, EventArgs e)
        {

            if (!this.SubStringOn)
            {
                // Only text or new expressions accept SubString; a new one becomes String.
                if (this.ColumnDataType != ColumnDataTypes.String && this.ColumnDataType != ColumnDataTypes.Unknown)
                {
                    MessageBox.Show("SubString function cannot be  used with numeric data.", Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                    return;
                }
                if (this.ColumnDataType == ColumnDataTypes.Unknown)
                {
                    this.ColumnDataType = ColumnDataTypes.String;
                }
                this.txtBoxExpression.Text += "SubString(";
                this.txtBoxRealExpression.Text += "SubString(";
                ((Control)sender).Text = "End Substring";
                ((Control)sender).Enabled = false;
                this.numSubStrlen.Enabled = true;
                this.numSubStrStart.Enabled = true;
                this.SubStringOn = true;
                this.OpRequired = false;
                SetControls();
            }
            else
            {
                this.txtBoxExpression.Text += ")";
                // Start 2 and length 3 around a column expression X give "SubString(X,2,3)" in the
                // formula.
                this.txtBoxRealExpression.Text = this.txtBoxRealExpression.Text + ',' + this.numSubStrStart.Value.ToString() + ',' + this.numSubStrlen.Value.ToString() + ')';
                this.SubStringOn = false;
                this.SubStringSetParameter = false;
                // SubStringSetParameter is cleared first, so the ValueChanged events raised by
                // these resets leave the display untouched.
                this.numSubStrStart.Value = 0;
                this.numSubStrlen.Value = 1;
                this.btnSubString.Text = "SubString";
                this.OpRequired = true;
                SetControls();
            }
        }

        /// <summary>
        /// Rewrites the start value in the display, whose tail reads ",start,length" until End
        /// Substring adds the ')'; the text after the second-to-last comma is replaced.
        /// </summary>
        private void numSubStrStart_ValueChanged(object sender, EventArgs e)
        {
            //cut the end value
            if (this.SubStringSetParameter)
            {
                int index = this.txtBoxExpression.Text.LastIndexOf(",");
                int index1 = this.txtBoxExpression.Text.Substring(0, index).LastIndexOf(",");

                // The previous comma's index is taken before the rewrite, so the selection below
                // covers the new start value.
                this.txtBoxExpression.Text = this.txtBoxExpression.Text.Substring(0, index1 + 1) + this.numSubStrStart.Value.ToString() + ",0";

                index = this.txtBoxExpression.Text.LastIndexOf(",");


                //select start part in substring paramter values
                txtBoxExpression.Select(index1 + 1, this.numSubStrStart.Value.ToString().Length);
            }
        }

        /// <summary>
        /// Replaces the text after the last comma with the new length and selects it;
        /// "SubString(Name,2,1" with length 4 becomes "SubString(Name,2,4".
        /// </summary>
        private void numSubStrlen_ValueChanged(object sender, EventArgs e)
        {
            //cut the end value
            if (this.SubStringSetParameter)
            {
                int index = this.txtBoxExpression.Text.LastIndexOf(",");
                int temp = this.txtBoxExpression.Text.Length;
                this.txtBoxExpression.Text = this.txtBoxExpression.Text.Substring(0, index + 1) + this.numSubStrlen.Value.ToString();

                //select length part in substring paramter values
                txtBoxExpression.Select(index + 1, this.numSubStrlen.Value.ToString().Length);
            }
        }

        /// <summary>
        /// Adds a ToText placeholder for the next double-clicked column; text and new expressions
        /// only, and a new one becomes String.
        /// </summary>
        private void btnToText_Click(object sender, EventArgs e)
        {
            if (this.ColumnDataType != ColumnDataTypes.String && this.ColumnDataType != ColumnDataTypes.Unknown)
            {
                MessageBox.Show("ToText function cannot be used with numeric data.", Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                return;
            }
            if (this.ColumnDataType == ColumnDataTypes.Unknown)
            {
                this.ColumnDataType = ColumnDataTypes.String;
            }
            this.txtBoxExpression.Text += "ToText(<Column>)";
            int index = this.txtBoxExpression.Text.LastIndexOf("<Column>");
			this.chkBoxRemoveZeros.Enabled = true;
            // The whole <Column> placeholder is selected, and SetControls keeps that selection
            // while ToText is pending.
            txtBoxExpression.Select(index, 8);
            // The formula gets nothing here; the conversion is written when the column is chosen.
            ToText = true;
            OpRequired = false;
            SetControls();
        }

        private void listBoxColumnCaptions_SelectedIndexChanged(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Inside DateDiff this fills the start or end date with getdate(); elsewhere it adds
        /// today's date as text.
        /// </summary>
        private void btnCurrentDate_Click(object sender, EventArgs e)
        {
            if (dateDiffOn)
            {
                if (this.dateDiffParam1Req)
                {
                    this.txtBoxExpression.Text = txtBoxExpression.Text.Replace("<StartDate>", "CurrentDate");
                    this.txtBoxRealExpression.Text += "getdate()" + ",";
                    this.dateDiffParam1Req = false;
                    this.dateDiffParam2Req = true;
                    SetControls();
                    return;
                }
                if (this.dateDiffParam2Req)
                {
                    this.txtBoxExpression.Text = txtBoxExpression.Text.Replace("<EndDate>", "CurrentDate");
                    this.txtBoxRealExpression.Text += "getdate()";
                    this.dateDiffParam1Req = false;
                    this.dateDiffParam2Req = false;
                    SetControls();
                    return;
                }
            }
            // A new expression becomes SingleDate; a text expression keeps its type, and a numeric
            // expression gets nothing.
            if (this.ColumnDataType == ColumnDataTypes.Unknown)
            {
                txtBoxExpression.Text += "CurrentDate";
                // Style 105 in SQL Server gives dd-mm-yyyy text, so the date can join a text
                // expression.
                this.txtBoxRealExpression.Text += "Convert(varchar,getdate(),105)";
                this.OpRequired = true;
                ColumnDataType = ColumnDataTypes.SingleDate;
                SetControls();
                return;
            }
            //current date can be added to string column ... it will be converted to string 
            // using dd-mm-yyyy format
            if (this.ColumnDataType == ColumnDataTypes.String)
            {
                txtBoxExpression.Text += "CurrentDate";
                this.txtBoxRealExpression.Text += "Convert(varchar,getdate(),105)";
                this.OpRequired = true;
                SetControls();
                return;
            }
           
        }

        /// <summary>
        /// Multi-stage button: it opens DateDiff, confirms the unit, skips to the end date, and
        /// finishes; the label set by SetControls shows the next stage.
        /// </summary>
        private void btnDateDiff_Click(object sender, EventArgs e)
        {
            if (!this.dateDiffOn)
            {

                if (this.ColumnDataType == ColumnDataTypes.Unknown)
                {
                    this.ColumnDataType = ColumnDataTypes.Integer;
                }
                // Only integer and numeric expressions take DateDiff, and a new expression becomes
                // Integer first.
                if (this.ColumnDataType == ColumnDataTypes.Integer || this.ColumnDataType == ColumnDataTypes.Numeric)
                {
                    txtBoxExpression.Text += "DateDiff(<DiffIn>" +
                                             ",<StartDate>,<EndDate>" +
                                             ")";
                    this.txtBoxRealExpression.Text += "datediff(";
                    // The unit list starts on its first entry, Year.
                    this.cboDateDiffIn.SelectedIndex = 0;
                    this.dateDiffOn = true;
                    this.dateDiffInReq = true;
                    this.dateDiffParam1Req = false;
                    this.dateDiffParam2Req = false;
                    this.OpRequired = false;
                    SetControls();
                }
                else
                {
                    MessageBox.Show("Date difference function can be only used with numeric data type", Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                }
            }
            else
            {
                //DiffIn basically means insert the datepart(day or month..) 
                if (this.dateDiffInReq)
                {
                    // Traced with unit Day, a column A as start and Current Date as end, the
                    // formula becomes "datediff(Day,Convert(datetime,A,105),getdate())", the last
                    // ')' coming from SetControls.
                    this.txtBoxExpression.Text = txtBoxExpression.Text.Replace("<DiffIn>", this.cboDateDiffIn.Text);
                    this.txtBoxRealExpression.Text += this.cboDateDiffIn.Text + ",";
                    this.dateDiffInReq = false;
                    this.dateDiffParam1Req = true;
                    this.dateDiffParam2Req = false;
                    this.OpRequired = true;
                    SetControls();
                    return;
                }
                else if (this.dateDiffParam1Req)
                {
                    //preceed further on second paramter
                    this.dateDiffParam1Req = false;
                    // The start date is skipped with nothing written to either text.
                    this.dateDiffParam2Req = true;
                    OpRequired = true;
                    SetControls();
                    
                }
                else if (this.dateDiffParam2Req)
                {
                    // Done closes the construct from the button, clearing every DateDiff flag
                    // before SetControls runs.
                    this.dateDiffOn = false;
                    this.dateDiffInReq = false;
                    this.dateDiffParam1Req = false;
                    this.dateDiffParam2Req = false;
                    this.OpRequired = false;
                    SetControls();
                }
                
            }
        }
		/// <summary>
		/// Highlights the last occurrence of a placeholder, so with several constructs the newest
		/// one is selected; a missing placeholder leaves the selection unchanged.
		/// </summary>
		private void selectText(string text)
		{
			int start = 0;
			//select the last occurrence of the placeholder
			start = txtBoxExpression.Text.LastIndexOf(text);
			if(start >=0)
				txtBoxExpression.Select(start,text.Length);
			
		}
    }
}
