/*
 * A plain data holder for one trade record, with no behaviour of its own. Every property is an
 * auto-implemented string with a public get and set, so quantity, price, time and flag fields are
 * all kept as text.
 */
namespace MATCH.ImpExp
{
    /// <summary>
    /// Carries no validation, conversion or defaults. Each property is null until assigned, and any
    /// parsing of quantities, prices or times is left to the code that reads the object.
    /// </summary>
    public class trade
    {
       
        /// <summary>
        /// Property names stand exactly as written, prefixes and case included, and renaming one
        /// changes the public shape of the class.
        /// </summary>
        public  string nMessageCode{get;set;}    
        public string nOrderNumber{get;set;}
        public string nTradeNumber { get; set; }
        public  string sSymbol { get; set; }
        public  string sSeries { get; set; }
        public  string sDealerId { get; set; }
        public  string cBuyOrSell { get; set; }
        public  string nTradedQty { get; set; }
        public  string nTradedPrice { get; set; }
        public  string cBrokerageType { get; set; }
        public  string nBrokerage { get; set; }
        public  string cDelOrSqroff { get; set; }
        public string sMarketType { get; set; }
        public  string sClientId { get; set; }
        public  string sParticipantCode { get; set; }
        public  string nTradedTime { get; set; }
        public  string nOrderTime { get; set; }
        public  string sRemarks { get; set; }
        public string sExchangeCode { get; set; }
        public  string sInstrumentType { get; set; }
        public  string nExpiryDate { get; set; }
        public  string nStrikePrice { get; set; }
        public  string sOptionType { get; set; }
        public string nUserId { get; set; }
        public string sOpenClose { get; set; }
        public string sCoverUncover { get; set; }
        public string sProClient { get; set; }
        public string nScripCode { get; set; }
        public string nOMSId { get; set; }
        public string nOrderEntryTime { get; set; }
        public string sEOMSID { get; set; }
        public string sBookingRef { get; set; }
        public string sUniqueId { get; set; }
        public string sAliasId { get; set; }
        public string sBasketId { get; set; }
        public string nLocationId { get; set; }
        public string sProductType { get; set; }
        public string nMktSegId { get; set; }
        public string nHandlingInst { get; set; }
    }
}
