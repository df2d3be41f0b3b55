/*
 * Converts objects to and from JSON with DataContractJsonSerializer and text to and from Base64,
 * always using UTF-8 for the bytes in between.
 */
using System;
using System.IO;
using System.Runtime.Serialization.Json;
using System.Text;

namespace Brabefen.StoragePoint.TivoliStorage.ICRUDConnector
{
    public static class HelperFunctions
    {
        public static T JsonDeserialize<T>(string jsonString)
        {
            DataContractJsonSerializer ser = new DataContractJsonSerializer(typeof(T));

            // The JSON text is turned into UTF-8 bytes so the serializer can read it from a
            // stream.
            MemoryStream stream = new MemoryStream(Encoding.UTF8.GetBytes(jsonString));

            T obj = (T)ser.ReadObject(stream);

            return obj;

        }

        /// <summary>
        /// Throws FormatException when the input is not valid Base64. Missing '=' padding is put back:
        /// Mono's UriTemplate drops every '=' of a query value.
        /// </summary>
        public static String Base64Decode(String base64EncodedData)
        {
            // Rounds the length up to a multiple of four: a 22-character value becomes 24 with two
            // '=' added, while a length already a multiple of four is unchanged.
            base64EncodedData = base64EncodedData.PadRight((base64EncodedData.Length + 3) / 4 * 4, '=');
            var base64EncodedBytes = Convert.FromBase64String(base64EncodedData);

            return Encoding.UTF8.GetString(base64EncodedBytes);

        }

        public static string JsonSerializer<T>(T t)
        {
            DataContractJsonSerializer ser = new DataContractJsonSerializer(typeof(T));
            var stream = new MemoryStream();
            ser.WriteObject(stream, t);
            // The serializer writes UTF-8 bytes, which are decoded back into the JSON text that is
            // returned.
            var jsonResult = Encoding.UTF8.GetString(stream.ToArray());
            stream.Close();

            return jsonResult;
        }

        /// <summary>
        /// Counterpart of Base64Decode; the result is padded Base64 of the UTF-8 bytes.
        /// </summary>
        public static string Base64Encode(string plainText)
        {
            var plainTextBytes = System.Text.Encoding.UTF8.GetBytes(plainText);

            return System.Convert.ToBase64String(plainTextBytes);

        }

       



    }




}
