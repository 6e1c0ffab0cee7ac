/*
 * Attributes of the bundle's properties element. The disable flags stay raw strings and are not
 * parsed to bool.
 */
using System.Xml.Serialization;

namespace BootstrapperApplication.Utilities
{
    public class BundleAttributes
    {
        [XmlAttribute("DisplayName")]
        public string DisplayName { get; set; }

        [XmlAttribute("DisableModify")]
        public string DisableModify { get; set; }

        [XmlAttribute("DisableRepair")]
        public string DisableRepair { get; set; }
    }
}
