/*
 * Drives the hosts that Program.Open builds over real HTTP on a free loopback port. One test posts
 * a 3,000,000-byte body, checks that the path exists and reads the same bytes back. The other
 * checks that a wrong password gets status 401 and a JSON error body, which WebFaultErrorHandler
 * writes from the WebFaultException detail.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Sockets;
using System.ServiceModel.Web;
using Brabefen.StoragePoint.TivoliStorage;
using Brabefen.StoragePoint.TivoliStorage.Contractors;
using Brabefen.StoragePoint.TivoliStorage.ICRUDConnector;
using Brabefen.StoragePoint.TivoliStorage.Services;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The REST operations over HTTP, through the hosts the start opens.
    /// </summary>
    [Collection("TSM")]
    public class HttpHostTests
    {
        static Uri FreeBaseAddress()
        {
            // Port 0 lets the OS pick an unused port, which is read back and released so each test
            // gets its own base URL.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return new Uri("http://localhost:" + port + "/");
        }

        static string Query(string credentials)
        {
            // Escaping the whole string keeps any reserved characters in the credentials inside
            // the one credentials parameter.
            return "?credentials=" + Uri.EscapeDataString(credentials);
        }

        [Fact]
        public void BackupAndRetrieveOverHttp()
        {
            Uri baseAddress = FreeBaseAddress();
            string path = Stub.NewPath();
            // 3,000,000 bytes is well over WCF's default 65,536-byte message limit, so this upload
            // passes only because Open raises MaxReceivedMessageSize and uses streamed transfer.
            byte[] data = Stub.Bytes(3000000);
            // Both hosts open on the same base address, as Main does.
            using (WebServiceHost crud = Program.Open(typeof(TivoliCRUD), typeof(ITivoliCRUD), baseAddress))
            using (WebServiceHost features = Program.Open(typeof(TivoliFeatures), typeof(ITivoliFeatures), baseAddress))
            using (HttpClient client = new HttpClient())
            {
                ByteArrayContent body = new ByteArrayContent(data);
                body.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");
                HttpResponseMessage backup = client.PostAsync(baseAddress + "TIVOLICRUD" + Query(Stub.Credentials(path, "typeBackup", "Backup", "Length", data.Length.ToString())), body).Result;
                Assert.Equal(HttpStatusCode.OK, backup.StatusCode);
                // The backup reply is the stored path serialized as a JSON string, so it is
                // deserialized before comparing.
                Assert.Equal(path, HelperFunctions.JsonDeserialize<string>(backup.Content.ReadAsStringAsync().Result));

                // The raw reply text must be exactly true.
                Assert.Equal("true", client.GetStringAsync(baseAddress + "FILEEXITS/" + Query(Stub.Credentials(path, "typeBackup", "Backup"))).Result);
                Assert.Equal(data, client.GetByteArrayAsync(baseAddress + "TIVOLICRUD/GET/" + Query(Stub.Credentials(path, "typeRestore", "Backup"))).Result);
            }
        }

        [Fact]
        public void WrongPasswordOverHttpIs401WithTheDetailAsJson()
        {
            Uri baseAddress = FreeBaseAddress();
            using (WebServiceHost crud = Program.Open(typeof(TivoliCRUD), typeof(ITivoliCRUD), baseAddress))
            using (HttpClient client = new HttpClient())
            {
                // Only the CRUD host is opened, so TESTCONNECTION must be one of its templates.
                HttpResponseMessage response = client.GetAsync(baseAddress + "TESTCONNECTION/" + Query(Stub.CredentialsOf(Stub.Node, "wrong", ""))).Result;

                Assert.Equal(HttpStatusCode.Unauthorized, response.StatusCode);
                // The body starts with the Error member because the fault handler serializes the
                // exception's detail object with DataContractJsonSerializer.
                Assert.StartsWith("{\"Error\":\"", response.Content.ReadAsStringAsync().Result);
                Assert.Contains("\"Message\":\"Exception trying to test connection to TSM server\"", response.Content.ReadAsStringAsync().Result);
            }
        }
    }
}
