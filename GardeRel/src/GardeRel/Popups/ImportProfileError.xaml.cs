namespace GardeRel.Popups
{
    using System.Windows;
    using System.Windows.Controls;
    using System.ComponentModel;

    /// <summary>
    /// Interaction logic for ImportProfileError.xaml
    /// </summary>
    public partial class ImportProfileError : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// To notify that property has been changed
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Represents the status to show or hide the import profile error popup
        /// </summary>
        private bool _hasImportProfileFailed;
        /// <summary>
        /// Get and set to show or hide the import profile error popup
        /// </summary>
        public bool ShowImportProfileErrorPopup
        {
            get { return _hasImportProfileFailed; }
            set
            {
                _hasImportProfileFailed = value;
                // The name passed here must match the property name exactly, or bindings on
                // ShowImportProfileErrorPopup will not refresh. Listeners are notified on every
                // set, even when the value does not change.
                NotifyPropertyChanged("ShowImportProfileErrorPopup");
            }
        }

        /// <summary>
        /// Initializes a new instance of the ImportProfileError class.
        /// </summary>
        public ImportProfileError()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Notifies property changes.
        /// </summary>
        /// <param name="propertyName">Property name</param>
        private void NotifyPropertyChanged(string propertyName)
        {
            // The event is null until something subscribes. Raising it unchecked would throw.
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Close Import profile failure Popup
        /// </summary>
        /// <param name="sender">Sender object</param>
        /// <param name="e">Event arguments</param>
        private void CloseImportProfileErrorPopUp_Click(object sender, RoutedEventArgs e)
        {
            // The control does not hide itself. Closing only clears the flag, so the popup
            // disappears only if something observing ShowImportProfileErrorPopup reacts to it.
            this.ShowImportProfileErrorPopup = false;
        }

        /// <summary>
        /// Close Import profile failure Popup
        /// </summary>
        /// <param name="sender">Sender object</param>
        /// <param name="e">Event arguments</param>
        private void OKImportProfileErrorPopUp_Click(object sender, RoutedEventArgs e)
        {
            // The OK button closes the popup the same way as the close button.
            this.ShowImportProfileErrorPopup = false;
        }
    }
}
