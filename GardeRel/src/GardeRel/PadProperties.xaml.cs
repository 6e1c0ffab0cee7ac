/*
 * Edits one AudioPad in a WPF user control: the pad's colour is shown and chosen through radio
 * buttons in ColorGrid, its sample file is picked with a file dialog or cleared, and a button
 * toggles playback. The AudioPad dependency property's change callback moves the PropertyChanged
 * subscription from the old pad to the new one, syncs the radio buttons and hands the pad to
 * ShortcutCaptureControl. While a pad is subscribed, ColorPad changes on it re-sync the radio
 * buttons, so the selection follows edits made elsewhere.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using Microsoft.Win32;
using GardeRel.Data;

namespace GardeRel
{
    /// <summary>
    /// Interaction logic for PadProperties.xaml
    /// </summary>
    public partial class PadProperties : UserControl
    {
        /// <summary>
        /// Registered with a change callback so that every way of setting the value, bindings
        /// included, goes through OnAudioPadPropertyChanged.
        /// </summary>
        public static readonly DependencyProperty AudioPadProperty =
            DependencyProperty.Register(nameof(AudioPad), typeof(AudioPad), typeof(PadProperties),
            new PropertyMetadata(new PropertyChangedCallback(OnAudioPadPropertyChanged)));

        private static void OnAudioPadPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var pad = (PadProperties)d;
            // Unsubscribing the old pad keeps a replaced pad from driving this control's radio
            // buttons after the switch.
            if (e.OldValue is AudioPad oldPad)
            {
                oldPad.PropertyChanged -= pad.AudioPad_PropertyChanged;
            }
            // When the new value is null, nothing is synced or subscribed and
            // ShortcutCaptureControl keeps the pad it was last given.
            if (pad.AudioPad != null)
            {
                foreach (var child in pad.ColorGrid.Children)
                {
                    if (child is RadioButton radioButton)
                    {
                        // Compares Color values, not brush instances, so any brush equal in colour
                        // to a button's background selects that button, and every non-matching
                        // button is unchecked. The cast expects each radio button's Background to
                        // be a SolidColorBrush.
                        if (((SolidColorBrush)radioButton.Background).Color == pad.AudioPad.ColorPad.Color)
                        {
                            radioButton.IsChecked = true;
                        }
                        else
                        {
                            radioButton.IsChecked = false;
                        }
                    }
                }
                pad.ShortcutCaptureControl.AudioPad = pad.AudioPad;
                pad.AudioPad.PropertyChanged += pad.AudioPad_PropertyChanged;
            }
        }

        public AudioPad AudioPad
        {
            get => (AudioPad)GetValue(AudioPadProperty);
            // Bindings, styles and XAML call SetValue directly, so the change callback, not this
            // setter, subscribes to the pad.
            set => SetValue(AudioPadProperty, value);
        }

        /// <summary>
        /// Starts as the executable's folder, then up one level, then
        /// Resources/AudioLaunchpadSamples; BrowseButton_Click replaces it with the folder of the
        /// last chosen file.
        /// </summary>
        private string _sampleDirectory = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(System.Windows.Forms.Application.ExecutablePath), "..", "Resources", "AudioLaunchpadSamples");

        public PadProperties()
        {
            InitializeComponent();
            // AudioPad may not be set yet during construction, so Loaded assigns it to the capture
            // control again.
            ShortcutCaptureControl.AudioPad = AudioPad;
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            Dispatcher.ShutdownStarted += Dispatcher_ShutdownStarted;
            ShortcutCaptureControl.AudioPad = AudioPad;
        }

        private void AudioPad_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only ColorPad changes matter here; the loop repeats the sync done when a pad is
            // assigned.
            if (e.PropertyName == nameof(AudioPad.ColorPad))
            {
                if (AudioPad != null)
                {
                    foreach (var child in ColorGrid.Children)
                    {
                        if (child is RadioButton radioButton)
                        {
                            if (((SolidColorBrush)radioButton.Background).Color == AudioPad.ColorPad.Color)
                            {
                                radioButton.IsChecked = true;
                            }
                            else
                            {
                                radioButton.IsChecked = false;
                            }
                        }
                    }
                }
            }
        }

        private void Dispatcher_ShutdownStarted(object sender, EventArgs e)
        {
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            // Loaded subscribes again.
            Dispatcher.ShutdownStarted -= Dispatcher_ShutdownStarted;
        }

        private void ClearButton_Click(object sender, RoutedEventArgs e)
        {
            AudioPad.AudioFileName = "";
        }

        private void BrowseButton_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog openFileDialog = new OpenFileDialog();
            if (System.IO.Directory.Exists(_sampleDirectory))
            {
                // Going through Uri and GetFullPath resolves the ".." segment, so the dialog opens
                // at a plain absolute path.
                openFileDialog.InitialDirectory = System.IO.Path.GetFullPath(new Uri(_sampleDirectory).LocalPath);
            }

            openFileDialog.Title = "Select an audio sample";
            openFileDialog.Filter = "Supported file formats (*.mp3;*.wav;*.wma)|*.mp3;*.wav;*.wma";
            if (openFileDialog.ShowDialog() == true)
            {
                var fileName = openFileDialog.FileName;
                AudioPad.AudioFileName = fileName;
                // Remembers the chosen file's folder, so the next browse from this control starts
                // there.
                _sampleDirectory = System.IO.Path.GetDirectoryName(fileName);
            }
        }

        private void Color_Checked(object sender, RoutedEventArgs e)
        {
            var radioButton = (RadioButton)sender;
            // Gives the pad the button's own brush, whose Color the sync loops later match back to
            // this button.
            AudioPad.ColorPad = (SolidColorBrush)radioButton.Background;
        }

        private void PlayButton_Click(object sender, RoutedEventArgs e)
        {
            // Toggles playback: a playing pad is stopped, otherwise it starts playing.
            if (AudioPad.IsPlaying)
            {
                AudioPad.Stop();
            }
            else
            {
                AudioPad.Play();
            }
        }
    }
}
