/*
 * Exercises StorageSession through its disk and TSM implementations and parses a client options
 * file. The disk test writes three bytes, reads and lists them, then deletes them. The TSM test
 * copies a 70,000-byte file in and out, creates a subdirectory and backs up a named pipe whose
 * writer pauses partway through. The options test checks lookups whose keys differ only in case,
 * first, last and all values, and skipped lines.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Melretro.IO;
using Melretro.IO.TSM;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The library calls a caller makes: disk and TSM storage sessions, and the options file.
    /// </summary>
    [Collection("TSM")]
    public class LibraryTests
    {
        static string TempDirectory()
        {
            // Only a unique path is built here and nothing is created on disk, so each test owns a
            // fresh directory or file name.
            return Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
        }

        [Fact]
        public void DiskSessionWritesReadsListsAndDeletes()
        {
            string directory = TempDirectory();
            string file = Path.Combine(directory, "a.bin");
            using (StorageSession session = StorageSession.InitializeStorageSession(new DiskStorageOptions()))
            {
                session.CreateDirectory(directory);
                using (Stream write = session.ConstructWriteStream(file, false))
                    write.Write(new byte[] { 1, 2, 3 }, 0, 3);
                using (Stream read = session.ConstructReadStream(file))
                    Assert.Equal(new byte[] { 1, 2, 3 }, Stub.ReadAll(read));
                // Listing returns bare file names, not full paths.
                Assert.Equal(new[] { "a.bin" }, session.GetFilesInDirectory(directory));

                session.DeleteFile(file);
                Assert.False(session.FileExists(file));
                session.DeleteDirectory(directory, true);
                Assert.False(session.DirectoryExists(directory));
            }
        }

        [Fact]
        public void TsmSessionCopiesAFileToTsmAndBack()
        {
            string local = Path.GetTempFileName();
            string restored = TempDirectory();
            string path = Stub.NewPath();
            System.IO.File.WriteAllBytes(local, Stub.Bytes(70000));
            using (StorageSession session = StorageSession.InitializeStorageSession(new TsmStorageOptions(Stub.Node)))
            {
                // With a 65,536-byte buffer, 70,000 bytes take two chunks: 65,536 and then 4,464.
                Helpers.SimpleFileCopyBackup(session, local, path, 65536);
                Assert.True(session.FileExists(path));
                Assert.Contains(Path.GetFileName(path), session.GetFilesInDirectory("/docs"));

                Helpers.SimpleFileCopyRestore(session, path, restored, 65536);
                Assert.Equal(System.IO.File.ReadAllBytes(local), System.IO.File.ReadAllBytes(restored));

                session.CreateDirectory("/docs/sub");
                Assert.True(session.DirectoryExists("/docs/sub"));
                Assert.Contains("sub", session.GetSubdirectories("/docs"));

                // A source whose reads come short of the buffer before its end, as a pipe's do.
                string pipe = TempDirectory();
                // mkfifo makes a named pipe at the path, so this part needs a Unix-like system.
                Process.Start("mkfifo", pipe).WaitForExit();
                // The writer holds the pipe open on descriptor 3, writes "ab", sleeps 0.3 s, then
                // writes "c". The first read therefore returns 2 bytes, far short of the buffer,
                // and the copy must keep reading until end of stream.
                Process writer = Process.Start("sh", "-c 'exec 3>" + pipe + "; printf ab >&3; sleep 0.3; printf c >&3'");
                string piped = Stub.NewPath();
                Helpers.SimpleFileCopyBackup(session, pipe, piped, 65536);
                // Waiting here makes sure the writer has exited, so the backup has seen all three
                // bytes before the restore.
                writer.WaitForExit();
                Helpers.SimpleFileCopyRestore(session, piped, pipe + ".restored", 65536);
                Assert.Equal("abc", System.IO.File.ReadAllText(pipe + ".restored"));
            }
        }

        [Fact]
        public void OptionsFileReadsKeysWithoutCaseAndSkipsLinesWithoutValue()
        {
            string file = Path.GetTempFileName();
            // "lonely" has no value and should be dropped. "tcpport" has leading spaces and a tab
            // before its value. "include" appears twice.
            System.IO.File.WriteAllText(file, "TCPSERVERADDRESS   tsm.example\nlonely\n  tcpport\t1500  \ninclude a\ninclude b\n");

            OptionsFile options = OptionsFile.Read(file);

            Assert.Equal("tsm.example", options.GetFirst("tcpServerAddress"));
            Assert.Equal("1500", options.GetLast("TCPPORT"));
            Assert.Equal(new[] { "a", "b" }, options.GetAll("include"));
            Assert.False(options.Contains("lonely"));
            // The four kept entries are the server address, the port and the two include lines;
            // "lonely" is not counted.
            Assert.Equal(4, options.Options.Count());
        }
    }
}
