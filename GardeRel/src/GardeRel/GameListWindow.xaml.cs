/*
 * Shows game names read line by line from an embedded text resource chosen by the current
 * interface language, and falls back to the en-US list. The language manager is created on the
 * first list refresh and registered for change notifications. A language change rebuilds the list
 * on the UI thread, and unloading the window unregisters and drops the manager.
 */
using System;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Input;

using LanguageManagerCOMLib;

namespace GardeRel
{
    /// <summary>
    /// Interaction logic for GameListWindow.xaml
    /// </summary>
    public partial class GameListWindow : Window, ILanguageNotificationClient
    {
        private ILanguageManager languageManagerCOM;

        #region Constructor

        public GameListWindow()
        {
            InitializeComponent();
            Initialize();
        }

        #endregion

        #region Methods

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void Header_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();            
        }

        private void Initialize()
        {
            this.UpdateGameList();
        }

        private void Window_Unloaded(object sender, RoutedEventArgs e)
        {
            if (this.languageManagerCOM != null)
            {
                this.languageManagerCOM.UnregisterNotificationClient(this);
                this.languageManagerCOM = null;
            }
        }

        private void UpdateGameList()
        {
            this.GameListBox.Items.Clear();

            // Created on first use so registration happens once per manager instance;
            // Window_Unloaded nulls the field, so a later refresh would create and register a new
            // one.
            if (this.languageManagerCOM == null)
            {
                this.languageManagerCOM = new LanguageManagerCOM();
                this.languageManagerCOM.RegisterNotificationClient(this);
            }

            ENhLanguage eLanguage;
            languageManagerCOM.GetNhLanguage(out eLanguage);

            LanguageManager.Language currentLanguage = new LanguageManager.Language(eLanguage);

            string language = currentLanguage.CodeName;
            // Embedded resource names join namespace, folder and file. For example, code name
            // "fr-FR" gives "GardeRel.Localization.GameList_fr-FR.txt".
            string resourceName = "GardeRel.Localization.GameList_" + language + ".txt";

            // If the requested language is missing, fallback to english list.
            const string englishResource = "GardeRel.Localization.GameList_en-US.txt";

            Assembly assembly = Assembly.GetExecutingAssembly();
            // GetManifestResourceStream returns null for an unknown name; the English list must be
            // embedded, because a null stream makes the StreamReader constructor throw.
            Stream stream = assembly.GetManifestResourceStream(resourceName);
            if (stream == null)
            {
                stream = assembly.GetManifestResourceStream(englishResource);
            }

            // Each line, empty ones included, becomes one list entry; disposing the reader also
            // closes the resource stream.
            using (StreamReader reader = new StreamReader(stream))
            {
                string nextGame = null;
                while ((nextGame = reader.ReadLine()) != null)
                {
                    this.GameListBox.Items.Add(nextGame);
                }
            }
        }

        #endregion

        #region ILanguageNotificationClient Members

        public void LanguageChanged(ENhLanguage eLanguage)
        {
            // Posted to the dispatcher because WPF controls may only be changed on their own
            // thread; the passed language is not used, since UpdateGameList asks the manager
            // again.
            Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.DataBind, new System.Action(() =>
            {
                this.UpdateGameList();
            }));
        }

        #endregion
    }
}
