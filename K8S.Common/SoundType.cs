namespace K8S.Common
{
  /// <summary>
  /// Member names double as sound file names, so renaming one requires renaming its .wav file.
  /// </summary>
  public enum SoundType
  {
    /// <summary>
    /// 风铃声
    /// </summary>
    Alert=0,

    /// <summary>
    /// 钞票不足
    /// </summary>
    DepositeUnEnough=1,

    /// <summary>
    /// 连接成功
    /// </summary>
    Connect=2,

    /// <summary>
    /// 删除成功
    /// </summary>
    Delete=3,

    /// <summary>
    /// 断开连接
    /// </summary>
    Disconnect=4,

    /// <summary>
    /// 警钟
    /// </summary>
    News=5,

    /// <summary>
    /// 成功
    /// </summary>
    Ok=6,

    /// <summary>
    /// 超时
    /// </summary>
    Timeout=7
  }
}
