using System.Windows.Forms;

namespace NewProtector.Services
{
    /// <summary>
    /// A service that imports trades from a front-office database for an exchange (or "All") and
    /// keeps the counts of its last pass in its status.
    /// </summary>
    public abstract class TradesImport : ProtectorService
    {
        protected string exchange;
        protected int schemaId;
        private int tradeCount;
        private int errorTradeCount;

        protected TradesImport(string description, ILogger logger, Form owner)
            : base(description, logger, owner)
        {
        }

        public string Exchange
        {
            get { return exchange; }
        }

        public int TradeCount
        {
            get { return tradeCount; }
        }

        public int ErrorTradeCount
        {
            get { return errorTradeCount; }
        }

        protected void SetTradeCount(int trades, int errors)
        {
            tradeCount = trades;
            errorTradeCount = errors;
            statusMessage = string.Format("Running. Trades imported: {0}, with errors: {1}", trades, errors);
        }
    }
}
