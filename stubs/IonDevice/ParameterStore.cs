// Stand-in for the configuration store of an ALTETIX Secure Display Station (SDS), the device
// that the ION API client talks to. It holds the parameters that the client and the plug-in read
// and write; it is not the device's firmware.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace IonDevice
{
    /// <summary>
    /// One attribute of a component; a sub-component's name is "view_1.tile_1".
    /// </summary>
    public class Parameter
    {
        public string Component { get; set; }
        public string Name { get; set; }
        public string Value { get; set; }
        public string PossibleValues { get; set; }

        public string FullName => Component + "." + Name;
    }

    /// <summary>
    /// The parameters as made at start, as saved and as they are now.
    /// </summary>
    public class ParameterStore
    {
        public const int ViewCount = 16;
        public const int TileCount = 16;
        public const int DatasourceCount = 48;

        private const string c_Bool = "True,False";

        private readonly object m_Lock = new object();
        private readonly List<Parameter> m_Parameters = new List<Parameter>();
        private readonly Dictionary<string, Parameter> m_ByName = new Dictionary<string, Parameter>();
        private readonly Dictionary<string, string> m_StartValues = new Dictionary<string, string>();
        private readonly Dictionary<string, string> m_SavedValues = new Dictionary<string, string>();

        public ParameterStore(string model, string serialNumber, string firmwareVersion, int displayOutputCount)
        {
            Add("system", "model", model);
            Add("system", "serialnum", serialNumber);
            Add("system", "firmwareversion", firmwareVersion);
            Add("displayoutputmanager", "displayoutputcount", displayOutputCount.ToString());
            for (int output = 1; output <= displayOutputCount; output++)
            {
                Add($"displayoutput_{output}", "connected", "True", c_Bool);
                Add($"displayoutput_{output}", "selectedview", output.ToString());
            }
            for (int view = 1; view <= ViewCount; view++)
            {
                Add($"view_{view}", "name", "");
                Add($"view_{view}", "tilelayout", "2x2", "1x1,2x2,3x3,4x4,custom");
                Add($"view_{view}", "customtilelayout", "");
                for (int tile = 1; tile <= TileCount; tile++)
                    Add($"view_{view}.tile_{tile}", "datasource", "-1");
            }
            for (int source = 1; source <= DatasourceCount; source++)
            {
                string component = $"datasource_{source}";
                Add(component, "name", "");
                Add(component, "enabled", "False", c_Bool);
                Add(component, "datatype", "videoonvif", "videoonvif,videomilestone");
                Add(component, "rtspstreammode", "unicast", "unicast,multicast");
                Add(component, "username", "");
                Add(component, "password", "");
                Add(component, "sourceuri", "");
                Add(component, "decodingpriority", "3", "1,2,3");
                Add(component, "ptzenabled", "False", c_Bool);
                Add(component, "httpport", "80");
                Add(component, "profiletoken", "");
                Add(component, "ptztoken", "");
                Add(component, "host", "");
                Add(component, "streamaddress", "");
                Add(component, "streamport", "0");
            }

            foreach (Parameter parameter in m_Parameters)
            {
                m_StartValues[parameter.FullName] = parameter.Value;
                m_SavedValues[parameter.FullName] = parameter.Value;
            }
        }

        private void Add(string component, string name, string value, string possibleValues = null)
        {
            var parameter = new Parameter { Component = component, Name = name, Value = value, PossibleValues = possibleValues };
            m_Parameters.Add(parameter);
            m_ByName[parameter.FullName] = parameter;
        }

        public string this[string fullName]
        {
            get
            {
                lock (m_Lock)
                    return m_ByName.TryGetValue(fullName, out Parameter parameter) ? parameter.Value : null;
            }
        }

        /// <summary>
        /// The parameters that match the filter: "*", or a comma list of names or name prefixes.
        /// </summary>
        public List<Parameter> Select(string filter)
        {
            var prefixes = (filter ?? "*").Split(',').Select((f) => f.Trim().TrimEnd('*')).ToList();
            lock (m_Lock)
            {
                return m_Parameters
                    .Where((p) => prefixes.Any((prefix) => prefix == "" || p.FullName.StartsWith(prefix)))
                    .Select((p) => new Parameter { Component = p.Component, Name = p.Name, Value = p.Value, PossibleValues = p.PossibleValues })
                    .ToList();
            }
        }

        /// <summary>
        /// The paramlist body: top components with their attributes, sub-components nested in them.
        /// </summary>
        public XElement ToXml(List<Parameter> parameters)
        {
            var paramList = new XElement("paramlist");
            var components = new Dictionary<string, XElement>();
            foreach (Parameter parameter in parameters)
            {
                var attribute = new XElement("attribute", new XAttribute("name", parameter.Name), parameter.Value);
                if (parameter.PossibleValues != null)
                {
                    attribute.Add(new XAttribute("possiblevalues", parameter.PossibleValues));
                    attribute.Add(new XAttribute("possiblevalueseparator", ","));
                }
                GetAttributes(paramList, components, parameter.Component).Add(attribute);
            }
            return paramList;
        }

        private static XElement GetAttributes(XElement root, Dictionary<string, XElement> components, string componentName)
        {
            if (!components.TryGetValue(componentName, out XElement attributes))
            {
                int dot = componentName.IndexOf('.');
                XElement parent = dot < 0 ? root : GetAttributes(root, components, componentName.Substring(0, dot)).Parent;
                attributes = new XElement("attributes");
                parent.Add(new XElement("component", new XAttribute("name", dot < 0 ? componentName : componentName.Substring(dot + 1)), attributes));
                components[componentName] = attributes;
            }
            return attributes;
        }

        /// <summary>
        /// Applies a setparams body. All values are checked first; on an unknown name or a value
        /// outside the possible values nothing changes and the error names the attribute.
        /// </summary>
        public List<Parameter> Set(XElement body, out string error)
        {
            var changes = new List<Parameter>();
            error = null;
            lock (m_Lock)
            {
                foreach (XElement attribute in body.Descendants("attribute"))
                {
                    var componentNames = attribute.Ancestors("component").Reverse().Select((c) => (string)c.Attribute("name"));
                    string fullName = string.Join(".", componentNames) + "." + (string)attribute.Attribute("name");
                    if (!m_ByName.TryGetValue(fullName, out Parameter parameter))
                    {
                        error = "unknown parameter " + fullName;
                        return new List<Parameter>();
                    }
                    if (parameter.PossibleValues != null && !parameter.PossibleValues.Split(',').Contains(attribute.Value))
                    {
                        error = "invalid value for " + fullName;
                        return new List<Parameter>();
                    }
                    changes.Add(new Parameter { Component = parameter.Component, Name = parameter.Name, Value = attribute.Value });
                }
                foreach (Parameter change in changes)
                    m_ByName[change.FullName].Value = change.Value;
            }
            return changes;
        }

        public void Save()
        {
            lock (m_Lock)
                foreach (Parameter parameter in m_Parameters)
                    m_SavedValues[parameter.FullName] = parameter.Value;
        }

        public void Reload()
        {
            lock (m_Lock)
                foreach (Parameter parameter in m_Parameters)
                    parameter.Value = m_SavedValues[parameter.FullName];
        }

        public void Reset()
        {
            lock (m_Lock)
                foreach (Parameter parameter in m_Parameters)
                {
                    parameter.Value = m_StartValues[parameter.FullName];
                    m_SavedValues[parameter.FullName] = parameter.Value;
                }
        }
    }
}
