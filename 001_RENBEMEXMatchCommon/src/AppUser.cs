using System;
using RENBEMEX.Match.Common.Log;
using RENBEMEX.Match.Common.Constants;

namespace RENBEMEX.Match.Common
{
    /// <summary>
    /// This class holds user details who had logged into the application
    /// </summary>
	[Serializable]
	public class AppUser
	{
        /// <summary>
        /// Set only in the constructor; the class exposes no setters.
        /// </summary>
        private string m_sUserId;
        private int m_iUserNo;

        /// <summary>
        /// default constructor of the class
        /// </summary>
		public AppUser(string UserId, int UserNo)
		{
            // Values are stored as given, with no check for null or range.
            m_sUserId=UserId;
            m_iUserNo=UserNo;
		}


        #region Get Set

        /// <summary>
        /// This Property gets the value for the user id
        /// </summary>
        public string UserId
        {
            get
            {
                return m_sUserId;
            }
        }

        /// <summary>
        /// This Property gets the value for the user no
        /// </summary>
        public int UserNo
        {
            get
            {
                return m_iUserNo;
            }
        }

        #endregion

    }
}
