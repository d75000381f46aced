/*
 * Round-trips values through RegistryHelper under a new subkey of HKCU\Software\Concord64Tests for
 * each test. Plain strings, string arrays and JSON-serialized objects are written and then read
 * back. Values that were never written read as the caller's default, both through the static
 * helper and through a small ARegistryRepository subclass rooted at the same key. Dispose calls
 * RegistryHelper.Dispose first and then deletes the whole subkey tree.
 */
using System;
using System.Collections.Generic;
using Microsoft.Win32;
using RegistryKeyRepository;
using Xunit;

namespace Concord64.Tests
{
    public class RegistryHelperTests : IDisposable
    {
        private const string Root = @"Software\Concord64Tests";
        /// <summary>
        /// The "N" format gives 32 hex digits with no hyphens, so the name is one path segment.
        /// xUnit builds a new instance for each test, so each test writes under a key of its own.
        /// </summary>
        private readonly string _name = Guid.NewGuid().ToString("N");
        private string KeyPath => Root + @"\" + _name;

        public class Sample
        {
            public string Account { get; set; }
            public List<int> Ids { get; set; }
        }

        [Fact]
        public void WritesAndReadsBackAValueAnArrayAndAJsonObject()
        {
            RegistryHelper.SetValue(KeyPath, "Host", "tradeapi.local");
            RegistryHelper.SetArrayValue(KeyPath, "Symbols", new[] { "TXF", "MXF" });
            RegistryHelper.SetValueFromJson(KeyPath, "Sample", new Sample { Account = "F001", Ids = new List<int> { 1, 2 } });

            // Each value is read back from the same key and name that it was written to.
            Assert.Equal("tradeapi.local", RegistryHelper.GetValue(KeyPath, "Host"));
            Assert.Equal(new[] { "TXF", "MXF" }, RegistryHelper.GetArrayValue(KeyPath, "Symbols"));
            var sample = RegistryHelper.GetValueFromJson<Sample>(KeyPath, "Sample");
            Assert.Equal("F001", sample.Account);
            Assert.Equal(new[] { 1, 2 }, sample.Ids);

            RegistryHelper.DeleteValue(KeyPath, "Host");
            // Once the value is deleted, the read gives null rather than an empty string.
            Assert.Null(RegistryHelper.GetValue(KeyPath, "Host"));
        }

        /// <summary>
        /// Public wrappers, so the test can call the base class's typed getters on a repository
        /// rooted at KeyPath.
        /// </summary>
        private class Repository : ARegistryRepository
        {
            public Repository(string root) : base(root) { }
            public T ByType<T>(string name, T defaultValue) { return GetValueByType(name, defaultValue); }
            public T FromJson<T>(string name, T defaultValue) { return GetValueFromJson(name, defaultValue); }
        }

        [Fact]
        public void AValueNeverSavedReadsAsTheCallersDefault()
        {
            var sample = new Sample { Account = "F001" };
            Assert.Equal(30, RegistryHelper.GetValueByType(KeyPath, "Seconds", 30));
            Assert.True(RegistryHelper.GetValueByType(KeyPath, "Enable", true));
            // Assert.Same, not Equal: the default object itself comes back, not an equal copy.
            Assert.Same(sample, RegistryHelper.GetValueFromJson(KeyPath, "Sample", sample));

            var repository = new Repository(KeyPath);
            Assert.Equal(30, repository.ByType("Seconds", 30));
            Assert.Same(sample, repository.FromJson("Sample", sample));

            // Stored as the string "5". GetValueByType converts it to int, so 5 replaces the
            // default 30 on both paths.
            RegistryHelper.SetValue(KeyPath, "Seconds", "5");
            Assert.Equal(5, RegistryHelper.GetValueByType(KeyPath, "Seconds", 30));
            Assert.Equal(5, repository.ByType("Seconds", 30));
        }

        public void Dispose()
        {
            RegistryHelper.Dispose();
            // The false argument means a key that was never created doesn't throw here.
            Registry.CurrentUser.DeleteSubKeyTree(KeyPath, false);
        }
    }
}
