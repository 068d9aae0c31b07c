// Replacement for outside code (SimpleFileBrowser's FileBrowserHelpers): written from its callers.
using System.IO;

namespace SimpleFileBrowser
{
    public static class FileBrowserHelpers
    {
        public static byte[] ReadBytesFromFile(string sourcePath)
        {
            return File.ReadAllBytes(sourcePath);
        }
    }
}
