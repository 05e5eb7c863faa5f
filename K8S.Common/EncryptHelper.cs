using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace K8S.Common
{
  /// <summary>
  /// The passwords saved in the local database: Protect keeps them for the current Windows user
  /// (DPAPI). DES, whose 8-character key is the tail of the yyyyMMddHHmmss time saved beside the
  /// password, is what older versions saved; Unprotect still reads it.
  /// </summary>
  public static class EncryptHelper
  {
    public static string Protect(string text)
    {
      if (string.IsNullOrEmpty(text)) return "";
      return Convert.ToBase64String(ProtectedData.Protect(Encoding.UTF8.GetBytes(text), null, DataProtectionScope.CurrentUser));
    }

    public static string Unprotect(string text, string key)
    {
      if (string.IsNullOrEmpty(text)) return "";
      try
      {
        return Encoding.UTF8.GetString(ProtectedData.Unprotect(Convert.FromBase64String(text), null, DataProtectionScope.CurrentUser));
      }
      catch (CryptographicException)
      {
        return DESDecrypt(text, key);
      }
    }

    public static string DESEncrypt(string text, string key)
    {
      if (string.IsNullOrEmpty(text)) return "";
      byte[] data = Encoding.UTF8.GetBytes(text);
      return Convert.ToBase64String(Transform(data, key, true));
    }

    public static string DESDecrypt(string text, string key)
    {
      if (string.IsNullOrEmpty(text)) return "";
      byte[] data = Convert.FromBase64String(text);
      return Encoding.UTF8.GetString(Transform(data, key, false));
    }

    private static byte[] Transform(byte[] data, string key, bool encrypt)
    {
      byte[] keyBytes = Encoding.ASCII.GetBytes(key.Substring(0, 8));
      using (DES des = DES.Create())
      using (MemoryStream ms = new MemoryStream())
      {
        ICryptoTransform transform = encrypt ? des.CreateEncryptor(keyBytes, keyBytes) : des.CreateDecryptor(keyBytes, keyBytes);
        using (CryptoStream cs = new CryptoStream(ms, transform, CryptoStreamMode.Write))
        {
          cs.Write(data, 0, data.Length);
        }
        return ms.ToArray();
      }
    }
  }
}
