using System;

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
	}
}
