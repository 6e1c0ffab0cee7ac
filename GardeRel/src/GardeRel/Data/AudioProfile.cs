/*
 * Pairs a settings engine profile with an icon and a custom flag for binding: Name reads and
 * writes the wrapped NSProfile itself, while the icon is held only in this object, and the setters
 * of both raise PropertyChanged for the views.
 */
using System.ComponentModel;

using NahimicSettingsWPFControls.ProfileControls;

namespace GardeRel.Data
{
    /// <summary>
    /// A settings engine profile with its icon. The name lives in the engine profile.
    /// </summary>
    public class AudioProfile : INotifyPropertyChanged
    {
        private EAudioProfileIcon _iconIndex;

        public event PropertyChangedEventHandler PropertyChanged;

        public AudioProfile(NSProfile nsProfile, EAudioProfileIcon iconIndex, bool isCustom)
        {
            NSAudioProfile = nsProfile;
            _iconIndex = iconIndex;
            IsCustom = isCustom;
        }

        public NSProfile NSAudioProfile { get; private set; }

        /// <summary>
        /// Fixed at construction; no change notice is ever raised for it.
        /// </summary>
        public bool IsCustom { get; private set; }

        public string Name
        {
            get { return NSAudioProfile.Name; }
            set
            {
                NSAudioProfile.Name = value;
                NotifyPropertyChanged("Name");
                // The profile bar binds NSAudioProfile.Name, and NSProfile raises no notice itself.
                NotifyPropertyChanged("NSAudioProfile");
            }
        }

        public EAudioProfileIcon IconIndex
        {
            get { return _iconIndex; }
            set
            {
                // Raised on every set, even when the icon is unchanged.
                _iconIndex = value;
                NotifyPropertyChanged("IconIndex");
            }
        }

        private void NotifyPropertyChanged(string propertyName)
        {
            // The local copy keeps a subscriber that leaves between the null check and the call
            // from causing a null invocation.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
