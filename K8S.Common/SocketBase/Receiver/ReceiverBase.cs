using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace K8S.Common.SocketBase.Receiver
{
  /// <summary>
  /// The connection to the quote ("line") server: TCP, UTF-8 text, one message per line. Every
  /// received line, without its line end, goes to NewDataReceived while AcceptData is set.
  /// </summary>
  public class ReceiverBase
  {
    public event NewDataReceivedHandler NewDataReceived;
    public event ExceptionHandler ExceptionOccurred;
    public event ServerChangedHandler ServerChanged;

    private readonly object sync = new object();
    private TcpClient client;

    public ReceiverBase()
    {
      AcceptData = true;
    }

    public bool AcceptData { get; set; }

    /// <summary>
    /// Refreshed on every receive, heartbeats included.
    /// </summary>
    public DateTime LastReceiveTime { get; private set; }

    /// <summary>
    /// Connects to the server, dropping any earlier connection; false when it cannot.
    /// </summary>
    public bool Start(IPEndPoint point)
    {
      try
      {
        TcpClient newClient = new TcpClient();
        newClient.Connect(point);
        lock (sync)
        {
          if (client != null) client.Close();
          client = newClient;
        }
        LastReceiveTime = DateTime.Now;
        new Thread(() => Receive(newClient)) { IsBackground = true }.Start();
        return true;
      }
      catch (Exception ex)
      {
        OnException(ex.Message);
        return false;
      }
    }

    public void ReConnect(IPEndPoint point)
    {
      if (Start(point) && ServerChanged != null) ServerChanged(this, point);
    }

    /// <summary>
    /// Sends one message line (fits SendMessageHandler).
    /// </summary>
    public void SendMessage(string data)
    {
      try
      {
        byte[] bytes = Encoding.UTF8.GetBytes(data + "\n");
        lock (sync)
        {
          client.GetStream().Write(bytes, 0, bytes.Length);
        }
      }
      catch (Exception ex)
      {
        OnException(ex.Message);
      }
    }

    private void Receive(TcpClient owner)
    {
      byte[] buffer = new byte[8192];
      MemoryStream line = new MemoryStream();
      try
      {
        Stream stream = owner.GetStream();
        int count;
        while ((count = stream.Read(buffer, 0, buffer.Length)) > 0)
        {
          LastReceiveTime = DateTime.Now;
          for (int i = 0; i < count; i++)
          {
            if (buffer[i] != '\n')
            {
              line.WriteByte(buffer[i]);
              continue;
            }
            byte[] data = line.ToArray();
            line.SetLength(0);
            int length = (data.Length > 0 && data[data.Length - 1] == '\r') ? data.Length - 1 : data.Length;
            NewDataReceivedHandler handler = NewDataReceived;
            if (AcceptData && handler != null) handler(this, data, 0, length);
          }
        }
      }
      catch (Exception ex)
      {
        if (owner == client) OnException(ex.Message);
      }
    }

    private void OnException(string msg)
    {
      ExceptionHandler handler = ExceptionOccurred;
      if (handler != null) handler(this, msg);
    }
  }
}
