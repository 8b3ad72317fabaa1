/*
 * Acts as the plug-in's host from the command line. It sets the environment from the --service
 * flag, builds the definition and collects its registered parts. It then either runs the
 * service-targeted background plug-ins until Enter is pressed or shows the Management Client
 * window. PluginParts.Init calls the definition's Init, and when that method cannot be loaded it
 * builds the same parts itself. The definition is closed last on both paths.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using IonSdsPlugin;
using IonSdsPlugin.Admin;
using IonSdsPlugin.Background;
using VideoOS.Platform;
using VideoOS.Platform.Admin;
using VideoOS.Platform.Background;

namespace IonSdsPluginExample
{
    /// <summary>
    /// Does the host's part for the plug-in: the Management Client (default) or, with --service,
    /// the Event Server. Both use the host configuration file that VIDEOOS_CONFIGURATION names.
    /// </summary>
    public static class Program
    {
        [STAThread]
        public static int Main(string[] args)
        {
            bool service = args.Contains("--service");
            // Set before PluginParts.Init, whose fallback reads it to decide whether the Tools >
            // Options page is added.
            EnvironmentManager.Instance.EnvironmentType = service ? EnvironmentType.Service : EnvironmentType.Administration;
            Console.WriteLine("Host configuration: " + Configuration.FilePath);

            var definition = new IonSdsPluginDefinition();
            PluginParts parts = PluginParts.Init(definition);
            if (service)
            {
                // Only plug-ins that list the Service environment are started, and this same list
                // is closed afterwards.
                List<BackgroundPlugin> running = parts.BackgroundPlugins.Where((b) => b.TargetEnvironments.Contains(EnvironmentType.Service)).ToList();
                foreach (BackgroundPlugin plugin in running)
                {
                    Console.WriteLine("Starting " + plugin.Name);
                    plugin.Init();
                }
                Console.WriteLine("Event Server running; press Enter to stop.");
                Console.ReadLine();
                running.ForEach((plugin) => plugin.Close());
                definition.Close();
                return 0;
            }

            Application.EnableVisualStyles();
            // Run returns when the window closes; WinForms needs the STAThread attribute on Main
            // for its controls.
            Application.Run(new ManagementClientForm(definition, parts));
            definition.Close();
            return 0;
        }
    }

    /// <summary>
    /// The parts that the definition's Init registers for this environment.
    /// </summary>
    public class PluginParts
    {
        public List<ItemNode> ItemNodes { get; private set; }
        public List<ToolsOptionsDialogPlugin> ToolsOptionsDialogPlugins { get; private set; }
        public List<BackgroundPlugin> BackgroundPlugins { get; private set; }

        public static PluginParts Init(IonSdsPluginDefinition definition)
        {
            // A TypeLoadException comes when the runtime compiles Init and cannot load a type it
            // uses; going through CallInit makes that happen inside this try.
            try
            {
                CallInit(definition);
                return new PluginParts
                {
                    ItemNodes = definition.ItemNodes,
                    ToolsOptionsDialogPlugins = definition.ToolsOptionsDialogPlugins,
                    BackgroundPlugins = definition.BackgroundPlugins
                };
            }
            catch (TypeLoadException)
            {
                // Mono cannot load Init, which constructs the Smart Client's WPF side panel plug-in,
                // so the parts are made as Init makes them outside the Smart Client.
                Guid kind = IonSdsPluginDefinition.IonSdsPluginKind;
                var parts = new PluginParts
                {
                    ItemNodes = new List<ItemNode>
                    {
                        new ItemNode(kind, Guid.Empty, "ALTETIX Secure Display Station", IonSdsPluginDefinition.TreeNodeImage, "ALTETIX Secure Display Stations",
                                     IonSdsPluginDefinition.TreeNodeImage, Category.IntegrationPlugins, true, ItemsAllowed.Many, new IonSdsPluginItemManager(kind), null)
                    },
                    ToolsOptionsDialogPlugins = new List<ToolsOptionsDialogPlugin>(),
                    BackgroundPlugins = new List<BackgroundPlugin> { new IonSdsPluginBackgroundPlugin() }
                };
                if (EnvironmentManager.Instance.EnvironmentType == EnvironmentType.Administration)
                    parts.ToolsOptionsDialogPlugins.Add(new IonSdsPluginToolsOptionDialogPlugin());
                return parts;
            }
        }

        /// <summary>
        /// NoInlining keeps any type loading that Init's body needs out of the compile of
        /// PluginParts.Init, so a failure is raised at the call inside its try, where the catch
        /// sees it.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void CallInit(IonSdsPluginDefinition definition)
        {
            definition.Init();
        }
    }
}
