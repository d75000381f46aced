/*
 * Holds one broker connection's latest state flag and display text, and raises
 * OnBrokerConnectStateChanged each time SetState records a new one. The broker name and login are
 * read live from the broker and fall back to empty text when no broker is set.
 */
using Core.BaseBroker;

namespace Core.Setting.BrokerConnect
{
    /// <summary>
    /// 一個券商連線的目前狀態, as the engine reports it through BaseSetting.SetBrokerConnectState.
    /// </summary>
    public class BrokerConnectState
    {
        public delegate void BrokerConnectStateChangedEvent(BrokerConnectState state, StateFlag flag);
        public event BrokerConnectStateChangedEvent OnBrokerConnectStateChanged;

        public BrokerConnectState(string brokerKey, BaseBroker.BaseBroker broker)
        {
            BrokerKey = brokerKey;
            Broker = broker;
        }

        public BaseBroker.BaseBroker Broker { get; private set; }
        public string BrokerKey { get; private set; }
        public string BrokerName
        {
            get { return Broker?.BrokerDesc ?? ""; }
        }
        public string ConnectID
        {
            get { return Broker?.ConnectID ?? ""; }
        }
        public StateFlag ConnectStateFlag { get; private set; }
        /// <summary>
        /// Empty until the first SetState call.
        /// </summary>
        public string State { get; private set; } = "";

        public void SetState(StateFlag flag, string message)
        {
            ConnectStateFlag = flag;
            // A flag X with no message shows just "X"; with message m it shows "X: m".
            State = string.IsNullOrEmpty(message) ? flag.ToString() : flag + ": " + message;
            // Raised after both fields are updated, so handlers read the new values.
            OnBrokerConnectStateChanged?.Invoke(this, flag);
        }
    }
}
