using System;
using System.Collections.Generic;

namespace K8S.Model.DataModel
{
    /// <summary>
    /// One product's quotes, kept by KLineDataProvider under its upper-case table name: the live bar
    /// of each interval and, per interval, the history the quote server answered (oldest first).
    /// </summary>
    public class Product
    {
        private readonly object sync = new object();
        private readonly Dictionary<string, StockModel> live = new Dictionary<string, StockModel>();
        private readonly Dictionary<string, List<StockModel>> history = new Dictionary<string, List<StockModel>>();

        public Product(string code)
        {
            live["M1"] = new StockModel();
            live["D1"] = new StockModel();
        }

        /// <summary>
        /// 实时1分钟线: Close is the last price, LastClose the close before, Date the quote time.
        /// </summary>
        public StockModel ProductM1 { get { return GetStockModelByInterval("M1"); } }

        /// <summary>
        /// 实时日线 (the day's High and Low).
        /// </summary>
        public StockModel ProductD1 { get { return GetStockModelByInterval("D1"); } }

        /// <summary>
        /// The live bar of the interval, null until one arrives (M1 and D1 start empty, not null).
        /// </summary>
        public StockModel GetStockModelByInterval(string interval)
        {
            lock (sync)
            {
                StockModel bar;
                live.TryGetValue(interval, out bar);
                return bar;
            }
        }

        /// <summary>
        /// A new live bar: it replaces the history's last bar when the time is the same (the values
        /// are copied into that bar, so a list being read is not invalidated) and is appended when
        /// newer.
        /// </summary>
        internal void SetBar(string interval, StockModel bar)
        {
            lock (sync)
            {
                live[interval] = bar;
                List<StockModel> list;
                if (!history.TryGetValue(interval, out list)) return;
                StockModel last = list.Count > 0 ? list[list.Count - 1] : null;
                if (last != null && last.Date == bar.Date)
                {
                    last.Open = bar.Open;
                    last.High = bar.High;
                    last.Low = bar.Low;
                    last.Close = bar.Close;
                    last.LastClose = bar.LastClose;
                }
                else if (last == null || bar.Date > last.Date)
                {
                    list.Add(new StockModel { Date = bar.Date, Open = bar.Open, High = bar.High, Low = bar.Low, Close = bar.Close, LastClose = bar.LastClose });
                }
            }
        }

        /// <summary>
        /// The history of the interval, null while none has been answered. The list is the one
        /// live bars keep extending, so a chart holding it sees the new bars.
        /// </summary>
        internal List<StockModel> GetHistory(string interval)
        {
            lock (sync)
            {
                List<StockModel> list;
                history.TryGetValue(interval, out list);
                return list;
            }
        }

        internal void SetHistory(string interval, List<StockModel> bars)
        {
            lock (sync)
            {
                history[interval] = bars;
            }
        }

        /// <summary>
        /// Empties the interval's list (so a chart holding it loads again) and forgets it.
        /// </summary>
        internal void ClearHistory(string interval)
        {
            lock (sync)
            {
                List<StockModel> list;
                if (history.TryGetValue(interval, out list))
                {
                    list.Clear();
                    history.Remove(interval);
                }
            }
        }
    }
}
