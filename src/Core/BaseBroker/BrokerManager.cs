using ExtLib.TypeExt;
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace Core.BaseBroker
{
    /// <summary>
    /// 可用 Broker 類別的登錄表. The plug-in registers its broker types; the settings list them by
    /// Name and create the chosen one by that name.
    /// </summary>
    public class BrokerManager
    {
        /// <summary>
        /// A registered broker type. Name is the type's Description text (as BaseBroker.BrokerDesc)
        /// or, without one, the type name.
        /// </summary>
        public class BrokerTypeInfo
        {
            public BrokerTypeInfo(Type type)
            {
                Type = type;
                var desc = type.GetAttribute<DescriptionAttribute>(false);
                Name = (desc != null) ? desc.Description : type.Name;
            }

            public string Name { get; private set; }
            public Type Type { get; private set; }
        }

        public static BrokerManager Manager { get; } = new BrokerManager();

        private readonly List<BrokerTypeInfo> _futureTypeInfos = new List<BrokerTypeInfo>();
        private readonly List<BrokerTypeInfo> _stockTypeInfos = new List<BrokerTypeInfo>();

        public IEnumerable<BrokerTypeInfo> FutureTypeInfos
        {
            get { return _futureTypeInfos; }
        }

        public IEnumerable<BrokerTypeInfo> StockTypeInfos
        {
            get { return _stockTypeInfos; }
        }

        public void RegisterFutureBroker(Type brokerType)
        {
            _futureTypeInfos.Add(new BrokerTypeInfo(brokerType));
        }

        /// <summary>
        /// 以 Name 建立 Broker (future types first). Returns null for a name that is not registered.
        /// </summary>
        public BaseBroker CreateBrokerInstance(string brokerName)
        {
            var info = _futureTypeInfos.Find(o => o.Name == brokerName) ?? _stockTypeInfos.Find(o => o.Name == brokerName);
            if (info == null) return null;
            return (BaseBroker)Activator.CreateInstance(info.Type);
        }
    }
}
