/*
 * Keeps version strings keyed first by server id and then by file type, and stores them as
 * AES-encrypted JSON in versions.bin under the local application data folder. The single instance
 * is created on first access to Instance, and its constructor loads the file. Each SetVersion call
 * then rewrites the whole file through Save. A failed read or decrypt leaves an empty table, and a
 * failed write is swallowed, so callers never see I/O errors from this class.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using Newtonsoft.Json;

namespace ZalroNex.Managers
{
    public class VersionManager
    {
        private static readonly byte[] Key = new byte[32]; // 32 bytes
        private static readonly byte[] Iv = new byte[16]; // 16 bytes

        private static readonly string FolderPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "ZalroNex", "Data");
        private static readonly string FilePath = Path.Combine(FolderPath, "versions.bin");

        private static VersionManager? _instance;
        public static VersionManager Instance => _instance ?? (_instance = new VersionManager());

        /// <summary>
        /// The outer key is the server id and the inner key is the file type. Both use the default
        /// case-sensitive string comparison.
        /// </summary>
        private Dictionary<string, Dictionary<string, string>> _versions = new();

        private VersionManager()
        {
            Load();
        }

        /// <summary>
        /// Returns an empty string when either the server or the file type is unknown, so a missing
        /// entry looks the same as a stored empty version.
        /// </summary>
        public string GetVersion(string serverId, string fileType)
        {
            if (_versions.TryGetValue(serverId, out var serverVersions) &&
                serverVersions.TryGetValue(fileType, out var version))
            {
                return version;
            }
            return string.Empty;
        }

        public void SetVersion(string serverId, string fileType, string version)
        {
            if (!_versions.ContainsKey(serverId))
            {
                _versions[serverId] = new Dictionary<string, string>();
            }
            // Replaces any earlier version for this pair. Save runs on every call, even when the
            // value has not changed.
            _versions[serverId][fileType] = version;
            Save();
        }

        private void Load()
        {
            try
            {
                if (!File.Exists(FilePath))
                {
                    _versions = new Dictionary<string, Dictionary<string, string>>();
                    return;
                }

                var encryptedBytes = File.ReadAllBytes(FilePath);
                var json = Decrypt(encryptedBytes);
                var loaded = JsonConvert.DeserializeObject<Dictionary<string, Dictionary<string, string>>>(json);
                // If the JSON text is "null", it deserializes to null, which is replaced here by
                // an empty table.
                _versions = loaded ?? new Dictionary<string, Dictionary<string, string>>();
            }
            catch
            {
                _versions = new Dictionary<string, Dictionary<string, string>>();
            }
        }

        private void Save()
        {
            try
            {
                if (!Directory.Exists(FolderPath))
                {
                    Directory.CreateDirectory(FolderPath);
                }

                var json = JsonConvert.SerializeObject(_versions);
                var encryptedBytes = Encrypt(json);
                File.WriteAllBytes(FilePath, encryptedBytes);
            }
            catch
            {
                // Silently fail if saving fails
            }
        }

        /// <summary>
        /// Aes.Create defaults to CBC mode with PKCS7 padding, and the StreamWriter writes the text
        /// as UTF-8.
        /// </summary>
        private byte[] Encrypt(string plainText)
        {
            using (var aes = Aes.Create())
            {
                aes.Key = Key;
                aes.IV = Iv;

                using (var encryptor = aes.CreateEncryptor(aes.Key, aes.IV))
                using (var ms = new MemoryStream())
                {
                    using (var cs = new CryptoStream(ms, encryptor, CryptoStreamMode.Write))
                    using (var sw = new StreamWriter(cs))
                    {
                        sw.Write(plainText);
                    }
                    // The inner using blocks dispose the writer and the CryptoStream first, which
                    // writes the final padded block. Calling ToArray inside them would drop that
                    // block.
                    return ms.ToArray();
                }
            }
        }

        /// <summary>
        /// Reverses Encrypt with the same key and IV. A damaged file or bad padding throws here,
        /// and Load catches it.
        /// </summary>
        private string Decrypt(byte[] cipherText)
        {
            using (var aes = Aes.Create())
            {
                aes.Key = Key;
                aes.IV = Iv;

                using (var decryptor = aes.CreateDecryptor(aes.Key, aes.IV))
                using (var ms = new MemoryStream(cipherText))
                using (var cs = new CryptoStream(ms, decryptor, CryptoStreamMode.Read))
                using (var sr = new StreamReader(cs))
                {
                    return sr.ReadToEnd();
                }
            }
        }
    }
}
