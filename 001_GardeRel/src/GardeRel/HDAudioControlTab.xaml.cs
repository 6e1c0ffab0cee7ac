/*
 * Hosts the launchpad tab: three radio buttons pick one of three pad configurations held by a
 * LaunchpadConfigManager, and a slide-in panel edits the settings of one audio pad. CurrentConfig
 * forwards to the manager's SelectedConfig and raises PropertyChanged so bindings follow the
 * selection. The config manager exists from construction, but the mouse capture manager is created
 * only in Loaded, and Initialize and Uninitialize are paired with Loaded and Unloaded. Opening the
 * settings panel enters mouse capture. Closing it runs in the capture manager's Exited handler,
 * whichever path called Exit.
 */
using GardeRel.Data;
using System;
using System.ComponentModel;
using System.Drawing.Imaging;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;

namespace GardeRel
{
    /// <summary>
    /// Interaction logic for HDAudioControlTab.xaml
    /// </summary>
    public partial class HDAudioControlTab : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// 
        /// Configuration
        /// 
        /// </summary>
#region Configuration
        
        LaunchpadConfigManager _configManager;
        /// <summary>
        /// Created in UserControl_Loaded, not in the constructor, so the settings-panel handlers
        /// and HandleWindowActivated need Loaded to have run first.
        /// </summary>
        MouseCaptureManager _mouseCaptureManager;

        public HDAudioControlTab()
        {
            InitializeComponent();
            // The manager receives this control, and its SelectedConfig is the single store behind
            // CurrentConfig.
            _configManager = new LaunchpadConfigManager(this);
        }

        /// <summary>
        /// Restores the three checkboxes to checked, resets the manager, and then raises
        /// CurrentConfig so bindings re-read the manager's selection.
        /// </summary>
        public void Reset()
        {
            AudioCaptureNotificationPopupStateCheckBox.IsChecked = true;
            AudioCaptureNotificationStateCheckBox.IsChecked = true;
            LaunchpadStateCheckBox.IsChecked = true;
            _configManager.Reset();
            NotifyPropertyChanged("CurrentConfig");
            // Setting IsChecked does not raise Click, so this only changes which button looks
            // selected; CurrentConfig is not reassigned here.
            Config1.IsChecked = true;
        }

        void NumPad_SettingsSelected(object sender, RoutedEventArgs e)
        {
            // Stays true until the Exited handler clears it; ClosePanel reads it to decide whether
            // Exit must be called.
            _isSettingPanelOpen = true;
            // Only AudioPadControl instances may raise this event; any other sender throws
            // InvalidCastException at this cast.
            AudioPadControl senderPad = (AudioPadControl)sender;
            AudioPadProperties.AudioPad = senderPad.AudioPad;
            // The panel stays open until the capture manager raises Exited.
            _mouseCaptureManager.Enter();
        }

        void NumPad_PlayingStarted(object sender, RoutedEventArgs e)
        {
            AudioPadControl senderPad = (AudioPadControl)sender;
            senderPad.AudioPad.Play();
        }


        public LaunchpadConfig CurrentConfig
        {
            get { return _configManager.SelectedConfig; }
            set
            {
                _configManager.SelectedConfig = value;
                NotifyPropertyChanged("CurrentConfig");
            }
        }



        void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            _mouseCaptureManager = new MouseCaptureManager(AudioPadPropertiesSlideGrid);
            _mouseCaptureManager.Exited += _mouseCaptureManager_Exited;


            // Syncs the radio buttons with the stored selection: ID 0 checks Config1, 1 checks
            // Config2, 2 checks Config3, and any other ID checks none of them.
            switch (CurrentConfig.ID)
            {
                case 0:
                    Config1.IsChecked = true;
                    break;
                case 1:
                    Config2.IsChecked = true;
                    break;
                case 2:
                    Config3.IsChecked = true;
                    break;
            }

            _configManager.Initialize();
        }

        void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            // Closes an open panel before the manager is uninitialized, so the Exited cleanup for
            // the pad being edited runs while the tab still exists.
            ClosePanel();
            _configManager.Uninitialize();
        }

#endregion

        /// <summary>
        /// 
        /// Pages
        /// 
        /// </summary>
#region Pages

        void PagesGrid_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            // A positive Delta (wheel up, e.g. 120) plays BackToPage1Animation; zero or negative
            // (e.g. -120) plays GoToPage2Animation.
            if (e.Delta > 0)
                this.BeginStoryboard((System.Windows.Media.Animation.Storyboard)PagesGrid.Resources["BackToPage1Animation"]);
            else
                this.BeginStoryboard((System.Windows.Media.Animation.Storyboard)PagesGrid.Resources["GoToPage2Animation"]);
        }

        void Config1_Click_1(object sender, RoutedEventArgs e)
        {
            // Indexes 0 to 2 pair with Config1 to Config3; assigning through CurrentConfig raises
            // the change notification.
            CurrentConfig = _configManager.ConfigList[0];
        }

        void Config2_Click_1(object sender, RoutedEventArgs e)
        {
            CurrentConfig = _configManager.ConfigList[1];
        }

        void Config3_Click_1(object sender, RoutedEventArgs e)
        {
            CurrentConfig = _configManager.ConfigList[2];
        }

#endregion



#region PropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;

        void NotifyPropertyChanged(String propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

#endregion



#region Settings Panel

        bool _isSettingPanelOpen = false;

        void _mouseCaptureManager_Exited(object sender, EventArgs e)
        {
            // Cancels any pending shortcut capture on the edited pad before the close animation,
            // then clears the open flag.
            AudioPadProperties.AudioPad.CancelShortcutCapture();
            this.BeginStoryboard((System.Windows.Media.Animation.Storyboard)MainGrid.Resources["ClosePropertyPanel"]);
            _isSettingPanelOpen = false;
        }

        void OKButton_Click(object sender, RoutedEventArgs e)
        {
            // Only requests the exit; the panel is closed by the Exited handler.
            _mouseCaptureManager.Exit();
        }

        /// <summary>
        /// This function should be called when the window get back to the front
        /// </summary>
        public void HandleWindowActivated()
        {
            // Uses the manager created in UserControl_Loaded.
            _mouseCaptureManager.Recapture();
        }


        /// <summary>
        /// Close the panel
        /// </summary>
        private void ClosePanel()
        {
            // Exit is called only while the panel is open, so unloading with the panel closed
            // skips the capture manager.
            if (_isSettingPanelOpen)
                _mouseCaptureManager.Exit();
        }


#endregion
    }



    /// <summary>
    /// Gère la propriété Margin de la grid contenant les propriétés du pad afin d'afficher cette grid avec l'animation
    /// </summary>
    public class WidthToSlideMarginConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A left margin equal to minus the width moves the grid left by its full width, e.g. a
            // width of 300 gives Thickness(-300, 0, 0, 0). The value must be a boxed double, or
            // this cast throws.
            double width = (double)value;
            return new Thickness(-width, 0, 0, 0);
        }


        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // One-way binding only.
            throw new NotSupportedException();
        }
    }
}
