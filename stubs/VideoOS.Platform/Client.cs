// Stand-in for the Smart Client part of the host's plug-in SDK (VideoOS.Platform): the WPF base
// controls, the side panel and view item plug-ins and the view of the operator. They hold no
// Smart Client logic; the Smart Client is not here.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Controls;

namespace VideoOS.Platform
{
    /// <summary>
    /// A Smart Client view: its tile rectangles and, in the same order, its view items.
    /// </summary>
    public class ViewAndLayoutItem : Item
    {
        public ViewAndLayoutItem(FQID fqid, string name, Rectangle[] layout, List<Item> viewItems) : base(fqid, name)
        {
            Layout = layout;
            _children = viewItems;
        }

        public Rectangle[] Layout { get; }
    }
}

namespace VideoOS.Platform.Client
{
    public class SidePanelWpfUserControl : UserControl
    {
        public virtual void Init()
        {
        }

        public virtual void Close()
        {
        }
    }

    public class ViewItemWpfUserControl : UserControl
    {
        public virtual void Init()
        {
        }

        public virtual void Close()
        {
        }
    }

    public class PropertiesWpfUserControl : UserControl
    {
        public virtual void Init()
        {
        }

        public virtual void Close()
        {
        }
    }

    public abstract class SidePanelPlugin
    {
        public abstract Guid Id { get; }
        public abstract string Name { get; }
        public abstract void Init();
        public abstract void Close();
        public abstract SidePanelWpfUserControl GenerateWpfUserControl();
    }

    public abstract class ViewItemPlugin
    {
        public abstract Guid Id { get; }
        public abstract string Name { get; }
        public abstract System.Drawing.Image Icon { get; }
        public abstract void Init();
        public abstract void Close();
        public abstract ViewItemManager GenerateViewItemManager();
    }

    /// <summary>
    /// One view item's properties, kept by the Smart Client with the view.
    /// </summary>
    public class ViewItemManager
    {
        private readonly Dictionary<string, string> _properties = new Dictionary<string, string>();

        public string GetProperty(string key) => _properties.TryGetValue(key, out string value) ? value : null;

        public void SetProperty(string key, string value) => _properties[key] = value;

        /// <summary>
        /// The Smart Client keeps the properties with the view; here they stay in memory.
        /// </summary>
        public void SaveProperties()
        {
        }

        public virtual void PropertiesLoaded()
        {
        }

        public virtual ViewItemWpfUserControl GenerateViewItemWpfUserControl() => null;

        public virtual PropertiesWpfUserControl GeneratePropertiesWpfUserControl() => null;
    }

    public class SettingsPanelPlugin
    {
    }

    public class WorkSpacePlugin
    {
    }

    public class ViewItemToolbarPlugin
    {
    }

    public class WorkSpaceToolbarPlugin
    {
    }

    public class ViewLayout
    {
    }
}
