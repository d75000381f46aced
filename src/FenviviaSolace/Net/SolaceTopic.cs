/*
 * Parses a '/'-separated topic string once into a singly linked chain of levels and keeps the
 * original string for sending and display. The implicit conversion lets methods that take a
 * SolaceTopic accept a plain string.
 */
namespace FenviviaSolace.Net
{
    /// <summary>
    /// 以 '/' 分層的主題: Head 為第一層, 每層的 Child 為下一層 (最後一層的 Child 為 null)
    /// </summary>
    public class SolaceTopic
    {
        public SolaceTopic(string topic)
        {
            OriginalTopicString = topic;
            string[] names = topic.Split('/');
            // The chain is built from the last level backwards, each new level pointing at the
            // previous Head: "a/b/c" gives a → b → c → null.
            for (int i = names.Length - 1; i >= 0; i--)
            {
                Head = new SolaceTopicLevel(names[i], Head);
            }
        }

        public string OriginalTopicString { get; }

        public SolaceTopicLevel Head { get; }

        public static implicit operator SolaceTopic(string topic) => new SolaceTopic(topic);

        public override string ToString() => OriginalTopicString;
    }

    /// <summary>
    /// 主題的一層
    /// </summary>
    public class SolaceTopicLevel
    {
        public SolaceTopicLevel(string name, SolaceTopicLevel child)
        {
            Name = name;
            Child = child;
        }

        public string Name { get; }

        public SolaceTopicLevel Child { get; }
    }
}
