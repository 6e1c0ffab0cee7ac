/*
 * Draws a microphone input volume slider with a border whose width follows the stored mic volume,
 * plus a progress bar that shows a live level. Loaded wires the slider handlers, copies the slider
 * range to the progress bar and starts a 50 ms timer; Unloaded undoes the handlers and disposes
 * the timer. Each tick moves to the UI thread. If the bar is visible, it averages the left and
 * right VU energies, adds the integral-time setting, clamps the result to the bar's range, and
 * shows it on both the bar and the border. OnApplyTemplate rebinds any named parts found in an
 * applied template.
 */
#pragma warning disable 1591

namespace GardeRel {
    using NahimicSettingsWPFControls;
    using System;
    using System.Timers;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Markup;
    using System.Collections.Generic;

    /// <summary>
    /// Interaction logic for MicLeveler.xaml
    /// </summary>
    [TemplatePart(Name = "PART_Slider", Type = typeof(NahimicSettingsSlider))]
    [TemplatePart(Name = "PART_Border", Type = typeof(Border))]
    [TemplatePart(Name = "PART_VuBlockedMeter", Type = typeof(AudioSessionVuMeter))]
    [TemplatePart(Name = "PART_PassedVuMeter", Type = typeof(AudioSessionVuMeter))]
    [TemplatePart(Name = "PART_ProgressBar", Type = typeof(ProgressBar))]
    public partial class MicLeveler : UserControl
    {
        /// <summary>
        /// Registered without metadata, so the default is null; the list is handed to both VU
        /// meters on Loaded and in OnApplyTemplate.
        /// </summary>
        public static readonly DependencyProperty AudioMeterInformationsProperty =
            DependencyProperty.Register("AudioMeterInformations", typeof(List<NAudio.CoreAudioApi.AudioMeterInformation>), typeof(MicLeveler));

        /// <summary>
        /// Each MicLeveler has its own; every Loaded puts a new timer in it and Unloaded disposes
        /// it.
        /// </summary>
        private System.Timers.Timer _Timer;

        public MicLeveler()
        {
            this.InitializeComponent();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Ties the slider to the mic input volume setting, the same setting UpdateBorderWidth
            // reads back from the store.
            PART_Slider.NSetting = NahimicSettingsControlLib.ENahimicSetting.NSetting_MicInVolume;

            PART_BlockedVuMeter.AudioMeterInformations = this.AudioMeterInformations;
            PART_PassedVuMeter.AudioMeterInformations = this.AudioMeterInformations;
            // OnApplyTemplate may have subscribed already; Unloaded removes one subscription.
            PART_Slider.ValueChanged -= this.PART_Slider_ValueChanged;
            PART_Slider.ValueChanged += this.PART_Slider_ValueChanged;
            // Drawing the border when the slider loads gives it a width before the first value
            // change or timer tick; Unloaded removes this subscription.
            PART_Slider.Loaded += this.PART_Slider_Loaded;
            // Giving the progress bar the slider's range puts the clamp in OnTimedEvent and the
            // fraction in UpdateBorderWidth on the same scale.
            PART_ProgressBar.Minimum = PART_Slider.Minimum;
            PART_ProgressBar.Maximum = PART_Slider.Maximum;

            // 50 ms gives about twenty ticks a second. System.Timers.Timer raises Elapsed on a
            // thread-pool thread, which is why OnTimedEvent goes through the dispatcher.
            _Timer = new Timer(50);
            _Timer.Elapsed += OnTimedEvent;
            _Timer.Enabled = true;
        }

        private void PART_Slider_Loaded(object sender, RoutedEventArgs e)
        {
            this.UpdateBorderWidth();
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            PART_Slider.ValueChanged -= this.PART_Slider_ValueChanged;
            PART_Slider.Loaded -= this.PART_Slider_Loaded;
            // Detaching the handler stops ticks from updating this control; the timer is
            // disposed, and the next Loaded starts a new one.
            _Timer.Elapsed -= OnTimedEvent;
            _Timer.Dispose();
        }

        public List<NAudio.CoreAudioApi.AudioMeterInformation> AudioMeterInformations
        {
            get { return (List<NAudio.CoreAudioApi.AudioMeterInformation>)GetValue(AudioMeterInformationsProperty); }
            set { SetValue(AudioMeterInformationsProperty, value); }
        }

        /// <summary>
        /// Each part field is replaced only when GetTemplateChild finds a child with that name and
        /// type; otherwise the field keeps its current value. The slider subscription made here is
        /// why Loaded unsubscribes before subscribing.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            AudioSessionVuMeter PART_BlockedVuMeter = this.GetTemplateChild("PART_BlockedVuMeter") as AudioSessionVuMeter;
            if (PART_BlockedVuMeter != null)
            {
                this.PART_BlockedVuMeter = PART_BlockedVuMeter;
                this.PART_BlockedVuMeter.AudioMeterInformations = this.AudioMeterInformations;
            }

            AudioSessionVuMeter PART_PassedVuMeter = this.GetTemplateChild("PART_PassedVuMeter") as AudioSessionVuMeter;
            if (PART_PassedVuMeter != null)
            {
                this.PART_PassedVuMeter = PART_PassedVuMeter;
                this.PART_PassedVuMeter.AudioMeterInformations = this.AudioMeterInformations;
            }

            NahimicSettingsSlider PART_Slider = this.GetTemplateChild("PART_Slider") as NahimicSettingsSlider;
            if (PART_Slider != null)
            {
                this.PART_Slider = PART_Slider;
                this.PART_Slider.ValueChanged += this.PART_Slider_ValueChanged;
                this.PART_Slider.NSetting = NahimicSettingsControlLib.ENahimicSetting.NSetting_MicInVolume;
            }

            Border PART_Border = this.GetTemplateChild("PART_Border") as Border;
            if (PART_Border != null)
            {
                this.PART_Border = PART_Border;
            }

            ProgressBar PART_ProgressBar = this.GetTemplateChild("PART_ProgressBar") as ProgressBar;
            if (PART_ProgressBar != null)
            {
                this.PART_ProgressBar = PART_ProgressBar;
                this.PART_ProgressBar.Minimum = this.PART_Slider.Minimum;
                this.PART_ProgressBar.Maximum = this.PART_Slider.Maximum;
            }
        }

        private void PART_Slider_ValueChanged(object sender, System.EventArgs e)
        {
            this.UpdateBorderWidth();
        }

        /// <summary>
        /// Reads the stored mic volume and maps it onto the slider's range: fraction = (v -
        /// Minimum) / (Maximum - Minimum), width = slider width * fraction. For example, range 0 to
        /// 100, value 25 and a slider 200 wide give a border 50 wide. Any exception is swallowed
        /// and leaves the width as it was.
        /// </summary>
        private void UpdateBorderWidth()
        {
            if (IsEnabled)
            {
                try
                {
                    NahimicSettingsControlLib.INSStore nsStore;
                    NahimicSettingsControl.s_NahimicSettings.OpenStore(out nsStore);
                    NahimicSettingsControlLib.INSSetting nsMicInVolume;
                    nsStore.OpenSetting(NahimicSettingsControlLib.ENahimicSetting.NSetting_MicInVolume, out nsMicInVolume);
                    var floatValue = 0f;
                    nsMicInVolume.GetFloatSetting(out floatValue);
                    var sliderPercentagePosition = ((floatValue - PART_Slider.Minimum) / (PART_Slider.Maximum - PART_Slider.Minimum));
                    this.PART_Border.Width = this.PART_Slider.Width * sliderPercentagePosition;
                }
                catch { }
            }
            else
            {
                // While disabled, the border spans the whole slider whatever the stored volume is.
                this.PART_Border.Width = this.PART_Slider.Width;
            }
        }

        /// <summary>
        /// Same mapping as the parameterless overload, but it uses the given value instead of
        /// reading the store, and it does nothing while the control is disabled.
        /// </summary>
        private void UpdateBorderWidth(float value)
        {
            if (IsEnabled)
            {
                try
                {
                    var sliderPercentagePosition = ((value - PART_Slider.Minimum) / (PART_Slider.Maximum - PART_Slider.Minimum));
                    this.PART_Border.Width = this.PART_Slider.Width * sliderPercentagePosition;
                }
                catch { }
            }
        }

        /// <summary>
        /// Switching enabled state moves the border between full width and the stored volume's
        /// position.
        /// </summary>
        private void UserControl_IsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            this.UpdateBorderWidth();
        }

        private void OnTimedEvent(Object source, ElapsedEventArgs e)
        {
            // Moves the work onto the UI thread, because the progress bar and border can only be
            // touched there.
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.DataBind, new Action(delegate ()
            {
                if (PART_ProgressBar.Visibility == Visibility.Visible)
                {
                    NahimicSettingsControlLib.INSStore nsStore;
                    NahimicSettingsControl.s_NahimicSettings.OpenStore(out nsStore);
                    var leftEnergy = 0f;
                    NahimicSettingsControl.s_NahimicSettings.GetVUMeterEnergy(NahimicSettingsControlLib.ENahimicSetting.NSetting_MicCleanerVuLeftBlocked, NahimicSettingsControlLib.ENahimicSettingDevice.NSettingDevice_MicrophoneRecToMixEnable, out leftEnergy);
                    var rightEnergy = 0f;
                    NahimicSettingsControl.s_NahimicSettings.GetVUMeterEnergy(NahimicSettingsControlLib.ENahimicSetting.NSetting_MicCleanerVuRightBlocked, NahimicSettingsControlLib.ENahimicSettingDevice.NSettingDevice_MicrophoneRecToMixEnable, out rightEnergy);
                    // The two channel energies are averaged, e.g. left 4 and right 6 give 5.
                    var energy = (leftEnergy + rightEnergy) / 2f;
                    NahimicSettingsControlLib.INSSetting nsIntegralTime;
                    nsStore.OpenSetting(NahimicSettingsControlLib.ENahimicSetting.NSetting_MicInIntegralTime, out nsIntegralTime);
                    var integrale = 0f;
                    nsIntegralTime.GetFloatSetting(out integrale);
                    // The live level is the integral-time setting plus the averaged energy, e.g.
                    // 10 + 5 = 15. The next two lines clamp it into the bar's range, so with a
                    // maximum of 12 the bar and border show 12.
                    var value = integrale + energy;
                    
                    value = Math.Max(value, (float)PART_ProgressBar.Minimum);
                    value = Math.Min(value, (float)PART_ProgressBar.Maximum);
                    PART_ProgressBar.Value = value;
                    UpdateBorderWidth(value);
                }
                else
                {
                    // While the bar is hidden, each tick redraws the border from the stored volume
                    // instead of the live level.
                    UpdateBorderWidth();
                }
            }));
        }
    }
}
#pragma warning restore 1591
