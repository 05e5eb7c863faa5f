using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading;
using K8S.Common.SocketBase.Receiver;
using K8S.Model.DataModel;

namespace K8S.Model
{
    /// <summary>
    /// The quote line (README "Quote line protocol"): one receiver, registered with ReceiverManager
    /// so it is reconnected, keeps the cached Products' live bars current and fetches history bars
    /// on demand.
    /// </summary>
    public static class KLineDataProvider
    {
        /// <summary>
        /// 产品行情缓存, keyed by upper-case table name (filled by LoginForm and StockPage).
        /// </summary>
        public static Dictionary<string, Product> Cache = new Dictionary<string, Product>();

        /// <summary>
        /// How long GetBatchData waits for a history answer before giving null.
        /// </summary>
        private const int HistoryWait = 2000;
        private static readonly object sync = new object();
        // "CODE|INTERVAL" of the history requests sent and not answered yet.
        private static readonly HashSet<string> asked = new HashSet<string>();
        private static ReceiverBase receiver;

        public static void Start()
        {
            lock (sync)
            {
                if (receiver != null)
                {
                    return;
                }
                receiver = new ReceiverBase();
            }
            receiver.NewDataReceived += receiver_NewDataReceived;
            receiver.ServerChanged += (r, point) => AskAgain();
            // Registered even when this first connection fails: the manager's loop reconnects it.
            receiver.Start(ReceiverManager.GetRandomServer());
            ReceiverManager.AddReceiver(receiver);
        }

        /// <summary>
        /// 根据代码获取产品行情, null for a code not in the cache.
        /// </summary>
        public static Product GetProductByCode(string code)
        {
            Product p;
            Cache.TryGetValue(code, out p);
            return p;
        }

        /// <summary>
        /// The product's bars for the interval, oldest first; asks the quote server once when there
        /// are none and waits a little for the answer. Null for an unknown code or no answer yet.
        /// </summary>
        public static List<StockModel> GetBatchData(string table, string interval)
        {
            Product p = GetProductByCode(table);
            if (p == null)
            {
                return null;
            }
            List<StockModel> list = p.GetHistory(interval);
            if (list != null)
            {
                return list;
            }
            string key = table + "|" + interval;
            bool send;
            lock (sync)
            {
                send = asked.Add(key);
            }
            if (send)
            {
                receiver.SendMessage("HISTORY|" + key);
            }
            DateTime end = DateTime.Now.AddMilliseconds(HistoryWait);
            lock (sync)
            {
                while ((list = p.GetHistory(interval)) == null && DateTime.Now < end)
                {
                    Monitor.Wait(sync, end - DateTime.Now);
                }
            }
            return list;
        }

        public static List<StockModel> GetProductList(string table, string interval)
        {
            return GetBatchData(table, interval);
        }

        /// <summary>
        /// Drops the interval's bars, so the next GetBatchData asks the server again.
        /// </summary>
        public static void Clear(string table, string interval)
        {
            Product p = GetProductByCode(table);
            if (p == null)
            {
                return;
            }
            lock (sync)
            {
                asked.Remove(table + "|" + interval);
                p.ClearHistory(interval);
            }
        }

        /// <summary>
        /// After a reconnect the requests not answered are sent again.
        /// </summary>
        private static void AskAgain()
        {
            string[] keys;
            lock (sync)
            {
                keys = asked.ToArray();
            }
            foreach (string key in keys)
            {
                receiver.SendMessage("HISTORY|" + key);
            }
        }

        private static void receiver_NewDataReceived(ReceiverBase r, byte[] buffer, int offset, int length)
        {
            // An exception here would end the receiver's read loop, so a bad line is dropped.
            try
            {
                string[] f = Encoding.UTF8.GetString(buffer, offset, length).Split('|');
                if (f.Length < 3 || (f[0] != "BAR" && f[0] != "HISTORY"))
                {
                    return;
                }
                Product p = GetProductByCode(f[1]);
                if (p == null)
                {
                    return;
                }
                if (f[0] == "BAR")
                {
                    if (f.Length > 3)
                    {
                        p.SetBar(f[2], ParseBar(f[3]));
                    }
                    return;
                }
                List<StockModel> bars = new List<StockModel>();
                for (int i = 3; i < f.Length; i++)
                {
                    bars.Add(ParseBar(f[i]));
                }
                lock (sync)
                {
                    p.SetHistory(f[2], bars);
                    asked.Remove(f[1] + "|" + f[2]);
                    Monitor.PulseAll(sync);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// time,open,high,low,close,lastclose
        /// </summary>
        private static StockModel ParseBar(string text)
        {
            string[] v = text.Split(',');
            CultureInfo inv = CultureInfo.InvariantCulture;
            return new StockModel
            {
                Date = DateTime.ParseExact(v[0], "yyyyMMddHHmmss", inv),
                Open = double.Parse(v[1], inv),
                High = double.Parse(v[2], inv),
                Low = double.Parse(v[3], inv),
                Close = double.Parse(v[4], inv),
                LastClose = double.Parse(v[5], inv)
            };
        }
    }
}
