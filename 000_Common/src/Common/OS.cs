/*
 * Tells whether the current process runs as a 64-bit process.
 */
using System;

namespace braraVia.Common
{
	public static class OS
	{
		public static bool Is64Bit
		{
			get
			{
				return Environment.Is64BitProcess;
			}
		}
	}
}
