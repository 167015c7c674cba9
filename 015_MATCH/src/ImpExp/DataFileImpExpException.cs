/*
 * An exception type whose constructors pass a message, and optionally a cause, straight to
 * Exception.
 */
using System;

namespace MATCH.ImpExp
{
    public class DataFileImpExpException : Exception
    {
        public DataFileImpExpException(string message)
            : base(message)
        { }

        /// <summary>
        /// Keeps the causing exception available as InnerException.
        /// </summary>
        public DataFileImpExpException(string message, Exception innerException)
            : base(message, innerException)
        { }
    }
}
