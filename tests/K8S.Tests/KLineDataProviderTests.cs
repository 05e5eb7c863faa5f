using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using K8S.Common.SocketBase.Receiver;
using K8S.Model;
using K8S.Model.DataModel;
using Xunit;

namespace K8S.Tests
{
    /// <summary>
    /// KLineDataProvider (002_K8S, compiled in by link) against the stand-in quote server. The
    /// provider and ReceiverManager are static: the provider is started once, on this class's server.
    /// </summary>
    public sealed class KLineServer : IDisposable
    {
        private readonly LiveServer live = new LiveServer();

        public KLineServer()
        {
            KLineDataProvider.Cache["XAUUSD"] = new Product("XAUUSD");
            ReceiverManager.SetServerList(new List<IPEndPoint> { live.QuotePoint });
            KLineDataProvider.Start();
        }

        public void Dispose() { live.Dispose(); }
    }

    [Collection("KLine")]
    public class KLineDataProviderTests : IClassFixture<KLineServer>
    {
        public KLineDataProviderTests(KLineServer server) { }

        private static List<StockModel> Load(string interval)
        {
            List<StockModel> list = null;
            Assert.True(LiveServer.WaitUntil(() => (list = KLineDataProvider.GetBatchData("XAUUSD", interval)) != null && list.Count > 1));
            return list;
        }

        [Fact]
        public void LiveBarsComeFromTheFeedAndExtendTheHistory()
        {
            Assert.NotNull(new Product("X").ProductM1);
            Product p = KLineDataProvider.GetProductByCode("XAUUSD");
            Assert.True(LiveServer.WaitUntil(() => p.ProductM1.Close > 0 && p.GetStockModelByInterval("H1") != null));
            Assert.True(p.ProductD1.High >= p.ProductD1.Low && p.ProductD1.Low > 0);

            List<StockModel> list = Load("M1");
            StockModel seen = p.ProductM1;
            Assert.True(LiveServer.WaitUntil(() => p.ProductM1 != seen, 3000));
            Assert.True(LiveServer.WaitUntil(() =>
            {
                StockModel live = p.ProductM1, last = list[list.Count - 1];
                return last.Date == live.Date && last.Close == live.Close;
            }, 3000));
        }

        [Fact]
        public void HistoryIsAskedOncePerIntervalAndComesOldestFirst()
        {
            List<StockModel> m1 = Load("M1"), m5 = Load("M5");
            Assert.Same(m1, KLineDataProvider.GetProductList("XAUUSD", "M1"));
            Assert.NotSame(m1, m5);
            Assert.Equal(TimeSpan.FromMinutes(1), m1[1].Date - m1[0].Date);
            Assert.Equal(TimeSpan.FromMinutes(5), m5[1].Date - m5[0].Date);
            Assert.True(m5.Zip(m5.Skip(1), (a, b) => a.Date < b.Date).All(x => x));
        }

        [Fact]
        public void ClearEmptiesTheListAndTheNextCallAsksAgain()
        {
            List<StockModel> before = Load("H4");
            KLineDataProvider.Clear("XAUUSD", "H4");
            Assert.Empty(before);
            List<StockModel> after = Load("H4");
            Assert.NotSame(before, after);
        }

        [Fact]
        public void AnUnknownCodeGivesNull()
        {
            Assert.Null(KLineDataProvider.GetProductByCode("NOSUCH"));
            Assert.Null(KLineDataProvider.GetBatchData("NOSUCH", "M1"));
        }
    }
}
