/*
 * Decompresses a gzip file to a new file, or compresses a file to a .gz copy in the temp folder,
 * returning the path written. UncompressFile names its output from the gzip header's stored name
 * or by dropping the last extension, then writes to the temp folder or beside the source. Both
 * stream 8192-byte chunks through GZipStream and rethrow failures with the file path in the
 * message and the original as inner exception.
 */
using System;
using System.Linq;
using System.IO.Compression;
using System.IO;

namespace MATCH.Compression
{
    public class GZip
    {

        public static string UncompressFile(string FilePath)
        {
            return UncompressFile(FilePath, false, false);
        }

        /// <param name="ReadFileNameFromHeader"> if false will remove last extention</param>
        public static string UncompressFile(string FilePath, bool ReadFileNameFromHeader, bool ExtractInFilePath)
        {
            try
            {
                FileStream sourceFile = new FileStream(FilePath, FileMode.Open);
                byte[] buffer = new byte[8192];
                string filename = "";
                #region Get Filename

                 if (ReadFileNameFromHeader)
                {
                    //read file name from HEADER
                    //http://www.gzip.org/zlib/rfc-gzip.html
                    #region This part is fo rfinding out file name from header. 
                    sourceFile.Position = 3;
                    // Byte 3 of the gzip header holds the flag bits and the fixed header is 10
                    // bytes long; a -1 from a too-short file turns both flag tests off.
                    int flags = sourceFile.ReadByte();
                    sourceFile.Position = 10;
                    if (flags >= 0 && (flags & 0x04) != 0)
                    {
                        // With the extra-field flag set, a two-byte little-endian length follows,
                        // and that many bytes are skipped to reach the name.
                        int xlen = sourceFile.ReadByte() | (sourceFile.ReadByte() << 8);
                        sourceFile.Position += xlen;
                    }
                    // Reads bytes after any extra field up to a zero byte and uses them as the name. This
                    // is the gzip header's original-file-name field when the FNAME flag is set.
                    while (flags >= 0 && (flags & 0x08) != 0)
                    {
                        int b = sourceFile.ReadByte();
                        // A zero byte ends the name and -1 marks the end of the stream, so a
                        // truncated header still stops the loop.
                        if (b <= 0)
                        {
                            // End of filename!
                            break;
                        }
                        filename = filename + ((char)b).ToString();
                    }
                    if (filename == "")
                    {
                        filename = Path.ChangeExtension(FilePath, "").TrimEnd(new char[] { '.' });
                    }
                    #endregion
                }

                #region IF the file in com contains same name as zip file then
                else
                {
                    // For example "C:\in\rates.csv.gz" becomes "C:\in\rates.csv." and the trim
                    // leaves "C:\in\rates.csv".
                    filename = Path.ChangeExtension(FilePath, "").TrimEnd(new char[] { '.' });
                }
                #endregion
                #endregion
                // Create the decompression stream.
                sourceFile.Position = 0;

                // GetFileName keeps only the last path segment, so a header name that contains
                // folders still lands directly in the chosen folder.
                if (ExtractInFilePath == false)
                    filename = Path.GetTempPath() + Path.GetFileName(filename);
                else
                    filename = Path.GetDirectoryName(FilePath) + "\\" + Path.GetFileName(filename);

                FileStream destinationFile = new FileStream(filename,
                FileMode.Create, FileAccess.Write, FileShare.None,
                buffer.Length);

                // The source was rewound to 0 after header parsing, so the decompressor reads the
                // gzip data from its first byte.
                GZipStream decompressor = new GZipStream(sourceFile,
                    CompressionMode.Decompress);

                // Copy the decompression stream into the output file.
                int numRead;
                do
                {
                    // The last pass reads 0 bytes, writes nothing and ends the loop.
                    numRead = decompressor.Read(buffer, 0, buffer.Length);
                    destinationFile.Write(buffer, 0, numRead);


                } while (numRead > 0);

                sourceFile.Close();
                destinationFile.Close();
                decompressor.Close();

                return filename;
            }
            catch (Exception e)
            {
                throw new Exception("Failed to uncompress GZip file ["+FilePath+"].",e);
            }

        }

        /// <summary>
        /// Writes "&lt;temp&gt;\name.gz", so "report.txt" gives "report.txt.gz"; an older file at
        /// that path is deleted first.
        /// </summary>
        public static string CompressFile(string FilePath)
        {
            try
            {
                FileStream sourceFile, destinationFile;
                GZipStream compressor;
                byte[] buffer = new byte[8192];

                string tempPath = Path.Combine(Path.GetTempPath(), Path.GetFileName(FilePath) + ".gz");

                if (File.Exists(tempPath))
                {
                    File.Delete(tempPath);
                }

                sourceFile = new FileStream(FilePath,
                    FileMode.Open);

                destinationFile = new FileStream(tempPath,
                    FileMode.Create, FileAccess.Write, FileShare.None,
                    buffer.Length);

                compressor = new GZipStream(destinationFile,
                    CompressionMode.Compress);

                int numRead;
                do
                {
                    // The loop stops after the first read shorter than the buffer: a 20000-byte
                    // file is read as 8192, 8192 and 3616 bytes, while a 16384-byte file ends with
                    // a read of 0 that writes nothing.
                    numRead = sourceFile.Read(buffer, 0, buffer.Length);
                    compressor.Write(buffer, 0, numRead);
                } while (numRead == buffer.Length);

                // The compressor is closed first so its buffered data and gzip trailer reach the
                // file stream before that stream is closed.
                compressor.Close();
                destinationFile.Close();
                sourceFile.Close();
                return tempPath;
            }
            catch (Exception e)
            {
                throw new Exception("Failed to compress GZip file [" + FilePath + "].", e);
            }
        }
    }
}
