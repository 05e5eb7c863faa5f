/*
 * Declares a parameterless void delegate type for connection-change callbacks.
 */
namespace K8S.Common
{
  public delegate void RemoteServerConnectChangedHandler();
}
