using System;
using Core.GlobalData;
using libOBDERAApi;
using libOrderVerifyApi;
using Microsoft.Win32;
using Xunit;

namespace Concord64.Tests
{
    [Collection("ConnectionParams")]
    public class OrderVerifyApiTests : IDisposable
    {
        private readonly string _keyPath = @"Software\Concord64Tests\" + Guid.NewGuid().ToString("N");
        private readonly string _savedRoot = ConnectionParams.RegistryRoot;

        public OrderVerifyApiTests()
        {
            ConnectionParams.RegistryRoot = _keyPath + @"\DataFeeds";
        }

        public void Dispose()
        {
            ConnectionParams.RegistryRoot = _savedRoot;
            Registry.CurrentUser.DeleteSubKeyTree(_keyPath, false);
        }

        [Fact]
        public void TheRefusingStandInAnswersALogonWithNoPermissionForTheIDAsked()
        {
            GlobalData.GetInstance().ApplicationRegPath = _keyPath;
            new ConnectionParams { Account = "DF001", Pws = "pw" }.SaveToStorage(EnBrokerage.General);
            var api = new OrderVerifyApi(EnBrokerage.General, "engine key");
            var answered = new System.Threading.ManualResetEventSlim();
            string account = null, arkId = null;
            int state = 0;
            api.OnLogonState += (acct, pass, brokerNo, iState, msg) => { account = acct; arkId = brokerNo; state = iState; answered.Set(); };

            Assert.True(api.FunLogon("ORDER_CH"));

            Assert.True(answered.Wait(10000));
            Assert.Equal(30, state);
            Assert.Equal("ORDER_CH", arkId);
            Assert.Equal("DF001", account);
        }

        [Fact]
        public void ConnectionParamsAreSavedAndLoadedPerBrokerage()
        {
            Assert.Null(ConnectionParams.LoadFromStorage(EnBrokerage.Fenvivia_Web));
            new ConnectionParams { Account = "A1", Pws = "P1", BrokerUserID = "B1" }.SaveToStorage(EnBrokerage.Fenvivia_Web);

            var loaded = ConnectionParams.LoadFromStorage(EnBrokerage.Fenvivia_Web);

            Assert.Equal(new[] { "A1", "P1", "B1" }, new[] { loaded.Account, loaded.Pws, loaded.BrokerUserID });
            Assert.Null(ConnectionParams.LoadFromStorage(EnBrokerage.General));
        }

        [Fact]
        public void OBDERAApiRefusesAWrongAllowKey()
        {
            Assert.Throws<ArgumentException>(() => new OBDERAApi("wrong"));
        }
    }
}
