using System.Net;

namespace K8S.Common.SocketBase.Receiver
{
  /// <summary>
  /// Reports the server endpoint a receiver now uses.
  /// </summary>
  public delegate void ServerChangedHandler(ReceiverBase receiver, IPEndPoint serverPoint);
}
