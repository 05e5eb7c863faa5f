/*
 * Keeps a locked, shared list of socket receivers and a list of server endpoints, and runs a
 * watchdog over them. On first use of the class, the static constructor starts a BackgroundWorker
 * that loops forever, checking every 8 seconds how long each receiver has gone without data.
 * Receivers idle for 15 seconds or more are reconnected to a randomly chosen server.
 * ServerDisconnected is raised with false at 25 seconds or more, and with true otherwise.
 * NewInstance and AddReceiver register receivers, and EnableAccept pushes its value to all
 * registered ones. The server list must be set before NewInstance or any reconnect, because
 * GetRandomServer reads it directly.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Net;
using System.Threading;

namespace K8S.Common.SocketBase.Receiver
{
  public class ReceiverManager
  {
    /// <summary>
    /// Idle seconds after which the watchdog tries a reconnect; it is checked only once per
    /// 8-second pass.
    /// </summary>
    const int MAX_DISCONNECT_INTERVAL = 15;
    /// <summary>
    /// Idle seconds from which ServerDisconnected reports false instead of true.
    /// </summary>
    const int WarningValue = 25;

    private static BackgroundWorker worker = null;
    public static event Action<bool> ServerDisconnected;

    /// <summary>
    /// Runs once, before any static member is first used, so touching the class in any way starts
    /// the watchdog.
    /// </summary>
    static ReceiverManager()
    {
      if (worker == null)
      {
        worker = new BackgroundWorker();
        worker.WorkerSupportsCancellation = false;
        worker.WorkerSupportsCancellation = false;
        worker.DoWork += new DoWorkEventHandler(worker_DoWork);
        if (!worker.IsBusy) worker.RunWorkerAsync();
      }
    }

    /// <summary>
    /// Raises ServerDisconnected once per registered receiver on each pass, so with three receivers
    /// subscribers get three calls, possibly mixing true and false. Any exception, such as an empty
    /// or unset server list during a reconnect, abandons the rest of that pass.
    /// </summary>
    static void worker_DoWork(object sender, DoWorkEventArgs e)
    {
      while (true)
      {
        try
        {
          // Checks a copy of the shared list, taken under its lock, so that adds from other
          // threads cannot break the pass.
          ReceiverBase[] receivers;
          lock (receiverList) receivers = receiverList.ToArray();
          foreach (ReceiverBase receiver in receivers)
          {
            // Example: last data 20 s ago gives 20, which is past 15, so a reconnect is tried, but
            // under 25, so the event reports true.
            double idleSeconds = (DateTime.Now - receiver.LastReceiveTime).TotalSeconds;

            if (idleSeconds >= MAX_DISCONNECT_INTERVAL)
            {
              //尝试重新连接
              IPEndPoint point = GetRandomServer();
              if (point != null) receiver.ReConnect(point);
            }
            if (idleSeconds >= WarningValue)
            {
              //触发警告事件
              if (ServerDisconnected != null) ServerDisconnected(false);
            }
            else if (ServerDisconnected != null) ServerDisconnected(true);
          }
        }
        catch (Exception)
        {
        }
        // Also after a pass that failed (no server to reconnect to), so the loop never spins.
        Thread.Sleep(8000);
      }
    }


    /// <summary>
    /// Applied to receivers created by NewInstance; AddReceiver leaves the added receiver's
    /// AcceptData as it is.
    /// </summary>
    private static bool enableAccept = true;
    public static bool EnableAccept
    {
      get { return ReceiverManager.enableAccept; }
      set
      {
        enableAccept = value;
        //更改所有接收器接收模式
        lock (receiverList)
        {
          foreach (ReceiverBase receiver in receiverList)
          {
            receiver.AcceptData = value;
          }
        }
      }
    }

    private static List<IPEndPoint> serverList;
    /// <summary>
    /// 主机服务器地址列表
    /// </summary>
    public static List<IPEndPoint> ServerList
    {
      get { return ReceiverManager.serverList; }
      set { ReceiverManager.serverList = value; }
    }

    private static List<ReceiverBase> receiverList = new List<ReceiverBase>();
    /// <summary>
    /// Returns the live list, not a copy; this class locks it on every access because the watchdog
    /// reads it from its own thread.
    /// </summary>
    public static List<ReceiverBase> ReceiverList
    {
      get { return ReceiverManager.receiverList; }
    }

    /// <summary>
    /// Registers the receiver only if Start succeeds; otherwise it returns null and keeps nothing.
    /// Throws if the server list is null or empty.
    /// </summary>
    public static T NewInstance<T>() where T : ReceiverBase, new()
    {
      IPEndPoint point = GetRandomServer();
      T receiver = new T();
      if (receiver.Start(point))
      {
        receiver.AcceptData = enableAccept;
        lock (receiverList) receiverList.Add(receiver);
        return receiver;
      }
      return null;
    }

    /// <summary>
    /// 挂载接收器实例
    /// </summary>
    /// <param name="receiver"></param>
    public static void AddReceiver(ReceiverBase receiver)
    {
      lock (receiverList) receiverList.Add(receiver);
    }

    /// <summary>
    /// Orders the list by fresh random Guid keys and takes the first, so each call picks a random
    /// endpoint.
    /// </summary>
    public static IPEndPoint GetRandomServer()
    {
      return serverList.OrderBy(p => Guid.NewGuid()).First();
    }


    /// <summary>
    /// Same effect as the ServerList setter; the reference is stored, so later changes to the
    /// caller's list are seen here.
    /// </summary>
    public static void SetServerList(List<IPEndPoint> list)
    {
      serverList = list;
    }
  }
}
