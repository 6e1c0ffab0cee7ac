using System.Windows;
using System.Windows.Controls;
using GardeRel;

namespace AudioCaptureNotificationWPFControls
{
	/// <summary>
	/// Switches the popup shown when an audio capture starts. The choice is kept in the program's
	/// settings file (AppSettings.ShowAudioCaptureNotificationPopup).
	/// </summary>
	public class AudioCaptureNotificationPopupStateCheckBox : CheckBox
	{
		public AudioCaptureNotificationPopupStateCheckBox()
		{
			Loaded += AudioCaptureNotificationPopupStateCheckBox_Loaded;
			Checked += AudioCaptureNotificationPopupStateCheckBox_Checked;
			Unchecked += AudioCaptureNotificationPopupStateCheckBox_Unchecked;
		}

		#region AudioCaptureNotificationPopupStateCheckBox Event
		void AudioCaptureNotificationPopupStateCheckBox_Loaded(object sender, RoutedEventArgs e)
		{
			IsChecked = AppSettings.ShowAudioCaptureNotificationPopup;
		}
		void AudioCaptureNotificationPopupStateCheckBox_Checked(object sender, RoutedEventArgs e)
		{
			AppSettings.ShowAudioCaptureNotificationPopup = true;
		}
		void AudioCaptureNotificationPopupStateCheckBox_Unchecked(object sender, RoutedEventArgs e)
		{
			AppSettings.ShowAudioCaptureNotificationPopup = false;
		}
		#endregion
	}
}
