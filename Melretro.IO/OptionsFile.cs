/*
 * Loads a text file of key and value lines, split at the first space or tab, into a
 * case-insensitive map in which each key keeps every value it was given, in file order. Read is
 * the only way to get an instance, because the constructor is private. Once Read returns, the
 * lookup methods and the Options enumeration only read the map. They return an empty string or an
 * empty array for keys that never appeared.
 */
using Melretro.SQLsafe.Shared;
namespace Melretro.IO
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Text;

    public sealed class OptionsFile
    {
        /// <summary>
        /// Shared zero-length result that GetAll returns for unknown keys, so callers always get a
        /// non-null array without a new allocation each time.
        /// </summary>
        private static readonly string[] empty = new string[0];
        /// <summary>
        /// Keys compare with OrdinalIgnoreCase, so "Server" and "server" lines add to the same
        /// list.
        /// </summary>
        private readonly Dictionary<string, List<string>> settings = new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);

        private OptionsFile()
        {
        }

        public bool Contains(string option)
        {
            return settings.ContainsKey(option);
        }

        public string GetFirst(string option)
        {
            if (settings.ContainsKey(option))
            {
                List<string> values = settings[option];
                if (values.Count > 0)
                {
                    return values[0];
                }
            }
            return string.Empty;
        }

        public string GetLast(string option)
        {
            if (settings.ContainsKey(option))
            {
                List<string> values = settings[option];
                if (values.Count > 0)
                {
                    return values[values.Count - 1];
                }
            }
            return string.Empty;
        }

        public string[] GetAll(string option)
        {
            if (settings.ContainsKey(option))
            {
                // ToArray returns a copy, so changes to the returned array do not reach the stored
                // list.
                return settings[option].ToArray();
            }
            return empty;
        }

        public IEnumerable<KeyValuePair<string, string>> Options
        {
            get
            {
                // Lazily flattens the map: a key with two values yields two pairs that share the
                // key.
                foreach (KeyValuePair<string, List<string>> kv in settings)
                {
                    foreach (string value in kv.Value)
                    {
                        yield return new KeyValuePair<string, string>(kv.Key, value);
                    }
                }
            }
        }

        public static OptionsFile Read(string filename)
        {
            ArgumentHelper.AssertNotNullOrEmpty(filename, "filename");
            OptionsFile optionsFile = new OptionsFile();
            // UTF-8 is the fallback, and the true argument lets a byte order mark at the start of
            // the file choose the encoding instead.
            using (StreamReader sr = new StreamReader(filename,  Encoding.GetEncoding ("UTF-8") ,true))
            {
                string line = sr.ReadLine();
                while (line != null)
                {
                    line = line.Trim();
                    int sep = line.IndexOfAny(new char[] { ' ', '\t' });
                    // After Trim the last character is never whitespace, so this test only skips
                    // lines with no space or tab, blank lines among them. Example: "tcpport
                    // 1500" gives sep 7, key "tcpport", and the remaining "  1500" trimmed to
                    // "1500".
                    if (sep > -1 && sep < (line.Length - 1))
                    {
                        string key = line.Substring(0, sep);
                        string value = line.Substring(sep + 1, line.Length - sep - 1).Trim();
                        if (optionsFile.settings.ContainsKey(key))
                        {
                            optionsFile.settings[key].Add(value);
                        }
                        else
                        {
                            optionsFile.settings[key] = new List<string>(1);
                            optionsFile.settings[key].Add(value);
                        }
                    }
                    line = sr.ReadLine();
                }
            }
            return optionsFile;
        }
    }
}
