/*
 * Declares shared enumerations for validation pattern kinds, entity kinds and two separate product
 * numberings with explicit, non-sequential values.
 */
namespace RENBEMEX.Match.Common
{
    /// <summary>
    /// Regular Expression Types for Validation purpose.
    /// </summary>
    public enum RegExType
    {
        PANNo = 1,
        EMAIL_SINGLE = 2,
        EMAIL_MULTIPLE = 3,
    }

    public enum IACEntities
    {
        User = 1,
        Db = 2,
        AppSettings = 3,
    }

    public enum MatchProducts
    {
        MatchNet = 1,
        iMatch = 3,
        MDS = 8,
        /// <summary>
        /// eHastakshar is 4 here but 6 in Product, so the two numberings are not interchangeable.
        /// </summary>
        eHastakshar = 4,
        Messenger = 5,
        Protector = 10,
    }

    public enum Product
    {
        Settlement = 1,
        Int = 2,
        iMatch = 3,
        Custody = 4,
        Messanger = 5,
        eHastakshar = 6,
        ReportBuilder = 7,
        Derivative = 8,
        Protector = 10,
        Retail = 11,
    }
}
