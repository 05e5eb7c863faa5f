/*
 * Callback signature passing a receiver and a message text.
 */
namespace K8S.Common.SocketBase.Receiver
{
  public delegate void ExceptionHandler(ReceiverBase receiver, string msg);
}
