/*
 * Holds a manager's name, code and four address lines. They are set once in the constructor, are
 * read-only afterwards, and can be formatted as a multi-line address block.
 */
using System;

namespace MATCH.ReportBuilder.Engine
{
    public class Manager
    {
        #region Private Fields...
        private string name;
        private string code;
        private string address1;
        private string address2;
        private string address3;
        private string address4;
        #endregion

        #region Public Properties...
        public string Name
        {
            get { return name; }
        }
        public string Code
        {
            get { return code; }
        }
        public string Address1
        {
            get { return address1; }
        }
        public string Address2
        {
            get { return address2; }
        }
        public string Address3
        {
            get { return address3; }
        }
        public string Address4
        {
            get { return address4; }
        }
        #endregion

        public Manager(string Name, string Code, string Address1, string Address2, string Address3, string Address4)
        {
            name = Name;
            code = Code;
            address1 = Address1;
            address2 = Address2;
            address3 = Address3;
            address4 = Address4;
        }
        /// <summary>
        /// Builds one line for each non-empty field among the name and the four address lines, each
        /// ending in CRLF; Code is left out. A line holding only a comma is then dropped: name "A",
        /// Address1 "," and Address2 "B" give "A\r\n,\r\nB\r\n", which the Replace turns into
        /// "A\r\nB\r\n". If every field is empty, the result is an empty string.
        /// </summary>
        public override string ToString()
        {
            String s = "";
            if (!String.IsNullOrEmpty(name)) { s = s + name + "\r\n"; };
            if (!String.IsNullOrEmpty(address1)) { s = s + address1 + "\r\n"; };
            if (!String.IsNullOrEmpty(address2)) { s = s + address2 + "\r\n"; };
            if (!String.IsNullOrEmpty(address3)) { s = s + address3 + "\r\n"; };
            if (!String.IsNullOrEmpty(address4)) { s = s + address4 + "\r\n"; };
            s = s.TrimEnd(new Char[] { ',' }).Replace("\r\n,\r\n", "\r\n");
            return s;
        }
    }
}
