/*
 * Root object that XmlSerializer builds from the bootstrapper application data file. It holds the
 * bundle properties plus one entry for each package element and each feature element.
 */
using System.Collections.ObjectModel;
using System.Xml.Serialization;

namespace BootstrapperApplication.Utilities
{
    [XmlRoot("BootstrapperApplicationData", Namespace = "http://schemas.microsoft.com/wix/2010/BootstrapperApplicationData", IsNullable = false)]
    public class BundleInfo
    {
        /// <summary>
        /// Both lists are created in the constructor and exposed without setters. XmlSerializer
        /// adds repeated elements to existing get-only collections, so they never start out null.
        /// </summary>
        private Collection<PackageInfo> _packages;
        private Collection<FeatureInfo> _features;

        [XmlElement("WixBundleProperties")]
        public BundleAttributes BundleAttributes { get; set; }

        [XmlElement("WixPackageProperties")]
        public Collection<PackageInfo> Packages
        {
            get
            {
                return _packages;
            }
        }

        [XmlElement("WixPackageFeatureInfo")]
        public Collection<FeatureInfo> Features
        {
            get
            {
                return _features;
            }
        }

        public BundleInfo()
        {
            _packages = new Collection<PackageInfo>();
            _features = new Collection<FeatureInfo>();
        }
    }
}
