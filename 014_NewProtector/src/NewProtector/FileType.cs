namespace NewProtector
{
    /// <summary>File types of the import templates (s_FileType), as the database names them.</summary>
    public static class FileType
    {
        public const string TRADE = "TRADE";
        public const string PENDINGTRADE = "PENDINGTRADE";
        public const string FINACLEACCSTMT = "FINACLEACCSTMT";
        public const string POSITIONLIMITS = "POSITIONLIMITS";
        public const string SCRIPMASTER = "SCRIPMASTER";
        public const string MARGINRATES = "MARGINRATES";
        public const string POSITIONS = "POSITIONS";
        public const string PRICEFILES = "PRICEFILES";
        /// <summary>The position-file subtype (s_SubType).</summary>
        public const string POS = "POS";
    }

    /// <summary>Exchange codes (s_Code) the upload rules name.</summary>
    public static class ExchangeType
    {
        public const string NSE = "NSE";
        public const string NSECR = "NSECR";
    }

    public static class Enumerators
    {
        /// <summary>Product numbers of the licence file.</summary>
        public enum License
        {
            New_Protector = 11
        }
    }
}
