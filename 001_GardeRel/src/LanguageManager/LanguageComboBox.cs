/*
 * A combo box that lists languages and keeps its selection in sync with the current language held
 * by a COM language manager. Items come from the LanguageList dependency property when it is set,
 * and otherwise from the manager's supported languages. The selection is refreshed on load, on
 * visibility change, on list change and when the manager reports a change. Picking an item writes
 * the new language back to the manager.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using LanguageManagerCOMLib;
using System.Windows.Threading;

namespace LanguageManager
{
    public class LanguageComboBox : ComboBox, ILanguageNotificationClient
    {
        public LanguageList LanguageList
        {
            get
            {
                return (LanguageList)GetValue(LanguageListProperty);
            }
            set { SetValue(LanguageListProperty, value); }
        }
        public static readonly DependencyProperty LanguageListProperty =
            DependencyProperty.Register("LanguageList", typeof(LanguageList), typeof(LanguageComboBox), 
                new FrameworkPropertyMetadata(null, new PropertyChangedCallback(OnLanguageListChanged)));

        /// <summary>
        /// Rebuilds the items and reselects the current language whenever a new list is bound.
        /// </summary>
        static void OnLanguageListChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((LanguageComboBox)d).UpdateItemSource();
            ((LanguageComboBox)d).UpdateSelectedItem();
        }

        /// <summary>
        /// Registered notification client; it is created on demand and released on Unloaded.
        /// </summary>
        private ILanguageManager _languageManagerCOM;

        public LanguageComboBox() : base()
        {
            Loaded += LanguageComboBox_Loaded;
            Unloaded += LanguageComboBox_Unloaded;
            SelectionChanged += LanguageComboBox_SelectionChanged;
            IsVisibleChanged += LanguageComboBox_IsVisibleChanged;
        }

        void LanguageComboBox_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            UpdateItemSource();
            UpdateSelectedItem();
        }

        void LanguageComboBox_Loaded(object sender, RoutedEventArgs e)
        {
            // The manager may already exist if a list or visibility change ran UpdateItemSource
            // first.
            if (_languageManagerCOM == null)
            {
                CreateManagerCOM();
            }
            UpdateItemSource();
            UpdateSelectedItem();
        }
        void LanguageComboBox_Unloaded(object sender, RoutedEventArgs e)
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
        /// Marshals to the UI thread through the dispatcher before SelectedItem is touched.
        /// </summary>
        public void LanguageChanged(ENhLanguage eLanguage)
        {
            Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.DataBind, new Action(() =>
            {
                UpdateSelectedItem();
            }));
        }

        private void UpdateItemSource()
        {
            if (_languageManagerCOM == null)
            {
                CreateManagerCOM();
            }

            if (LanguageList != null)
            {
                ItemsSource = LanguageList;
            }
            else
            {
                // Builds the list by index from 0 to count-1, reading each entry's enum value into
                // aLanguage; a count of 0 leaves the box empty.
                List<Language> languageList = new List<Language>();

                ENhLanguage aLanguage = default(ENhLanguage);

                int count;
                _languageManagerCOM.GetSupportedLanguagesCount(out count);
                for (int i = 0; i < count; i++)
                {
                    ILanguageInfo li = null;
                    _languageManagerCOM.GetSupportedlanguage(i, ref li);

                    li.GetType(ref aLanguage);

                    languageList.Add(new Language(aLanguage));
                }

                ItemsSource = languageList;
            }
        }
        /// <summary>
        /// Reads the current language through a separate manager instance. Setting SelectedItem can
        /// raise SelectionChanged, which writes that same language back to the manager.
        /// </summary>
        private void UpdateSelectedItem()
        {
            ENhLanguage eLang;

            ILanguageManager languageManager = new LanguageManagerCOMClass();

           languageManager.GetNhLanguage(out eLang);

            SelectedItem = new Language(eLang);
        }

        void LanguageComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // AddedItems is empty when the selection is cleared, so nothing is written then.
            if (e.AddedItems.Count > 0)
            {
                ENhLanguage eNewLang = ((Language)e.AddedItems[0]).ELang;

                ILanguageManager languagemanager = new LanguageManagerCOMClass();

                languagemanager.SetNhLanguage(eNewLang);
            }
        }
    }
}
