using System;
using System.Windows;

namespace GardeRel
{
    /// <summary>
    /// The program's window: one tab each for the audio, microphone, HD audio recorder and sound
    /// tracker pages. AboutWindow finds the tabs by name.
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();

            // App sets at most one of the two from the command line (/show_mic, /show_audio).
            if (App.ShowMic)
            {
                tabItemMicrophone.IsSelected = true;
            }
            else if (App.ShowAudio)
            {
                tabItemAudio.IsSelected = true;
            }
        }

        /// <summary>
        /// Lets the tabs that follow the window's activation refresh themselves.
        /// </summary>
        private void Window_Activated(object sender, EventArgs e)
        {
            TabAudio.HandleWindowActivated();
            if (TabHDAudio.IsLoaded) TabHDAudio.HandleWindowActivated();
            TabMicro.HandleWindowActivated();
        }

        /// <summary>
        /// Opens the About window (language, analytics choice, master reset) over this window.
        /// </summary>
        private void AboutButton_Click(object sender, RoutedEventArgs e)
        {
            ((App)Application.Current).AnalyticsTracker.SendAction(AnalyticsService.Tracker.Action.OpenPreferences);
            AboutWindow aboutWindow = new AboutWindow(this);
            aboutWindow.Owner = this;
            aboutWindow.ShowDialog();
        }
    }
}
