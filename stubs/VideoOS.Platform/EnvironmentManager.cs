// Stand-in for the host's environment service (VideoOS.Platform SDK of the video management
// system): which host program runs the plug-in, an in-process message bus, the log (one line on
// the console each) and the licence manager. It is not the host.
using System;
using System.Collections.Generic;
using System.Linq;
using VideoOS.Platform.License;
using VideoOS.Platform.Messaging;

namespace VideoOS.Platform
{
    /// <summary>
    /// The host program: Management Client, Event Server or Smart Client.
    /// </summary>
    public enum EnvironmentType
    {
        Administration,
        Service,
        SmartClient
    }

    public delegate object MessageReceiver(Message message, FQID destination, FQID sender);

    public class EnvironmentManager
    {
        private readonly object _lock = new object();
        private readonly List<KeyValuePair<MessageReceiver, MessageIdFilter>> _receivers = new List<KeyValuePair<MessageReceiver, MessageIdFilter>>();

        public static EnvironmentManager Instance { get; } = new EnvironmentManager();

        public EnvironmentType EnvironmentType { get; set; } = EnvironmentType.Administration;

        public LicenseManager LicenseManager { get; } = new LicenseManager();

        public object RegisterReceiver(MessageReceiver receiver, MessageIdFilter filter)
        {
            var registration = new KeyValuePair<MessageReceiver, MessageIdFilter>(receiver, filter);
            lock (_lock)
                _receivers.Add(registration);
            if (filter.MessageId == MessageId.Server.ConfigurationChangedIndication)
                Configuration.WatchItems();
            return registration;
        }

        public void UnRegisterReceiver(object registration)
        {
            lock (_lock)
                _receivers.RemoveAll((r) => r.Equals(registration));
        }

        /// <summary>
        /// Hands the message to every receiver whose filter takes its id, on the caller's thread.
        /// </summary>
        public void SendMessage(Message message)
        {
            List<MessageReceiver> receivers;
            lock (_lock)
                receivers = _receivers.Where((r) => r.Value.MessageId == message.MessageId).Select((r) => r.Key).ToList();
            foreach (MessageReceiver receiver in receivers)
                receiver(message, null, null);
        }

        public void Log(bool isError, string source, string text)
        {
            Console.WriteLine($"{DateTime.Now:yyyy-MM-dd HH:mm:ss} {(isError ? "ERROR" : "INFO ")} [{source}] {text}");
        }
    }
}

namespace VideoOS.Platform.Messaging
{
    public class Message
    {
        public Message(string messageId, object data)
        {
            MessageId = messageId;
            Data = data;
        }

        public string MessageId { get; }
        public object Data { get; }
    }

    public class MessageIdFilter
    {
        public MessageIdFilter(string messageId)
        {
            MessageId = messageId;
        }

        public string MessageId { get; }
    }

    public static class MessageId
    {
        public static class Server
        {
            /// <summary>
            /// Sent when an item of the configuration was saved or deleted.
            /// </summary>
            public const string ConfigurationChangedIndication = "Server.ConfigurationChangedIndication";
        }

        public static class System
        {
            public const string LicenseChangedIndication = "System.LicenseChangedIndication";
        }
    }
}

// Namespaces that the plug-in imports and takes nothing from; a namespace needs a type to exist.
namespace VideoOS.Platform.Data
{
    internal static class NamespaceMarker
    {
    }
}

namespace VideoOS.Platform.EnvironmentManagement
{
    internal static class NamespaceMarker
    {
    }
}
