/*
 * Stores settings as values under a current-user registry key that the constructor creates from a
 * root path. Derived classes use the protected members to read and write the values. Plain values
 * are stored as strings or binary data. String arrays are stored as the value names of a subkey,
 * dictionaries as one JSON value per entry in a subkey, and other objects as JSON strings. The key
 * is held only by its name and reopened through RegistryHelper.Reopen whenever _currentReg is
 * read.
 */
using KWTools.JsonSupport;
using Microsoft.Win32;
using PropertyMapping;
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace RegistryKeyRepository
{
    /// <summary>
    /// Represents the abstract base class registry repositories.
    /// </summary>
    public abstract class ARegistryRepository
    {
        // The key is kept by its name and opened where it is used (see RegistryHelper.Reopen).
        private string _currentRegName;
        /// <summary>
        /// Each read opens a new key from the stored name. Assigning keeps only the key's Name, so
        /// assigning null makes later reads return null.
        /// </summary>
        private RegistryKey _currentReg { get { return RegistryHelper.Reopen(_currentRegName); } set { _currentRegName = value?.Name; } }
        public string RegistryKeyRoot { get; private set; }

        public ARegistryRepository(string root)
        {
            RegistryKeyRoot = root;
            // Opens or creates the root under HKEY_CURRENT_USER with read-write access to the
            // whole subtree; the setter keeps just its name.
            _currentReg = Registry.CurrentUser.CreateSubKey(root, RegistryKeyPermissionCheck.ReadWriteSubTree);
        }

        /// <summary>
        /// Each read of _currentReg here opens the key again by name, so Close acts on a newly
        /// opened handle; the finally clears the stored name.
        /// </summary>
        ~ARegistryRepository()
        {
            try
            {
                if (_currentReg != null)
                {
                    _currentReg.Close();
                }
            }
            finally
            {
                _currentReg = null;
            }
        }

        /// <summary>
        /// Save settings as current objects.
        /// </summary>
        /// <typeparam name="TInput">The type of the t input.</typeparam>
        /// <param name="input">The input.</param>
        public void SaveFrom<TInput>(TInput input)
        {
            PropertyMapper.CopyTo<TInput, ARegistryRepository>(input, this);
        }

        /// <summary>
        /// Clones the current settings to anothor new object.
        /// </summary>
        /// <typeparam name="TOutput">The type of the t output.</typeparam>
        /// <returns></returns>
        public TOutput CloneTo<TOutput>()
            where TOutput : new()
        {
            return PropertyMapper.From<TOutput>(this);
        }

        protected void SetValue(string name, object value)
        {
            // Written as a string-kind value whatever the runtime type of value.
            _currentReg.SetValue(name, value, RegistryValueKind.String);
        }

        protected void SetValue(string name, string value)
        {
            // A null value is written as an empty string, so a later GetValue returns "" rather
            // than its defaultValue.
            _currentReg.SetValue(name, value ?? "", RegistryValueKind.String);
        }

        protected void SetValue(string name, byte[] value)
        {
            _currentReg.SetValue(name, value, RegistryValueKind.Binary);
        }

        /// <summary>
        /// Every existing value in the subkey is deleted first, so afterwards it holds exactly the
        /// given names, each with empty data. For example, {"a","b"} leaves values named a and b. A
        /// null array leaves the subkey empty.
        /// </summary>
        protected void SetValue(string name, string[] values)
        {
            using (var sr = _currentReg.CreateSubKey(name))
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
                        sr.SetValue(value, "");
                    }
                }
            }
        }

        /// <summary>
        /// Clears the subkey in the same way, then writes each entry as a value named by its key,
        /// holding the JSON of its value.
        /// </summary>
        protected void SetValue<TValue>(string name, IDictionary<string, TValue> values)
        {
            using (var sr = _currentReg.CreateSubKey(name))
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

        protected void SetValueToJson<T>(string name, T value)
        {
            var json = JsonHelper.Serialize(value);
            SetValue(name, json);
        }

        protected string GetValue(string name, string defaultValue = null)
        {
            return _currentReg.GetValue(name, defaultValue) as string;
        }

        /// <summary>
        /// A missing value gives defaultValue. A NotSupportedException yields default(T), not
        /// defaultValue.
        /// </summary>
        protected T GetValueByType<T>(string name, T defaultValue = default(T))
        {
            try
            {
                string value = GetValue(name, null);
                if (value == null) return defaultValue;
                var converter = TypeDescriptor.GetConverter(typeof(T));
                // With no converter for T the result is default(T), not defaultValue.
                return converter != null ? (T)converter.ConvertFromString(value) : default(T);
            }
            catch (NotSupportedException)
            {
                return default(T);
            }
        }

        protected string[] GetArrayValue(string name)
        {
            // CreateSubKey creates the subkey when it is missing, so an absent array reads as an
            // empty array rather than null.
            using (var sr = _currentReg.CreateSubKey(name))
            {
                return sr.GetValueNames();
            }
        }

        protected IDictionary<string, TValue> GetDictionaryValue<TValue>(string name)
        {
            var dict = new Dictionary<string, TValue>();
            using (var sr = _currentReg.CreateSubKey(name))
            {
                var keys = sr.GetValueNames();
                foreach (var key in keys)
                {
                    // A value stored with a non-string kind becomes null here before it is
                    // deserialized.
                    string value = sr.GetValue(key, "") as string;
                    dict.Add(key, JsonHelper.Deserialize<TValue>(value));
                }
            }
            return dict;
        }

        protected T GetValueFromJson<T>(string name, T defaulValue = default(T))
        {
            string value = GetValue(name);
            // Only a missing value gives defaulValue; an empty stored string still goes to
            // Deserialize.
            if (value == null) return defaulValue;
            return JsonHelper.Deserialize<T>(value);
        }
    }
}
