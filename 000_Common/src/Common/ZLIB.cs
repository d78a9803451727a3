using System;
using System.IO;
using ICSharpCode.SharpZipLib.Zip.Compression.Streams;

namespace braraVia.Common
{
	/// <summary>
	/// ZLIB compression of files into temporary files.
	/// </summary>
	public static class ZLIB
	{
		public static void CopyStream(Stream oInput, Stream oOutput)
		{
			oInput.CopyTo(oOutput);
		}

		/// <summary>
		/// Compresses a file; returns the name of the temporary file with the compressed data.
		/// </summary>
		public static string Compress(string strInput)
		{
			string strOutput = Path.GetTempFileName();
			using (Stream oInput = File.OpenRead(strInput))
			using (Stream oOutput = new DeflaterOutputStream(File.Create(strOutput)))
				CopyStream(oInput, oOutput);
			return strOutput;
		}

		/// <summary>
		/// Decompresses a file into strOutput (a temporary file when none is given); null when it fails.
		/// </summary>
		public static string Decompress(string strInput, string strOutput = null)
		{
			if (strOutput == null)
				strOutput = Path.GetTempFileName();
			try
			{
				using (Stream oInput = new InflaterInputStream(File.OpenRead(strInput)))
				using (Stream oOutput = File.Create(strOutput))
					CopyStream(oInput, oOutput);
				return strOutput;
			}
			catch (Exception)
			{
				File.Delete(strOutput);
				return null;
			}
		}
	}
}
