using System.Security.Cryptography;
using System.Text;

namespace K8S.Common
{
  /// <summary>
  /// The password hash the server keeps: MD5 of the MD5, as lower-case hex.
  /// </summary>
  public static class MD5EncryptHelper
  {
    public static string EncryptTwice(string text)
    {
      return Encrypt(Encrypt(text));
    }

    private static string Encrypt(string text)
    {
      using (MD5 md5 = MD5.Create())
      {
        StringBuilder sb = new StringBuilder();
        foreach (byte b in md5.ComputeHash(Encoding.UTF8.GetBytes(text ?? "")))
        {
          sb.Append(b.ToString("x2"));
        }
        return sb.ToString();
      }
    }
  }
}
