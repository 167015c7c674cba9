/*
 * Exception types that carry either a plain validation message or a database error number with a
 * message for the user. DBException turns SQL error numbers into one of two fixed user messages,
 * while DBValidation passes through a given message or the inner exception's message.
 */
using System;

namespace NewProtector
{
    /// <summary>
    /// Carries a message only, with no error number or inner exception.
    /// </summary>
    public class ValidationException : Exception
    {
        public ValidationException(String message)
            : base(message)
        {
        }
    }

    public class DBException : Exception
    {
        public const string DefaultUserMessage = "Protector has encountered an error. Please refer to the log file for more detail.";
        public const string ConnectionFailureMessage = "Unable to connect to the Database server. Kindly verify the server connectivity.";

        private int errorNo;

        public int ErrorNo
        {
            get { return this.errorNo; }
        }

        /// <summary>
        /// Used when the error number comes from somewhere other than a SqlException; the message
        /// is DefaultUserMessage whatever the number is.
        /// </summary>
        public DBException(int errorNumber, Exception innerException)
            : base(DefaultUserMessage, innerException)
        {
            this.errorNo = errorNumber;
        }

        public DBException(System.Data.SqlClient.SqlException innerException)
            : base(getErrorMessage(innerException.Number), innerException)
        {
            this.errorNo = innerException.Number;
        }

        /// <summary>
        /// Numbers -1, 2, 4060 and 4064 get the connection-failure text with the number appended,
        /// so 4060 ends in "(4060)"; any other number gets DefaultUserMessage.
        /// </summary>
        private static string getErrorMessage(int sqlExceptionNumber)
        {
            if (sqlExceptionNumber == -1 || sqlExceptionNumber == 2 || sqlExceptionNumber == 4060 || sqlExceptionNumber == 4064)
            {
                return string.Format("{0} ({1})", ConnectionFailureMessage, sqlExceptionNumber);
            }
            return DefaultUserMessage;
        }
    }

    public class DBValidation : Exception //This class will return errors like No data found or Insufficient stock for selling.
    {
        private int errorNo;

        public int ErrorNo
        {
            get { return this.errorNo; }
        }

        public DBValidation(int errorNumber, Exception innerException, string message)
            : base(message, innerException)
        {
            this.errorNo = errorNumber;
        }

        /// <summary>
        /// Copies the inner exception's message, so innerException must not be null here.
        /// </summary>
        public DBValidation(int errorNumber, Exception innerException)
            : base(innerException.Message, innerException)
        {
            this.errorNo = errorNumber;
        }
    }
}
