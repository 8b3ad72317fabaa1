// Stand-in for the host's configuration service (VideoOS.Platform SDK of the video management
// system). It keeps plug-in items, options and reserved licences in one XML file, whose path the
// environment variable VIDEOOS_CONFIGURATION gives, so that two host processes share them. It is
// not the host's management server. Once a receiver listens for ConfigurationChangedIndication, it
// polls the file each second and sends that message when another process changed the items.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml;
using System.Xml.Linq;
using VideoOS.Platform.Messaging;

namespace VideoOS.Platform
{
    public class ServerId
    {
        public ServerId(string serverScheme, string serverHostname, int serverport)
        {
            ServerScheme = serverScheme;
            ServerHostname = serverHostname;
            Serverport = serverport;
        }

        public string ServerScheme { get; }
        public string ServerHostname { get; }
        public int Serverport { get; }
    }

    public class FQID
    {
        public FQID(ServerId serverId, Guid objectId, Guid kind)
        {
            ServerId = serverId;
            ObjectId = objectId;
            Kind = kind;
        }

        public ServerId ServerId { get; }
        public Guid ObjectId { get; }
        public Guid Kind { get; }
    }

    public static class Kind
    {
        public static readonly Guid Camera = new Guid("5135BA21-F1DC-4321-806A-6CE2017343C0");
    }

    /// <summary>
    /// A configuration item: stored plug-in items, and the folders and views that hold others.
    /// </summary>
    public class Item
    {
        internal List<Item> _children = new List<Item>();

        public Item(FQID fqid, string name)
        {
            FQID = fqid;
            Name = name;
        }

        public FQID FQID { get; }
        public string Name { get; set; }
        public Dictionary<string, string> Properties { get; } = new Dictionary<string, string>();

        public List<Item> GetChildren() => new List<Item>(_children);

        public List<Item> GetChildrenSorted() => _children.OrderBy((item) => item.Name, StringComparer.CurrentCultureIgnoreCase).ToList();
    }

    public class Configuration
    {
        public const string FileVariable = "VIDEOOS_CONFIGURATION";

        private static readonly object _fileLock = new object();
        private static string _seenItems;
        private static Timer _itemsWatch;

        public static Configuration Instance { get; } = new Configuration();

        /// <summary>
        /// This stub always answers "localhost", while the SDK's property gives the name of the
        /// management server that the host is signed in to.
        /// </summary>
        public string ServerName => "localhost";

        /// <summary>
        /// This stub gives a fixed server identity with empty object and kind ids, while the SDK's
        /// property gives the FQID of the management server that the host is signed in to.
        /// </summary>
        public FQID ServerFQID { get; } = new FQID(new ServerId("http", "localhost", 80), Guid.Empty, Guid.Empty);

        public static string FilePath => Environment.GetEnvironmentVariable(FileVariable) ?? Path.Combine(Path.GetTempPath(), "VideoOS.Platform.configuration.xml");

        #region The file

        internal static XElement Load()
        {
            lock (_fileLock)
            {
                return File.Exists(FilePath) ? XElement.Load(FilePath) : new XElement("configuration");
            }
        }

        /// <summary>
        /// Reads the file, lets the change act on it and writes it back, all under one lock.
        /// </summary>
        internal static void Change(Action<XElement> change)
        {
            lock (_fileLock)
            {
                XElement root = Load();
                change(root);
                root.Save(FilePath);
                _seenItems = ItemsText(root);
            }
        }

        private static string ItemsText(XElement root) => string.Concat(root.Elements("items").Elements());

        /// <summary>
        /// Starts polling the file for items that another process saved or deleted.
        /// </summary>
        internal static void WatchItems()
        {
            lock (_fileLock)
            {
                if (_itemsWatch != null)
                    return;
                _seenItems = ItemsText(Load());
                _itemsWatch = new Timer((state) =>
                {
                    lock (_fileLock)
                    {
                        try
                        {
                            string items = ItemsText(Load());
                            if (items == _seenItems)
                                return;
                            _seenItems = items;
                        }
                        catch (Exception e) when (e is IOException || e is XmlException)
                        {
                            return; // the other process is writing; read again at the next tick
                        }
                    }
                    EnvironmentManager.Instance.SendMessage(new Message(MessageId.Server.ConfigurationChangedIndication, null));
                }, null, 1000, 1000);
            }
        }

        internal static XElement Section(XElement root, string name)
        {
            XElement section = root.Element(name);
            if (section == null)
            {
                section = new XElement(name);
                root.Add(section);
            }
            return section;
        }

        #endregion

        #region Items

        private static Item ToItem(XElement stored)
        {
            var item = new Item(new FQID(Instance.ServerFQID.ServerId, (Guid)stored.Attribute("id"), (Guid)stored.Attribute("kind")), (string)stored.Attribute("name"));
            foreach (XElement property in stored.Elements("property"))
                item.Properties[(string)property.Attribute("key")] = (string)property.Attribute("value");
            return item;
        }

        private static IEnumerable<XElement> StoredItems(Guid? pluginId, Guid kind) =>
            Load().Element("items")?.Elements("item").Where((i) => (Guid)i.Attribute("kind") == kind && (pluginId == null || (Guid)i.Attribute("plugin") == pluginId))
            ?? Enumerable.Empty<XElement>();

        /// <summary>
        /// This stub ignores parentItem and returns every stored item of the plug-in and kind. The
        /// SDK returns only the items under the given parent.
        /// </summary>
        public List<Item> GetItemConfigurations(Guid pluginId, Item parentItem, Guid kind) => StoredItems(pluginId, kind).Select(ToItem).ToList();

        public Item GetItemConfiguration(Guid pluginId, Guid kind, Guid id) => GetItemConfigurations(pluginId, null, kind).FirstOrDefault((i) => i.FQID.ObjectId == id);

        /// <summary>
        /// Only items that a plug-in saved to the file are found here, so a standard item such as a
        /// camera (Kind.Camera) gives null. The SDK's GetItem also finds the system's own items.
        /// </summary>
        public Item GetItem(Guid id, Guid kind) => StoredItems(null, kind).Select(ToItem).FirstOrDefault((i) => i.FQID.ObjectId == id);

        /// <summary>
        /// One top folder whose children are the stored items of the kind, sorted by name.
        /// </summary>
        public List<Item> GetItemsByKindSorted(Guid kind)
        {
            // Kinds that no plug-in stored, such as cameras, give one empty folder in this stub.
            // The SDK lists the system's items of that kind.
            var folder = new Item(new FQID(ServerFQID.ServerId, kind, kind), "Folder");
            folder._children = StoredItems(null, kind).Select(ToItem).OrderBy((i) => i.Name, StringComparer.CurrentCultureIgnoreCase).ToList();
            return new List<Item> { folder };
        }

        private static void RemoveItem(XElement root, Guid id) => Section(root, "items").Elements("item").Where((i) => (Guid)i.Attribute("id") == id).Remove();

        public void SaveItemConfiguration(Guid pluginId, Item item)
        {
            Change((root) =>
            {
                RemoveItem(root, item.FQID.ObjectId);
                Section(root, "items").Add(new XElement("item",
                    new XAttribute("plugin", pluginId), new XAttribute("kind", item.FQID.Kind), new XAttribute("id", item.FQID.ObjectId), new XAttribute("name", item.Name ?? ""),
                    item.Properties.Select((p) => new XElement("property", new XAttribute("key", p.Key), new XAttribute("value", p.Value ?? "")))));
            });
            EnvironmentManager.Instance.SendMessage(new Message(MessageId.Server.ConfigurationChangedIndication, item.FQID));
        }

        public void DeleteItemConfiguration(Guid pluginId, Item item)
        {
            Change((root) => RemoveItem(root, item.FQID.ObjectId));
            EnvironmentManager.Instance.SendMessage(new Message(MessageId.Server.ConfigurationChangedIndication, item.FQID));
        }

        /// <summary>
        /// The items are read from the file at every call, so there is nothing to refresh.
        /// </summary>
        public void RefreshConfiguration(Guid kind)
        {
        }

        #endregion

        #region Options

        public XmlNode GetOptionsConfiguration(Guid id, bool isClient)
        {
            XElement option = Load().Element("options")?.Elements("option")
                .FirstOrDefault((o) => (Guid)o.Attribute("id") == id && (bool)o.Attribute("client") == isClient);
            if (option == null || option.FirstNode == null)
                return null;
            var document = new XmlDocument();
            document.LoadXml(option.Elements().First().ToString());
            return document.DocumentElement;
        }

        public void SaveOptionsConfiguration(Guid id, bool isClient, XmlNode options)
        {
            Change((root) =>
            {
                XElement section = Section(root, "options");
                section.Elements("option").Where((o) => (Guid)o.Attribute("id") == id && (bool)o.Attribute("client") == isClient).Remove();
                section.Add(new XElement("option", new XAttribute("id", id), new XAttribute("client", isClient), XElement.Parse(options.OuterXml)));
            });
        }

        #endregion
    }
}
