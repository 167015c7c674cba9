/*
 * Exception type for data file import and export errors, passing a message and optional inner
 * exception to the base class.
 */
using System;

namespace MATCH.ImpExp
{
    public class DataFileImpExpException : System.Exception
    {
        public DataFileImpExpException(string message) : base(message) { }
        public DataFileImpExpException(string message, Exception innerException) : base(message, innerException) { }
    }
}
