/*
 * Checks the rules under the operations: authentication failures and the HTTP status they map to,
 * faults for missing documents and bad input, a storage failure on the server, session caching and
 * retry in TivoliConnector, the four-try loop in TsmHelper, and persistent StorageSession sharing.
 * It also covers low-level helpers: Base64 and JSON handling, object naming, the split of the size
 * estimate, and chunking in FileWriterSTP. Some tests change shared state, such as the stub's data
 * folder or cached sessions, so they depend on the "TSM" collection running its tests one at a
 * time.
 */
using System;
using System.IO;
using System.Net;
using System.ServiceModel;
using System.Text;
using System.Threading.Tasks;
using Brabefen.StoragePoint.TivoliStorage.ICRUDConnector;
using Brabefen.StoragePoint.TivoliStorage.Resources;
using Brabefen.StoragePoint.TivoliStorage.Services;
using Melretro.IO;
using Melretro.IO.TSM;
using Melretro.IO.TSM_STP;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The rules, branches and error paths the operations rest on.
    /// </summary>
    [Collection("TSM")]
    public class RuleTests
    {
        readonly TivoliCRUD crud = new TivoliCRUD();
        readonly TivoliFeatures features = new TivoliFeatures();

        static HttpStatusCode StatusOf(FaultException<TivoliExceptionREST> fault)
        {
            // Reads StatusCode by reflection on the fault's runtime type. If that type has no such
            // property, GetProperty returns null and the GetValue call throws.
            return (HttpStatusCode)fault.GetType().GetProperty("StatusCode").GetValue(fault, null);
        }

        [Fact]
        public void WrongPasswordIsRefused()
        {
            // Valid node, wrong password and an otherwise complete backup request, so
            // authentication is the only thing that can fail.
            string wrong = Stub.CredentialsOf(Stub.Node, "wrong", Stub.NewPath(), "typeBackup", "Backup", "Length", "1");

            // TestConnection reports the bad password as 401. BackupOperation reports it as 500,
            // and its error text must contain "RC137".
            Assert.Equal(HttpStatusCode.Unauthorized, StatusOf(Assert.ThrowsAny<FaultException<TivoliExceptionREST>>(() => crud.TestConnection(wrong))));
            FaultException<TivoliExceptionREST> backup = Assert.ThrowsAny<FaultException<TivoliExceptionREST>>(() => crud.BackupOperation(wrong, new MemoryStream(new byte[1])));
            Assert.Equal(HttpStatusCode.InternalServerError, StatusOf(backup));
            Assert.Contains("RC137", backup.Detail.Error);
        }

        [Fact]
        public void MissingDocumentFailsToRetrieveAndDeleteAndDoesNotExist()
        {
            string path = Stub.NewPath();

            // Both send types are checked for retrieve and delete, because each type is looked up
            // on its own.
            Assert.ThrowsAny<FaultException<TivoliExceptionREST>>(() => crud.RetrieveFile(Stub.Credentials(path, "typeRestore", "Backup")));
            Assert.ThrowsAny<FaultException<TivoliExceptionREST>>(() => crud.RetrieveFile(Stub.Credentials(path, "typeRestore", "Archive")));
            Assert.ThrowsAny<FaultException<TivoliExceptionREST>>(() => crud.DeleteFile(Stub.Credentials(path, "deleteType", "Backup")));
            Assert.ThrowsAny<FaultException<TivoliExceptionREST>>(() => crud.DeleteFile(Stub.Credentials(path, "deleteType", "Archive")));
            Assert.False(features.FileExits(Stub.Credentials(path, "typeBackup", "Backup")));
        }

        [Fact]
        public void BackupNeedsAKnownSendTypeAndTheLength()
        {
            string path = Stub.NewPath();

            // "Tape" is not an accepted send type, and the next call leaves out Length; neither
            // call may leave a document behind.
            Assert.ThrowsAny<FaultException<TivoliExceptionREST>>(() => crud.BackupOperation(Stub.Credentials(path, "typeBackup", "Tape", "Length", "1"), new MemoryStream(new byte[1])));
            Assert.ThrowsAny<FaultException<TivoliExceptionREST>>(() => crud.BackupOperation(Stub.Credentials(path, "typeBackup", "Backup"), new MemoryStream(new byte[1])));
            Assert.False(features.FileExits(Stub.Credentials(path, "typeBackup", "Backup")));
        }

        [Fact]
        public void BackupTheServerFailsToStoreIsAnError()
        {
            string path = Stub.NewPath();
            // Stored objects live under TSM_STUB_DIR/data. The folder is created first so there is
            // always something to move aside, and a plain file then takes its place so the store
            // fails.
            string data = Path.Combine(Environment.GetEnvironmentVariable("TSM_STUB_DIR"), "data");
            Directory.CreateDirectory(data);
            Directory.Move(data, data + ".aside");
            System.IO.File.WriteAllText(data, "the server's storage is not a folder");
            try
            {
                Assert.ThrowsAny<FaultException<TivoliExceptionREST>>(() => crud.BackupOperation(Stub.Credentials(path, "typeBackup", "Backup", "Length", "1"), new MemoryStream(new byte[1])));
            }
            finally
            {
                // Restores the real folder even when the assertion fails, so later tests in the
                // collection can still store documents.
                System.IO.File.Delete(data);
                Directory.Move(data + ".aside", data);
            }
            Assert.False(features.FileExits(Stub.Credentials(path, "typeBackup", "Backup")));
        }

        [Fact]
        public void HoldOnAPathWithoutArchiveNamesThePath()
        {
            string path = Stub.NewPath();

            FaultException<TivoliExceptionREST> fault = Assert.ThrowsAny<FaultException<TivoliExceptionREST>>(() => features.Hold(Stub.Credentials(path)));

            // The fault detail is the ERROR_ARCHIVE_INVALID_PATH format, filled in with the path.
            Assert.Equal(string.Format(STPConstants.ERROR_ARCHIVE_INVALID_PATH, path), fault.Detail.Error);
        }

        [Fact]
        public void CacheHandsOutOneSessionPerKeyAndReplacesAClosedOne()
        {
            TsmSession first = TivoliConnector.GetSessionFromClient(Stub.Node, Stub.Password, TivoliRESTConstants.KEY_HOLD);
            // The cache is keyed by node, password and key constant, so an identical call returns
            // the identical session object.
            Assert.Same(first, TivoliConnector.GetSessionFromClient(Stub.Node, Stub.Password, TivoliRESTConstants.KEY_HOLD));

            first.Close();
            // After Close, the cache hands out a new session that is not disposed instead of the
            // closed one.
            TsmSession second = TivoliConnector.GetSessionFromClient(Stub.Node, Stub.Password, TivoliRESTConstants.KEY_HOLD);

            Assert.NotSame(first, second);
            Assert.False(second.isDisposed);
        }

        [Fact]
        public void ConnectorRetriesABackupOnAFreshSessionWhenTheCachedOneFails()
        {
            string path = Stub.NewPath();
            TsmSession cached = TivoliConnector.GetSessionFromClient(Stub.Node, Stub.Password, TivoliRESTConstants.KEY_BACKUP);
            // Ends the session on the native side while the cache still holds it. The backup must
            // detect the failure, dispose the cached session and succeed on a fresh one.
            NativeMethods.TsmTerminate(cached.TsmSessionHandle);

            crud.BackupOperation(Stub.Credentials(path, "typeBackup", "Backup", "Length", "3"), new MemoryStream(new byte[] { 1, 2, 3 }));

            Assert.True(cached.isDisposed);
            Assert.Equal(new byte[] { 1, 2, 3 }, Stub.ReadAll(crud.RetrieveFile(Stub.Credentials(path, "typeRestore", "Backup"))));

            // A cached session that fails after the first chunk was read: the retry sends the whole input.
            byte[] data = Stub.Bytes(200000);
            cached = TivoliConnector.GetSessionFromClient(Stub.Node, Stub.Password, TivoliRESTConstants.KEY_BACKUP);
            // The lambda reads the captured variable when it runs, so it ends the newly cached
            // session that was just assigned on the line above, not the first one.
            crud.BackupOperation(Stub.Credentials(path, "typeBackup", "Backup", "Length", data.Length.ToString()), new FirstReadStream(data, () => NativeMethods.TsmTerminate(cached.TsmSessionHandle)));
            Assert.Equal(data, Stub.ReadAll(crud.RetrieveFile(Stub.Credentials(path, "typeRestore", "Backup"))));
        }

        /// <summary>
        /// Runs an action on its first read, before it hands out the bytes.
        /// </summary>
        class FirstReadStream : MemoryStream
        {
            /// <summary>
            /// Set to null before the action runs, so the action fires at most once, even if it
            /// throws.
            /// </summary>
            Action onFirstRead;

            public FirstReadStream(byte[] data, Action onFirstRead) : base(data)
            {
                this.onFirstRead = onFirstRead;
            }

            public override int Read(byte[] buffer, int offset, int count)
            {
                Action action = onFirstRead;
                onFirstRead = null;
                if (action != null)
                    action();
                // The bytes are handed out only after the action has run, so the reader sees the
                // session fail before getting any data.
                return base.Read(buffer, offset, count);
            }
        }

        [Fact]
        public void FailingTsmActionIsTriedFourTimesThenThrows()
        {
            using (TsmSession session = StorageSession.InitializeClientSession(Stub.Node, Stub.Password, false))
            {
                int attempts = 0;
                // Runs on a pool thread with a 30-second limit, so a retry loop that never ends
                // fails the test instead of hanging it. Record.Exception captures the exception
                // that finally escapes.
                Task<Exception> run = Task.Run(() => Record.Exception(() => TsmHelper.TryToPerformTSMAction(() => { attempts++; throw new IOException("down"); }, session)));

                Assert.True(run.Wait(TimeSpan.FromSeconds(30)));
                Assert.IsType<IOException>(run.Result);
                // Four calls in all, and the last IOException comes out as that exact type, not
                // wrapped.
                Assert.Equal(4, attempts);
            }
        }

        [Fact]
        public void PersistentSessionIsSharedUntilClosed()
        {
            // The options use the node's own name and password as the admin login.
            TsmStorageOptions options = new TsmStorageOptions(Stub.Node) { TsmAdminUser = Stub.Node, TsmAdminPassword = Stub.Password };
            StorageSession first = StorageSession.InitializeStorageSession(options, true);
            Assert.Same(first, StorageSession.InitializeStorageSession(options, true));

            first.Close();
            // A second Close on the same session must not throw.
            first.Close();

            // Once closed, the shared session is replaced by a new instance.
            Assert.NotSame(first, StorageSession.InitializeStorageSession(options, true));
        }

        [Fact]
        public void Base64AndJsonHelpersReadWhatAClientSends()
        {
            string json = HelperFunctions.JsonSerializer(new TivoliRequest { UserName = "u", Password = "p", TivoliPath = "/a" });
            string encoded = HelperFunctions.Base64Encode(json);

            // Base64Decode also accepts the text with its '=' padding trimmed off.
            Assert.Equal(json, HelperFunctions.Base64Decode(encoded.TrimEnd('=')));
            Assert.Equal("/a", HelperFunctions.JsonDeserialize<TivoliRequest>(json).TivoliPath);
            // AdditionalValues arrive as an array of Key/Value objects and can be read back by
            // key.
            Assert.Equal("Backup", HelperFunctions.JsonDeserialize<TivoliRequest>(HelperFunctions.Base64Decode(Stub.Credentials("", "typeBackup", "Backup"))).AdditionalValues["typeBackup"]);
            Assert.Throws<FormatException>(() => HelperFunctions.Base64Decode("not base64!"));
        }

        [Fact]
        public void RequestTextLeavesThePasswordOut()
        {
            string text = new TivoliRequest { UserName = "user", Password = "hidden", TivoliPath = "/a" }.ToString();

            Assert.Contains("user", text);
            // The request's text form includes the user name but leaves the password out.
            Assert.DoesNotContain("hidden", text);
        }

        [Fact]
        public void ObjectNamesGetALeadingSeparatorOnEachLevel()
        {
            using (TsmSession session = StorageSession.InitializeClientSession(Stub.Node, Stub.Password, false))
            {
                string name = Guid.NewGuid().ToString("N");
                // Written as "names/<guid>" without a leading separator, yet found under
                // "/names/<guid>". GetFiles reports the directory as "names" and the file name
                // without any separators.
                using (TsmWriteStream write = new TsmWriteStream(session, "names/" + name, 1, false))
                    write.Write(new byte[] { 7 }, 0, 1);

                Assert.True(TsmHelper.FileObjectExists(session, "/names/" + name));
                Assert.Contains(TsmHelper.GetFiles(session, "/names"), file => file.Filename == name && file.Directory == "names");
            }
        }

        [Fact]
        public void SizeEstimateIsSplitIntoHighAndLowWords()
        {
            // 4294967297 is 2^32 + 1, so the high word is 1 and the low word is 1. A size of 0
            // gives hi 0 and lo 1000.
            ObjectAttributes large = NativeUtilities.CreateObjectAttributes(new System.Collections.Hashtable(), "/a", 4294967297L, false);
            ObjectAttributes unknown = NativeUtilities.CreateObjectAttributes(new System.Collections.Hashtable(), "/a", 0, false);

            Assert.Equal(1u, large.sizeEstimate.hi);
            Assert.Equal(1u, large.sizeEstimate.lo);
            Assert.Equal(0u, unknown.sizeEstimate.hi);
            Assert.Equal(1000u, unknown.sizeEstimate.lo);
        }

        [Fact]
        public void FileWriterCutsTheInputIntoChunksUpToLength()
        {
            // Chunk size 4 with a length of 6: the first Next yields "abcd" and the second yields
            // "ef". No more chunks follow, even though "ghij" is still unread, because the length
            // caps the output.
            FileWriterSTP writer = new FileWriterSTP(4, new MemoryStream(Encoding.ASCII.GetBytes("abcdefghij")), "/a", 6);
            // The length of 10 exceeds the 3-byte input, so the end of the input stops the writer
            // after a single chunk of "abc".
            FileWriterSTP shortInput = new FileWriterSTP(4, new MemoryStream(Encoding.ASCII.GetBytes("abc")), "/a", 10);

            writer.Next();
            Assert.Equal("abcd", Encoding.ASCII.GetString(writer.GetBytes()));
            writer.Next();
            Assert.Equal("ef", Encoding.ASCII.GetString(writer.GetBytes()));
            Assert.False(writer.HasMoreBytes());

            shortInput.Next();
            Assert.Equal("abc", Encoding.ASCII.GetString(shortInput.GetBytes()));
            Assert.False(shortInput.HasMoreBytes());
        }
    }
}
