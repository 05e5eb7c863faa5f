using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using K8S.Common;
using K8S.Common.SocketBase.Receiver;
using Xunit;

namespace K8S.Tests
{
    /// <summary>
    /// The stand-in server (stubs/TradeServer) on free local ports, one per test class.
    /// </summary>
    public sealed class LiveServer : IDisposable
    {
        public readonly TradeServer.Server Server;

        public LiveServer()
        {
            // Both listeners stay open together so that port 0 yields two different ports; they
            // are closed just before the server binds the same numbers.
            TcpListener a = new TcpListener(IPAddress.Loopback, 0), b = new TcpListener(IPAddress.Loopback, 0);
            a.Start();
            b.Start();
            int http = ((IPEndPoint)a.LocalEndpoint).Port, quote = ((IPEndPoint)b.LocalEndpoint).Port;
            a.Stop();
            b.Stop();
            Server = TradeServer.Server.Start(http, quote);
        }

        /// <summary>
        /// The same approach for one port. Nothing is left listening on it, so a connection to it
        /// is refused, which the offline tests use.
        /// </summary>
        public static int FreePort()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>
        /// A new endpoint on each read, built from the port the server was started with.
        /// </summary>
        public IPEndPoint QuotePoint { get { return new IPEndPoint(IPAddress.Loopback, Server.QuotePort); } }

        /// <summary>
        /// Replaces HttpHelper's static server list with this server and calls SetUrl, as every
        /// change of ServerList in these tests does.
        /// </summary>
        public void UseHttp()
        {
            HttpHelper.ServerList = new List<ServerInfo> { new ServerInfo { IP = "127.0.0.1", Port = Server.HttpPort, Name = "live" } };
            HttpHelper.SetUrl();
        }

        public void Dispose() { Server.Stop(); }

        /// <summary>
        /// Polls every 20 ms until test holds or ms milliseconds pass. It returns false on timeout
        /// instead of throwing, so callers wrap it in Assert.True. With the default 5000 ms that is
        /// at most about 250 polls.
        /// </summary>
        public static bool WaitUntil(Func<bool> test, int ms = 5000)
        {
            DateTime end = DateTime.Now.AddMilliseconds(ms);
            // The test runs before the deadline check, so a condition that is already true
            // succeeds even with ms of 0.
            while (!test())
            {
                if (DateTime.Now > end) return false;
                Thread.Sleep(20);
            }
            return true;
        }
    }

    /// <summary>
    /// Shares the HttpHelper collection with the offline tests so that no two tests change the
    /// static server list at once.
    /// </summary>
    [Collection("HttpHelper")]
    public class LiveHttpTests : IClassFixture<LiveServer>
    {
        private readonly LiveServer live;

        public LiveHttpTests(LiveServer live)
        {
            this.live = live;
            // Runs before each test, so every test starts pointed at the live server, even after
            // the reconnect test has moved HttpHelper to a dead port.
            live.UseHttp();
        }

        [Fact]
        public void SynchronousCallsReachTheServerAndJsonHelperReadsTheReplies()
        {
            // Demo login with the double-MD5 password; the reply is expected to carry a positive
            // ID and the account name.
            JsonResult ok = JsonHelper.DeserializeResult(HttpHelper.DownloadString("User", "Query1001", new { Account = "demo", Pwd = MD5EncryptHelper.EncryptTwice("123456"), SourceType = "K8S_PC" }), InterfaceType.API);
            Assert.Equal("true", ok.Success);
            Assert.True(Converter.ToInt(ok.Content["ID"], 0) > 0);
            Assert.Equal("demo", ok.Content["Account"] + "");

            // A wrong password still gets a reply, with Success "false" and a message; this call
            // uses the overload without InterfaceType.
            JsonResult wrong = JsonHelper.DeserializeResult(HttpHelper.DownloadString("User", "Query1001", new { Account = "demo", Pwd = MD5EncryptHelper.EncryptTwice("wrong"), SourceType = "K8S_PC" }));
            Assert.Equal("false", wrong.Success);
            Assert.False(string.IsNullOrEmpty(wrong.Message));
        }

        [Fact]
        public void AsynchronousCallGivesTheReplyBytesToTheCallback()
        {
            string reply = null;
            ManualResetEventSlim done = new ManualResetEventSlim();
            HttpHelper.DownloadStringAsync("User", "Query1001", new { Account = "demo", Pwd = MD5EncryptHelper.EncryptTwice("123456"), SourceType = "K8S_PC" }, (s, e) =>
            {
                // e.Result holds the raw reply bytes. On an error, reply stays null,
                // DeserializeResult gives null and the checks below fail.
                if (!HttpHelper.ExceptionOccur(e)) reply = Encoding.UTF8.GetString(e.Result);
                done.Set();
            });
            // Ten seconds bounds the wait, so a callback that never comes fails the test instead
            // of hanging it.
            Assert.True(done.Wait(10000));
            JsonResult jr = JsonHelper.DeserializeResult(reply, InterfaceType.API);
            Assert.Equal("true", jr.Success);
            Assert.Equal("demo", jr.Content["Account"] + "");
        }

        [Fact]
        public void ReConnectIsRaisedWhenCallsWorkAgainAfterFailing()
        {
            int reconnects = 0;
            RemoteServerConnectChangedHandler onReconnect = () => reconnects++;
            HttpHelper.RemoteServerReConnect += onReconnect;
            try
            {
                // First a dead port: the call is expected to return empty and raise no reconnect.
                HttpHelper.ServerList = new List<ServerInfo> { new ServerInfo { IP = "127.0.0.1", Port = LiveServer.FreePort(), Name = "none" } };
                HttpHelper.SetUrl();
                Assert.Equal("", HttpHelper.DownloadString("Product", "Query4906"));
                Assert.Equal(0, reconnects);

                live.UseHttp();
                // Back on the live server, the first working call raises RemoteServerReConnect
                // once; a further working call raises nothing more.
                Assert.NotEqual("", HttpHelper.DownloadString("Product", "Query4906"));
                Assert.Equal(1, reconnects);
                HttpHelper.DownloadString("Product", "Query4906");
                Assert.Equal(1, reconnects);
            }
            finally
            {
                // The event is static, so the handler is removed to keep later tests from bumping
                // this counter.
                HttpHelper.RemoteServerReConnect -= onReconnect;
            }
        }
    }

    public class LiveLineTests : IClassFixture<LiveServer>
    {
        private readonly LiveServer live;

        public LiveLineTests(LiveServer live)
        {
            this.live = live;
        }

        /// <summary>
        /// Each NewDataReceived call is stored as one UTF-8 string. The list is locked because
        /// events arrive while the test thread is counting.
        /// </summary>
        private static List<string> Collect(ReceiverBase receiver)
        {
            List<string> lines = new List<string>();
            receiver.NewDataReceived += (r, buffer, offset, length) =>
            {
                lock (lines) lines.Add(Encoding.UTF8.GetString(buffer, offset, length));
            };
            return lines;
        }

        private static int Count(List<string> lines, Func<string, bool> test)
        {
            lock (lines) return lines.Count(test);
        }

        [Fact]
        public void ReceiverConnectsReceivesLinesAndRefreshesLastReceiveTime()
        {
            ReceiverBase receiver = new ReceiverBase();
            List<string> lines = Collect(receiver);
            // Start returns true once the receiver is connected to the quote port.
            Assert.True(receiver.Start(live.QuotePoint));
            DateTime started = receiver.LastReceiveTime;

            // The server answers a HISTORY request with a single line that starts with the
            // request's fields, while its one-second timer also sends BAR lines.
            receiver.SendMessage("HISTORY|XAUUSD|M1");
            Assert.True(LiveServer.WaitUntil(() => Count(lines, l => l.StartsWith("HISTORY|XAUUSD|M1|")) == 1));
            Assert.True(LiveServer.WaitUntil(() => Count(lines, l => l.StartsWith("BAR|")) > 0));
            // Every chunk is expected to be one line with its line break already removed.
            Assert.Equal(0, Count(lines, l => l.EndsWith("\n") || l.EndsWith("\r")));
            Assert.True(receiver.LastReceiveTime > started);
        }

        [Fact]
        public void ReceiverDeliversNothingWhileAcceptDataIsFalseButStillRefreshesLastReceiveTime()
        {
            ReceiverBase receiver = new ReceiverBase();
            List<string> lines = Collect(receiver);
            // Set before Start: data still arrives and refreshes LastReceiveTime, but no
            // NewDataReceived is raised until AcceptData is true again.
            receiver.AcceptData = false;
            Assert.True(receiver.Start(live.QuotePoint));
            DateTime started = receiver.LastReceiveTime;
            Assert.True(LiveServer.WaitUntil(() => receiver.LastReceiveTime > started));
            Assert.Equal(0, Count(lines, l => true));

            receiver.AcceptData = true;
            Assert.True(LiveServer.WaitUntil(() => Count(lines, l => l.StartsWith("BAR|")) > 0));
        }

        [Fact]
        public void ReConnectMovesTheReceiverToAnotherEndpoint()
        {
            // A second port that accepts the connection but sends only what the test writes.
            TcpListener other = new TcpListener(IPAddress.Loopback, 0);
            other.Start();
            try
            {
                IPEndPoint otherPoint = (IPEndPoint)other.LocalEndpoint;
                ReceiverBase receiver = new ReceiverBase();
                List<string> lines = Collect(receiver);
                IPEndPoint changedTo = null;
                receiver.ServerChanged += (r, point) => changedTo = point;
                Assert.True(receiver.Start(live.QuotePoint));
                Assert.True(LiveServer.WaitUntil(() => Count(lines, l => l.StartsWith("BAR|")) > 0));

                receiver.ReConnect(otherPoint);
                // Blocks until the receiver connects; by then ServerChanged is expected to have
                // reported the new endpoint.
                using (TcpClient peer = other.AcceptTcpClient())
                {
                    Assert.Equal(otherPoint, changedTo);
                    byte[] hello = Encoding.UTF8.GetBytes("HELLO\n");
                    peer.GetStream().Write(hello, 0, hello.Length);
                    Assert.True(LiveServer.WaitUntil(() => Count(lines, l => l == "HELLO") == 1));
                    // 1.5 seconds is longer than the server's one-second broadcast, so an
                    // unchanged BAR count shows that the old connection no longer delivers.
                    int bars = Count(lines, l => l.StartsWith("BAR|"));
                    Thread.Sleep(1500);
                    Assert.Equal(bars, Count(lines, l => l.StartsWith("BAR|")));
                }
            }
            finally
            {
                other.Stop();
            }
        }

        [Fact]
        public void HeartBeatKeepsAQuietLineFromGoingStale()
        {
            // A peer that never sends on its own: it only echoes each HeartBeat.Message line, so a
            // newer receive time can only come from a heartbeat answer.
            TcpListener quiet = new TcpListener(IPAddress.Loopback, 0);
            quiet.Start();
            ReceiverBase receiver = new ReceiverBase();
            try
            {
                int heartbeats = 0;
                Thread peer = new Thread(() =>
                {
                    try
                    {
                        using (TcpClient c = quiet.AcceptTcpClient())
                        using (StreamReader reader = new StreamReader(c.GetStream()))
                        {
                            string line;
                            while ((line = reader.ReadLine()) != null)
                            {
                                if (line != HeartBeat.Message) continue;
                                Interlocked.Increment(ref heartbeats);
                                byte[] answer = Encoding.UTF8.GetBytes(HeartBeat.Message + "\n");
                                c.GetStream().Write(answer, 0, answer.Length);
                            }
                        }
                    }
                    catch (Exception) { }
                }) { IsBackground = true };
                peer.Start();

                Assert.True(receiver.Start((IPEndPoint)quiet.LocalEndpoint));
                DateTime started = receiver.LastReceiveTime;
                Thread.Sleep(50);
                // Off xunit's synchronization context: ReceiverManager's static constructor starts a
                // BackgroundWorker that never ends, and xunit would wait for it to end the test.
                System.Threading.Tasks.Task.Run(() => ReceiverManager.AddReceiver(receiver)).Wait();
                HeartBeat.Start();
                // Allows one full heartbeat interval plus 3 seconds for the echo to refresh
                // LastReceiveTime.
                Assert.True(LiveServer.WaitUntil(() => receiver.LastReceiveTime > started, HeartBeat.Interval + 3000));
                Assert.True(heartbeats > 0);
            }
            finally
            {
                // ReceiverList is static, so the receiver is taken out before the listener stops.
                ReceiverManager.ReceiverList.Remove(receiver);
                quiet.Stop();
            }
        }
    }
}
