// Stand-in for the trading server (HTTP) and the quote ("line") server (TCP) that the client talks to.
using System;
using System.Threading;

namespace TradeServer
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            int http = 18080, quote = 18081;
            for (int i = 0; i + 1 < args.Length; i++)
            {
                if (args[i] == "--http") http = int.Parse(args[++i]);
                else if (args[i] == "--quote") quote = int.Parse(args[++i]);
            }
            using (Server server = Server.Start(http, quote))
            {
                Console.WriteLine("TradeServer: HTTP http://127.0.0.1:{0}/, quote tcp 127.0.0.1:{1}, demo account demo / 123456. Ctrl+C stops.", http, quote);
                ManualResetEvent stop = new ManualResetEvent(false);
                Console.CancelKeyPress += (s, e) => { e.Cancel = true; stop.Set(); };
                stop.WaitOne();
            }
        }
    }
}
