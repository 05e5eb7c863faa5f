using System;
using Newtonsoft.Json;

namespace K8S.Common
{
  public static class JsonHelper
  {
    /// <summary>
    /// Reads a server reply; null when the text is empty or is not a reply. Both interface types
    /// share the same reply envelope.
    /// </summary>
    public static JsonResult DeserializeResult(string text, InterfaceType type = InterfaceType.API)
    {
      if (string.IsNullOrWhiteSpace(text)) return null;
      try
      {
        return JsonConvert.DeserializeObject<JsonResult>(text);
      }
      catch (Exception)
      {
        return null;
      }
    }
  }
}
