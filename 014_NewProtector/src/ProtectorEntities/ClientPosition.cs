using System;
using System.Collections.Generic;
using System.Linq;

namespace ProtectorEntities.ClientPosition
{
    /// <summary>
    /// A client's position in one contract (exchange and token), or, with exchange and asset 0,
    /// the client's consolidated position. Long and short are the current net position on either
    /// side; High and Low are the largest and smallest each side has been since the day opened.
    /// </summary>
    public class ClientScripPosition
    {
        public int n_ExNo { get; set; }
        public int n_Token { get; set; }
        public int n_AssetToken { get; set; }
        public int n_ClientNo { get; set; }
        public int n_ClientExNo { get; set; }
        public decimal n_LongHighQty { get; set; }
        public decimal n_LongCurrentQty { get; set; }
        public decimal n_LongLowQty { get; set; }
        public decimal n_ShortHighQty { get; set; }
        public decimal n_ShortCurrentQty { get; set; }
        public decimal n_ShortLowQty { get; set; }
        public DateTime d_LastTradeDateTime { get; set; }
        public decimal n_LastTradeNumber { get; set; }
        public bool HasPostionChanged { get; set; }

        /// <summary>A flat position in the trade's contract.</summary>
        public void CreateNewPosition(tb_Trade trade)
        {
            n_ExNo = trade.n_ExNo;
            n_Token = trade.n_Token;
            n_AssetToken = trade.n_AssetToken;
            n_ClientNo = trade.n_ClientNo;
            n_ClientExNo = trade.n_ClientExNo;
        }

        /// <summary>Sets the current long and short quantities and widens high and low to them.</summary>
        internal void SetCurrent(decimal longQty, decimal shortQty)
        {
            n_LongCurrentQty = longQty;
            n_ShortCurrentQty = shortQty;
            n_LongHighQty = Math.Max(n_LongHighQty, longQty);
            n_LongLowQty = Math.Min(n_LongLowQty, longQty);
            n_ShortHighQty = Math.Max(n_ShortHighQty, shortQty);
            n_ShortLowQty = Math.Min(n_ShortLowQty, shortQty);
            HasPostionChanged = true;
        }

        /// <summary>High and low start from the current quantities, as at the day's opening.</summary>
        internal void OpenDay()
        {
            n_LongHighQty = n_LongLowQty = n_LongCurrentQty;
            n_ShortHighQty = n_ShortLowQty = n_ShortCurrentQty;
        }
    }

    public class AssetWisePositionArg : EventArgs
    {
        public ClientScripPosition Position { get; set; }
        public ClientScripPosition PositionConsolidated { get; set; }
    }

    /// <summary>
    /// One client's contract positions and their consolidation. Trades move the net position of
    /// their contract (buys up, sells down); cancelled trades are left out.
    /// </summary>
    public class ClientPostionSet
    {
        private readonly Dictionary<long, ClientScripPosition> positions = new Dictionary<long, ClientScripPosition>();
        private readonly HashSet<decimal> cancelledTrades = new HashSet<decimal>();
        private ClientScripPosition consolidated;

        public int ClientNo { get; set; }

        public event EventHandler<AssetWisePositionArg> OnAssetWisePositionBuilt;

        private static long Key(ClientScripPosition position)
        {
            return ((long)position.n_ExNo << 32) | (uint)position.n_Token;
        }

        internal List<ClientScripPosition> AllPositions()
        {
            List<ClientScripPosition> all = positions.Values.ToList();
            all.Add(Consolidated);
            return all;
        }

        internal ClientScripPosition Consolidated
        {
            get
            {
                if (consolidated == null)
                {
                    consolidated = new ClientScripPosition { n_ClientNo = ClientNo };
                    Consolidate();
                    consolidated.OpenDay();
                }
                return consolidated;
            }
        }

        public void SetTokenWisePositions(ClientScripPosition position)
        {
            positions[Key(position)] = position;
            if (consolidated != null)
                Consolidate();
        }

        /// <summary>Marks the trades as cancelled, so that AddTrades leaves them out.</summary>
        public void ProcessForCancelledTrade(List<tb_Trade> cancelled)
        {
            foreach (tb_Trade trade in cancelled)
                cancelledTrades.Add(trade.n_TradeNumber);
        }

        public void AddTrades(List<tb_Trade> trades, DateTime lastTradeDateTime, decimal lastTradeNumber)
        {
            ClientScripPosition total = Consolidated;
            foreach (tb_Trade trade in trades)
            {
                if (cancelledTrades.Contains(trade.n_TradeNumber))
                    continue;
                ClientScripPosition position = new ClientScripPosition();
                position.CreateNewPosition(trade);
                ClientScripPosition existing;
                if (positions.TryGetValue(Key(position), out existing))
                    position = existing;
                else
                    SetTokenWisePositions(position);
                decimal net = position.n_LongCurrentQty - position.n_ShortCurrentQty
                    + (string.Equals((trade.s_BuySell ?? "").Trim(), "S", StringComparison.OrdinalIgnoreCase) ? -trade.n_Qty : trade.n_Qty);
                position.SetCurrent(Math.Max(net, 0), Math.Max(-net, 0));
                position.d_LastTradeDateTime = lastTradeDateTime;
                position.n_LastTradeNumber = lastTradeNumber;
                Consolidate();
                total.d_LastTradeDateTime = lastTradeDateTime;
                total.n_LastTradeNumber = lastTradeNumber;
                if (OnAssetWisePositionBuilt != null)
                    OnAssetWisePositionBuilt(this, new AssetWisePositionArg { Position = position, PositionConsolidated = total });
            }
        }

        /// <summary>
        /// The consolidated position is the sum of the contract positions' current quantities; it
        /// carries the last trade (date and number) of the contract position traded last.
        /// </summary>
        private void Consolidate()
        {
            consolidated.n_ClientNo = ClientNo;
            consolidated.SetCurrent(positions.Values.Sum(p => p.n_LongCurrentQty), positions.Values.Sum(p => p.n_ShortCurrentQty));
            ClientScripPosition latest = positions.Values.OrderBy(p => p.d_LastTradeDateTime).ThenBy(p => p.n_LastTradeNumber).LastOrDefault();
            if (latest != null)
            {
                consolidated.d_LastTradeDateTime = latest.d_LastTradeDateTime;
                consolidated.n_LastTradeNumber = latest.n_LastTradeNumber;
            }
        }
    }

    /// <summary>The position sets of every client, by client number.</summary>
    public class ClientPositionCollection
    {
        private readonly Dictionary<int, ClientPostionSet> sets = new Dictionary<int, ClientPostionSet>();

        /// <summary>The client's set, or null when the client has none.</summary>
        public ClientPostionSet this[int clientNo]
        {
            get
            {
                ClientPostionSet set;
                return sets.TryGetValue(clientNo, out set) ? set : null;
            }
            set { sets[clientNo] = value; }
        }

        /// <summary>
        /// Takes one client's positions into its set (creating the set), opening the day on them
        /// when openingDay is set; returns the set's positions with the consolidated one.
        /// </summary>
        public List<ClientScripPosition> ClientPositionCollectionSet(List<ClientScripPosition> clientPositions, bool openingDay)
        {
            if (clientPositions.Count == 0)
                return new List<ClientScripPosition>();
            ClientPostionSet set = this[clientPositions[0].n_ClientNo] ?? new ClientPostionSet { ClientNo = clientPositions[0].n_ClientNo };
            foreach (ClientScripPosition position in clientPositions)
            {
                if (openingDay)
                    position.OpenDay();
                set.SetTokenWisePositions(position);
            }
            this[set.ClientNo] = set;
            return set.AllPositions();
        }

        /// <summary>
        /// Rebuilds the set from the positions the database holds (after cancelled trades),
        /// stamping the last trade on them when stampLastTrade is set.
        /// </summary>
        public List<ClientScripPosition> ClientPositionCollectionSet(List<ClientScripPosition> positions, ClientPostionSet set,
            DateTime lastTradeDateTime, bool openingDay, decimal lastTradeNumber, bool stampLastTrade)
        {
            foreach (ClientScripPosition position in positions)
            {
                if (openingDay)
                    position.OpenDay();
                if (stampLastTrade)
                {
                    position.d_LastTradeDateTime = lastTradeDateTime;
                    position.n_LastTradeNumber = lastTradeNumber;
                }
                set.SetTokenWisePositions(position);
            }
            this[set.ClientNo] = set;
            return set.AllPositions();
        }
    }
}
