/*
 * A WPF user control that exposes an AudioPad dependency property for binding and turns its two
 * button clicks into bubbling routed events. The main button raises PlayingStarted and the
 * properties button raises SettingsSelected, so a parent element can handle either event for many
 * pads with one handler.
 */
using GardeRel.Data;
using System.Windows;
using System.Windows.Controls;

namespace GardeRel
{
    /// <summary>
    /// Interaction logic for AudioPadControl.xaml
    /// </summary>
    public partial class AudioPadControl : UserControl
    {
        /// <summary>
        /// Registered without metadata, so the default is null and no callback runs when the value
        /// changes.
        /// </summary>
        public static readonly DependencyProperty AudioPadProperty = DependencyProperty.Register("AudioPad", typeof(AudioPad), typeof(AudioPadControl));

        public AudioPad AudioPad
        {
            get { return (AudioPad)GetValue(AudioPadProperty); }
            set { SetValue(AudioPadProperty, value); }
        }

        /// <summary>
        /// Settings selection event
        /// </summary>
        public static readonly RoutedEvent SettingsSelectedEvent = EventManager.RegisterRoutedEvent(
           "SettingsSelected", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(AudioPadControl));

        /// <summary>
        /// The add and remove accessors go through the routed event system, so handlers attached
        /// here or on an ancestor both receive the bubbled event.
        /// </summary>
        public event RoutedEventHandler SettingsSelected
        {
            add { AddHandler(SettingsSelectedEvent, value); }
            remove { RemoveHandler(SettingsSelectedEvent, value); }
        }

        /// <summary>
        /// Playing started event
        /// </summary>
        public static readonly RoutedEvent PlayingStartedEvent = EventManager.RegisterRoutedEvent(
           "PlayingStarted", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(AudioPadControl));

        public event RoutedEventHandler PlayingStarted
        {
            add { AddHandler(PlayingStartedEvent, value); }
            remove { RemoveHandler(PlayingStartedEvent, value); }
        }

        private void RaiseSettingsSelectedEvent()
        {
            RoutedEventArgs newEventArgs = new RoutedEventArgs(SettingsSelectedEvent);
            // The event is raised with this control as the source and bubbles up from it to its
            // ancestors.
            RaiseEvent(newEventArgs);
        }

        private void RaisePlayingStartedEvent()
        {
            RoutedEventArgs newEventArgs = new RoutedEventArgs(PlayingStartedEvent);
            RaiseEvent(newEventArgs);
        }

        public AudioPadControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The click is passed on as PlayingStarted; the control does no playback itself.
        /// </summary>
        private void AudioPadButton_Click(object sender, RoutedEventArgs e)
        {
            RaisePlayingStartedEvent();
        }

        private void PropertiesButton_Click(object sender, RoutedEventArgs e)
        {
            RaiseSettingsSelectedEvent();
        }
    }
}
