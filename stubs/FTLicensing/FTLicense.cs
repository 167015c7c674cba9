// Stand-in for the licence-file reader (FTLicensing.FTLicense, also named ElvoVioing.ElvoVioe),
// which is not available here. It reads no licence: every file is treated as one it cannot read,
// so the information it gives is empty and every licence check that depends on it refuses.
namespace FTLicensing
{
    public class FTLicense
    {
        public struct LICInfoStruct
        {
            public string ProductNo;
            public string MessageText;
            /// <summary>dd-MM-yyyy.</summary>
            public string ExpiryDate;
            public string FeatureSet;
        }

        public FTLicense(string licenceFilePath)
        {
        }

        /// <summary>Always empty: no product, holder, expiry date or features.</summary>
        public LICInfoStruct GetlicInfoStruct
        {
            get { return new LICInfoStruct(); }
        }
    }
}

namespace ElvoVioing
{
    /// <summary>The same reader under the name Login uses.</summary>
    public class ElvoVioe : FTLicensing.FTLicense
    {
        public ElvoVioe(string licenceFilePath)
            : base(licenceFilePath)
        {
        }
    }
}
