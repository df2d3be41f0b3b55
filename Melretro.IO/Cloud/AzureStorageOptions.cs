/*
 * Holds Azure storage connection settings, all as strings. It builds a connection string by
 * filling a caller-supplied format template, and a host/container display label.
 */
using System;
using Brabefen.StorageCommon;

namespace Melretro.IO.Cloud
{
    [Serializable()]
    public sealed class AzureStorageOptions : StorageOptions
    {
        public string Host { get; set; }
        public string AccountName { get; set; }
        public string Key { get; set; }
        public string Container { get; set; }
        public string RetryPolicy { get; set; }
        public string MaxRetry { get; set; }
        public string Timeout { get; set; }
        
        public AzureStorageOptions()
            : base(StorageDevice.Azure)
        {
        }
        public static T ParseEnum<T>(string value)
        {
            // Matching ignores case. A null value or an unknown name throws instead of returning a
            // default.
            return (T)Enum.Parse(typeof(T), value, true);
        }
        public override string GetConnectionString(string templateFormat)
        {
            SPRetryPolicy spRetryPolicy = ParseEnum<SPRetryPolicy>(RetryPolicy);
            // The template's placeholders map in order: {0} Host, {1} AccountName, {2} Key, {3}
            // Container, {4} Timeout, {5} MaxRetry, {6} the policy's integer value.
            return string.Format(templateFormat, Host, AccountName, Key, Container, Timeout, MaxRetry, (int)spRetryPolicy);
        }
        public override string GetStorageOptionsDisplayText(string backupSetDirectory)
        {
            // Trimming stops a doubled slash: Host "h/" with Container "/c" gives "h/c".
            return string.Format("{0}/{1}", Host.TrimEnd('/'), Container.TrimStart('/'));
        }
    }
}
