/*
 * A Windows Forms text box that keeps its text a parsable decimal and filters keystrokes so that
 * typing builds one. The KeyPress handler checks each character: it toggles a leading minus sign,
 * inserts at most one decimal point itself, and blocks digits past the Precision and Scale limits.
 * OnTextChanged replaces any text that will not parse with "0". Format is a .NET custom numeric
 * pattern that is applied whenever Format or Value is set, and Value reads the text back as a
 * decimal.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using System.ComponentModel;

namespace NewProtector.UserControls
{
    public class NumericBox : TextBox
    {
        /// <summary>
        /// Maximum digits before the decimal point. When the text has no point, the whole text
        /// length, sign included, is held to this limit.
        /// </summary>
        int mPrecision;
        /// <summary>
        /// Maximum digits after the decimal point. At 0 the point key never inserts a point.
        /// </summary>
        int mScale;
        string mFormat;
        bool mSelectOnFocus;
        bool mAllowDecimal;
        bool mAllowNegative = true;
        public bool ShowDefaultToolTip {
            get { return blShowDefaultToolTip; }
            set { blShowDefaultToolTip = value; }
        }
        bool blShowDefaultToolTip = true;
        public NumericBox() 
        {
            // Creates the components container that Dispose releases.
            InitializeComponent();
            tTip = new ToolTip();
            //This is useful against complicated cases where the user presses an 
            //illegal key and the cursor gets placed at different positions.
            tTip.SetToolTip(this,"");
            KeyPress += new System.Windows.Forms.KeyPressEventHandler(MDNumericBox_KeyPress);
            mPrecision = 8;
            mScale = 4;
            mSelectOnFocus = false;
            Enter += new EventHandler(NumericBox_Enter);
            TextAlign = HorizontalAlignment.Right;
            // Set before Format, because the Format setter reparses Text, so the first rendering
            // starts from 0.
            Text = "0";
            mAllowDecimal = true;
            Format = "#######0.####";
        }

        void NumericBox_Enter(object sender, EventArgs e)
        {
            if (mSelectOnFocus)
            {
                // Selecting everything lets the first typed digit replace the old value.
                SelectionStart = 0;SelectionLength = this.Text.Length;Select();   
            }
        }

        [System.ComponentModel.DefaultValue(false)]
        public bool SelectOnFocus
        {
            get { return mSelectOnFocus; }
            set { mSelectOnFocus = value; }
        }
        [System.ComponentModel.DefaultValue(true)]
        public bool AllowDecimal
        {
            get { return mAllowDecimal; }
            set { mAllowDecimal = value; }
        }
        [System.ComponentModel.DefaultValue(true)]
        public bool AllowNegative
        {
            get { return mAllowNegative; }
            set { mAllowNegative = value; }
        }

        protected override void OnTextChanged(EventArgs e)
        {
            decimal newValue;
            // Empty or partial text such as "" or "-" fails TryParse and becomes "0". Setting Text
            // here runs this method again, but "0" parses, so it stops after one round. The caret
            // moves to the end so typing continues after the zero.
            if (!decimal.TryParse(Text, out newValue)) { Text = "0"; SelectionStart = Text.Length; }
            base.OnTextChanged(e);
        }
        ToolTip tTip;
        private void NumericBox_Validating(object sender, CancelEventArgs e)
        {
            try
            {
                Convert.ToDouble(this.Text == "" ? "0" : this.Text);
                int pos = SelectionStart;
                if (mFormat != null && mFormat.Trim() != "" &&
                    Text != "" && !Text.EndsWith("."))
                {
                    this.Text = Convert.ToDecimal(this.Text).ToString(Format);
                }
                SelectionStart = pos;
            }
            catch
            {
                Undo();
                tTip.Show("Only Numeric values are allowed in this field.", this, 1000);
            }
        }

        [DefaultValue("#######0.####")]
        public string Format
        {
            get { return mFormat; }
            set
            {
                mFormat = value;
                //Format the Text. 
                decimal dec;
                // If the current text does not parse, it is treated as zero before the new pattern
                // is applied.
                if (!decimal.TryParse(Text, out dec)) dec = 0;
                Text = dec.ToString(mFormat);
            }
        }

        [DefaultValue(8)]
        public int Precision
        {
            get { return mPrecision; }
            set { mPrecision = value; }
        }

        [DefaultValue(4)]
        public int Scale
        {
            get { return mScale; }
            set
            {
                // A negative scale is rejected. Precision has no such check.
                if (value < 0)
                    throw new Exception("Scale value cannot be less than 0");
                mScale = value;
            }
        }
        public decimal Value
        {
            get
            {
                // Empty text or a lone minus is read as "-0", which converts to zero instead of
                // throwing.
                return Convert.ToDecimal(Text == "" || Text == "-" ? "-0" : Text);
            }
            set
            {
                // Rounds to the pattern; for example, 12.345678 with "#######0.####" shows
                // "12.3457".
                this.Text = value.ToString(Format);
            }
        }
        private void MDNumericBox_KeyPress(object sender,
                                           System.Windows.Forms.KeyPressEventArgs e)
        {
            if (e.KeyChar == '-')
            {
                int pos = SelectionStart;
                if (mAllowNegative)
                {
                    // Minus toggles the sign wherever the caret is. The caret shifts with the text
                    // so it stays beside the same digit: "12" with the caret at 1 becomes "-12"
                    // with the caret at 2, and back again.
                    if (Text.StartsWith("-"))
                    {
                        Text = Text.TrimStart('-');
                        if (pos != 0)
                        {
                            pos--;
                        }
                    }
                    else
                    {
                        Text = "-" + Text;
                        pos++;
                    }
                    SelectionStart = pos;
                }
                // The key is always marked handled, so the box never inserts the minus itself;
                // with AllowNegative off the key is simply dropped.
                e.Handled = true;
            }
            else
            if (e.KeyChar == '.')
            {
                if (Text.Length == 0)
                {
                    Text = "";
                }
                // The point is always handled here. It is inserted by hand only when the text has
                // no point yet, the pattern and settings allow decimals, and the text is not
                // empty; for example, "12" with the caret at 2 gives "12." with the caret at 3.
                // Otherwise the caret steps right, so typing "." just before an existing point
                // moves past it.
                e.Handled = true;
                if (!Text.Contains(".") && !string.IsNullOrEmpty(mFormat) &&
                    mFormat.Contains(".") && mScale > 0 && mAllowDecimal &&
                    Text.Length > 0)
                {
                    string str = Text.Insert(SelectionStart, ".");
                    int pos = SelectionStart;
                    Text = str;
                    SelectionStart = pos + 1;
                }
                else
                    SelectionStart++;
            }
            else if (char.IsDigit(e.KeyChar))
            {
                e.Handled = false;
                if (Text.Contains("."))
                {
                    string[] str = Text.Split('.');
                    int pos = SelectionStart;
                    // Integer digits are counted without the sign. A digit is blocked when the
                    // caret sits in a part that is already full; with precision 8 and scale 4,
                    // "1.2345" with the caret at the end refuses more digits.
                    if ((str[0].TrimStart('-').Length >= mPrecision) && (pos <= str[0].Length))
                    {
                        e.Handled = true;
                    }
                    else if (str[1].Length >= mScale && pos > str[0].Length)
                    {
                        e.Handled = true;
                    }
                    else
                    {
                        e.Handled = false;
                    }
                }
                else
                    if (Text.Length >= mPrecision)
                        e.Handled = true;
            }
            else if (char.IsControl(e.KeyChar))
                e.Handled = false;
            else
            {
                // Every other character is blocked.
                if (!char.IsDigit(e.KeyChar) && e.KeyChar != (char)8)
                    e.Handled = true;
            }
        }

        protected override void Dispose(bool disposing)
        {
            // Releases the container created in InitializeComponent before the base TextBox
            // cleanup.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private System.ComponentModel.IContainer components;

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
        }
    }
}
