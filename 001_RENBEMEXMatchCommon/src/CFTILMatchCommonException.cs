using System;

namespace RENBEMEX.Match.Common
{
	/// <summary>
	/// This class encapsulates exceptions that are shared accross
	/// applications for the same product and are not thrown at by
	/// any of the core framework classes.
	/// </summary>
	public class CFTILMatchCommonException : ApplicationException
	{
        /// <summary>
        /// Carried apart from Message so a message key can travel in Message while free text goes
        /// here.
        /// </summary>
        private string m_sMessageDetails;

        /// <summary>
        /// Constructor to initialize the exception with a message and message details.
        /// </summary>
        /// <param name="message">The message returned with the exception. Use this to return an ip message key.</param>
        /// <param name="messageDetails">The details of the exception - this is returned as extended information detail</param>
        public CFTILMatchCommonException(string message, string messageDetails)
            : base(message)
        {
            // MessageDetails may be null; nothing here rejects it.
            m_sMessageDetails = messageDetails;
        }

        /// <summary>
        /// Constructor to initialize the exception with a message, message details, and inner exception.
        /// </summary>
        /// <param name="message">The message returned with the exception. Use this to return an ip message key.</param>
        /// <param name="messageDetails">The details of the exception - this is returned as exception detail</param>
        /// <param name="innerException">Inner exception to be attached.</param>
        public CFTILMatchCommonException(string message, string messageDetails, Exception innerException)
            : base(message, innerException)
        {
            // Same as the two-argument form, but keeps the inner exception for the stack chain.
            m_sMessageDetails = messageDetails;
        }

        /// <summary>
        /// Gets the value of message details
        /// </summary>
        public string MessageDetails
        {
            get
            {
                return m_sMessageDetails;
            }
        }
	}
}
