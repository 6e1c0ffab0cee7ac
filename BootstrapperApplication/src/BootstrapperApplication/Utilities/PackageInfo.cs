/*
 * One package entry: the serializer fills the string attributes, while the state, flag and feature
 * members carry no XML attribute. Only FutureState raises PropertyChanged, so a bound view sees
 * changes to it but not to the other members.
 */
using System.Collections.ObjectModel;
using System.Xml.Serialization;
using System.ComponentModel;

namespace BootstrapperApplication.Utilities
{
    public class PackageInfo : global::BootstrapperApplication.Helpers.NotifyPropertyChanged
    {
        [XmlAttribute("Package")]
        public string Id { get; set; }

        [XmlAttribute("DisplayName")]
        public string DisplayName { get; set; }

        [XmlAttribute("Description")]
        public string Description { get; set; }

        [XmlAttribute("InstallCondition")]
        public string InstallCondition { get; set; }

        [XmlAttribute("DisplayInternalUI")]
        public string DisplayInternalUI { get; set; }

        public Microsoft.Tools.WindowsInstallerXml.Bootstrapper.PackageState CurrentState { get; set; }

        /// <summary>
        /// Every set of FutureState raises PropertyChanged, even when the value is unchanged.
        /// </summary>
        private Microsoft.Tools.WindowsInstallerXml.Bootstrapper.RequestState _futureState;
        public Microsoft.Tools.WindowsInstallerXml.Bootstrapper.RequestState FutureState {
            get
            {
                return _futureState;
            }
            set
            {
                _futureState = value;
                OnPropertyChanged("FutureState");
            }
        }
        public bool Installable { get; set; }

        public bool ContainsFeatures { get; set; }

        /// <summary>
        /// Features has no initializer, so it is null on a new instance.
        /// </summary>
        public Collection<FeatureInfo> Features { get; set; }
    }
}
