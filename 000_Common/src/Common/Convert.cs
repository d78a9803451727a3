using System;
using System.Drawing;

namespace braraVia.Common
{
	public static class Convert
	{
		public static int ToInt(object oValue)
		{
			if (oValue == null || oValue is DBNull)
				return 0;
			try
			{
				return System.Convert.ToInt32(oValue);
			}
			catch
			{
				int nValue;
				return int.TryParse(oValue.ToString().Trim(), out nValue) ? nValue : 0;
			}
		}

		public static bool IsEven(int nValue)
		{
			return nValue % 2 == 0;
		}

		/// <summary>
		/// The fractional part of a value.
		/// </summary>
		public static double GetRemainder(double dValue)
		{
			return dValue - Math.Truncate(dValue);
		}

		public static Image RessourceImage(Icon oIcon)
		{
			return oIcon == null ? null : oIcon.ToBitmap();
		}

		/// <summary>
		/// Compares two texts for sorting, by character codes, case-blind unless isCaseSensitive.
		/// </summary>
		public static int CompareTo(string strValue1, string strValue2, bool isCaseSensitive)
		{
			return string.Compare(strValue1, strValue2, isCaseSensitive ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase);
		}
	}
}
