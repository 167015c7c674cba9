using System;
using System.Configuration;
using RENBEMEX.Match.Common.Log;

namespace RENBEMEX.Match.Common
{
    /// <summary>
    /// This class holds application related settings,
    /// for example: Product
    /// </summary>
    [Serializable]
    public class AppSettings
    {
        private Product _AppProduct;

        // Constructor

        /// <summary>
        /// default constructor of the class
        /// </summary>
        /// <param name="AppProduct"></param>
        public AppSettings(Product AppProduct)
        {
            _AppProduct = AppProduct;
        }

        #region Get Set

        /// <summary>
        /// This Property gets the value for the app product
        /// </summary>
        public Product AppProduct
        {
            get
            {
                return _AppProduct;
            }
        }

        #endregion

        #region static methods

        /// <summary>
        /// This static method retrieves the value of the specified key from AppSettings (config file)
        /// and returns it in the specified type.(Int32, float, double etc are supported)
        /// </summary>
        /// <typeparam name="T">Int32, float, double etc are supported</typeparam>
        /// <param name="key">key in the appSettings section of config file</param>
        /// <returns>type specified - Int32/float/double etc</returns>
        public static T GetAppConfigSettingValue<T>(string key) where T : struct
        {
            // Only struct types are allowed, so failure is signalled by default(T), never by null.
            T returnValue;

            // A missing key and an empty value both count as absent and yield default(T), e.g. 0
            // for Int32.
            if (string.IsNullOrEmpty((ConfigurationManager.AppSettings.Get(key))) == false)
            {
                try
                {
                    // ChangeType uses the current culture, so "1,5" and "1.5" may parse
                    // differently for double.
                    returnValue = (T)Convert.ChangeType(
                        ConfigurationManager.AppSettings.Get(key), typeof(T));
                }
                catch (Exception ex)
                {
                    // Conversion errors are logged and swallowed; callers cannot tell a bad value
                    // from a real zero.
                    Logger.Instance.WriteLog(
                        typeof(AppSettings).GetType().ToString(),
                        "Error reading application configuration setting for key {" + key + "}", ex);
                    return default(T);
                }
            }
            else
            {
                returnValue = default(T);
            }


            return returnValue;
        }

        #endregion
    }
}
