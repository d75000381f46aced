using KWTools.JsonSupport;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Linq;

namespace RegistryKeyRepository
{
    public static class RegistryHelper
    {
        /// <summary>
        /// Keys are cached by path for the life of the process and stay open until Dispose is
        /// called. A cached key is handed out opened again by its name (see Reopen).
        /// </summary>
        private static readonly Dictionary<string, RegistryKey> _REGISTRY_CACHE = new Dictionary<string, RegistryKey>();
        private static readonly object _LOCK = new object();

        private static RegistryKey GetOrCreateKey(string baseKeyPath, RegistryKeyPermissionCheck permission = RegistryKeyPermissionCheck.Default)
        {
            // Try to get sub-key from cache by base key path.
            RegistryKey key;
            // This first lookup also takes the lock: a writer inside the lock can change the
            // dictionary at the same time, which Dictionary does not guard against.
            lock (_LOCK)
            {
                if (_REGISTRY_CACHE.TryGetValue(baseKeyPath, out key))
                {
                    return Reopen(key.Name);
                }
            }

            // Creates sub-key for get value.
            lock (_LOCK)
            {
                // The path is checked again under the lock so two threads cannot both create and
                // cache a key for the same path.
                if (_REGISTRY_CACHE.TryGetValue(baseKeyPath, out key))
                {
                    return Reopen(key.Name);
                }
                // The permission argument only applies when the key is first cached. A later call
                // for the same path gets the cached key whatever permission it asks for.
                key = Registry.CurrentUser.CreateSubKey(baseKeyPath, permission);
                if (key != null)
                {
                    _REGISTRY_CACHE[baseKeyPath] = key;
                }
                // If CreateSubKey returned null, nothing was stored and this indexer throws
                // KeyNotFoundException rather than returning null.
                return Reopen(_REGISTRY_CACHE[baseKeyPath].Name);
            }
        }

        /// <summary>
        /// Opens a current-user key again from the name of one opened before (null stays null).
        /// Under Mono, closing any handle of a path ends every other handle of that path, so a
        /// class that keeps a key for its life keeps the name and opens the key where it is used.
        /// The hive and empty parts (Mono keeps the one left by a path that ends in "\") are dropped.
        /// </summary>
        public static RegistryKey Reopen(string name)
        {
            return name == null ? null : Registry.CurrentUser.CreateSubKey(string.Join(@"\", name.Split(new[] { '\\' }, StringSplitOptions.RemoveEmptyEntries).Skip(1)));
        }

        /// <summary>
        /// Gets the value.
        /// </summary>
        /// <param name="baseKeyPath">The base key path.</param>
        /// <param name="name">The name.</param>
        /// <param name="defaultValue">The default value.</param>
        /// <returns></returns>
        public static string GetValue(string baseKeyPath, string name, string defaultValue = null)
        {
            return GetValue(GetOrCreateKey(baseKeyPath), name, defaultValue);
        }

        /// <summary>
        /// Gets the value from key.
        /// </summary>
        /// <param name="key">The base key.</param>
        /// <param name="name">The name.</param>
        /// <param name="defaultValue">The default value.</param>
        /// <returns></returns>
        public static string GetValue(RegistryKey key, string name, string defaultValue = null)
        {
            // Values of any kind other than string, such as binary, come back as null here instead
            // of throwing.
            return key.GetValue(name, defaultValue) as string;
        }

        /// <summary>
        /// Gets the value by type.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="baseKeyPath">The base key path.</param>
        /// <param name="name">The name.</param>
        /// <param name="defaultValue">The default value.</param>
        /// <returns></returns>
        public static T GetValueByType<T>(string baseKeyPath, string name, T defaultValue = default(T))
        {
            return GetValueByType<T>(GetOrCreateKey(baseKeyPath), name, defaultValue);
        }

        /// <summary>
        /// Gets the value by type.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="key">The base key.</param>
        /// <param name="name">The name.</param>
        /// <param name="defaultValue">The default value.</param>
        /// <returns></returns>
        public static T GetValueByType<T>(RegistryKey key, string name, T defaultValue = default(T))
        {
            // Only NotSupportedException is caught, so other conversion failures such as
            // FormatException reach the caller. A missing value gives defaultValue.
            try
            {
                string value = GetValue(key, name);
                if (value == null) return defaultValue;
                var converter = System.ComponentModel.TypeDescriptor.GetConverter(typeof(T));
                return converter != null ? (T)converter.ConvertFromString(value) : default(T);
            }
            catch (NotSupportedException)
            {
                return default(T);
            }
        }

        /// <summary>
        /// Gets the array value.
        /// </summary>
        /// <param name="baseKeyPath">The base key path.</param>
        /// <param name="name">The name.</param>
        /// <returns></returns>
        public static string[] GetArrayValue(string baseKeyPath, string name)
        {
            return GetArrayValue(GetOrCreateKey(baseKeyPath), name);
        }

        /// <summary>
        /// Gets the array value.
        /// </summary>
        /// <param name="key">The base key.</param>
        /// <param name="name">The name.</param>
        /// <returns></returns>
        public static string[] GetArrayValue(RegistryKey key, string name)
        {
            // CreateSubKey is used on read, so asking for a list that was never saved leaves an
            // empty sub-key behind and returns no items.
            using (var sr = key.CreateSubKey(name))
            {
                return sr.GetValueNames();
            }
        }

        /// <summary>
        /// Gets the dictionary value.
        /// </summary>
        /// <typeparam name="TValue">The type of the value.</typeparam>
        /// <param name="baseKeyPath">The base key path.</param>
        /// <param name="name">The name.</param>
        /// <returns></returns>
        public static IDictionary<string, TValue> GetDictionaryValue<TValue>(string baseKeyPath, string name)
        {
            return GetDictionaryValue<TValue>(GetOrCreateKey(baseKeyPath), name);
        }

        /// <summary>
        /// Gets the dictionary value.
        /// </summary>
        /// <typeparam name="TValue">The type of the value.</typeparam>
        /// <param name="key">The base key.</param>
        /// <param name="name">The name.</param>
        /// <returns></returns>
        public static IDictionary<string, TValue> GetDictionaryValue<TValue>(RegistryKey key, string name)
        {
            var dict = new Dictionary<string, TValue>();
            using (var sr = key.CreateSubKey(name))
            {
                var keys = sr.GetValueNames();
                // Each value's data is read as a string and deserialized on its own. A value
                // written by other code that is not JSON fails at this point.
                foreach (var valueName in keys)
                {
                    string value = sr.GetValue(valueName, "") as string;
                    dict.Add(valueName, JsonHelper.Deserialize<TValue>(value));
                }
            }
            return dict;
        }

        /// <summary>
        /// Gets the value from json.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="baseKeyPath">The base key path.</param>
        /// <param name="name">The name.</param>
        /// <param name="defaulValue">The defaul value.</param>
        /// <returns></returns>
        public static T GetValueFromJson<T>(string baseKeyPath, string name, T defaulValue = default(T))
        {
            return GetValueFromJson<T>(GetOrCreateKey(baseKeyPath), name, defaulValue);
        }

        /// <summary>
        /// Gets the value from json.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="key">The base key.</param>
        /// <param name="name">The name.</param>
        /// <param name="defaulValue">The defaul value.</param>
        /// <returns></returns>
        public static T GetValueFromJson<T>(RegistryKey key, string name, T defaulValue = default(T))
        {
            // A missing value gives defaulValue.
            string value = GetValue(key, name);
            if (value == null) return defaulValue;
            return JsonHelper.Deserialize<T>(value);
        }

        /// <summary>
        /// Sets the value.
        /// </summary>
        /// <param name="baseKeyPath">The base key path.</param>
        /// <param name="name">The name.</param>
        /// <param name="value">The value.</param>
        public static void SetValue(string baseKeyPath, string name, object value)
        {
            SetValue(GetOrCreateKey(baseKeyPath), name, value);
        }

        /// <summary>
        /// The value is written as a string kind, so the registry turns it into text.
        /// </summary>
        public static void SetValue(RegistryKey key, string name, object value)
        {
            key.SetValue(name, value, RegistryValueKind.String);
        }

        /// <summary>
        /// Sets the value.
        /// </summary>
        /// <param name="baseKeyPath">The base key path.</param>
        /// <param name="name">The name.</param>
        /// <param name="value">The value.</param>
        public static void SetValue(string baseKeyPath, string name, string value)
        {
            SetValue(GetOrCreateKey(baseKeyPath), name, value);
        }

        /// <summary>
        /// Sets the value.
        /// </summary>
        /// <param name="key">The base key.</param>
        /// <param name="name">The name.</param>
        /// <param name="value">The value.</param>
        public static void SetValue(RegistryKey key, string name, string value)
        {
            // Null is stored as an empty string because the registry cannot hold a null value.
            key.SetValue(name, value ?? "", RegistryValueKind.String);
        }

        /// <summary>
        /// Sets the value.
        /// </summary>
        /// <param name="baseKeyPath">The base key path.</param>
        /// <param name="name">The name.</param>
        /// <param name="value">The value.</param>
        public static void SetValue(string baseKeyPath, string name, byte[] value)
        {
            SetValue(GetOrCreateKey(baseKeyPath), name, value);
        }

        /// <summary>
        /// Sets the value.
        /// </summary>
        /// <param name="key">The base key.</param>
        /// <param name="name">The name.</param>
        /// <param name="value">The value.</param>
        public static void SetValue(RegistryKey key, string name, byte[] value)
        {
            key.SetValue(name, value, RegistryValueKind.Binary);
        }

        /// <summary>
        /// Sets the array value.
        /// </summary>
        /// <param name="baseKeyPath">The base key path.</param>
        /// <param name="name">The name.</param>
        /// <param name="values">The values.</param>
        public static void SetArrayValue(string baseKeyPath, string name, string[] values)
        {
            SetArrayValue(GetOrCreateKey(baseKeyPath), name, values);
        }

        /// <summary>
        /// Sets the value.
        /// </summary>
        /// <param name="key">The base key.</param>
        /// <param name="name">The name.</param>
        /// <param name="values">The values.</param>
        public static void SetArrayValue(RegistryKey key, string name, string[] values)
        {
            // The existing value names are deleted before the new ones are written, so the sub-key
            // ends up holding exactly the given items. A null array clears it.
            using (var sr = key.CreateSubKey(name))
            {
                var exists = sr.GetValueNames();
                foreach (var ex in exists)
                {
                    sr.DeleteValue(ex);
                }
                if (values != null)
                {
                    foreach (var value in values)
                    {
                        // Each item is stored as a value name with empty data, so duplicate items
                        // merge into one entry.
                        sr.SetValue(value, "");
                    }
                }
            }
        }

        /// <summary>
        /// Sets the dictionary value.
        /// </summary>
        /// <typeparam name="TValue">The type of the t value.</typeparam>
        /// <param name="baseKeyPath">The base key path.</param>
        /// <param name="name">The name.</param>
        /// <param name="values">The values.</param>
        public static void SetDictionaryValue<TValue>(string baseKeyPath, string name, IDictionary<string, TValue> values)
        {
            SetDictionaryValue(GetOrCreateKey(baseKeyPath), name, values);
        }

        /// <summary>
        /// Sets the value.
        /// </summary>
        /// <typeparam name="TValue">The type of the value.</typeparam>
        /// <param name="key">The key.</param>
        /// <param name="name">The name.</param>
        /// <param name="values">The values.</param>
        public static void SetDictionaryValue<TValue>(RegistryKey key, string name, IDictionary<string, TValue> values)
        {
            // The sub-key is wiped before writing, so keys missing from the new dictionary do not
            // remain. Each entry's value is stored as its JSON text.
            using (var sr = key.CreateSubKey(name))
            {
                var exists = sr.GetValueNames();
                foreach (var ex in exists)
                {
                    sr.DeleteValue(ex);
                }
                if (values != null)
                {
                    foreach (var value in values)
                    {
                        string json = JsonHelper.Serialize(value.Value);
                        sr.SetValue(value.Key, json);
                    }
                }
            }
        }

        /// <summary>
        /// Sets the value from json.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="baseKeyPath">The base key path.</param>
        /// <param name="name">The name.</param>
        /// <param name="value">The value.</param>
        public static void SetValueFromJson<T>(string baseKeyPath, string name, T value)
        {
            SetValueFromJson(GetOrCreateKey(baseKeyPath), name, value);
        }

        public static void SetValueFromJson<T>(RegistryKey key, string name, T value)
        {
            var json = JsonHelper.Serialize(value);
            SetValue(key, name, json);
        }

        /// <summary>
        /// Deletes the value.
        /// </summary>
        /// <param name="baseKeyPath">The base key path.</param>
        /// <param name="name">The name.</param>
        public static void DeleteValue(string baseKeyPath, string name)
        {
            DeleteValue(GetOrCreateKey(baseKeyPath), name);
        }

        /// <summary>
        /// Deletes the value.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <param name="name">The name.</param>
        public static void DeleteValue(RegistryKey key, string name)
        {
            // The existence check lets callers delete a missing value without DeleteValue
            // throwing. A value that exists with data of any kind is still removed.
            if (key.GetValue(name) != null)
            {
                key.DeleteValue(name);
            }
        }

        /// <summary>
        /// Deletes a sub key.
        /// </summary>
        /// <param name="baseKeyPath">The base key path.</param>
        /// <param name="subKey">The sub key.</param>
        public static void DeleteSubKey(string baseKeyPath, string subKey)
        {
            DeleteSubKey(GetOrCreateKey(baseKeyPath), subKey);
        }

        /// <summary>
        /// Deletes a sun key.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <param name="subKey">The sub key.</param>
        public static void DeleteSubKey(RegistryKey key, string subKey)
        {
            // Opening the sub-key first means a missing sub-key is skipped quietly. The whole tree
            // below it is removed, not just an empty key. The handle returned by OpenSubKey here
            // is never closed.
            if (key.OpenSubKey(subKey) != null)
            {
                key.DeleteSubKeyTree(subKey);
            }
        }

        /// <summary>
        /// Disposes all sub keys.
        /// </summary>
        public static void Dispose()
        {
            // Every cached key is closed and the cache is emptied, so the next call for any path
            // creates and caches a new key.
            lock (_LOCK)
            {
                foreach (var key in _REGISTRY_CACHE.Values)
                {
                    key.Close();
                }
                _REGISTRY_CACHE.Clear();
            }
        }
    }
}
