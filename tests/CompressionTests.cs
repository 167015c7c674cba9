/*
 * Round-trip tests for the GZip and Zip helpers, run on files in a fresh folder. GZip compresses a
 * 5000-line file, then restores it after the source is deleted. Zip packs two files plus one that
 * does not exist, then unpacks them into a new folder.
 */
using System.IO;
using System.Linq;
using MATCH.Compression;
using Xunit;

namespace MATCH.Tests
{
    public class CompressionTests
    {
        [Fact]
        public void GZipCompressesAndRestoresAFileLargerThanItsBuffer()
        {
            string dir = TestFiles.NewFolder();
            string source = Path.Combine(dir, "span" + Path.GetRandomFileName() + ".txt");
            // 5000 short, repetitive lines give a file larger than one buffer that also compresses
            // well, so the length check holds.
            string text = string.Join("\n", Enumerable.Range(0, 5000).Select(i => "NIFTY," + i + "," + (i * 7 % 13)));
            File.WriteAllText(source, text);

            string gz = GZip.CompressFile(source);
            Assert.True(new FileInfo(gz).Length < text.Length);
            // With the source gone, the restored text can only have come from the .gz file.
            File.Delete(source);
            string restored = GZip.UncompressFile(gz);

            Assert.Equal(text, File.ReadAllText(restored));
        }

        [Fact]
        public void ZipCompressesFilesAndDecompressesThemIntoAFolder()
        {
            string dir = TestFiles.NewFolder();
            string a = Path.Combine(dir, "a.csv"), b = Path.Combine(dir, "b.txt");
            File.WriteAllText(a, "x,y\n1,2\n");
            File.WriteAllText(b, "hello");
            string zip = Path.Combine(dir, "files.zip");

            // missing.txt was never written; only two files come out, so the missing path is
            // skipped without an exception.
            Zip.Compress(zip, new[] { a, b, Path.Combine(dir, "missing.txt") });
            string output = Path.Combine(dir, "out");
            Zip.Decompress(zip, output);

            Assert.Equal("x,y\n1,2\n", File.ReadAllText(Path.Combine(output, "a.csv")));
            Assert.Equal("hello", File.ReadAllText(Path.Combine(output, "b.txt")));
            Assert.Equal(2, Directory.GetFiles(output).Length);
        }
    }
}
