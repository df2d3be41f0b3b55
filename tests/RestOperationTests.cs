/*
 * Exercises the client-facing TivoliCRUD and TivoliFeatures operations end to end. Each test
 * builds Base64 JSON credentials through Stub, calls an operation the way a client would, and then
 * checks the effect with a second call such as FileExits or RetrieveFile. Every test takes a fresh
 * path from Stub.NewPath, so documents stored by different tests never collide. The "TSM"
 * collection makes the tests run one after another against the same stub directory.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.ServiceModel;
using Brabefen.StoragePoint.TivoliStorage.ICRUDConnector;
using Brabefen.StoragePoint.TivoliStorage.Services;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The REST operations, called on the service classes with credentials as a client sends them.
    /// </summary>
    [Collection("TSM")]
    public class RestOperationTests
    {
        /// <summary>
        /// xUnit creates a new class instance for each test, so every test gets its own service
        /// objects.
        /// </summary>
        readonly TivoliCRUD crud = new TivoliCRUD();
        readonly TivoliFeatures features = new TivoliFeatures();

        /// <summary>
        /// Sends the given send type under typeBackup, with Length set to the exact byte count; the
        /// answer is whatever BackupOperation returns, which the first test expects to be the path.
        /// </summary>
        string Backup(string path, string type, byte[] data)
        {
            return crud.BackupOperation(Stub.Credentials(path, "typeBackup", type, "Length", data.Length.ToString()), new MemoryStream(data));
        }

        [Fact]
        public void BackupStoresTheDocumentAndAnswersItsPath()
        {
            string path = Stub.NewPath();

            Assert.Equal(path, Backup(path, "Backup", Stub.Bytes(10)));
            Assert.True(features.FileExits(Stub.Credentials(path, "typeBackup", "Backup")));
            // A document stored as a backup is not found as an archive, so lookups are kept apart
            // by send type.
            Assert.False(features.FileExits(Stub.Credentials(path, "typeBackup", "Archive")));
        }

        [Fact]
        public void RetrieveReturnsTheSameBytesOverSeveralBlocks()
        {
            string path = Stub.NewPath();
            // 2,500,000 bytes is large enough for retrieval to span several blocks; Assert.Equal
            // then compares the two arrays byte by byte.
            byte[] data = Stub.Bytes(2500000);
            Backup(path, "Backup", data);

            Assert.Equal(data, Stub.ReadAll(crud.RetrieveFile(Stub.Credentials(path, "typeRestore", "Backup"))));
        }

        [Fact]
        public void UpdateReplacesTheDocument()
        {
            string path = Stub.NewPath();
            Backup(path, "Backup", Stub.Bytes(10));
            byte[] newData = Stub.Bytes(20);

            // UpdateFile needs both the deleteType for the old copy and the typeBackup and Length
            // for the new one; the Length of "20" matches newData.
            crud.UpdateFile(Stub.Credentials(path, "deleteType", "Backup", "typeBackup", "Backup", "Length", "20"), new MemoryStream(newData));

            Assert.Equal(newData, Stub.ReadAll(crud.RetrieveFile(Stub.Credentials(path, "typeRestore", "Backup"))));

            // An update whose backup fails, here for want of its Length, keeps the stored document.
            Assert.ThrowsAny<FaultException<TivoliExceptionREST>>(() => crud.UpdateFile(Stub.Credentials(path, "deleteType", "Backup", "typeBackup", "Backup"), new MemoryStream(Stub.Bytes(30))));
            // Reading back still gives the 20 bytes from the successful update, not the 30 bytes
            // of the failed one.
            Assert.Equal(newData, Stub.ReadAll(crud.RetrieveFile(Stub.Credentials(path, "typeRestore", "Backup"))));
        }

        [Fact]
        public void DeleteRemovesTheDocument()
        {
            string path = Stub.NewPath();
            Backup(path, "Backup", Stub.Bytes(10));

            crud.DeleteFile(Stub.Credentials(path, "deleteType", "Backup"));

            Assert.False(features.FileExits(Stub.Credentials(path, "typeBackup", "Backup")));
        }

        [Fact]
        public void TestConnectionAnswersTrueForARegisteredNode()
        {
            // Only the node's credentials matter here; the path is left empty.
            Assert.True(crud.TestConnection(Stub.Credentials("")));
        }

        [Fact]
        public void SessionInformationIsBase64OfAJsonDictionary()
        {
            // The answer is decoded from Base64 first and then parsed as a flat string-to-string
            // JSON object.
            string json = HelperFunctions.Base64Decode(crud.GetSessionInformation(Stub.Credentials("")));
            Dictionary<string, string> facts = HelperFunctions.JsonDeserialize<Dictionary<string, string>>(json);

            Assert.Equal(Stub.Node, facts["ClientNode"]);
            Assert.False(string.IsNullOrEmpty(facts["ServerName"]));
        }

        [Fact]
        public void ArchiveIsStoredFoundAndRetrieved()
        {
            string path = Stub.NewPath();
            byte[] data = Stub.Bytes(3000);
            Backup(path, "Archive", data);

            Assert.True(features.FileExits(Stub.Credentials(path, "typeBackup", "Archive")));
            Assert.False(features.FileExits(Stub.Credentials(path, "typeBackup", "Backup")));
            Assert.Equal(data, Stub.ReadAll(crud.RetrieveFile(Stub.Credentials(path, "typeRestore", "Archive"))));
        }

        [Fact]
        public void HoldKeepsAnArchiveFromDeletionUntilReleased()
        {
            string path = Stub.NewPath();
            Backup(path, "Archive", Stub.Bytes(10));
            // The same delete credentials are used both while the hold is active and after it is
            // released.
            string delete = Stub.Credentials(path, "deleteType", "Archive");

            // Hold and Release take only the path, with no send type.
            Assert.True(features.Hold(Stub.Credentials(path)));
            // While the hold is active, the delete fails with a fault and the archive stays in
            // place.
            Assert.ThrowsAny<FaultException<TivoliExceptionREST>>(() => crud.DeleteFile(delete));
            Assert.True(features.FileExits(Stub.Credentials(path, "typeBackup", "Archive")));

            Assert.True(features.Release(Stub.Credentials(path)));
            crud.DeleteFile(delete);
            Assert.False(features.FileExits(Stub.Credentials(path, "typeBackup", "Archive")));
        }
    }
}
