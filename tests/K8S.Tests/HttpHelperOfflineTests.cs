/*
 * Checks HttpHelper when nothing listens on its only server. The blocking call returns an empty
 * string and raises RemoteServerDisConnect. The callback of the asynchronous call then sees an
 * error through ExceptionOccur, and no second disconnect is raised. The handler is removed in
 * finally because the event is static and would otherwise keep counting in later tests.
 */
using System.Collections.Generic;
using System.Threading;
using K8S.Common;
using Xunit;

namespace K8S.Tests
{
    /// <summary>
    /// HttpHelper is static: every test that touches it runs in this one collection.
    /// </summary>
    [Collection("HttpHelper")]
    public class HttpHelperOfflineTests
    {
        [Fact]
        public void WithNoServerListeningCallsFailQuietlyAndDisconnectIsRaised()
        {
            // FreePort gives a port that was free a moment ago, so a connection to it is refused.
            HttpHelper.ServerList = new List<ServerInfo> { new ServerInfo { IP = "127.0.0.1", Port = LiveServer.FreePort(), Name = "none" } };
            HttpHelper.SetUrl();
            int disconnects = 0;
            RemoteServerConnectChangedHandler onDisconnect = () => disconnects++;
            HttpHelper.RemoteServerDisConnect += onDisconnect;
            try
            {
                Assert.Equal("", HttpHelper.DownloadString("User", "Query1911", new { ID = 1 }));
                Assert.Equal(1, disconnects);

                bool? failed = null;
                ManualResetEventSlim done = new ManualResetEventSlim();
                HttpHelper.DownloadStringAsync("User", "Query1001", new { Account = "demo" }, (s, e) =>
                {
                    failed = HttpHelper.ExceptionOccur(e);
                    done.Set();
                });
                Assert.True(done.Wait(20000));
                Assert.True(failed);
                // Still 1: a further failure while already disconnected is expected to raise
                // nothing.
                Assert.Equal(1, disconnects);
            }
            finally
            {
                HttpHelper.RemoteServerDisConnect -= onDisconnect;
            }
        }
    }
}
