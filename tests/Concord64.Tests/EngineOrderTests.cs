using System.Linq;
using Core.BaseBroker;
using Core.MCOrderInterface;
using libOrderVerifyApi;
using Xunit;

namespace Concord64.Tests
{
    /// <summary>
    /// The engine's start, connection and orders, through PELRATOR as the start creates it (see
    /// EngineTestBase), over the broker stand-in.
    /// </summary>
    [Collection(nameof(ConnectionParams))]
    public class EngineOrderTests : EngineTestBase
    {
        [Fact]
        public void StartIsRefusedByThePermissionCheckAndConnectsBehindIt()
        {
            CreateEngine();

            OnEngineThread(() => Engine.Start());

            Assert.True(TestWait.Until(() => BrokerStates.Any(s => s.flag == StateFlag.Disconnected && s.message.StartsWith("下單機驗證失敗"))));
            Assert.False(Engine.IsConnected);
            Assert.DoesNotContain(BrokerStates, s => s.flag == StateFlag.Connected);
            Assert.Empty(AccountLists);

            PassCheck();

            Assert.True(TestWait.Until(() => AccountLists.Count == 1));
            Assert.Equal("Concord", AccountLists.Single().broker);
            Assert.Equal(new[] { AccKey }, AccountLists.Single().accounts);
            Assert.True(Engine.IsConnected);
        }
    }
}
