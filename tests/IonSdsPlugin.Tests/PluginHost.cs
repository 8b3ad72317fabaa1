using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using IonDevice;
using IonSdsPlugin.Admin;
using VideoOS.Platform;
using Xunit;

namespace IonSdsPlugin.Tests
{
    /// <summary>
    /// The host's part for the tests: a host configuration file of their own, and the device
    /// stand-in on 127.0.0.1:80, where the plug-in connects for HTTP.
    /// </summary>
    public sealed class PluginHost : IDisposable
    {
        public DeviceServer Device { get; }

        public PluginHost()
        {
            Environment.SetEnvironmentVariable(Configuration.FileVariable, Path.Combine(Path.GetTempPath(), "ionsds-tests-" + Guid.NewGuid() + ".xml"));
            Device = new DeviceServer(80);
            Device.Start();
        }

        /// <summary>
        /// Empties the host configuration and sets the host program.
        /// </summary>
        public void Reset(EnvironmentType environment)
        {
            File.Delete(Configuration.FilePath);
            EnvironmentManager.Instance.EnvironmentType = environment;
        }

        /// <summary>
        /// The item manager as the definition's Init makes it.
        /// </summary>
        public static IonSdsPluginItemManager NewItemManager() => new IonSdsPluginItemManager(IonSdsPluginDefinition.IonSdsPluginKind);

        public static Item NewItem(IonSdsPluginItemManager manager, string name, string address, string displayOutputCount)
        {
            Item item = manager.CreateItem(null, new FQID(Configuration.Instance.ServerFQID.ServerId, Guid.NewGuid(), IonSdsPluginDefinition.IonSdsPluginKind));
            item.Name = name;
            item.Properties["IPAddress"] = address;
            item.Properties["Protocol"] = "HTTP";
            item.Properties["Username"] = "admin";
            item.Properties["Password"] = "admin";
            item.Properties["DisplayOutputCount"] = displayOutputCount;
            Configuration.Instance.SaveItemConfiguration(IonSdsPluginDefinition.IonSdsPluginPluginId, item);
            return item;
        }

        /// <summary>
        /// Shows the item manager's panel in a window, as the Management Client does.
        /// </summary>
        public static Form Show(Control panel)
        {
            var form = new Form { Width = 700, Height = 900 };
            form.Controls.Add(panel);
            form.Show();
            return form;
        }

        public static T Find<T>(Control panel, string name) where T : Control => (T)panel.Controls.Find(name, true).Single();

        /// <summary>
        /// Runs the action and closes each message box it opens; returns their count.
        /// </summary>
        public static int ClosingMessageBoxes(Action action)
        {
            var known = new HashSet<Form>(Application.OpenForms.Cast<Form>());
            int closed = 0;
            var timer = new Timer { Interval = 100 };
            timer.Tick += (s, e) =>
            {
                foreach (Form box in Application.OpenForms.Cast<Form>().Where((f) => !known.Contains(f)).ToList())
                {
                    closed++;
                    box.Close();
                }
            };
            timer.Start();
            try
            {
                action();
            }
            finally
            {
                timer.Dispose();
            }
            return closed;
        }

        public void Dispose()
        {
            Device.Stop();
            File.Delete(Configuration.FilePath);
        }
    }

    [CollectionDefinition("plugin")]
    public class PluginCollection : ICollectionFixture<PluginHost>
    {
    }
}
