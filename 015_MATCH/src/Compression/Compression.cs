/*
 * Converts files between plain and compressed form. GZip streams one file through an 8 KB buffer,
 * either to a .gz file in the temp folder or from a .gz file to the temp folder or beside the
 * source. Zip unpacks archives entry by entry into a folder, and packs either a list of files or a
 * whole folder tree using SharpZipLib. Every extracted entry path goes through GetEntryPath, which
 * rejects names that resolve outside the target folder. DecompressSingleFile runs an extra cleanup
 * pass after extraction for some nExNo and sFileType values, and logs its failures through
 * WriteZipLog before rethrowing them.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using MATCH.Logger;
using System.Windows.Forms;
using ICSharpCode.SharpZipLib.Zip;
using ICSharpCode.SharpZipLib.Core;
using ZipFile = ICSharpCode.SharpZipLib.Zip.ZipFile;

namespace MATCH.Compression
{
    /// <summary>
    /// Static helpers that each open, fully copy and close their streams in a single call.
    /// </summary>
    public class GZip
    {
        /// <summary>
        /// Uses the file path, not the gzip header, for the output name, and always writes into the
        /// temp folder.
        /// </summary>
        public static string UncompressFile(string FilePath)
        {
            return UncompressFile(FilePath, false, false);
        }

        /// <summary>
        /// Returns the full path of the written file. When ReadFileNameFromHeader is set and the
        /// header's FNAME field is present, the output name comes from that field. Otherwise it is
        /// FilePath minus its last extension: Path.ChangeExtension turns data.csv.gz into
        /// data.csv., and TrimEnd removes the trailing dot. ExtractInFilePath chooses the source
        /// folder instead of the temp folder. FileMode.Create overwrites any existing target. Every
        /// failure is wrapped in a new Exception that names FilePath.
        /// </summary>
        public static string UncompressFile(string FilePath, bool ReadFileNameFromHeader, bool ExtractInFilePath)
        {
            try
            {

                FileStream CompressedFileStream = new FileStream(FilePath, FileMode.Open);
                FileStream UnCompressedFileStream;

                //GZip header - http://www.gzip.org/zlib/rfc-gzip.html#file-format
                //+---+---+---+---+---+---+---+---+---+---+
                //|ID1|ID2|CM |FLG|     MTIME     |XFL|OS |
                //+---+---+---+---+---+---+---+---+---+---+

                // 0-2 Magic Header
                // 3	  Flag
                // 4 5 6 7 MTIME
                // 8       XFL
                // 9       0S
                // 10 11 12 ORIGINAL FILE NAME(S)
                // 11~13   File Name

                byte[] GZipBuffer = new byte[8192];
                int NumberOfBytesRead;
                string UnCompressedFileName = "";

                if (ReadFileNameFromHeader)
                {
                    CompressedFileStream.Position = 3;
                    // Byte 3 is FLG. ReadByte returns -1 at end of stream, and the Flags >= 0
                    // tests then treat that as no flags set.
                    int Flags = CompressedFileStream.ReadByte();
                    CompressedFileStream.Position = 10;
                    // An extra field (FEXTRA) comes before the name, and the name is there only
                    // when FNAME is set.
                    if (Flags >= 0 && (Flags & 0x04) != 0)
                    {
                        // XLEN is stored as two bytes, low byte first. The bytes 0x05, 0x01 give 5
                        // | (1 << 8) = 261 bytes to skip.
                        int ExtraLength = CompressedFileStream.ReadByte() | (CompressedFileStream.ReadByte() << 8);
                        CompressedFileStream.Position += ExtraLength;
                    }
                    // FNAME ends with a zero byte. The loop stops at that byte or at end of stream
                    // (-1), and each byte becomes one char.
                    while (Flags >= 0 && (Flags & 0x08) != 0)
                    {
                        int CharactorByte = CompressedFileStream.ReadByte();

                        if (CharactorByte <= 0)
                            break;

                        UnCompressedFileName = UnCompressedFileName + (char)CharactorByte;
                    }
                }
                // An empty name here means the header flag was off, the name was empty, or the
                // header was not read at all.
                if (UnCompressedFileName == "")
                    UnCompressedFileName = Path.ChangeExtension(FilePath, "").TrimEnd('.');

                // Set Position back to Zero to read from starting of GZip >Compressed> Stream
                CompressedFileStream.Position = 0;

                // Path.GetFileName keeps only the last segment of the chosen name, so any folder
                // parts in a header name are dropped before the name is joined to the target
                // folder.
                if (!ExtractInFilePath)
                    UnCompressedFileName = Path.GetTempPath() + Path.GetFileName(UnCompressedFileName);
                else
                    UnCompressedFileName = Path.GetDirectoryName(FilePath) + "\\" + Path.GetFileName(UnCompressedFileName);
                       
                // Read the Compressed File and write the decompressed file
                UnCompressedFileStream = new FileStream(UnCompressedFileName,
                    FileMode.Create,
                    FileAccess.Write,
                    FileShare.None,
                    GZipBuffer.Length);

                // GZipStream parses the gzip header itself, which is why Position was reset to 0
                // above.
                GZipStream DeCompressedGZipStream = new GZipStream(CompressedFileStream, CompressionMode.Decompress);
                do
                {
                    // Read returns 0 only at the end of the data. The last Write then copies zero
                    // bytes and the loop ends.
                    NumberOfBytesRead = DeCompressedGZipStream.Read(GZipBuffer, 0, GZipBuffer.Length);
                    UnCompressedFileStream.Write(GZipBuffer, 0, NumberOfBytesRead);
                }
                while (NumberOfBytesRead > 0);
                              
                CompressedFileStream.Close();
                UnCompressedFileStream.Close();
                DeCompressedGZipStream.Close();

                return UnCompressedFileName;
            }
            catch (Exception ex)
            {
                throw new Exception("Failed to uncompress GZip file [" + FilePath + "].", ex);
            }
        }

        /// <summary>
        /// Writes the file's name plus .gz into the temp folder and returns that path. For example,
        /// C:\in\data.csv becomes %TEMP%\data.csv.gz. Any earlier file at that path is deleted
        /// first, and errors are wrapped with FilePath.
        /// </summary>
        public static string CompressFile(string FilePath)
        {
            try
            {

                FileStream UncompressedFileStream, CompressedFileStream;
                GZipStream CompressedGZipStream;
                byte[] GZipBuffer = new byte[8192];
                int NumberOfBytesRead = 0;

                string OutputFilePath = Path.Combine(Path.GetTempPath(), Path.GetFileName(FilePath) + ".gz");

                if (File.Exists(OutputFilePath))
                    File.Delete(OutputFilePath);

                UncompressedFileStream = new FileStream(FilePath, FileMode.Open);
                CompressedFileStream = new FileStream(OutputFilePath, FileMode.Create, FileAccess.Write, FileShare.None, GZipBuffer.Length);
                CompressedGZipStream = new GZipStream(CompressedFileStream, CompressionMode.Compress);

                // The loop repeats while each read fills the whole 8192-byte buffer. It stops
                // after the first read that returns fewer bytes.
                do
                {
                    NumberOfBytesRead = UncompressedFileStream.Read(GZipBuffer, 0, GZipBuffer.Length);
                    CompressedGZipStream.Write(GZipBuffer, 0, NumberOfBytesRead);
                }
                while (NumberOfBytesRead == GZipBuffer.Length);

                // The GZipStream is closed first so that it writes its final block and trailer
                // into CompressedFileStream before that stream is closed.
                CompressedGZipStream.Close();
                CompressedFileStream.Close();
                UncompressedFileStream.Close();

                return OutputFilePath;
            }
            catch (Exception ex)
            {
                throw new Exception("Failed to compress GZip file [" + FilePath + "].", ex);
            }
        }
    }

    /// <summary>
    /// Zip archive helpers built on SharpZipLib. Extraction keeps the archive's folder layout, and
    /// both extraction paths check entry names through GetEntryPath.
    /// </summary>
    public class Zip
    {
        /// <summary>
        /// Extracts into a temp subfolder named after the archive without its extension, for
        /// example C:\in\batch.zip into %TEMP%\batch, and returns that folder.
        /// </summary>
        public static string Decompress(string zipFilePath)
        {
            string extractedFolder = Path.GetTempPath().TrimEnd('\\') + "\\" + Path.GetFileNameWithoutExtension(zipFilePath);

            Decompress(zipFilePath, extractedFolder);

            return extractedFolder;
        }

        /// <summary>
        /// Extracts every entry in the same way as Decompress(string, string), either beside the
        /// archive or into the temp folder when useTempPath is set. It returns one path, by default
        /// the path of the last file entry it wrote. For three nExNo and sFileType combinations it
        /// then prunes files on disk and returns the newest matching file instead. Errors are
        /// logged and rethrown unchanged.
        /// </summary>
        public static string DecompressSingleFile(string zipFilePath, bool useTempPath, int nExNo, string sFileType, string sImpExpType="19")
        {
            string extractedFolder = String.Empty;
            try
            {
                ZipFile zipFile = new ZipFile(zipFilePath);
                string outputPath = Path.GetTempPath();

                if (!useTempPath)
                {
                    outputPath = Path.GetDirectoryName(zipFilePath);
                }

                // The trailing separator matters for GetEntryPath's prefix check and for the plain
                // string joins below.
                string outputFolder = outputPath.TrimEnd('\\') + "\\";
                string checkFile = string.Empty;
                for (int ix = 0; ix < zipFile.Count; ix++)
                {

                    ZipEntry entry = zipFile[ix];

                    if (entry.IsFile)
                    {
                        byte[] buffer = new byte[4096];
                        int totalBytesRead = 0;
                        // This value is replaced for each file entry. With no later branch, the
                        // result is the last file written, or an empty string when the archive
                        // holds no files.
                        extractedFolder = GetEntryPath(outputFolder, entry.Name);

                        // checkFile starts empty. It takes the full entry name only when the
                        // entry's last path segment equals its current value.
                        if (nExNo == 4 &&  sFileType == "SCRIPMASTER" && sImpExpType == "19")
                        {
                            int pos = entry.Name.LastIndexOf("/") + 1;
                            if (entry.Name.Substring(pos) == checkFile)
                            {
                                checkFile = entry.Name;
                            }
                        }
                        // Parent folders are created on demand because a file entry can appear
                        // without a directory entry before it.
                        if (!Directory.Exists(Path.GetDirectoryName(extractedFolder)))
                            Directory.CreateDirectory(Path.GetDirectoryName(extractedFolder));

                        FileStream compFile = new FileStream(extractedFolder, FileMode.Create, FileAccess.Write);
                        Stream inputStreem = zipFile.GetInputStream(entry);
                        // Copying stops once entry.Size bytes have been counted. Size comes from
                        // the archive's entry header.
                        while (totalBytesRead < entry.Size)
                        {
                            int numberOfBytesRead = inputStreem.Read(buffer, 0, buffer.Length);
                            compFile.Write(buffer, 0, numberOfBytesRead);
                            totalBytesRead += numberOfBytesRead;
                        }
                        compFile.Close();
                    }
                    else if (entry.IsDirectory)
                    {
                        Directory.CreateDirectory(GetEntryPath(outputFolder, entry.Name));
                    }
                }
                // The archive is closed before the cleanup below, which lists and deletes files on
                // disk.
                zipFile.Close();
                zipFile = null;

                #region NEW CR DPR-255743 Fetch latest BSE SRCRIPMASTER extract FILE BASED ON TIMESTAMP
                /*If Excahnge is BSE extract latest file from the Zip file */

                if (nExNo == 4 && sFileType == "SCRIPMASTER" && sImpExpType == "19")
                {
                    // Zip names use forward slashes. They are turned into Windows separators, and
                    // a bare name is placed under a SCRIP folder.
                    if (checkFile.Contains("/"))
                        checkFile = checkFile.Replace("/", "\\");
                    else
                        checkFile = "SCRIP\\" + checkFile;//SCRIP\\ folder has to be added as file will be fetched with contaSins filename BSEC9_ScripMaster_datetime
                    outputFolder = outputFolder + checkFile;
                    // outputFolder now includes checkFile, so only that folder is scanned.
                    foreach (var fl in Directory.GetFiles(outputFolder))
                    {
                        string spFileName = Path.GetFileName(fl);
                        // Names that contain any of these markers are deleted. "CI" matches
                        // anywhere in the name.
                        if (spFileName.Contains("CI") || spFileName.Contains("CORPACT_") || spFileName.Contains("DEBTINFO_") || spFileName.Contains("SYSBAS_"))
                        {
                            File.Delete(fl);
                        }
                        // For each SCRIP_ file found, the newest SCRIP_*.txt by LastWriteTime is
                        // chosen. If nothing matches, First throws, and the catch below logs the
                        // error.
                        if (spFileName.Contains("SCRIP_"))
                        {
                            string pattern = "SCRIP_*.txt";
                            var directory = new DirectoryInfo(outputFolder);
                            var checkfile = directory.GetFiles(pattern).OrderByDescending(f => f.LastWriteTime).
                                                First();
                            extractedFolder = outputFolder + checkfile;
                        }
                    }
                }
                #endregion

                #region NEW CR DPR-255019 Fetch latest NSE EQD_CO extract FILE BASED ON TIMESTAMP
                /*If Excahnge is NSE extract latest EQD_CO file from the Zip file */

                else if (nExNo == 3 && sFileType == "SCRIPMASTER")
                {
                    // This branch scans outputPath, the extraction root. Here outputFolder is
                    // still outputPath plus a separator.
                    foreach (var fl in Directory.GetFiles(outputPath))
                    {
                        string spFileName = Path.GetFileName(fl);
                        // Files with these markers are deleted. The newest EQD_CO*.csv by
                        // LastWriteTime becomes the result.
                        if (spFileName.Contains("EQD_DP") || spFileName.Contains("EQD_SPD"))
                        {
                            File.Delete(fl);
                        }
                        else if (spFileName.Contains("EQD_CO"))
                        {
                            string pattern = "EQD_CO*.csv";
                            var directory = new DirectoryInfo(outputFolder);
                            var checkfile = directory.GetFiles(pattern).OrderByDescending(f => f.LastWriteTime).
                                                First();
                            extractedFolder = outputFolder + checkfile;
                        }
                    }
                }
                #endregion

                #region NEW CR DPR-255019 Fetch latest BSE BFX_CO extract FILE BASED ON TIMESTAMP
                /*If Excahnge is BSE extract latest BFX_CO file from the Zip file */
                else if (nExNo == 9 && sFileType == "SCRIPMASTER")
                {
                    // This branch has the same shape as the EQD branch above, but it deletes
                    // BFX_DP and BFX_SPD files and picks the newest BFX_CO*.csv.
                    foreach (var fl in Directory.GetFiles(outputPath))
                    {
                        string spFileName = Path.GetFileName(fl);
                        if (spFileName.Contains("BFX_DP") || spFileName.Contains("BFX_SPD"))
                        {
                            File.Delete(fl);
                        }
                        else if (spFileName.Contains("BFX_CO"))
                        {
                            string pattern = "BFX_CO*.csv";
                            var directory = new DirectoryInfo(outputFolder);
                            var checkfile = directory.GetFiles(pattern).OrderByDescending(f => f.LastWriteTime).
                                                First();
                            extractedFolder = outputFolder + checkfile;
                        }
                    }
                }

                #endregion
                return extractedFolder;
            }
            catch (Exception ex)
            {
                // The method name comes from reflection at run time. "throw;" then rethrows the
                // original exception with its stack intact.
                WriteZipLog("Function : " + System.Reflection.MethodBase.GetCurrentMethod().Name + " ---> Error Message: " + ex.Message.ToString()+
                    " ---> Error StackTrace: " + ex.StackTrace.ToString());
                throw;
            }
        }
        /// <summary>
        /// Creates outputPath if needed and writes every entry beneath it, keeping the archive's
        /// folder structure. FileMode.Create overwrites files that already exist.
        /// </summary>
        public static void Decompress(string zipFilePath, string outputPath)
        {
            ZipFile zipFile = new ZipFile(zipFilePath);
            string outputFolder = outputPath.TrimEnd('\\') + "\\";
            if (!Directory.Exists(outputFolder))
            {
                Directory.CreateDirectory(outputFolder);
            }
            for (int ix = 0; ix < zipFile.Count; ix++)
            {

                ZipEntry entry = zipFile[ix];
                if (entry.IsFile)
                {
                    byte[] buffer = new byte[4096];
                    int totalBytesRead = 0;
                    string extractedFolder = GetEntryPath(outputFolder, entry.Name);

                    if (!Directory.Exists(Path.GetDirectoryName(extractedFolder)))
                        Directory.CreateDirectory(Path.GetDirectoryName(extractedFolder));

                    FileStream compFile = new FileStream(extractedFolder, FileMode.Create, FileAccess.Write);
                    Stream inputStreem = zipFile.GetInputStream(entry);
                    while (totalBytesRead < entry.Size)
                    {
                        int numberOfBytesRead = inputStreem.Read(buffer, 0, buffer.Length);
                        compFile.Write(buffer, 0, numberOfBytesRead);
                        totalBytesRead += numberOfBytesRead;
                    }
                    compFile.Close();
                }
                else if (entry.IsDirectory)
                {
                    Directory.CreateDirectory(GetEntryPath(outputFolder, entry.Name));
                }
            }
            zipFile.Close();
            zipFile = null;
        }

        /// <summary>
        /// Resolves both paths and requires the entry's full path to start with the output folder's
        /// full path. Names such as ../x.txt or rooted names therefore throw
        /// InvalidOperationException. For example, C:\out\ with the entry ../x.txt resolves to
        /// C:\x.txt and is refused. The method returns the unresolved joined string. outputFolder
        /// must end with a separator, as both callers ensure; otherwise a sibling such as C:\outer
        /// would pass the prefix test.
        /// </summary>
        private static string GetEntryPath(string outputFolder, string entryName)
        {
            string basePath = Path.GetFullPath(outputFolder);
            string entryPath = Path.GetFullPath(outputFolder + entryName);
            if (!entryPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase))
                throw new InvalidOperationException("Zip entry is outside the extraction folder: " + entryName);
            return outputFolder + entryName;
        }

        /// <summary>
        /// Builds an archive at zipFilePath that stores each listed file flat, under its file name
        /// only. Paths that don't exist are skipped. A later file whose name matches an earlier one
        /// is left out, because FindEntry already finds the first one, ignoring case. Nothing is
        /// written until CommitUpdate runs.
        /// </summary>
        public static void Compress(string zipFilePath, string[] files)
        {
            ZipFile zipFile = ZipFile.Create(zipFilePath);
            zipFile.BeginUpdate();
            for (int i = 0; i < files.Length; i++)
            {
                if (File.Exists(files[i]))
                {
                    string filename = Path.GetFileName(files[i]);
                    if (zipFile.FindEntry(filename, true) < 0)
                    {
                        // Existing file - Zip it.
                        zipFile.Add(files[i], filename);
                    }
                }
            }

            zipFile.CommitUpdate();
            zipFile.Close();
        }
        /// <summary>
        /// Zips a whole folder tree into outPathname, with entry names relative to folderName.
        /// folderOffset is the number of characters to cut from each full path. For C:\data it is 7
        /// + 1 = 8, so C:\data\sub\a.txt becomes sub\a.txt.
        /// </summary>
        public static void Compress(string folderName, string outPathname)
        {
            ZipOutputStream ZipOutputThread = new ZipOutputStream(File.Create(outPathname));
            ZipOutputThread.SetLevel(3); // 0 - store only to 9 - means best compression
            int folderOffset = folderName.Length + (folderName.EndsWith("\\") ? 0 : 1);
            compressFolder(folderName, ZipOutputThread, folderOffset);
            // With IsStreamOwner set, Close also closes the FileStream that File.Create opened.
            ZipOutputThread.IsStreamOwner = true;
            ZipOutputThread.Close();
        }

        /// <summary>
        /// Writes the files directly in path first, then recurses into each subfolder with the same
        /// offset, so every name stays relative to the root. An empty folder adds no entry.
        /// </summary>
        private static void compressFolder(string path, ZipOutputStream zipStream, int folderOffset)
        {

            string[] files = Directory.GetFiles(path);
            foreach (string filename in files)
            {
                FileInfo fi = new FileInfo(filename);
                string entryName = filename.Substring(folderOffset); // Makes the name in zip based on the folder
                entryName = ZipEntry.CleanName(entryName); // Removes drive from name and fixes slash direction
                ZipEntry newEntry = new ZipEntry(entryName);
                newEntry.DateTime = fi.LastWriteTime; // Note the zip format stores 2 second granularity
                // Size is set before PutNextEntry so that the entry header records the file
                // length.
                newEntry.Size = fi.Length;
                zipStream.PutNextEntry(newEntry);
                // Zip the file in buffered chunks
                // the "using" will close the stream even if an exception occurs
                byte[] buffer = new byte[4096];
                using (FileStream streamReader = File.OpenRead(filename))
                {
                    StreamUtils.Copy(streamReader, zipStream, buffer);
                }
                zipStream.CloseEntry();

            }
            string[] folders = Directory.GetDirectories(path);
            foreach (string folder in folders)
            {
                compressFolder(folder, zipStream, folderOffset);
            }
        }

        /// <summary>
        /// Hands the message to a FileLogger for a file named by today's date in yyyyMMdd form, in
        /// an ApplicationLog folder under the startup path, and creates that folder first if
        /// needed. Every exception raised while logging is swallowed, so the caller's own error is
        /// still what gets rethrown.
        /// </summary>
        public static void WriteZipLog(string message)
        {
            try
            {
                if (!Directory.Exists(Application.StartupPath + "\\ApplicationLog"))
                {
                    Directory.CreateDirectory(Application.StartupPath + "\\ApplicationLog");
                }


                ILogger logger = new FileLogger(Application.StartupPath + "\\ApplicationLog\\" + DateTime.Now.ToString("yyyyMMdd") + ".txt");
                logger.Write(message);
            }
            catch (Exception)
            { }
        }

    }
}
