namespace K8S.Common
{
  /// <summary>
  /// 接口类型枚举
  /// </summary>
  public enum InterfaceType
  {
    Socket,

    API
  }
}
