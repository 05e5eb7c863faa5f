using Newtonsoft.Json.Linq;

namespace K8S.Common
{
  /// <summary>
  /// The reply of every server call: Success is the string "true" when the call worked.
  /// </summary>
  public class JsonResult
  {
    public string Success { get; set; }
    public string Message { get; set; }
    public JToken Content { get; set; }
  }
}
