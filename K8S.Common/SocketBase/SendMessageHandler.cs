namespace K8S.Common.SocketBase
{
  /// <summary>
  /// Carries a message string to be sent.
  /// </summary>
  public delegate void SendMessageHandler(string data);
}
