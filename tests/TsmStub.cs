/*
 * Prepares the shared test environment. A collection fixture creates a fresh temporary directory,
 * writes a nodes file listing two node/password pairs, and points TSM_STUB_DIR at it. The Stub
 * helpers then build unique paths, repeatable data and client credentials. Parallel test runs are
 * turned off for the whole assembly, because every test shares that directory and the process-wide
 * environment variable.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// Every test runs against the TSM stand-in on one temporary TSM_STUB_DIR, set before the first
    /// native call, with two registered nodes.
    /// </summary>
    public class TsmStubFixture
    {
        public TsmStubFixture()
        {
            string dir = Path.Combine(Path.GetTempPath(), "tsmstub-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            // One "node password" pair per line; the tests log in as Stub.Node, and OTHER is a
            // second registered node.
            System.IO.File.WriteAllText(Path.Combine(dir, "nodes"), Stub.Node + " " + Stub.Password + "\nOTHER other\n");
            Environment.SetEnvironmentVariable("TSM_STUB_DIR", dir);
        }
    }

    [CollectionDefinition("TSM")]
    public class TsmCollection : ICollectionFixture<TsmStubFixture>
    {
    }

    public static class Stub
    {
        public const string Node = "NODE1";
        public const string Password = "secret1";

        public static string NewPath()
        {
            // The "N" format has no hyphens, so each call yields a distinct flat file name under
            // /docs.
            return "/docs/" + Guid.NewGuid().ToString("N") + ".bin";
        }

        public static byte[] Bytes(int length)
        {
            byte[] data = new byte[length];
            // Seeding with the length makes equal sizes give equal bytes, so Bytes(10) twice
            // returns the same array, while a different size gives different data.
            new Random(length).NextBytes(data);
            return data;
        }

        /// <summary>
        /// Credentials as a client sends them: Base64 of the JSON TivoliRequest, with AdditionalValues
        /// given as key, value pairs.
        /// </summary>
        public static string Credentials(string path, params string[] keysAndValues)
        {
            return CredentialsOf(Node, Password, path, keysAndValues);
        }

        public static string CredentialsOf(string user, string password, string path, params string[] keysAndValues)
        {
            // Arguments are paired in order as key, value. With an odd count, the last key is
            // dropped, because Length / 2 rounds down.
            string values = string.Join(",", Enumerable.Range(0, keysAndValues.Length / 2)
                .Select(i => "{\"Key\":\"" + keysAndValues[2 * i] + "\",\"Value\":\"" + keysAndValues[2 * i + 1] + "\"}"));
            string json = "{\"UserName\":\"" + user + "\",\"Password\":\"" + password + "\",\"TivoliPath\":\"" + path
                + "\",\"AdditionalValues\":[" + values + "]}";
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(json));
        }

        public static byte[] ReadAll(Stream stream)
        {
            using (MemoryStream copy = new MemoryStream())
            {
                // Copies from the stream's current position to its end; the stream passed in is
                // not disposed.
                stream.CopyTo(copy);
                return copy.ToArray();
            }
        }
    }
}
