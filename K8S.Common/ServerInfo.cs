namespace K8S.Common
{
  /// <summary>
  /// One API server row of the local database (apiserver).
  /// </summary>
  public class ServerInfo
  {
    public string IP { get; set; }
    public int Port { get; set; }
    public string Name { get; set; }
  }
}
