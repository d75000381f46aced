using System;
using System.IO;
using System.Linq;
using Core.BaseBroker;
using Core.BaseImplMCTP.OEM;
using Core.Setting;
using Core.Setting.BrokerConnect;
using DalteZa;
using KWTools.JsonSupport;
using libOrderVerifyApi;
using Microsoft.Win32;
using Xunit;

namespace Concord64.Tests
{
    /// <summary>
    /// The host login (DalteZa): the DRM check refuses; what a passed login saves is read back by the
    /// settings and by ConnectionParams. The login's registry places come from the OEMDefaultData
    /// that the test login builds (its own keys, deleted afterwards); ConnectionParams' root is
    /// pointed at the test's key (the same collection as OrderVerifyApiTests, which does too).
    /// </summary>
    [Collection("ConnectionParams")]
    public class BrokerLoginTests : IDisposable
    {
        private readonly string _keyPath = @"Software\Concord64Tests\Login_" + Guid.NewGuid().ToString("N");
        private readonly string _savedRoot = ConnectionParams.RegistryRoot;
        private readonly string _logDir = Path.Combine(Path.GetTempPath(), "Concord64Tests_" + Guid.NewGuid().ToString("N"));

        /// <summary> ConcordBrokerLogin with its own OEMDefaultData under the test's key </summary>
        private class TestLogin : ConcordBrokerLogin
        {
            private readonly string _root;

            public TestLogin(string root)
            {
                _root = root;
            }

            protected override OEMDefaultData GenOEMDefaultData()
            {
                OEMDefaultData d = base.GenOEMDefaultData();
                return new OEMDefaultData(d.BrokerType, _root, _root + @"\TraderServer", d.OrderExe, d.OrderExeUrl
                    , d.OrderSdkFileName, d.OrderSdkUrl, d.DataFeedsSdkFileName, d.DataFeedsSdkUrl, d.BrokerWeb);
            }

            public OEMLoginInfo Reply(string acct, string pwd, string reply)
            {
                return CreateOEMLoginInfo(acct, pwd, reply.Split('|'));
            }
        }

        public BrokerLoginTests()
        {
            ConnectionParams.RegistryRoot = _keyPath + @"\DataFeeds";
        }

        public void Dispose()
        {
            ConnectionParams.RegistryRoot = _savedRoot;
            Registry.CurrentUser.DeleteSubKeyTree(_keyPath, false);
            if (Directory.Exists(_logDir)) Directory.Delete(_logDir, true);
        }

        [Fact]
        public void WithTheDrmCheckRefusingTheLoginGivesNoLoginButAMessage()
        {
            // No certificate for the ID on this machine: the signature is refused before any call.
            OEMLoginInfo info = new ConcordBrokerLogin().GetOEMLoginInformation("Z123456789", "pwd");

            Assert.False(info.HasInfo);
            Assert.StartsWith("簽章失敗[999]", info.ServerMsg);
        }

        [Fact]
        public void WhatALoginSavesIsReadBackByTheFutureSettingAndConnectionParams()
        {
            var login = new TestLogin(_keyPath);
            string futures = _keyPath + @"\TraderServer\" + SettingType.Futures;
            // An earlier login of this broker (with its time jobs) and another broker's connection
            var earlier = new BrokerConnectInformationList
            {
                new BrokerConnectInformation { Broker = "其他期貨", ConnectID = "X1", Enable = true },
                new BrokerConnectInformation { Broker = "康和期貨", ConnectID = "OLD", ConnectPwd = "old", TimeJobs = "0830~1400" },
            };
            using (var key = Registry.CurrentUser.CreateSubKey(futures)) key.SetValue("Connect", JsonHelper.Serialize(earlier));

            // What KwayLogin does after a passed login
            OEMLoginInfo info = login.Reply("A123456789", "pw1", "SUCCESS|LIC001");
            login.SaveFutureBrokerConnectParam(info.BrokerAcct, info.BrokerPwd, "tradeapi.broker.example", "", "");
            login.SetFutureParts(true);
            login.SaveLoginInfoForDF(info);

            var setting = new FutureSetting(MCKind.TraderServer, _keyPath + @"\TraderServer", "測試", _logDir);
            try
            {
                Assert.Equal(new[] { "其他期貨", "康和期貨" }, setting.BrokerConnectInformations.Select(o => o.Broker));
                BrokerConnectInformation concord = setting.BrokerConnectInformations[1];
                Assert.Equal(new[] { "A123456789", "pw1", "tradeapi.broker.example", "0830~1400" }, new[] { concord.ConnectID, concord.ConnectPwd, concord.ConnectHost, concord.TimeJobs });
                Assert.True(concord.Enable);
                Assert.True(setting.BrokerConnectInformations[0].Enable);
            }
            finally
            {
                setting.Dispose();
            }
            ConnectionParams dataFeed = ConnectionParams.LoadFromStorage(EnBrokerage.General);
            Assert.Equal(new[] { "A123456789", "pw1", "A123456789" }, new[] { dataFeed.Account, dataFeed.Pws, dataFeed.BrokerUserID });
        }

        [Fact]
        public void APassedReplyGivesTheLicenceAndAsksForTheUpdatesItNames()
        {
            var login = new TestLogin(_keyPath);

            OEMLoginInfo plain = login.Reply("A123456789", "pw1", "SUCCESS|LIC001");
            Assert.Equal(new[] { "A123456789", "LIC001", "A123456789", "pw1" }, new[] { plain.MCUser, plain.LicenceCode, plain.BrokerAcct, plain.BrokerPwd });
            Assert.False(plain.NeedUpdateComponent);

            // No component is installed here: a newer version is suggested or needed, an older one is not
            OEMLoginInfo suggest = login.Reply("A1", "p", "SUCCESS|L|DF,1.0,Suggest|MC,1.0,NeedOld");
            Assert.True(suggest.NeedUpdateComponent);
            Assert.False(suggest.NeedUpdateFource);

            OEMLoginInfo force = login.Reply("A1", "p", "SUCCESS|L|BK,2.1,NeedNew");
            Assert.True(force.NeedUpdateComponent);
            Assert.True(force.NeedUpdateFource);
        }
    }
}
