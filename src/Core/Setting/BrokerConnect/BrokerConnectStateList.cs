using System.Collections.Concurrent;
using Core.BaseBroker;

namespace Core.Setting.BrokerConnect
{
    /// <summary>
    /// 連線狀態清單, keyed by BrokerKey. OnStateChange tells the state forms of a new or changed
    /// connection; it may be raised on any thread.
    /// </summary>
    public class BrokerConnectStateList : ConcurrentDictionary<string, BrokerConnectState>
    {
        public delegate void StateChangeEvent(BrokerConnectState state);
        public event StateChangeEvent OnStateChange;

        public void AddBrokerConnect(string key, BaseBroker.BaseBroker broker)
        {
            var state = new BrokerConnectState(key, broker);
            this[key] = state;
            OnStateChange?.Invoke(state);
        }

        public void SetState(string key, StateFlag flag, string message)
        {
            BrokerConnectState state;
            if (TryGetValue(key, out state))
            {
                state.SetState(flag, message);
                OnStateChange?.Invoke(state);
            }
        }
    }
}
