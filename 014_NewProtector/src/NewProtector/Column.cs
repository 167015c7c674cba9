/*
 * Represents one view column parsed from a dotted full name. The text after the last dot becomes
 * the alias, and the text after the alias's last underscore becomes the caption. The alias's first
 * and sixth characters decide visibility and the base-view caption.
 */
using System;

namespace NewProtector
{
    public class Column
    {
        public string aliasFullColumnName;
        public string realFullViewColumName;
        public string columnCaption;
        public string BaseViewCaption
        {
            get
            {
                // The sixth alias character picks the caption. '0' returns the real name from
                // index 7 up to the first dot, so 'ABCDEFGOrders.xxxxx0_Qty' gives 'Orders'. 'F'
                // or 'Y' in either case give fixed labels, and anything else gives an empty
                // string. An alias shorter than six characters throws.
                if (aliasFullColumnName[5] == '0')
                {
                    return realFullViewColumName.Substring(7, realFullViewColumName.IndexOf('.') - 7);
                }
                else if (aliasFullColumnName.ToUpper()[5] == 'F')
                {
                    return "Filler Column";
                }
                else if (aliasFullColumnName.ToUpper()[5] == 'Y')
                {
                    return "Custom Column";
                }
                return "";
            }
        }
        public bool Hidden
        {
            get
            {
                // A column is hidden when its alias starts with 'H' or 'h'.
                return aliasFullColumnName.ToUpper()[0] == 'H';
            }
        }
        public Column()
        {
        }
        public Column(string FullViewColumnName)
        {
            // For 'a.b.xxxxx0_Qty' the alias is 'xxxxx0_Qty' and the caption is 'Qty'. A name
            // without dots or underscores is used whole.
            aliasFullColumnName = FullViewColumnName.Substring(FullViewColumnName.LastIndexOf('.') + 1);
            realFullViewColumName = FullViewColumnName;
            columnCaption = aliasFullColumnName.Substring(aliasFullColumnName.LastIndexOf('_') + 1);
        }
        public override string ToString()
        {
            return String.Format("{0}[{1}]", columnCaption, aliasFullColumnName);
        }
        public Column Clone()
        {
            return new Column { aliasFullColumnName = this.aliasFullColumnName, columnCaption = this.columnCaption, realFullViewColumName = this.realFullViewColumName };
        }
        public override bool Equals(object obj)
        {
            if (obj is Column)
            {
                Column temp = (Column)obj;
                // Two columns are equal only when all three name fields match exactly, case
                // included.
                return temp.aliasFullColumnName == this.aliasFullColumnName && temp.columnCaption == this.columnCaption && temp.realFullViewColumName == this.realFullViewColumName;
            }
            return false;
        }

        private Char[] getColumnPrefix(string fullViewColumnName)
        {
            if (fullViewColumnName.Contains("."))
            {
                return fullViewColumnName.Substring(fullViewColumnName.IndexOf('.') + 1).ToLower().ToCharArray(0, 6);
            }
            return fullViewColumnName.ToLower().ToCharArray(0, 6);
        }
    }
}
