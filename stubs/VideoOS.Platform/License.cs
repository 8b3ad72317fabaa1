// Stand-in for the host's licence service (VideoOS.Platform SDK of the video management system).
// The licence server is not here: GetLicense always answers that there is no licence. Reserved
// licence information is kept in the host configuration file beside the items.
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Xml.Linq;

namespace VideoOS.Platform.License
{
    public class LicenseItem
    {
    }

    public class LicenseInformation
    {
        public enum CounterMethodEnum
        {
            Count
        }

        public Guid PluginId { get; set; }
        public string Name { get; set; }
        public string LicenseType { get; set; }
        public int Counter { get; set; }
        public CounterMethodEnum CounterMethod { get; set; }
        public DateTime Expire { get; set; }
        public string CustomData { get; set; }
        public bool TrialMode { get; set; }
        public Collection<LicenseItem> ItemIdentifications { get; set; } = new Collection<LicenseItem>();

        public LicenseInformation Clone()
        {
            var clone = (LicenseInformation)MemberwiseClone();
            clone.ItemIdentifications = new Collection<LicenseItem>(ItemIdentifications.ToList());
            return clone;
        }
    }

    public class LicenseManager
    {
        public ReservedLicenseManager ReservedLicenseManager { get; } = new ReservedLicenseManager();

        /// <summary>
        /// The licence server's answer: no licence is activated for any plug-in.
        /// </summary>
        public LicenseInformation GetLicense(Guid pluginId, string licenseType)
        {
            return null;
        }
    }

    public class ReservedLicenseManager
    {
        public LicenseInformation GetLicenseInformation(Guid pluginId, string licenseType)
        {
            XElement stored = Configuration.Load().Element("licenses")?.Elements("license")
                .FirstOrDefault((l) => (Guid)l.Attribute("plugin") == pluginId && (string)l.Attribute("type") == licenseType);
            if (stored == null)
                return null;
            return new LicenseInformation
            {
                PluginId = pluginId,
                LicenseType = licenseType,
                Name = (string)stored.Attribute("name"),
                Counter = (int)stored.Attribute("counter"),
                Expire = ((DateTime)stored.Attribute("expire")).ToUniversalTime(),
                CustomData = (string)stored.Attribute("custom"),
                TrialMode = (bool)stored.Attribute("trial")
            };
        }

        public void SaveLicenseInformation(LicenseInformation license)
        {
            Configuration.Change((root) =>
            {
                XElement section = Configuration.Section(root, "licenses");
                section.Elements("license").Where((l) => (Guid)l.Attribute("plugin") == license.PluginId && (string)l.Attribute("type") == license.LicenseType).Remove();
                section.Add(new XElement("license",
                    new XAttribute("plugin", license.PluginId), new XAttribute("type", license.LicenseType), new XAttribute("name", license.Name ?? ""),
                    new XAttribute("counter", license.Counter), new XAttribute("expire", license.Expire), new XAttribute("custom", license.CustomData ?? ""),
                    new XAttribute("trial", license.TrialMode)));
            });
        }
    }
}
