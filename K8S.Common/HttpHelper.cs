using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using Newtonsoft.Json;

namespace K8S.Common
{
  /// <summary>
  /// Calls the trading server: posts the args as JSON to http://{IP}:{Port}/{module}/{func} and
  /// gives the UTF-8 reply.
  /// </summary>
  public static class HttpHelper
  {
    public static event RemoteServerConnectChangedHandler RemoteServerDisConnect;
    public static event RemoteServerConnectChangedHandler RemoteServerReConnect;

    private static bool connected = true;
    private static ServerInfo server;

    public static List<ServerInfo> ServerList { get; set; }

    public static string IP
    {
      get { return server == null ? null : server.IP; }
    }

    /// <summary>
    /// Picks one server of ServerList at random for the calls that follow.
    /// </summary>
    public static void SetUrl()
    {
      server = (ServerList == null || ServerList.Count == 0) ? null : ServerList.OrderBy(s => Guid.NewGuid()).First();
    }

    /// <summary>
    /// Synchronous call; "" when it fails.
    /// </summary>
    public static string DownloadString(string module, string func, object args = null)
    {
      try
      {
        using (WebClientEx client = NewClient())
        {
          string result = Encoding.UTF8.GetString(client.UploadData(Url(module, func), "POST", Body(args)));
          SetConnected(true);
          return result;
        }
      }
      catch (Exception)
      {
        SetConnected(false);
        return "";
      }
    }

    /// <summary>
    /// Asynchronous call; the callback runs on the caller's synchronization context (the UI
    /// thread) and reads e.Result unless ExceptionOccur(e).
    /// </summary>
    public static void DownloadStringAsync(string module, string func, object args, UploadDataCompletedEventHandler callback = null)
    {
      WebClientEx client = NewClient();
      client.UploadDataCompleted += (s, e) =>
      {
        SetConnected(!ExceptionOccur(e));
        client.Dispose();
        if (callback != null) callback(s, e);
      };
      client.UploadDataAsync(new Uri(Url(module, func), UriKind.RelativeOrAbsolute), "POST", Body(args));
    }

    /// <summary>
    /// True when the call failed or was cancelled, so that e.Result may not be read.
    /// </summary>
    public static bool ExceptionOccur(UploadDataCompletedEventArgs e)
    {
      return e == null || e.Error != null || e.Cancelled;
    }

    private static WebClientEx NewClient()
    {
      WebClientEx client = new WebClientEx();
      client.Headers[HttpRequestHeader.ContentType] = "application/json; charset=utf-8";
      return client;
    }

    private static string Url(string module, string func)
    {
      // Without a server the relative address fails, through the caller's error path.
      if (server == null) return module + "/" + func;
      return string.Format("http://{0}:{1}/{2}/{3}", server.IP, server.Port, module, func);
    }

    private static byte[] Body(object args)
    {
      return Encoding.UTF8.GetBytes(args == null ? "{}" : JsonConvert.SerializeObject(args));
    }

    private static void SetConnected(bool value)
    {
      if (connected == value) return;
      connected = value;
      RemoteServerConnectChangedHandler handler = value ? RemoteServerReConnect : RemoteServerDisConnect;
      if (handler != null) handler();
    }
  }
}
