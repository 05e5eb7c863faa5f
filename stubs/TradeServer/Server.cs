// Stand-in for the trading server (HTTP, JSON replies) and the quote ("line") server (TCP, text
// lines) that the client talks to. Both listen on 127.0.0.1 only.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace TradeServer
{
    public sealed class Server : IDisposable
    {
        static readonly UTF8Encoding Utf8 = new UTF8Encoding(false);
        static readonly JsonSerializerSettings ArgSettings = new JsonSerializerSettings { DateParseHandling = DateParseHandling.None, FloatParseHandling = FloatParseHandling.Decimal };

        readonly Market market;
        readonly HttpListener http = new HttpListener();
        readonly TcpListener quote;
        readonly List<QuoteClient> clients = new List<QuoteClient>();
        readonly Timer timer;
        volatile bool stopped;

        public int HttpPort { get; private set; }
        public int QuotePort { get; private set; }

        Server(int httpPort, int quotePort)
        {
            HttpPort = httpPort;
            QuotePort = quotePort;
            market = new Market(httpPort);
            http.Prefixes.Add("http://127.0.0.1:" + httpPort + "/");
            http.Start();
            quote = new TcpListener(IPAddress.Loopback, quotePort);
            quote.Start();
            new Thread(HttpLoop) { IsBackground = true }.Start();
            new Thread(QuoteLoop) { IsBackground = true }.Start();
            timer = new Timer(_ => Broadcast(), null, 1000, 1000);
        }

        /// <summary>Starts both servers on the given ports; Stop or Dispose ends them.</summary>
        public static Server Start(int httpPort, int quotePort)
        {
            return new Server(httpPort, quotePort);
        }

        public void Stop()
        {
            if (stopped) return;
            stopped = true;
            timer.Dispose();
            try { http.Close(); } catch (Exception) { }
            quote.Stop();
            lock (clients)
            {
                foreach (QuoteClient c in clients) c.Close();
                clients.Clear();
            }
        }

        public void Dispose() { Stop(); }

        #region HTTP
        void HttpLoop()
        {
            while (!stopped)
            {
                HttpListenerContext ctx;
                try { ctx = http.GetContext(); }
                catch (Exception) { return; }
                ThreadPool.QueueUserWorkItem(_ => Handle(ctx));
            }
        }

        void Handle(HttpListenerContext ctx)
        {
            try
            {
                string[] path = ctx.Request.Url.AbsolutePath.Trim('/').Split('/');
                byte[] body;
                if (ctx.Request.HttpMethod == "GET")
                {
                    ctx.Response.ContentType = "text/html; charset=utf-8";
                    body = Utf8.GetBytes(Page(path[path.Length - 1]));
                }
                else
                {
                    object reply;
                    try
                    {
                        string text;
                        using (StreamReader r = new StreamReader(ctx.Request.InputStream, Encoding.UTF8)) text = r.ReadToEnd();
                        JObject args = string.IsNullOrWhiteSpace(text) ? new JObject() : JsonConvert.DeserializeObject<JObject>(text, ArgSettings) ?? new JObject();
                        reply = path.Length == 2 ? market.Call(path[0], path[1], args) : new { Success = "false", Message = "未知接口", Content = (object)null };
                    }
                    catch (Exception e)
                    {
                        reply = new { Success = "false", Message = "请求错误：" + e.Message, Content = (object)null };
                    }
                    ctx.Response.ContentType = "application/json; charset=utf-8";
                    body = Utf8.GetBytes(JsonConvert.SerializeObject(reply));
                }
                ctx.Response.ContentLength64 = body.Length;
                ctx.Response.OutputStream.Write(body, 0, body.Length);
                ctx.Response.Close();
            }
            catch (Exception) { }
        }

        static string Page(string name)
        {
            string title = name == "video.html" ? "财经视频" : "模拟交易平台";
            return "<!DOCTYPE html><html><head><meta charset=\"utf-8\"><title>" + title + "</title></head><body><h1>" + title
                + "</h1><p>这是模拟服务器提供的页面。</p></body></html>";
        }
        #endregion

        #region Quote line
        void QuoteLoop()
        {
            while (!stopped)
            {
                TcpClient tcp;
                try { tcp = quote.AcceptTcpClient(); }
                catch (Exception) { return; }
                QuoteClient c = new QuoteClient(tcp);
                lock (clients) clients.Add(c);
                new Thread(() => Read(c)) { IsBackground = true }.Start();
            }
        }

        void Read(QuoteClient c)
        {
            try
            {
                using (StreamReader r = new StreamReader(c.Tcp.GetStream(), Utf8))
                {
                    string line;
                    while ((line = r.ReadLine()) != null)
                    {
                        string[] f = line.Trim().Split('|');
                        if (f[0] == "HEARTBEAT") c.Send("HEARTBEAT");
                        else if (f[0] == "HISTORY" && f.Length >= 3) c.Send(market.History(f[1], f[2]));
                    }
                }
            }
            catch (Exception) { }
            Drop(c);
        }

        void Broadcast()
        {
            if (stopped) return;
            List<string> lines = market.Step();
            QuoteClient[] all;
            lock (clients) all = clients.ToArray();
            foreach (QuoteClient c in all)
            {
                foreach (string line in lines)
                {
                    if (!c.Send(line)) { Drop(c); break; }
                }
            }
        }

        void Drop(QuoteClient c)
        {
            lock (clients) clients.Remove(c);
            c.Close();
        }

        sealed class QuoteClient
        {
            public readonly TcpClient Tcp;
            readonly Stream stream;

            public QuoteClient(TcpClient tcp)
            {
                Tcp = tcp;
                stream = tcp.GetStream();
            }

            public bool Send(string line)
            {
                byte[] data = Utf8.GetBytes(line + "\n");
                lock (this)
                {
                    try
                    {
                        stream.Write(data, 0, data.Length);
                        return true;
                    }
                    catch (Exception)
                    {
                        return false;
                    }
                }
            }

            public void Close()
            {
                try { Tcp.Close(); } catch (Exception) { }
            }
        }
        #endregion
    }
}
