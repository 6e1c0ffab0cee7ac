using System.ComponentModel;
using System.Diagnostics.Contracts;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;

namespace BootstrapperApplication.Helpers
{
    /// <summary>
    /// Implements INotifyPropertyChanged
    /// </summary>
    public class NotifyPropertyChanged : INotifyPropertyChanged
    {

        #region Members

        /// <summary>
        /// The event to raise to notify the property changes
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises a notification that the property has changed
        /// </summary>
        protected void OnPropertyChanged(string name)
        {
            // The event is null when nobody subscribes. The name must match the property exactly
            // for bindings to refresh.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }

        #endregion
    }
}
