namespace RENBEMEX.Match.Common.Constants
{
    /// <summary>
    /// This singleton class contains some commonly used UI Values.
    /// </summary>
	public class UIValues
	{
        private static UIValues objInstance;

        /// <summary>
        /// Public and writable, so any caller can change the label for every user of Instance.
        /// </summary>
        public  string SelectionAll = "All";

        /// <summary>
        /// default private constructor of the class
        /// </summary>
		private UIValues()
		{
		}

        static UIValues()
        {
            objInstance=new UIValues();
        }

        public static UIValues Instance
        {
            get
            {
                return objInstance;
            }
        }

	}
}
