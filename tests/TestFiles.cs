/*
 * Gives each caller a new, empty folder under match-tests in the temp path, named by a fresh GUID.
 */
using System;
using System.IO;

namespace MATCH.Tests
{
    internal static class TestFiles
    {
        public static string NewFolder()
        {
            string dir = Path.Combine(Path.GetTempPath(), "match-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }
    }
}
