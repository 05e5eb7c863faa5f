using System;
using System.Globalization;

namespace K8S.Common
{
  /// <summary>
  /// Reads numbers and flags from strings, JSON tokens, database cells and numbers; a missing or
  /// unreadable value gives the default.
  /// </summary>
  public static class Converter
  {
    public static int ToInt(this object value, int defaultValue = 0)
    {
      int result;
      return int.TryParse(Text(value), NumberStyles.Integer, CultureInfo.InvariantCulture, out result) ? result : defaultValue;
    }

    public static float ToFloat(object value, float defaultValue = 0)
    {
      float result;
      return float.TryParse(Text(value), NumberStyles.Float, CultureInfo.InvariantCulture, out result) ? result : defaultValue;
    }

    public static decimal ToDecimal(object value, decimal defaultValue = 0)
    {
      decimal result;
      return decimal.TryParse(Text(value), NumberStyles.Float, CultureInfo.InvariantCulture, out result) ? result : defaultValue;
    }

    public static double ToDouble(object value, double defaultValue = 0)
    {
      double result;
      return double.TryParse(Text(value), NumberStyles.Float, CultureInfo.InvariantCulture, out result) ? result : defaultValue;
    }

    /// <summary>
    /// "true"/"false" in any case, or a number (non-zero is true).
    /// </summary>
    public static bool ToBoolean(object value, bool defaultValue = false)
    {
      bool result;
      if (bool.TryParse(Text(value), out result)) return result;
      int number;
      return int.TryParse(Text(value), out number) ? number != 0 : defaultValue;
    }

    private static string Text(object value)
    {
      if (value == null || value is DBNull) return null;
      IFormattable formattable = value as IFormattable;
      return (formattable != null ? formattable.ToString(null, CultureInfo.InvariantCulture) : value.ToString()).Trim();
    }
  }
}
