using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using K8S.Common.SocketBase.Receiver;
using K8S.Model;
using K8S.Model.DataModel;
using Xunit;

namespace K8S.Tests
{
    /// <summary>
    /// KLineDataProvider (K8S, compiled in by link) against the stand-in quote server. The
    /// provider and ReceiverManager are static: the provider is started once, on this class's server.
    /// </summary>
    public sealed class KLineServer : IDisposable
    {
        private readonly LiveServer live = new LiveServer();

        public KLineServer()
        {
            // The product is cached before Start; the tests look it up by this code.
            KLineDataProvider.Cache["XAUUSD"] = new Product("XAUUSD");
            ReceiverManager.SetServerList(new List<IPEndPoint> { live.QuotePoint });
            KLineDataProvider.Start();
        }

        public void Dispose() { live.Dispose(); }
    }

    [Collection("KLine")]
    public class KLineDataProviderTests : IClassFixture<KLineServer>
    {
        /// <summary>
        /// The fixture is taken only so that xunit creates it before the first test of this class.
        /// </summary>
        public KLineDataProviderTests(KLineServer server) { }

        /// <summary>
        /// Polls until the provider has a list with at least two bars, the fewest that show the
        /// spacing between bars.
        /// </summary>
        private static List<StockModel> Load(string interval)
        {
            List<StockModel> list = null;
            Assert.True(LiveServer.WaitUntil(() => (list = KLineDataProvider.GetBatchData("XAUUSD", interval)) != null && list.Count > 1));
            return list;
        }

        [Fact]
        public void LiveBarsComeFromTheFeedAndStayOutOfTheHistory()
        {
            Assert.NotNull(new Product("X").ProductM1);
            Product p = KLineDataProvider.GetProductByCode("XAUUSD");
            // Waits until a live M1 bar with a positive close has arrived and an H1 bar exists.
            Assert.True(LiveServer.WaitUntil(() => p.ProductM1.Close > 0 && p.GetStockModelByInterval("H1") != null));
            Assert.True(p.ProductD1.High >= p.ProductD1.Low && p.ProductD1.Low > 0);

            List<StockModel> list = Load("M1");
            StockModel seen = p.ProductM1;
            // The server broadcasts every second, so within 3 seconds the provider is expected to
            // hold a new M1 bar object.
            Assert.True(LiveServer.WaitUntil(() => p.ProductM1 != seen, 3000));
            // The loaded history ends before the live bar: live bars are kept apart from the list.
            Assert.True(list[list.Count - 1].Date < p.ProductM1.Date);
        }

        [Fact]
        public void ABarOfANewMinuteAppendsTheLiveBarWithItsLastValuesToTheHistory()
        {
            // Worked case: the history has closes 1 and 2 at t-1 and t, a live bar at t closes at
            // 3, then a bar at t+1 closes at 4.
            DateTime t = new DateTime(2026, 12, 14, 5, 22, 0);
            Product p = new Product("X");
            p.SetHistory("M1", new List<StockModel> { Bar(t.AddMinutes(-1), 1), Bar(t, 2) });
            p.SetBar("M1", Bar(t, 3));
            // The bar at t+1 starts a new minute. The live bar at t, close 3, takes the place of
            // the history bar at t, and the new bar becomes the live one.
            p.SetBar("M1", Bar(t.AddMinutes(1), 4));

            List<StockModel> list = p.GetHistory("M1");
            Assert.Equal(new[] { t.AddMinutes(-1), t }, list.Select(b => b.Date));
            Assert.Equal(3, list[1].Close);
            Assert.Equal(4, p.ProductM1.Close);
        }

        private static StockModel Bar(DateTime time, double close)
        {
            // Every price equals the close, so Close alone tells the bars apart.
            return new StockModel { Date = time, Open = close, High = close, Low = close, Close = close, LastClose = close };
        }

        [Fact]
        public void HistoryIsAskedOncePerIntervalAndComesOldestFirst()
        {
            List<StockModel> m1 = Load("M1"), m5 = Load("M5");
            // Same object: a second lookup for M1 hands back the cached list instead of a new one.
            Assert.Same(m1, KLineDataProvider.GetProductList("XAUUSD", "M1"));
            Assert.NotSame(m1, m5);
            Assert.Equal(TimeSpan.FromMinutes(1), m1[1].Date - m1[0].Date);
            Assert.Equal(TimeSpan.FromMinutes(5), m5[1].Date - m5[0].Date);
            // Pairs each bar with the next and requires strictly rising dates, that is, oldest
            // first.
            Assert.True(m5.Zip(m5.Skip(1), (a, b) => a.Date < b.Date).All(x => x));
        }

        [Fact]
        public void ClearEmptiesTheListAndTheNextCallAsksAgain()
        {
            List<StockModel> before = Load("H4");
            KLineDataProvider.Clear("XAUUSD", "H4");
            // Clear empties the existing list in place, so the old reference sees no bars.
            Assert.Empty(before);
            List<StockModel> after = Load("H4");
            // The next load builds a new list object.
            Assert.NotSame(before, after);
        }

        [Fact]
        public void ACheckPassWithNoServerToReconnectToStillWaitsForTheNextPass()
        {
            int passes = 0;
            Action<bool> count = connected => Interlocked.Increment(ref passes);
            // Saved so that finally can restore the list the running provider uses.
            List<IPEndPoint> servers = ReceiverManager.ServerList;
            // A receiver that is never started, added while there is no server to reconnect it to.
            ReceiverBase silent = new ReceiverBase();
            ReceiverManager.SetServerList(new List<IPEndPoint>());
            ReceiverManager.AddReceiver(silent);
            ReceiverManager.ServerDisconnected += count;
            try
            {
                // The first pass must come within 10 seconds. Fewer than 10 passes in the
                // following second show that a pass with nowhere to reconnect still waits before
                // the next one.
                Assert.True(LiveServer.WaitUntil(() => passes > 0, 10000));
                Thread.Sleep(1000);
                Assert.True(passes < 10, passes + " passes in a second");
            }
            finally
            {
                ReceiverManager.ServerDisconnected -= count;
                // Removed so that later passes do not keep finding this receiver.
                ReceiverManager.ReceiverList.Remove(silent);
                ReceiverManager.SetServerList(servers);
            }
        }

        [Fact]
        public void AnUnknownCodeGivesNull()
        {
            Assert.Null(KLineDataProvider.GetProductByCode("NOSUCH"));
            Assert.Null(KLineDataProvider.GetBatchData("NOSUCH", "M1"));
        }
    }
}
