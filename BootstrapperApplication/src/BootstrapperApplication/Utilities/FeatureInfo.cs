/*
 * One feature entry, with Id read from the Package attribute. The two state properties have no
 * attribute, so by default they map to child elements.
 */
using System.Xml.Serialization;

namespace BootstrapperApplication.Utilities
{
    public class FeatureInfo
    {
        [XmlAttribute("Package")]
        public string Id { get; set; }

        public Microsoft.Tools.WindowsInstallerXml.Bootstrapper.FeatureState CurrentState { get; set; }
        public Microsoft.Tools.WindowsInstallerXml.Bootstrapper.FeatureState FutureState { get; set; }
    }
}
