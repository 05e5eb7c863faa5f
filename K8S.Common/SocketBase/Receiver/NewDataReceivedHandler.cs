/*
 * Callback signature passing a receiver and the received bytes as buffer, offset and length.
 */
namespace K8S.Common.SocketBase.Receiver
{
  public delegate void NewDataReceivedHandler(ReceiverBase receiver, byte[] buffer, int offset, int length);
}
