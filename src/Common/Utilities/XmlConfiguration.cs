using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace ElteLix.ManagedPrintServices.Client.Agent.Common.Utilities
{
    /// <summary>
    /// The values of an XML configuration file such as the registration key file
    /// (&lt;PSS&gt;&lt;OPT NAME="value" .../&gt;&lt;/PSS&gt;): each attribute of the file's elements, by name.
    /// </summary>
    public static class XmlConfiguration
    {
        private static readonly Dictionary<string, string> Values = new Dictionary<string, string>();

        public static void LoadAndApplyConfigurationFile(string filename)
        {
            var document = XDocument.Load(filename);
            lock (Values)
            {
                Values.Clear();
                foreach (var attribute in document.Descendants().SelectMany(element => element.Attributes()))
                {
                    Values[attribute.Name.LocalName] = attribute.Value;
                }
            }
        }

        public static string GetValueAsString(string name)
        {
            lock (Values)
            {
                return Values.TryGetValue(name, out string value) ? value : null;
            }
        }
    }
}
