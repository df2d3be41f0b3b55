using System;
using System.IO;
using Microsoft.Win32.SafeHandles;

namespace Melretro.IO.File
{
    /// <summary>
    /// Directory and file calls of the disk storage session.
    /// </summary>
    public static class Helpers
    {
        public static bool DirectoryExists(string directoryPath)
        {
            return Directory.Exists(directoryPath);
        }

        public static bool FileExists(string fileFullPath)
        {
            return System.IO.File.Exists(fileFullPath);
        }

        public static void DeleteDirectory(string directoryPath, bool recursiveDelete)
        {
            Directory.Delete(directoryPath, recursiveDelete);
        }

        public static void DeleteFile(string fileFullPath)
        {
            System.IO.File.Delete(fileFullPath);
        }

        public static void CreateDirectory(string directoryPath)
        {
            Directory.CreateDirectory(directoryPath);
        }

        /// <summary>
        /// Opens a file for reading, or for writing (created anew when create is set, else appended to),
        /// and returns its handle for the caller's own FileStream.
        /// </summary>
        public static SafeFileHandle CreateFileHandle(string fileFullPath, bool read, bool append, bool create, bool noBuffering, bool writeThrough)
        {
            FileMode mode = read ? FileMode.Open : create ? FileMode.Create : append ? FileMode.Append : FileMode.OpenOrCreate;
            FileOptions options = noBuffering || writeThrough ? FileOptions.WriteThrough : FileOptions.None;
            // Shared for all: under Mono the caller's stream leaves the handle open until it is collected.
            FileStream stream = new FileStream(fileFullPath, mode, read ? FileAccess.Read : FileAccess.Write, FileShare.ReadWrite | FileShare.Delete, 4096, options);
            // The handle now belongs to the caller's stream, so this one must not close it when collected.
            GC.SuppressFinalize(stream);
            return stream.SafeFileHandle;
        }
    }
}
