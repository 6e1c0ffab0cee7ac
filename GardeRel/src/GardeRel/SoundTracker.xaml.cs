/*
 * Shows a two-page sound tracker view whose pages are switched by storyboards kept in PagesGrid's
 * resources, started from the mouse wheel, a button or unloading. Moving to the second page and
 * opening the view are reported through the application's analytics tracker.
 */
using AnalyticsService;
using GardeRel.Tools;
using GardeRel.SoundTrackerPages;
using System;
using System.Management;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using System.Windows.Input;
using Analytics = AnalyticsService.Tracker;

namespace GardeRel
{
    /// <summary>
    /// Interaction logic for SoundTracker.xaml
    /// </summary>
    public partial class SoundTracker : UserControl
    {
        #region Constructor
        public SoundTracker()
        {
            InitializeComponent();
            this.Loaded += SoundTracker_Loaded;
        }
        #endregion

        #region Events
        private void SoundTracker_Loaded(object sender, RoutedEventArgs e)
        {
            // The open action is reported only when the control is visible at the moment it loads.
            if (this.IsVisible)
                ((App)Application.Current).AnalyticsTracker.SendAction(Analytics.Action.OpenSoundTracker);
        }

        private void PagesGrid_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            // A positive delta (wheel turned up) returns to page 1; any other delta, zero
            // included, moves to page 2 and reports the action on every such notch, even when page
            // 2 is already showing.
            if (e.Delta > 0)
            {
                this.BeginStoryboard(PagesGrid.Resources["BackToPage1Animation"] as Storyboard);
            }
            else
            {
                this.BeginStoryboard(PagesGrid.Resources["GoToPage2Animation"] as Storyboard);
                ((App)Application.Current).AnalyticsTracker.SendAction(Analytics.Action.OpenAppManager);
            }
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            // Resetting to page 1 on unload means the control starts on its first page when shown
            // again.
            this.BeginStoryboard(PagesGrid.Resources["BackToPage1Animation"] as Storyboard);
        }

        private void NextPageButton_Click(object sender, RoutedEventArgs e)
        {
            this.BeginStoryboard(PagesGrid.Resources["GoToPage2Animation"] as Storyboard);
            ((App)Application.Current).AnalyticsTracker.SendAction(Analytics.Action.OpenAppManager);
        }
        #endregion
    }
}
