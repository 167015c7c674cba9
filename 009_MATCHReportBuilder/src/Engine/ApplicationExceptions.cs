using System;

namespace MATCH.ReportBuilder.Engine
{
    /// <summary>
    /// Exceptions At Login Time
    /// </summary>
    public class LoginException : Exception
    {
        /// <summary>
        /// Only code in this assembly can raise this exception. Other callers can only catch it.
        /// </summary>
        internal LoginException(string Message) : base(Message) { }
    }

    /// <summary>
    /// Represents an exception that occured due to invalid input valid or other contraints violation
    /// </summary>
    public class ValidationException : Exception
    {
        private string propertyName;
        /// <summary>
        /// Invalid Property that caused the exception
        /// </summary>
        public string PropertName { get { return propertyName ; } }

        /// <summary>
        /// Name is stored as given and returned by PropertName. A null name is kept as null.
        /// </summary>
        internal ValidationException(string Message,string Name) : base(Message) {propertyName = Name;} 
    }

    /// <summary>
    /// the user does not userights to perfom operation
    /// </summary>
    public class InsuffcientRights : Exception
    {
        /// <summary>
        /// InsuffcientRights
        /// </summary>
        /// <param name="Message"></param>
        public InsuffcientRights( string Message ) : base( Message ) { }
    }

    /// <summary>
    /// Column already exists exception
    /// </summary>
    public class ColumnExists : Exception
    {
        /// <summary>
        /// The message reads col.Caption, so col must not be null when this is thrown.
        /// </summary>
        internal ColumnExists( Column col) : base( string.Format( "Column with caption '{0}' already exists.",col.Caption)) { }
    }

    /// <summary>
    /// License granted for the report builder is invalid
    /// </summary>
    public class LicenseException : Exception
    {
        /// <summary>
        /// Creates a new instance of LicenseException
        /// </summary>
        public LicenseException(string Message) : base( Message) { }
    }

    /// <summary>
    /// There are invalid Columns in the report
    /// </summary>
    public class InvalidColumnsException : Exception
    {
        /// <summary>
        /// Creates a new instance of InvalidColumnsException
        /// </summary>
        public InvalidColumnsException() {}
    }
}
