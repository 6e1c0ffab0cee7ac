/*
 * A CheckBox that mirrors an on/off state held by a COM object. On Loaded it reads the state into
 * IsChecked, and each Checked or Unchecked event writes the new state back through SetState.
 */
using System.Windows;
using System.Windows.Controls;

namespace AudioLaunchpadWPFControls
{
	public class AudioLaunchpadStateCheckBox : CheckBox
	{
		private AudioLaunchpadCOMDllLib.AudioLaunchpadCOM _controller;
		public AudioLaunchpadStateCheckBox()
		{
			// Each checkbox instance creates its own COM controller here.
			_controller = new AudioLaunchpadCOMDllLib.AudioLaunchpadCOMClass();

			Loaded += AudioLaunchpadStateCheckBox_Loaded;
			Unloaded += AudioLaunchpadStateCheckBox_Unloaded;
			Checked += AudioLaunchpadStateCheckBox_Checked;
			Unchecked += AudioLaunchpadStateCheckBox_Unchecked;
		}

		#region AudioLaunchpadStateCheckBox Event
		void AudioLaunchpadStateCheckBox_Loaded(object sender, RoutedEventArgs e)
		{
			bool bState;
			_controller.GetState(out bState);
			// If this assignment changes IsChecked, WPF raises Checked or Unchecked, so the state
			// just read is written back through SetState.
			IsChecked = bState;
		}
		void AudioLaunchpadStateCheckBox_Unloaded(object sender, RoutedEventArgs e)
		{

		}
		void AudioLaunchpadStateCheckBox_Checked(object sender, RoutedEventArgs e)
		{
			_controller.SetState(true);
		}
		void AudioLaunchpadStateCheckBox_Unchecked(object sender, RoutedEventArgs e)
		{
			_controller.SetState(false);
		}
        #endregion
    }
}
