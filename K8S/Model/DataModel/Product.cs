using System;
using System.Collections.Generic;

namespace K8S.Model.DataModel
{
    /// <summary>
    /// One product's quotes, kept by KLineDataProvider under its upper-case table name: the live bar
    /// of each interval and, per interval, the finished bars (oldest first).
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
        /// A new live bar: a bar newer than the interval's live bar closes that one, which is
        /// appended with its last values to the interval's history (when loaded); a bar with the
        /// live bar's time replaces it.
        /// </summary>
        internal void SetBar(string interval, StockModel bar)
        {
            lock (sync)
            {
                StockModel current;
                List<StockModel> list;
                if (live.TryGetValue(interval, out current) && bar.Date > current.Date && history.TryGetValue(interval, out list))
                {
                    list.Add(current);
                }
                live[interval] = bar;
            }
        }

        /// <summary>
        /// The finished bars of the interval, null while none has been answered. The list is the
        /// one closed live bars are appended to, so a chart holding it sees the new bars.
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

        /// <summary>
        /// A history answer, whose last bar is the current one: that bar becomes the interval's
        /// live bar, the history keeps the finished bars.
        /// </summary>
        internal void SetHistory(string interval, List<StockModel> bars)
        {
            lock (sync)
            {
                if (bars.Count > 0)
                {
                    live[interval] = bars[bars.Count - 1];
                    bars.RemoveAt(bars.Count - 1);
                }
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
