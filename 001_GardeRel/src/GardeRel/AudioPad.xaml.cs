/*
 * This WPF user control shows one AudioPad item, bound through the AudioPad dependency property,
 * and turns its two button clicks into bubbling routed events. The play button raises
 * PlayingStarted and the properties button raises SettingsSelected. Because both events bubble, a
 * container of many pads can handle them with one handler and use the event source to tell which
 * pad was used.
 */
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
        /// It is registered without metadata, so the default is null and there is no change
        /// callback.
        /// </summary>
        public static readonly DependencyProperty AudioPadProperty =
            DependencyProperty.Register("AudioPad", typeof(Data.AudioPad), typeof(AudioPadControl));


        /// <summary>
        /// Bubble routing carries the event up the element tree from this control to its ancestors.
        /// </summary>
        public static readonly RoutedEvent SettingsSelectedEvent = EventManager.RegisterRoutedEvent("SettingsSelected", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(AudioPadControl));
        
        //create a CLR event wrapper.
        public event RoutedEventHandler SettingsSelected
        {
            add { AddHandler(SettingsSelectedEvent, value); }
            remove { RemoveHandler(SettingsSelectedEvent, value); }
        }

        public static readonly RoutedEvent PlayingStartedEvent = EventManager.RegisterRoutedEvent("PlayingStarted", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(AudioPadControl));

        //create a CLR event wrapper.
        public event RoutedEventHandler PlayingStarted
        {
            add { AddHandler(PlayingStartedEvent, value); }
            remove { RemoveHandler(PlayingStartedEvent, value); }
        }

        //This raises the event from within the class. It's what code like a Button would do internally on a button press to raise the standard Click event.
        private void RaiseSettingsSelectedEvent()
        {
            RoutedEventArgs newEventArgs = new RoutedEventArgs(AudioPadControl.SettingsSelectedEvent);
            RaiseEvent(newEventArgs);
        }

        private void RaisePlayingStartedEvent()
        {
            RoutedEventArgs newEventArgs = new RoutedEventArgs(AudioPadControl.PlayingStartedEvent);
            RaiseEvent(newEventArgs);
        }

        public AudioPadControl()
        {
            InitializeComponent();
        }

        #region METHODS
        /// <summary>
        /// Bindings and styles call SetValue directly, so extra logic put in this wrapper would not
        /// run for them.
        /// </summary>
        public Data.AudioPad AudioPad
        {
            get { return (Data.AudioPad)GetValue(AudioPadProperty); }
            set { SetValue(AudioPadProperty, value); }
        }

        private void AudioPadButton_Click(object sender, RoutedEventArgs e)
        {
            RaisePlayingStartedEvent();
        }

        private void PropertiesButton_Click(object sender, RoutedEventArgs e)
        {
            RaiseSettingsSelectedEvent();
        }
        #endregion
    }
}
