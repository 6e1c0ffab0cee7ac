using System.Windows;
using System.Windows.Controls;
using NahimicSettingsControlLib;

namespace AudioCaptureNotificationWPFControls
{
	/// <summary>
	/// Switches the HD audio recorder on and off: the driver's global setting
	/// enNSHDAudioRecorderEnabled.
	/// </summary>
	public class AudioCaptureNotificationStateCheckBox : CheckBox
	{
		private NSControl _controller;
		public AudioCaptureNotificationStateCheckBox()
		{
			_controller = new NSControlClass();

			Loaded += AudioCaptureNotificationStateCheckBox_Loaded;
			Checked += AudioCaptureNotificationStateCheckBox_Checked;
			Unchecked += AudioCaptureNotificationStateCheckBox_Unchecked;
		}

		private INSSetting Setting
		{
			get
			{
				INSStore store;
				_controller.OpenStore(out store);
				INSSetting setting;
				store.OpenSetting(ENahimicSetting.enNSHDAudioRecorderEnabled, out setting);
				return setting;
			}
		}

		#region AudioCaptureNotificationStateCheckBox Event
		void AudioCaptureNotificationStateCheckBox_Loaded(object sender, RoutedEventArgs e)
		{
			bool bState;
			Setting.GetBoolSetting(out bState);
			IsChecked = bState;
		}
		void AudioCaptureNotificationStateCheckBox_Checked(object sender, RoutedEventArgs e)
		{
			Setting.SetBoolSetting(true);
		}
		void AudioCaptureNotificationStateCheckBox_Unchecked(object sender, RoutedEventArgs e)
		{
			Setting.SetBoolSetting(false);
		}
		#endregion
	}
}
