namespace RENBEMEX.Match.Common
{
    /// <summary>
    /// This class holds application related objects
    /// </summary>
    public class AppEnvironment
    {
        /// <summary>
        /// Static fields shared by the whole process; they stay null until code assigns them, so
        /// readers must allow for null.
        /// </summary>
        private static AppUser _AppUser;
        private static AppSettings _AppSettings;

        /// <summary>
        /// This Property gets/sets AppUser
        /// </summary>
        public static AppUser AppUser
        {
            get
            {
                // No locking; concurrent set and get may see either value.
                return _AppUser;
            }
            set
            {
                _AppUser = value;
            }
        }

        /// <summary>
        /// This Property gets/sets AppSettings
        /// </summary>
        public static AppSettings AppSettings
        {
            get
            {
                return _AppSettings;
            }
            set
            {
                _AppSettings = value;
            }
        }
    }
}
