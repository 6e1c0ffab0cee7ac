/*
 * Wraps a language enum value from the language-manager COM library and derives a culture code and
 * a display name from it. Setting ELang, directly or through the constructor, rewrites both
 * strings through Fill. Equality and hashing use only the enum value, so a freshly built Language
 * can select the matching item in a list of other instances. ToString returns the display name,
 * which lists and text blocks then show.
 */
using LanguageManagerCOMLib;

namespace LanguageManager
{
    public class Language
    {
        /// <summary>
        /// Written only through the ELang setter, so Fill runs on each change.
        /// </summary>
        private ENhLanguage _ELang;
        public ENhLanguage ELang 
            { get { return _ELang; } 
            set { _ELang = value; Fill(); } 
        }
        public string FriendlyName { get; private set; }
        public string CodeName { get; private set; }

        /// <summary>
        /// Leaves ELang at its default without calling Fill, so FriendlyName and CodeName stay null
        /// until ELang is assigned.
        /// </summary>
        public Language()
        {
        }
        public Language(ENhLanguage elang)
        {
            ELang = elang;
        }
        #region Private functions
        /// <summary>
        /// Maps each known value to a language-region code and a display name; some names are
        /// written in the language itself and some in English.
        /// </summary>
        private void Fill()
        {
            switch (_ELang)
            {
                case ENhLanguage.enhnl_FRENCH:
                    CodeName = "fr-fr";
                    FriendlyName = "Français";
                    break;
                case ENhLanguage.enhnl_GERMAN:
                    CodeName = "de-DE";
                    FriendlyName = "Deutsch";
                    break;

                case ENhLanguage.enhnl_SIMP_CHINESE:
                    CodeName = "zh-CN";
                    FriendlyName = "简体中文";
                    break;

                case ENhLanguage.enhnl_CHT_CHINESE:
                    CodeName = "zh-TW";
                    FriendlyName = "繁體中文";
                    break;

                case ENhLanguage.enhnl_ITALIAN:
                    CodeName = "it-IT";
                    FriendlyName = "Italiano";
                    break;

                case ENhLanguage.enhnl_JAPANESE:
                    CodeName = "ja-JP";
                    FriendlyName = "日本語";
                    break;

                case ENhLanguage.enhnl_KOREAN:
                    CodeName = "ko-KR";
                    FriendlyName = "한국어";
                    break;

                case ENhLanguage.enhnl_RUSSIAN:
                    CodeName = "ru-RU";
                    FriendlyName = "Русский";
                    break;

                case ENhLanguage.enhnl_POLISH:
                    CodeName = "pl-PL";
                    FriendlyName = "Polski";
                    break;

                case ENhLanguage.enhnl_PORT:
                    CodeName = "pt-PT";
                    FriendlyName = "Português";
                    break;

                case ENhLanguage.enhnl_SPANISH:
                    CodeName = "es-ES";
                    FriendlyName = "Español";
                    break;
                case ENhLanguage.enhnl_ENGLISH:
                    CodeName = "en-US";
                    FriendlyName = "English";
                    break;
                case ENhLanguage.enhnl_DANISH:
                    CodeName = "da-DK";
                    FriendlyName = "Danish";
                    break;
                case ENhLanguage.enhnl_DUTCH:
                    CodeName = "nl-NL";
                    FriendlyName = "Dutch";
                    break;
                case ENhLanguage.enhnl_HUNGARIAN:
                    CodeName = "hu-HU";
                    FriendlyName = "Hungarian";
                    break;
                case ENhLanguage.enhnl_ROMANIAN:
                    CodeName = "ro-RO";
                    FriendlyName = "Romanian";
                    break;
                case ENhLanguage.enhnl_SLOVENIAN:
                    CodeName = "sl-SI";
                    FriendlyName = "Slovenian";
                    break;
                case ENhLanguage.enhnl_SWEDISH:
                    CodeName = "sv-SE";
                    FriendlyName = "Swedish";
                    break;
                case ENhLanguage.enhnl_TURKISH:
                    CodeName = "tr-TR";
                    FriendlyName = "Turkish";
                    break;
                case ENhLanguage.enhnl_UKRAINIAN:
                    CodeName = "uk-UA";
                    FriendlyName = "Ukrainian";
                    break;
                case ENhLanguage.enhnl_ARABIC:
                    CodeName = "ar-AE";
                    FriendlyName = "العربية";
                    break;
                case ENhLanguage.enhnl_CZECH:
                    CodeName = "cs-CZ";
                    FriendlyName = "Czech";
                    break;
                case ENhLanguage.enhnl_INDONESIAN:
                    CodeName = "id-ID";
                    FriendlyName = "Indonesian";
                    break;



                case ENhLanguage.enhnl_THAI:
                    CodeName = "th-TH";
                    FriendlyName = "Thai";
                    break;
                case ENhLanguage.enhnl_VIETNAMESE:
                    CodeName = "vi-VI";
                    FriendlyName = "Vietnamese";
                    break;
                case ENhLanguage.enhnl_GREEK:
                    CodeName = "el-GR";
                    FriendlyName = "Greek";
                    break;

                case ENhLanguage.enhnl_FINNISH:
                    CodeName = "fi-FI";
                    FriendlyName ="Finnish";
                    break;

                case ENhLanguage.enhnl_NORWEGIAN:
                    CodeName = "nb-NO";
                    FriendlyName = "Norwegian";
                    break;

                // Shares its display name with enhnl_PORT, so the two look alike in a list but
                // stay unequal because Equals compares ELang.
                case ENhLanguage.enhnl_PORT_BR:
                    CodeName = "pt-BR";
                    FriendlyName = "Português";
                    break;

                // An unlisted value leaves both strings unchanged: null on a new instance, or the
                // previous language's strings if ELang was reassigned.
                default:
                    break;
            }

        }
        #endregion Private functions

        /// <summary>
        /// Returns null when FriendlyName was never set, for example after the parameterless
        /// constructor or for an unmapped value.
        /// </summary>
        public override string ToString()
        {
            return FriendlyName;
        }
        /// <summary>
        /// Two instances are equal when their enum values match, whatever their strings hold; this
        /// lets SelectedItem = new Language(x) pick the existing list item whose value is x.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj is Language)
            {
                return ELang == ((Language)obj).ELang;
            }
            return false;
        }
        /// <summary>
        /// The hash is the enum's integer value, which keeps it consistent with Equals: equal ELang
        /// values give equal hashes.
        /// </summary>
        public override int GetHashCode()
        {
            return (int)ELang; 
        }
    }
}
