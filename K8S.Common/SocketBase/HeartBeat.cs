using System.Threading;
using K8S.Common.SocketBase.Receiver;

namespace K8S.Common
{
  /// <summary>
  /// Keeps the quote line alive: every few seconds each receiver of ReceiverManager sends a
  /// heartbeat, which the server answers, well inside the manager's 15-second reconnect limit.
  /// </summary>
  public static class HeartBeat
  {
    public const string Message = "HEARTBEAT";
    public const int Interval = 5000;
    private static readonly object sync = new object();
    private static Thread thread;

    public static void Start()
    {
      lock (sync)
      {
        if (thread != null) return;
        thread = new Thread(Run) { IsBackground = true };
        thread.Start();
      }
    }

    private static void Run()
    {
      while (true)
      {
        foreach (ReceiverBase receiver in ReceiverManager.ReceiverList.ToArray())
        {
          receiver.SendMessage(Message);
        }
        Thread.Sleep(Interval);
      }
    }
  }
}
