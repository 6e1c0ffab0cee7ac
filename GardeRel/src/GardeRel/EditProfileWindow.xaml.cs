/*
 * Creates a new audio profile or renames and re-icons the current one, depending on the mode flag
 * given to the constructor. The selector's CurrentProfile is captured on construction; in edit
 * mode the name box is prefilled and the icon radio button matching the profile's icon is checked.
 * OK finds the checked icon button and either duplicates the captured profile into a new one,
 * registers it with the selector and exports it, or updates the existing profile's name and icon
 * and stores the icon. IsIconSelected tracks whether an icon has been chosen, for binding.
 */
namespace GardeRel
{
    using System;
    using System.ComponentModel;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Media.Animation;

    using NahimicSettingsControlLib;
    using NahimicSettingsWPFControls;
    using NahimicSettingsWPFControls.ProfileControls;
    using GardeRel.Data;


    /// <summary>
    /// Interaction logic for EditProfileWindow.xaml
    /// </summary>
    public partial class EditProfileWindow : Window, INotifyPropertyChanged
    {

        public event PropertyChangedEventHandler PropertyChanged;

        private bool _isIconSelected;
        public bool IsIconSelected
        {
            get
            {
                return _isIconSelected;
            }
            // Raises PropertyChanged on every assignment, even when the value is unchanged.
            set
            {
                _isIconSelected = value;
                NotifyPropertyChanged("IsIconSelected");
            }
        }
        private void NotifyPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        private HorizontalProfileSelector _horizontalProfileSelector = null;
        private bool _isEditMode = false;
        /// <summary>
        /// Captured once in the constructor; both the duplicate source and the profile edited in
        /// edit mode come from here, not from a later CurrentProfile.
        /// </summary>
        private AudioProfile _currentaudioprofile = null;

        public EditProfileWindow(HorizontalProfileSelector hps, bool isEditMode)
        {
            InitializeComponent();
            _horizontalProfileSelector = hps;
            _isEditMode = isEditMode;
            _currentaudioprofile = hps.CurrentProfile;

            this.IsIconSelected = false;
            ProfileNameTextBox.Focus();

            if (_isEditMode)
            {
                ProfileNameTextBox.Text = _currentaudioprofile.Name;
                ProfileNameTextBox.CaretIndex = ProfileNameTextBox.Text.Length;

                foreach (var item in this.IconGrid.Children)
                {
                    var rb = item as RadioButton;
                    // A button is checked only when its Name equals the enum member name of the
                    // profile's IconIndex; if none matches, no icon is preselected and
                    // IsIconSelected stays false.
                    if (rb != null && rb.Name == _currentaudioprofile.IconIndex.ToString())
                    {
                        rb.IsChecked = true;
                        this.IsIconSelected = true;
                        break;
                    }
                }
            }
        }

        private void Header_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            Closing -= Window_Closing;
            // Cancels this close and fades opacity to zero over 0.2 seconds; unsubscribing first
            // lets the Close from the animation's Completed handler finish instead of being
            // cancelled again.
            e.Cancel = true;

            var ani = new DoubleAnimation(0, TimeSpan.FromSeconds(0.2));
            ani.Completed += (s, _) => this.Close();
            this.BeginAnimation(UIElement.OpacityProperty, ani);

        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            RadioButton selectedbutton = null;
            // Takes the first checked radio button in IconGrid; it stays null when none is
            // checked, which later maps to the fallback icon.
            foreach (var child in IconGrid.Children)
            {
                var rb = child as RadioButton;
                if (rb != null)
                {
                    if (rb.IsChecked == true)
                    {
                        selectedbutton = rb;
                        break;
                    }
                }
            }

            {

                if (!_isEditMode)
                {
                    AudioProfile newap;
                    if (selectedbutton != null)
                    {
                        newap = CreateNewProfile(selectedbutton.Name);
                    }
                    else
                    {
                        newap = CreateNewProfile("");
                    }
                    // The new profile is added to the list, applied to the default application and
                    // made current, in that order, before its file is written.
                    _horizontalProfileSelector.ApplicationProfiles.Add(newap);
                    _horizontalProfileSelector.DefaultApplication.SetProfile(newap.NSAudioProfile.INSProfile);
                    _horizontalProfileSelector.CurrentProfile = newap;
                    // The export path is the temp profile folder plus the profile ID with an .npx
                    // extension.
                    string exportFile = AppSettings.tempProfileFolderPath + "\\" + newap.NSAudioProfile.ID + ".npx";
                    Storage.ExportAudioProfile(newap, exportFile);
                }
                else
                {
                    // Edit mode changes the existing object in place; only the icon is passed to
                    // Storage here, the new name is just assigned.
                    _currentaudioprofile.Name = ProfileNameTextBox.Text;
                    _currentaudioprofile.IconIndex = ConvertIconNameToEAudioProfileIcon(selectedbutton != null ? selectedbutton.Name : "");

                    Storage.SetIconIndex(_currentaudioprofile);
                }

                Close();
            }
        }

        private AudioProfile CreateNewProfile(string IconSelected)
        {
            INSProfile nsp;

            // The new profile starts as a duplicate of the profile captured when the window
            // opened, then takes the typed name.
            NahimicSettingsControl.s_NahimicSettings.DuplicateProfile(_currentaudioprofile.NSAudioProfile.ID, out nsp);
            nsp.SetName(ProfileNameTextBox.Text);

            EAudioProfileIcon icon = ConvertIconNameToEAudioProfileIcon(IconSelected);

            return new AudioProfile(new NSProfile(nsp), icon, true);
        }
        private EAudioProfileIcon ConvertIconNameToEAudioProfileIcon(string iconname)
        {
            EAudioProfileIcon icon;

            //use default icon if failure to convert
            if (Enum.TryParse(iconname, out icon))
            {
                return icon;
            }

            // The enum's count member serves as the fallback value; for example the empty name
            // used when no button is checked lands here.
            return EAudioProfileIcon.EAudioProfileIcon_enum_count;

        }

        private void NotifySelection_Click(object sender, RoutedEventArgs e)
        {
            // Only the first icon click changes the flag, so repeated clicks raise no further
            // notifications.
            if (IsIconSelected == false)
            {
                IsIconSelected = true;
            }
        }
    }
}
