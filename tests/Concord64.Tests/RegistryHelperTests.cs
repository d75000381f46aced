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

            Assert.Equal("tradeapi.local", RegistryHelper.GetValue(KeyPath, "Host"));
            Assert.Equal(new[] { "TXF", "MXF" }, RegistryHelper.GetArrayValue(KeyPath, "Symbols"));
            var sample = RegistryHelper.GetValueFromJson<Sample>(KeyPath, "Sample");
            Assert.Equal("F001", sample.Account);
            Assert.Equal(new[] { 1, 2 }, sample.Ids);

            RegistryHelper.DeleteValue(KeyPath, "Host");
            Assert.Null(RegistryHelper.GetValue(KeyPath, "Host"));
        }

        public void Dispose()
        {
            RegistryHelper.Dispose();
            Registry.CurrentUser.DeleteSubKeyTree(KeyPath, false);
        }
    }
}
