// Stand-in for the vendor's WPF settings controls (not available here): code-only controls on the
// matching WPF bases. A control given an NSetting shows and writes that setting in the default
// application's current profile, and follows it while loaded (profile switch, reset, other writers).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;
using NAudio.CoreAudioApi;
using NAudio.Wave;
using NAudio.Wave.SampleProviders;
using NahimicSettingsControlLib;

namespace NahimicSettingsWPFControls
{
    /// <summary>
    /// While its owner is loaded, tells it (on its dispatcher) of every change to the default
    /// application's current profile: a setting (its id), or a switch to another profile (null).
    /// </summary>
    internal sealed class SettingLink : INSNotificationClient
    {
        /// <summary>
        /// Shared by the controls; the default is no setting.
        /// </summary>
        internal static readonly DependencyProperty NSettingProperty = DependencyProperty.RegisterAttached(
            "NSetting", typeof(ENahimicSetting), typeof(SettingLink),
            new PropertyMetadata((ENahimicSetting)(-1), (d, e) => ((ISettingView)d).Show()));

        readonly FrameworkElement _owner;
        readonly Action<ENahimicSetting?> _changed;

        internal SettingLink(FrameworkElement owner, Action<ENahimicSetting?> changed)
        {
            _owner = owner;
            _changed = changed;
            INSNotificationClient client = this;
            owner.Loaded += (s, e) =>
            {
                NahimicSettingsControl.s_NahimicSettings.RegisterNotificationClient(ref client);
                Post(null);
            };
            owner.Unloaded += (s, e) => NahimicSettingsControl.s_NahimicSettings.UnregisterNotificationClient(ref client);
        }

        void Post(ENahimicSetting? eSetting)
        {
            _owner.Dispatcher.BeginInvoke(DispatcherPriority.DataBind, _changed, eSetting);
        }

        public void ApplicationChanged(Guid appId) { Post(null); }

        public void ProfileSettingChanged(Guid profileId, ENahimicSetting eSetting)
        {
            Guid current;
            NahimicSettingsControl.CurrentProfile().GetId(out current);
            if (profileId == current)
            {
                Post(eSetting);
            }
        }

        public void ApplicationAdded(Guid appId) { }
        public void ApplicationRemoved(Guid appId) { }
        public void ApplicationSettingChanged(Guid appId, ENahimicSetting eSetting) { }
        public void ApplicationStreamListChanged(Guid appId) { }
        public void GlobalSettingChanged(ENahimicSetting eSetting) { }
        public void GlobalStreamListChanged() { }
        public void ProfileAdded(Guid profileId) { }
        public void ProfileChanged(Guid profileId) { }
        public void ProfileRemoved(Guid profileId) { }
    }

    internal interface ISettingView
    {
        void Show();
    }

    public class NahimicSettingsOnOff : ToggleButton, ISettingView
    {
        public static readonly DependencyProperty NSettingProperty = SettingLink.NSettingProperty.AddOwner(typeof(NahimicSettingsOnOff));
        bool _showing;

        public NahimicSettingsOnOff()
        {
            new SettingLink(this, e => Show());
        }

        public ENahimicSetting NSetting
        {
            get { return (ENahimicSetting)GetValue(NSettingProperty); }
            set { SetValue(NSettingProperty, value); }
        }

        void ISettingView.Show() { Show(); }

        void Show()
        {
            INSSetting setting = NahimicSettingsControl.OpenCurrentSetting(NSetting);
            if (setting != null)
            {
                bool value;
                setting.GetBoolSetting(out value);
                _showing = true;
                IsChecked = value;
                _showing = false;
            }
        }

        protected override void OnChecked(RoutedEventArgs e)
        {
            base.OnChecked(e);
            Write(true);
        }

        protected override void OnUnchecked(RoutedEventArgs e)
        {
            base.OnUnchecked(e);
            Write(false);
        }

        void Write(bool value)
        {
            INSSetting setting = NahimicSettingsControl.OpenCurrentSetting(NSetting);
            if (setting != null && !_showing)
            {
                setting.SetBoolSetting(value);
            }
        }
    }

    /// <summary>
    /// Slider's own ValueChanged is raised for every value shown or moved.
    /// </summary>
    public class NahimicSettingsSlider : Slider, ISettingView
    {
        public static readonly DependencyProperty NSettingProperty = SettingLink.NSettingProperty.AddOwner(typeof(NahimicSettingsSlider));
        bool _showing;

        public NahimicSettingsSlider()
        {
            new SettingLink(this, e => Show());
        }

        public ENahimicSetting NSetting
        {
            get { return (ENahimicSetting)GetValue(NSettingProperty); }
            set { SetValue(NSettingProperty, value); }
        }

        void ISettingView.Show() { Show(); }

        void Show()
        {
            INSSetting setting = NahimicSettingsControl.OpenCurrentSetting(NSetting);
            if (setting != null)
            {
                float value;
                setting.GetFloatSetting(out value);
                _showing = true;
                Value = value;
                _showing = false;
            }
        }

        protected override void OnValueChanged(double oldValue, double newValue)
        {
            base.OnValueChanged(oldValue, newValue);
            INSSetting setting = NahimicSettingsControl.OpenCurrentSetting(NSetting);
            if (setting != null && !_showing)
            {
                setting.SetFloatSetting((float)newValue);
            }
        }
    }

    /// <summary>
    /// A combo box whose selected index is the setting's value.
    /// </summary>
    public class NahimicSettingsComboBox : ComboBox, ISettingView
    {
        public static readonly DependencyProperty NSettingProperty = SettingLink.NSettingProperty.AddOwner(typeof(NahimicSettingsComboBox));
        bool _showing;

        public NahimicSettingsComboBox()
        {
            new SettingLink(this, e => Show());
        }

        public ENahimicSetting NSetting
        {
            get { return (ENahimicSetting)GetValue(NSettingProperty); }
            set { SetValue(NSettingProperty, value); }
        }

        void ISettingView.Show() { Show(); }

        void Show()
        {
            INSSetting setting = NahimicSettingsControl.OpenCurrentSetting(NSetting);
            if (setting != null)
            {
                float value;
                setting.GetFloatSetting(out value);
                _showing = true;
                SelectedIndex = (int)value;
                _showing = false;
            }
        }

        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            base.OnSelectionChanged(e);
            INSSetting setting = NahimicSettingsControl.OpenCurrentSetting(NSetting);
            if (setting != null && !_showing && SelectedIndex >= 0)
            {
                setting.SetFloatSetting(SelectedIndex);
            }
        }
    }

    public class NahimicSettingsReverbComboBox : NahimicSettingsComboBox { }

    public class NahimicSettings3DSpkPosComboBox : NahimicSettingsComboBox { }

    /// <summary>
    /// Plays a test signal (pink noise) on the default playback device while checked.
    /// </summary>
    public class PlayToggleButton : ToggleButton
    {
        WasapiOut _player;

        public void Play()
        {
            IsChecked = true;
        }

        public void Stop()
        {
            IsChecked = false;
        }

        protected override void OnChecked(RoutedEventArgs e)
        {
            base.OnChecked(e);
            if (_player != null)
            {
                return;
            }
            try
            {
                _player = new WasapiOut();
                _player.Init(new SignalGenerator(48000, 2) { Type = SignalGeneratorType.Pink, Gain = 0.2 });
                _player.Play();
            }
            catch (Exception)
            {
                // No playback device: nothing plays and the button goes back up.
                IsChecked = false;
            }
        }

        protected override void OnUnchecked(RoutedEventArgs e)
        {
            base.OnUnchecked(e);
            if (_player != null)
            {
                _player.Dispose();
                _player = null;
            }
        }
    }

    public class ProfileResetButton : Button
    {
        public ProfileResetButton()
        {
            Click += ProfileResetButton_Click;
        }

        /// <summary>
        /// Resets the default application's current profile.
        /// </summary>
        public void ProfileResetButton_Click(object sender, EventArgs e)
        {
            NahimicSettingsControl.CurrentProfile().Reset();
        }
    }

    /// <summary>
    /// A reset button for settings its host owns: a click raises Activated, and the host resets.
    /// </summary>
    public class NahimicSettingsReset : Button
    {
        public event EventHandler Activated;

        public NahimicSettingsReset()
        {
            Click += PART_Button_Click;
        }

        public void PART_Button_Click(object sender, RoutedEventArgs e)
        {
            Activated?.Invoke(this, EventArgs.Empty);
        }
    }

    /// <summary>
    /// Shows, while loaded, the highest peak of the given meters as a share of Maximum.
    /// </summary>
    public class AudioSessionVuMeter : ProgressBar
    {
        public static readonly DependencyProperty AudioMeterInformationsProperty = DependencyProperty.Register(
            "AudioMeterInformations", typeof(List<AudioMeterInformation>), typeof(AudioSessionVuMeter));

        readonly DispatcherTimer _timer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(50) };

        public AudioSessionVuMeter()
        {
            _timer.Tick += (s, e) => Value = Minimum + (Maximum - Minimum) * Peak();
            Loaded += (s, e) => _timer.Start();
            Unloaded += (s, e) => _timer.Stop();
        }

        public List<AudioMeterInformation> AudioMeterInformations
        {
            get { return (List<AudioMeterInformation>)GetValue(AudioMeterInformationsProperty); }
            set { SetValue(AudioMeterInformationsProperty, value); }
        }

        float Peak()
        {
            try
            {
                List<AudioMeterInformation> meters = AudioMeterInformations;
                return meters == null || meters.Count == 0 ? 0f : meters.Max(m => m.MasterPeakValue);
            }
            catch (Exception)
            {
                // A meter whose device went away reads as silence.
                return 0f;
            }
        }
    }

    /// <summary>
    /// Base of controls that work on several settings in turn: NSetting picks the one that
    /// SettingsHandler.NSSetting opens in the default application's current profile, and Notify is
    /// called (on the dispatcher) for each change to that profile while loaded.
    /// </summary>
    public class SettingsUserControl : UserControl
    {
        protected readonly SettingsHandler SettingsHandler = new SettingsHandler();

        public SettingsUserControl()
        {
            new SettingLink(this, e => Notify(e ?? NSetting));
        }

        public static Guid DefaultProfileId
        {
            get
            {
                INSProfile profile;
                NahimicSettingsControl.s_NahimicSettings.OpenDefaultProfile(out profile);
                Guid id;
                profile.GetId(out id);
                return id;
            }
        }

        protected ENahimicSetting NSetting
        {
            get { return SettingsHandler.Setting; }
            set { SettingsHandler.Setting = value; }
        }

        public virtual void Notify(ENahimicSetting eSetting)
        {
        }
    }

    public class SettingsHandler
    {
        internal ENahimicSetting Setting = (ENahimicSetting)(-1);

        public INSSetting NSSetting
        {
            get { return NahimicSettingsControl.OpenCurrentSetting(Setting); }
        }
    }
}
