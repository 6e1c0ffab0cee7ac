/*
 * Text block that shows the current language's display name and refreshes when the COM language
 * manager reports a change. It registers as a notification client on Loaded and unregisters on
 * Unloaded, and it updates its text only while registered.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using LanguageManagerCOMLib;

namespace GardeRel
{
    public class LanguageTextBlock : TextBlock, ILanguageNotificationClient
    {
        private ILanguageManager _languageManagerCOM;

        public LanguageTextBlock() : base()
        {
            Loaded += LanguageTextBlock_Loaded;
            Unloaded += LanguageTextBlock_Unloaded;
        }

        void LanguageTextBlock_Loaded(object sender, RoutedEventArgs e)
        {
            if (_languageManagerCOM == null)
            {
                CreateManagerCOM();
            }
            UpdateTextBlock();
        }
        void LanguageTextBlock_Unloaded(object sender, RoutedEventArgs e)
        {
            if (_languageManagerCOM != null)
            {
                CleanManagerCOM();
            }
        }

        private void CreateManagerCOM()
        {
            _languageManagerCOM = new LanguageManagerCOMClass();
            _languageManagerCOM.RegisterNotificationClient(this);
        }
        private void CleanManagerCOM()
        {
            this._languageManagerCOM.UnregisterNotificationClient(this);
            this._languageManagerCOM = null;
        }

        /// <summary>
        /// Queued on the application dispatcher so that the text is set on the UI thread.
        /// </summary>
        public void LanguageChanged(ENhLanguage eLanguage)
        {
            Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.DataBind, new Action(() =>
            {
                UpdateTextBlock();
            }));

            
        }

        /// <summary>
        /// Does nothing while no manager exists, so a change callback that arrives after Unloaded
        /// leaves the text as it is.
        /// </summary>
        private void UpdateTextBlock()
        {
            if (_languageManagerCOM != null)
            {
                ENhLanguage eLang;

                _languageManagerCOM.GetNhLanguage(out eLang);

                // The text becomes null for a language that Language has no mapping for.
                this.Text = new LanguageManager.Language(eLang).ToString();
            }
        }
    }
}
