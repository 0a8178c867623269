using vBot.Core.Objects;

namespace vBot.Core
{
    /// <summary>
    /// The incoming chat feed: each subscriber, under its own name, gets every chat line with its
    /// sender and channel.
    /// </summary>
    public static class ChatManager
    {
        private static readonly List<(string Name, Action<string, string, ChatType> Handler)> subscribers = new();

        public static void Subscribe(string name, Action<string, string, ChatType> handler)
        {
            lock (subscribers)
                subscribers.Add((name, handler));
        }

        public static void Unsubscribe(string name, Action<string, string, ChatType> handler)
        {
            lock (subscribers)
                subscribers.RemoveAll(s => s.Name == name && s.Handler == handler);
        }

        /// <summary>The bot's own trace lines (skill rotation) go to the debug log.</summary>
        public static void AddChatMessage(string message) => Log.Debug(message);

        /// <summary>Hands a received chat line to every subscriber and fires OnChatMessageReceived (sender, message, type as its byte).</summary>
        public static void Receive(string sender, string message, ChatType type)
        {
            (string Name, Action<string, string, ChatType> Handler)[] current;
            lock (subscribers)
                current = subscribers.ToArray();
            foreach (var subscriber in current)
                subscriber.Handler(sender, message, type);
            Event.EventManager.FireEvent("OnChatMessageReceived", sender, message, (byte)type);
        }
    }
}
