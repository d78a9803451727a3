/*
 * Wraps and unwraps plot parameter files. Compressing writes a fixed byte header and then the
 * ZLIB-compressed input. Decompressing skips exactly that many header bytes, hands the rest to
 * ZLIB, and either writes the result to a given file or returns it as text. Both directions go
 * through temporary files. The header array is the shared contract: its element count is the
 * number of bytes skipped, so adding or removing an entry changes where the compressed data of
 * every existing file is taken to begin.
 */
using System.IO;
using System.Globalization;

using braraVia.Common;


namespace braraVia.AutoCAD
{
    public static class Plot
    {
        #region Konstanten

        /// <summary>
        /// Each string is one hex byte, parsed with NumberStyles.HexNumber when written. Keep every
        /// entry to two hex digits so that the array length stays equal to the header size in bytes
        /// that both decompress methods seek past.
        /// </summary>
        private static string[] PlotParamHeader = new string [] 
        { 
            "50", "49", "41", "46", "49", "4C", "45", "56", "45", "52", "53", // PIAFILEVERSION_2.0,PC3VER1,compress
            "49", "4F", "4E", "5F", "32", "2E", "30", "2C", "50", "43", "33", 
            "56", "45", "52", "31", "2C", "63", "6F", "6D", "70", "72", "65",
            "73", "73", "0D", 
            "0A", "70", "6D", "7A", "6C", "69", "62", "63", "6F", "64", "65",  // pmzlibcode
            "63", "FF", "FF", "FF", "FF", "FF", "FF", "FF", "00", "AF", "FF",
            "FF", "00"
        };

        #endregion Konstanten

        #region PlotParam Komprimieren

        /// <summary>
        /// Returns true only when the input exists, ZLIB.Compress yields an existing file, and the
        /// header and compressed bytes are all written. If either file is missing, nothing is
        /// written and false is returned. An existing output file is overwritten by File.Create.
        /// </summary>
        public static bool CompressPlotParam(string strInput, string strOutput)
        {
            bool fRetCompress = false;

            if (File.Exists(strInput))
            {
                // Datei nach ZLIB komprimieren
                string lpcTmpFile = ZLIB.Compress(strInput);
                if (File.Exists(lpcTmpFile))
                {
                    // Both streams are opened before the try so the finally can close them. The
                    // header must be written before the copy so that the compressed data starts
                    // right after it, where the decompress methods expect it.
                    Stream lpsWriter = File.Create(strOutput);
                    Stream lpsReader = File.OpenRead(lpcTmpFile);

                    NumberStyles enumNumbers = NumberStyles.HexNumber;

                    try
                    {
                        foreach (string hexString in PlotParamHeader)
                        {
                            lpsWriter.WriteByte(byte.Parse(hexString, enumNumbers));
                        }
                        // codierte komprimierte ZLIB schreiben
                        ZLIB.CopyStream(lpsReader, lpsWriter);
                        fRetCompress = true;
                    }
                    finally
                    {
                        // The streams are closed in the finally so the temporary file is released
                        // before File.Delete below, which would fail on a file that is still open.
                        lpsReader.Close();
                        lpsWriter.Close();
                    }

                    // Temporäre Datei löschen.
                    File.Delete(lpcTmpFile);
                }
            }
            return fRetCompress;
        }

        /// <summary>
        /// Methode zur Dekodierung von AutoCAD 14 koderiten PC3-Dateien (ab AutoCAD 2008 wird nur noch 8bit codiert).
        /// </summary>
        /// <param name="strInput">Zu dekodierende Datei.</param>
        /// <param name="strOutput">Dekodierte Datei.</param>
        /// <returns>Gelingen der Methode</returns>
        public static bool DecompressPlotParam(string strInput, string strOutput)
        {
            bool fRetDecompress = false;
            if (File.Exists(strInput))
            {
                //erst den decodierten Bereich in temporaere Datei kopieren
                Stream lpsReader = File.OpenRead(strInput);
                // Skips the header without checking its content. A file shorter than the header
                // gives an empty temporary copy rather than an exception, because setting Position
                // past the end is allowed and ReadByte then returns -1.
                lpsReader.Position = PlotParamHeader.Length; // Länge des PC3-Headers

                string lpcTmpSource = Path.GetTempFileName();
                Stream lpsWriter = File.Create(lpcTmpSource);

                int intData;
                try
                {
                    // Copies byte by byte until ReadByte returns -1 at the end of the stream.
                    while ((intData = lpsReader.ReadByte()) >= 0)
                        lpsWriter.WriteByte((byte)intData);
                }
                finally
                {
                    lpsWriter.Close();
                    lpsReader.Close();
                }

                // Datei nach ZLIB dekomprimieren
                string lpcTmpOut = ZLIB.Decompress(lpcTmpSource, strOutput);

                // Temporäre Datei löschen
                File.Delete(lpcTmpSource);
                // Success depends only on ZLIB.Decompress returning a non-null value; the output
                // file itself is not checked here.
                if (lpcTmpOut != null)
                    fRetDecompress = true;
            }

            return fRetDecompress;
        }

        /// <summary>
        /// Methode zur Dekodierung von AutoCAD 14 koderiten PC3-Dateien (ab AutoCAD 2008 wird nur noch 8bit codiert).
        /// </summary>
        /// <param name="strInput">Zu dekodierende Datei.</param>
        /// <returns>Dekodierter Inhalt oder null</returns>
        public static string DecompressPlotParam(string strInput)
        {
            // Uses the same header skip and temporary copy as the two-argument overload. Here,
            // though, ZLIB.Decompress returns the path of a temporary result file, which is read
            // whole as text and then deleted.
            if (File.Exists(strInput))
            {
                //erst den decodierten Bereich in temporaere Datei kopieren
                Stream lpsReader = File.OpenRead(strInput);
                lpsReader.Position = PlotParamHeader.Length; // Länge des PC3-Headers

                string lpcTmpSource = Path.GetTempFileName();
                Stream lpsWriter = File.Create(lpcTmpSource);

                int intData;
                try
                {
                    while ((intData = lpsReader.ReadByte()) >= 0)
                        lpsWriter.WriteByte((byte)intData);
                }
                finally
                {
                    lpsWriter.Close();
                    lpsReader.Close();
                }

                // Datei nach ZLIB dekomprimieren
                string lpcTmpOut = ZLIB.Decompress(lpcTmpSource);

                // Temporäre Datei löschen
                File.Delete(lpcTmpSource);
                if (lpcTmpOut != null)
                {
                    string lpcPlotParam = "";
                    // The path constructor detects byte order marks and otherwise decodes as
                    // UTF-8.
                    StreamReader lpsrTextStream = new StreamReader(lpcTmpOut);
                    lpcPlotParam = lpsrTextStream.ReadToEnd();
                    lpsrTextStream.Close();

                    // Deleted after the reader is closed, so the returned string is the only
                    // remaining copy of the decoded content.
                    File.Delete(lpcTmpOut);
                    return lpcPlotParam;
                }
                else
                {
                    return null;
                }
            }
            else
            {
                // Null covers both a missing input file and a null ZLIB result, so callers cannot
                // tell the two apart.
                return null;
            }
        }

        #endregion PlotParam Komprimieren
    }
}
