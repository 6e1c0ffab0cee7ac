/*
 * Displays the microphone leveler: a gain slider bound to the leveler gain setting, two VU meters
 * fed the same audio meter list, a progress bar and a border whose width marks a position on the
 * slider's scale. The progress bar takes the slider's minimum and maximum, so the meter level and
 * the gain share one scale. A 50 ms timer, created on load and disposed on unload, queues a
 * refresh on the UI thread. While the progress bar is visible, the refresh sets the bar to the
 * attenuation plus the average of two capture energy readings, and the border follows that value.
 * Otherwise the border follows the stored gain.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using NAudio.CoreAudioApi;
using NahimicSettingsWPFControls;
using Color = System.Drawing.Color;
using NahimicSettingsControlLib;
using System.Windows.Threading;
using System.Timers;
using System.Windows.Media;
using System.Windows.Controls.Primitives;

namespace GardeRel
{
    [TemplatePart(Name = "PART_Slider", Type = typeof(NahimicSettingsSlider))]
    [TemplatePart(Name = "PART_ProgressBar", Type = typeof(ProgressBar))]
    [TemplatePart(Name = "PART_VuBlockedMeter", Type = typeof(AudioSessionVuMeter))]
    [TemplatePart(Name = "PART_Border", Type = typeof(Border))]
    [TemplatePart(Name = "PART_PassedVuMeter", Type = typeof(AudioSessionVuMeter))]
    public partial class MicLeveler : UserControl
    {
        /// <summary>
        /// The list is handed to both VU meters on load and when the template is applied; the
        /// property registers no change callback, so later assignments are not passed on by itself.
        /// </summary>
        public static readonly DependencyProperty AudioMeterInformationsProperty =
            DependencyProperty.Register("AudioMeterInformations", typeof(List<AudioMeterInformation>), typeof(MicLeveler));
        public MicLeveler()
        {
            InitializeComponent();
        }

        System.Timers.Timer _Timer;

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            PART_Slider.NSetting = ENahimicSetting.NAHIMIC_SETTING_MICLEVELER_GAIN;
            PART_BlockedVuMeter.AudioMeterInformations = AudioMeterInformations;
            PART_PassedVuMeter.AudioMeterInformations = AudioMeterInformations;
            PART_Slider.ValueChanged += PART_Slider_ValueChanged;
            PART_Slider.Loaded += PART_Slider_Loaded;

            PART_ProgressBar.Minimum = PART_Slider.Minimum;
            PART_ProgressBar.Maximum = PART_Slider.Maximum;
            // System.Timers.Timer raises Elapsed on a thread-pool thread, so OnTimedEvent marshals
            // its work to the dispatcher instead of touching controls directly.
            _Timer = new System.Timers.Timer(50.0);
            _Timer.Elapsed += OnTimedEvent;
            _Timer.Enabled = true;
        }

        private void PART_Slider_Loaded(object sender, RoutedEventArgs e)
        {
            UpdateBorderWidth();
        }

        /// <summary>
        /// Unhooks the handlers and disposes the timer; Loaded creates a new timer, so the control
        /// can be loaded again.
        /// </summary>
        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            PART_Slider.ValueChanged -= PART_Slider_ValueChanged;
            PART_Slider.Loaded -= PART_Slider_Loaded;
            _Timer.Elapsed -= OnTimedEvent;
            _Timer.Dispose();
        }

        public List<AudioMeterInformation> AudioMeterInformations
        {
            get { return (List<AudioMeterInformation>)GetValue(AudioMeterInformationsProperty); }
            set { SetValue(AudioMeterInformationsProperty, value); }
        }

        /// <summary>
        /// Each part is replaced only if the template supplies an element of the expected type;
        /// otherwise the existing field keeps its value.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            if (GetTemplateChild("PART_BlockedVuMeter") is AudioSessionVuMeter blockedVuMeter)
            {
                PART_BlockedVuMeter = blockedVuMeter;
                PART_BlockedVuMeter.AudioMeterInformations = AudioMeterInformations;
            }

            if (GetTemplateChild("PART_PassedVuMeter") is AudioSessionVuMeter passedVuMeter)
            {
                PART_PassedVuMeter = passedVuMeter;
                PART_PassedVuMeter.AudioMeterInformations = AudioMeterInformations;
            }


            if (GetTemplateChild("PART_Slider") is NahimicSettingsSlider slider)
            {
                PART_Slider = slider;
                PART_Slider.ValueChanged += PART_Slider_ValueChanged;
                PART_Slider.NSetting = ENahimicSetting.NAHIMIC_SETTING_MICLEVELER_GAIN;
            }

            if (GetTemplateChild("PART_Border") is Border border)
            {
                PART_Border = border;
            }

            if (GetTemplateChild("PART_ProgressBar") is ProgressBar progressBar)
            {
                PART_ProgressBar = progressBar;
                PART_ProgressBar.Minimum = PART_Slider.Minimum;
                PART_ProgressBar.Maximum = PART_Slider.Maximum;
            }
        }

        private void PART_Slider_ValueChanged(object sender, EventArgs e)
        {
            UpdateBorderWidth();
        }

        /// <summary>
        /// Maps the stored gain onto the slider's width. For example, with a minimum of -20, a
        /// maximum of 20 and a value of 10, percent = 30 / 40 = 0.75, so a 200-wide slider gives a
        /// border 150 wide. When the control is disabled, the border spans the whole slider.
        /// </summary>
        private void UpdateBorderWidth()
        {
            if (IsEnabled)
            {
                try
                {
                    NahimicSettingsControl.s_NahimicSettings.OpenStore(out INSStore store);
                    store.OpenSetting(ENahimicSetting.NAHIMIC_SETTING_MICLEVELER_GAIN, out INSSetting setting);
                    setting.GetFloatSetting(out float value);
                    double percent = (value - PART_Slider.Minimum) / (PART_Slider.Maximum - PART_Slider.Minimum);
                    PART_Border.Width = PART_Slider.Width * percent;
                }
                catch (Exception)
                {

                }
            }
            else
            {
                PART_Border.Width = PART_Slider.Width;
            }
        }

        /// <summary>
        /// Same mapping as above, but uses a value supplied by the caller instead of reading the
        /// gain; a disabled control leaves the width unchanged.
        /// </summary>
        private void UpdateBorderWidth(float value)
        {
            if (IsEnabled)
            {
                try
                {
                    double percent = (value - PART_Slider.Minimum) / (PART_Slider.Maximum - PART_Slider.Minimum);
                    PART_Border.Width = PART_Slider.Width * percent;
                }
                catch (Exception)
                {

                }
            }

        }

        private void UserControl_IsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            UpdateBorderWidth();
        }

        private void OnTimedEvent(Object source, ElapsedEventArgs e)
        {
            Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.DataBind, new Action(() =>
            {
                if (PART_ProgressBar.Visibility == Visibility.Visible)
                {
                    NahimicSettingsControl.s_NahimicSettings.OpenStore(out INSStore store);
                    NahimicSettingsControl.s_NahimicSettings.GetVUMeterEnergy(
                            ENahimicSetting.NAHIMIC_SETTING_MICLEVELER_LEVEL_IN_TRANSLATION_1,
                            ENahimicSettingDevice.NAHIMIC_DEVICE_CAPTURE,
                            out float level1);
                    NahimicSettingsControl.s_NahimicSettings.GetVUMeterEnergy(
                           ENahimicSetting.NAHIMIC_SETTING_MICLEVELER_LEVEL_IN_TRANSLATION_2,
                           ENahimicSettingDevice.NAHIMIC_DEVICE_CAPTURE,
                           out float level2);
                    // The two energy readings are averaged and then offset by the leveler
                    // attenuation. For example, levels of -30 and -20 average to -25, and an
                    // attenuation of -6 gives -31.
                    float averageLevel = (level1 + level2) / 2.0F;


                    store.OpenSetting(ENahimicSetting.NAHIMIC_SETTING_MICLEVELER_ATTENUATION, out INSSetting setting);
                    setting.GetFloatSetting(out float attenuation);

                    float value = (attenuation) + averageLevel;
                    // The value is clamped to the bar's range, which was copied from the slider,
                    // so the border width computed from it stays between 0 and the slider's width.
                    value = Math.Max(value, (float)PART_ProgressBar.Minimum);
                    value = Math.Min(value, (float)PART_ProgressBar.Maximum);

                    PART_ProgressBar.Value = value;
                    UpdateBorderWidth(value);
                }
                else
                {
                    UpdateBorderWidth();
                }
            }));
        }
    }
}
