// Stand-in for Plugin.SecureStorage: CrossSecureStorage.Current keeps its keys in a file in the app's data
// folder on the device (Environment.SpecialFolder.Personal), so they last from one start to the next.
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace Plugin.SecureStorage
{
    public static class CrossSecureStorage
    {
        public static SecureStorageImplementation Current { get; } = new SecureStorageImplementation();
    }

    public class SecureStorageImplementation
    {
        // Set by the Android head at start; the phone's keystore would guard the values with it.
        public static string StoragePassword { get; set; }

        static string StoreFile => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "securestorage.json");

        Dictionary<string, string> Load()
        {
            return File.Exists(StoreFile)
                ? JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(StoreFile))
                : new Dictionary<string, string>();
        }

        public bool HasKey(string key) => Load().ContainsKey(key);

        public string GetValue(string key, string defaultValue = null)
        {
            return Load().TryGetValue(key, out var value) ? value : defaultValue;
        }

        public bool SetValue(string key, string value)
        {
            lock (this)
            {
                var values = Load();
                values[key] = value;
                Directory.CreateDirectory(Path.GetDirectoryName(StoreFile));
                File.WriteAllText(StoreFile, JsonConvert.SerializeObject(values));
            }
            return true;
        }
    }
}
