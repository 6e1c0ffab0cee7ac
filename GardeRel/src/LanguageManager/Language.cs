/*
 * Maps the COM language manager's language enum to culture tags and display names, and provides a
 * WPF combo box that lists languages and keeps them in step with that manager. Language derives
 * CodeName and FriendlyName each time ELang is set and compares by enum alone, so a freshly built
 * instance can select the matching list item. The combo box takes its items from a bound
 * LanguageList or asks the COM manager for its supported languages, then selects the manager's
 * current language. Picking an item writes it back to the manager and reports its tag to
 * analytics, while manager callbacks reselect on the dispatcher.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;

namespace LanguageManager
{
    public class Language
    {
        /// <summary>
        /// Write this through ELang so the derived names stay in step with it.
        /// </summary>
        private LanguageManagerCOMLib.ENhLanguage _ELang;

        public LanguageManagerCOMLib.ENhLanguage ELang
        {
            get { return _ELang; }
            // Setting the enum recomputes CodeName and FriendlyName immediately; a value with no
            // case in Fill leaves both as they were.
            set { _ELang = value; Fill(); }
        }
        

        /// <summary>
        /// Set only by Fill; ToString returns it, so it is the text shown for an item when no
        /// template or display path is set.
        /// </summary>
        public string FriendlyName { get; private set; }
        public string CodeName { get; private set; }
        

        /// <summary>
        /// Leaves ELang at the enum's default value without running Fill, so CodeName and
        /// FriendlyName stay null until ELang is assigned.
        /// </summary>
        public Language()
        {
        }


        /// <summary>
        /// Goes through the ELang setter so the names are filled at construction; for example
        /// ENH_GERMAN gives CodeName de-DE and FriendlyName Deutsch.
        /// </summary>
        public Language(LanguageManagerCOMLib.ENhLanguage elang)
        {
            ELang = elang;
        }

        /// <summary>
        /// Maps the enum to a culture tag and a display name. Manager builds localization file
        /// paths from CodeName and the combo box sends it to analytics, so changing a tag changes
        /// which resource file loads. There is no default case: values not listed here, such as
        /// ENH_LANGUAGE_COUNT, keep whatever names the instance already had.
        /// </summary>
        private void Fill()
        {
            switch (_ELang)
            {
                case LanguageManagerCOMLib.ENhLanguage.ENH_FRENCH:
                    CodeName = "fr-fr";
                    FriendlyName = "Français";
                    break;
                case LanguageManagerCOMLib.ENhLanguage.ENH_GERMAN:
                    CodeName = "de-DE";
                    FriendlyName = "Deutsch";
                    break;
                case LanguageManagerCOMLib.ENhLanguage.ENH_CHINESE_SIMPLIFIIED:
                    CodeName = "zh-CN";
                    FriendlyName = "简体中文";
                    break;
                case LanguageManagerCOMLib.ENhLanguage.ENH_CHINESE_TRADITIONAL:
                    CodeName = "zh-TW";
                    FriendlyName = "繁體中文";
                    break;
                case LanguageManagerCOMLib.ENhLanguage.ENH_ITALIAN:
                    CodeName = "it-IT";
                    FriendlyName = "Italiano";
                    break;
                case LanguageManagerCOMLib.ENhLanguage.ENH_JAPNESE:
                    CodeName = "ja-JP";
                    FriendlyName = "日本語";
                    break;
                case LanguageManagerCOMLib.ENhLanguage.ENH_KOREAN:
                    CodeName = "ko-KR";
                    FriendlyName = "한국어";
                    break;

                case LanguageManagerCOMLib.ENhLanguage.ENH_RUSSIAN:
                    CodeName = "ru-RU";
                    FriendlyName = "Русский";
                    break;
                case LanguageManagerCOMLib.ENhLanguage.ENH_POLISH:
                    CodeName = "pl-PL";
                    FriendlyName = "Polski";
                    break;
                case LanguageManagerCOMLib.ENhLanguage.ENH_PORTUGUESE:
                    CodeName = "pt-PT";
                    FriendlyName = "Português";
                    break;
                case LanguageManagerCOMLib.ENhLanguage.ENH_SPANISH:
                    CodeName = "es-ES";
                    FriendlyName = "Español";
                    break;

                case LanguageManagerCOMLib.ENhLanguage.ENH_ENGLISH:
                    CodeName = "en-US";
                    FriendlyName = "English";
                    break;

                // From here on the display names are in English rather than in the language
                // itself, except Arabic and Brazilian Portuguese; the braces only scope each case.
                case LanguageManagerCOMLib.ENhLanguage.ENH_DANISH:
                    {
                        CodeName = "da-DK";
                        FriendlyName = "Danish";
                        break;
                        
                    }
                case LanguageManagerCOMLib.ENhLanguage.ENH_DUTCH:
                    {                    
                        CodeName = "nl-NL";
                        FriendlyName = "Dutch";
                        break;                        
                    }
                case LanguageManagerCOMLib.ENhLanguage.ENH_HUNGARIAN:
                    {                    
                        CodeName = "hu-HU";
                        FriendlyName = "Hungarian";
                        break;                        
                    }                                      
                    
                case LanguageManagerCOMLib.ENhLanguage.ENH_ROMANIAN:
                    {                    
                        CodeName = "ro-RO";
                        FriendlyName = "Romanian";
                        break;                        
                    }
                case LanguageManagerCOMLib.ENhLanguage.ENH_SLOVENIAN:
                    {                    
                        CodeName = "sl-SI";
                        FriendlyName = "Slovenian";
                        break;                        
                    }                    

                case LanguageManagerCOMLib.ENhLanguage.ENH_SWEDISH:
                    {                    
                        CodeName = "sv-SE";
                        FriendlyName = "Swedish";
                        break;                        
                    }
                case LanguageManagerCOMLib.ENhLanguage.ENH_TURKISH:
                    {                    
                        CodeName = "tr-TR";
                        FriendlyName = "Turkish";
                        break;                        
                    }
                case LanguageManagerCOMLib.ENhLanguage.ENH_UKRANIAN:
                    {                    
                        CodeName = "uk-UA";
                        FriendlyName = "Ukrainian";
                        break;                        
                    }
                    
                case LanguageManagerCOMLib.ENhLanguage.ENH_ARABIC:
                    {                    
                        CodeName = "ar-AE";
                        FriendlyName = "العربية";
                        break;                        
                    }

                case LanguageManagerCOMLib.ENhLanguage.ENH_CZECH:
                    {                    
                        CodeName = "cs-CZ";
                        FriendlyName = "Czech";
                        break;                        
                    }
                    
                case LanguageManagerCOMLib.ENhLanguage.ENH_INDONESIAN:
                    {                    
                        CodeName = "id-ID";
                        FriendlyName = "Indonesian";
                        break;                        
                    }
                    
                case LanguageManagerCOMLib.ENhLanguage.ENH_THAI:
                    {                    
                        CodeName = "th-TH";
                        FriendlyName = "Thai";
                        break;                        
                    }
                    
                case LanguageManagerCOMLib.ENhLanguage.ENH_VIETNAMESE:
                    {                    
                        CodeName = "vi-VI";
                        FriendlyName = "Vietnamese";
                        break;                        
                    }
                    
                case LanguageManagerCOMLib.ENhLanguage.ENH_GREEK:
                    {                    
                        CodeName = "el-GR";
                        FriendlyName = "Greek";
                        break;                        
                    }
                    
                case LanguageManagerCOMLib.ENhLanguage.ENH_FINNISH:
                    {                    
                        CodeName = "fi-FI";
                        FriendlyName = "Finnish";
                        break;                        
                    }
                    
                case LanguageManagerCOMLib.ENhLanguage.ENH_NORWEGIAN:
                    {                    
                        CodeName = "nb-NO";
                        FriendlyName = "Norwegian";
                        break;                        
                    }
                    
                // Shares FriendlyName Português with ENH_PORTUGUESE, so the two look alike in the
                // list and differ only in CodeName (pt-BR versus pt-PT) and in the enum used for
                // equality.
                case LanguageManagerCOMLib.ENhLanguage.ENH_PORTUGUESE_BRAZIL:
                    {                    
                        CodeName = "pt-BR";
                        FriendlyName = "Português";
                        break;                        
                    }  
            }
        }

        /// <summary>
        /// Returns null for an instance whose names were never filled.
        /// </summary>
        public override string ToString()
        {
            return FriendlyName;
        }

        /// <summary>
        /// Equality is by enum value only, so a Language built fresh for the current language
        /// matches the list item holding the same value. Any object that is not a Language is not
        /// equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj is Language)
            {
                Language l2 = (Language)obj;
                return this.ELang == l2.ELang;
            }

            return false;
        }

        /// <summary>
        /// Hashes the enum's integer value, matching Equals so equal languages hash alike in sets
        /// and dictionaries.
        /// </summary>
        public override int GetHashCode()
        {
            return (int)ELang;
        }
    }

    /// <summary>
    /// Typed collection for LanguageComboBox.LanguageList; as an ObservableCollection it raises
    /// change notifications when items are added or removed.
    /// </summary>
    public class LanguageList : ObservableCollection<Language>
    {
        public LanguageList() : base()
        {
        }
    }

    public class LanguageComboBox : ComboBox, LanguageManagerCOMLib.ILanguageNotificationClient
    {
        public LanguageList LanguageList
        {
            get { return (LanguageList)GetValue(LanguageListProperty); }
            set { SetValue(LanguageListProperty, value); }
        }

        /// <summary>
        /// Defaults to null, which makes the combo box build its own list from the COM manager; any
        /// change reruns the item and selection refresh through OnLanguageListChanged.
        /// </summary>
        public static readonly DependencyProperty LanguageListProperty =
                                                    DependencyProperty.Register("LanguageList", typeof(LanguageList), typeof(LanguageComboBox), new FrameworkPropertyMetadata((LanguageList)null, OnLanguageListChanged));

        /// <summary>
        /// Items are set before the selection so the new Language for the current enum can match an
        /// item in the new source.
        /// </summary>
        private static void OnLanguageListChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            LanguageComboBox lcb = (LanguageComboBox)d;
            lcb.UpdateItemSource();
            lcb.UpdateSelectedItem();
        }

        /// <summary>
        /// Created on first load or first item refresh and registered for language-change
        /// callbacks; released on unload. UpdateSelectedItem and the selection handler each create
        /// their own local instance instead of using this one.
        /// </summary>
        LanguageManagerCOMLib.ILanguageManager _languageManagerCOM;

        /// <summary>
        /// All setup happens in event handlers, so no COM manager exists until the control loads,
        /// changes visibility or gets a LanguageList.
        /// </summary>
        public LanguageComboBox() : base()
        {
            Loaded += new RoutedEventHandler(LanguageComboBox_Loaded);
            Unloaded += new RoutedEventHandler(LanguageComboBox_Unloaded);
            SelectionChanged += new SelectionChangedEventHandler(LanguageComboBox_SelectionChanged);
            IsVisibleChanged += new DependencyPropertyChangedEventHandler(LanguageComboBox_IsVisibleChanged);
        }

        /// <summary>
        /// Refreshes on each change of visibility, whether the control is being shown or hidden.
        /// </summary>
        void LanguageComboBox_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            UpdateItemSource();
            UpdateSelectedItem();
        }



        /// <summary>
        /// The null check prevents a second registration when an earlier visibility or LanguageList
        /// refresh already created the manager.
        /// </summary>
        void LanguageComboBox_Loaded(object sender, RoutedEventArgs e)
        {
            if (_languageManagerCOM == null)
                CreateManagerCOM();

            UpdateItemSource();
            UpdateSelectedItem();
        }

        /// <summary>
        /// Unregisters so the COM manager stops calling back into a control that has left the tree;
        /// the next load registers a fresh instance.
        /// </summary>
        void LanguageComboBox_Unloaded(object sender, RoutedEventArgs e)
        {
            if (_languageManagerCOM != null)
                CleanManagerCOM();
        }

        private void CreateManagerCOM()
        {
            _languageManagerCOM = new LanguageManagerCOMLib.LanguageManagerCOMClass();
            _languageManagerCOM.RegisterNotificationClient(this);
        }

        private void CleanManagerCOM()
        {
            _languageManagerCOM.UnregisterNotificationClient(this);
            _languageManagerCOM = null;
        }

        /// <summary>
        /// Callback from the COM manager; the reselection is queued on the application dispatcher
        /// at DataBind priority so the selection is changed on the dispatcher's thread.
        /// </summary>
        public void LanguageChanged(LanguageManagerCOMLib.ENhLanguage eLanguage)
        {
            Application mainApp = Application.Current;
            mainApp.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.DataBind, new Action(delegate
            {
                UpdateSelectedItem();
            }));
        }

        /// <summary>
        /// With no LanguageList bound, the list is rebuilt from the manager on each call: it reads
        /// the count, fetches each index from 0 to count-1 and wraps its enum in a Language; a
        /// count of 0 gives an empty list. A bound LanguageList is used as it is.
        /// </summary>
        private void UpdateItemSource()
        {
            if (_languageManagerCOM == null)
                CreateManagerCOM();

            if (LanguageList == null)
            {
                List<Language> list = new List<Language>();
                int currentSupportedLanguagesCount;
                _languageManagerCOM.GetSupportedLanguagesCount(out currentSupportedLanguagesCount);

                for (int i = 0; i < currentSupportedLanguagesCount; i++)
                {
                    LanguageManagerCOMLib.ILanguageInfo languageInfo;
                    _languageManagerCOM.GetSupportedlanguage(i, out languageInfo);

                    LanguageManagerCOMLib.ENhLanguage languageType;
                    // This is the COM interface's out-parameter method, not Object.GetType; it
                    // yields the language enum for this entry.
                    languageInfo.GetType(out languageType);

                    list.Add(new Language(languageType));
                }

                // A plain List, so later changes to the manager's supported languages show up only
                // on the next refresh.
                ItemsSource = list;
            }
            else
            {
                ItemsSource = LanguageList;
            }
        }

        /// <summary>
        /// Selects by building a new Language from the current enum; it finds an item only because
        /// Equals compares enums, and only when ItemsSource holds that enum.
        /// </summary>
        private void UpdateSelectedItem()
        {
            LanguageManagerCOMLib.ENhLanguage currentLanguage;
            LanguageManagerCOMLib.ILanguageManager lmCom = new LanguageManagerCOMLib.LanguageManagerCOMClass();
            lmCom.GetNhLanguage(out currentLanguage);
            SelectedItem = new Language(currentLanguage);
        }

        /// <summary>
        /// Runs for user picks and also when UpdateSelectedItem moves the selection, so the current
        /// language is written back each time. Only the first added item is used; a cleared
        /// selection adds nothing and is ignored.
        /// </summary>
        private void LanguageComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.AddedItems.Count > 0)
            {
                LanguageManagerCOMLib.ENhLanguage selectedLanguage = ((Language)e.AddedItems[0]).ELang;
                LanguageManagerCOMLib.ILanguageManager lmCom = new LanguageManagerCOMLib.LanguageManagerCOMClass();
                // The manager is updated first, then the analytics tracker on GardeRel.App
                // receives CodeName, such as de-DE for German; the cast expects
                // Application.Current to be that App type.
                lmCom.SetNhLanguage(selectedLanguage);
                ((GardeRel.App)Application.Current).AnalyticsTracker.SetLanguage(((Language)e.AddedItems[0]).CodeName);
         
            }
        }
    }
}
