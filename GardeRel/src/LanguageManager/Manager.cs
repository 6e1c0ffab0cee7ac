/*
 * Loads WPF localization dictionaries for the language chosen in the COM language manager and
 * reloads them when that manager reports a change. InitializeUILanguage must run once first: it
 * registers for callbacks and merges English as the base, then the current language on top. Each
 * later change merges one more dictionary and raises LanguageChangedEvent.
 */
using GardeRel;
using System;
using System.Windows;
using System.Windows.Threading;
using System.Reflection;

namespace LanguageManager
{
    public class Manager : LanguageManagerCOMLib.ILanguageNotificationClient
    {
        public enum LocalizationResourceType
        {
            LocalizationFileGenerated,
            DefaultMVSLocalizationFiles
        }

        ResourceDictionary resources;
        LanguageManagerCOMLib.ILanguageManager languageManagerCOM;
        bool isInitialized = false;
        public event EventHandler LanguageChangedEvent;
        /// <summary>
        /// Picks the path layout in LoadResources; the default is the flat
        /// Localization.&lt;tag&gt;.xaml form.
        /// </summary>
        LocalizationResourceType locType = LocalizationResourceType.LocalizationFileGenerated;

        public Manager() { }
        public Manager(LocalizationResourceType locType)
        {
            this.locType = locType;
        }

        public void InitializeUILanguage(ResourceDictionary resources)
        {
            // A second call would register another callback and merge the dictionaries again, so
            // it throws instead.
            if (isInitialized)
                throw new Exception("LanguageManager Already iniatialized!");

            this.resources = resources;
            languageManagerCOM = new LanguageManagerCOMLib.LanguageManagerCOMClass();
            languageManagerCOM.RegisterNotificationClient(this);

            LanguageManagerCOMLib.ENhLanguage currentLanguage;
            languageManagerCOM.GetNhLanguage(out currentLanguage);

            //Load english default language, then load selected language to override it
            LoadResources(resources, LanguageManagerCOMLib.ENhLanguage.ENH_ENGLISH);
            // Skipping the second load for English avoids merging the same dictionary twice.
            if (currentLanguage != LanguageManagerCOMLib.ENhLanguage.ENH_ENGLISH)
                LoadResources(resources, currentLanguage);

            isInitialized = true;
        }

        /// <summary>
        /// Stops callbacks but keeps the COM reference, so Get and SetNhLanguage still reach the
        /// manager; merged dictionaries stay.
        /// </summary>
        public void UninitializeUILanguage()
        {
            languageManagerCOM.UnregisterNotificationClient(this);
            isInitialized = false;
        }

        public void SetNhLanguage(LanguageManagerCOMLib.ENhLanguage lang)
        {
            if (languageManagerCOM != null)
                languageManagerCOM.SetNhLanguage(lang);
        }

        public LanguageManagerCOMLib.ENhLanguage GetNhLanguage()
        {
            // ENH_LANGUAGE_COUNT is the out-of-range answer before initialization; Language maps
            // it to no names.
            if (languageManagerCOM == null)
                return LanguageManagerCOMLib.ENhLanguage.ENH_LANGUAGE_COUNT;

            LanguageManagerCOMLib.ENhLanguage lang;
            languageManagerCOM.GetNhLanguage(out lang);
            return lang;
        }

        public void LanguageChanged(LanguageManagerCOMLib.ENhLanguage eLanguage)
        {
            // Appended last, and WPF searches merged dictionaries from last to first, so the new
            // language's keys win while any key it lacks keeps its previous value.
            LoadResources(this.resources, eLanguage);
            if (LanguageChangedEvent != null)
                LanguageChangedEvent(this, new EventArgs());
        }

        private void LoadResources(ResourceDictionary destResources, LanguageManagerCOMLib.ENhLanguage eLang)
        {

            ResourceDictionary resDic = new ResourceDictionary();
            Language language = new Language(eLang);

            string strReferencedPath = null;
            switch (locType)
            {
                case LocalizationResourceType.LocalizationFileGenerated:
                    {
                        // For ENH_GERMAN this gives Localization\Localization.de-DE.xaml; the
                        // other layout gives Localization\de-DE\LocalizationDictionary.de-DE.xaml.
                        strReferencedPath = "Localization\\Localization." + language.CodeName + ".xaml";
                        break;
                    }
                case LocalizationResourceType.DefaultMVSLocalizationFiles:
                    {
                        strReferencedPath = "Localization\\" + language.CodeName + "\\LocalizationDictionary." + language.CodeName + ".xaml";
                        break;
                    }
            }

            string strXAMLPath = "pack://application:,,,/" + typeof(Manager).Assembly.GetName().Name + ";component/" + strReferencedPath;
            Uri resourceLocater = new Uri(strXAMLPath);

            try
            {
                // Setting Source loads the dictionary and throws if it is missing or invalid; the
                // catch then skips the merge, so that language adds nothing.
                resDic.Source = resourceLocater;
                destResources.MergedDictionaries.Add(resDic);
            }
            catch (Exception)
            {
            }
        }
    }
}
