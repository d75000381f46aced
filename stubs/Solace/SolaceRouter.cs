// Part of the stand-in for SolaceSystems.Solclient.Messaging (see Messaging.cs): the in-process
// message router that a broker host name stands for. Whoever plays the broker opens it (Open);
// sessions connect to it by host name. A message goes once to each session that subscribed a
// matching topic: topics are levels split by '/', a level "*" matches any one level and a last
// level ">" matches one or more levels.
using System.Collections.Generic;
using System.Linq;

namespace SolaceSystems.Solclient.Messaging
{
    public class SolaceRouter
    {
        private static readonly Dictionary<string, SolaceRouter> _routers = new Dictionary<string, SolaceRouter>();

        private readonly List<KeyValuePair<string, Session>> _subscriptions = new List<KeyValuePair<string, Session>>();

        private SolaceRouter() { }

        /// <summary> 開啟 (或取得) host 的路由器 </summary>
        public static SolaceRouter Open(string host)
        {
            lock (_routers)
            {
                SolaceRouter router;
                if (!_routers.TryGetValue(host, out router))
                    _routers[host] = router = new SolaceRouter();
                return router;
            }
        }

        internal static SolaceRouter Find(string host)
        {
            lock (_routers)
            {
                SolaceRouter router;
                return _routers.TryGetValue(host, out router) ? router : null;
            }
        }

        internal void Subscribe(Session session, string topic)
        {
            lock (_subscriptions)
                _subscriptions.Add(new KeyValuePair<string, Session>(topic, session));
        }

        internal void Remove(Session session)
        {
            lock (_subscriptions)
                _subscriptions.RemoveAll(s => s.Value == session);
        }

        internal void Route(Message message)
        {
            Session[] targets;
            lock (_subscriptions)
                targets = _subscriptions.Where(s => Matches(s.Key, message.Destination.Name)).Select(s => s.Value).Distinct().ToArray();
            foreach (Session session in targets)
                session.Deliver(message);
        }

        private static bool Matches(string subscription, string topic)
        {
            string[] levels = subscription.Split('/');
            string[] names = topic.Split('/');
            for (int i = 0; i < levels.Length; i++)
            {
                if (levels[i] == ">" && i == levels.Length - 1)
                    return names.Length > i;
                if (i >= names.Length || (levels[i] != "*" && levels[i] != names[i]))
                    return false;
            }
            return levels.Length == names.Length;
        }
    }
}
