// Stand-in for the audio driver's language service (a COM library of the driver, not rebuilt here).
// Plain in-memory: one language for the whole process, supported languages are every ENhLanguage,
// and setting the language notifies every registered client.
// LanguageManagerCOM carries CoClass like a tlbimp interface, since a caller writes `new LanguageManagerCOM()`.
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace LanguageManagerCOMLib
{
    public enum ENhLanguage
    {
        ENH_ENGLISH, ENH_FRENCH, ENH_GERMAN, ENH_CHINESE_SIMPLIFIIED, ENH_CHINESE_TRADITIONAL, ENH_ITALIAN,
        ENH_JAPNESE, ENH_KOREAN, ENH_RUSSIAN, ENH_POLISH, ENH_PORTUGUESE, ENH_SPANISH, ENH_DANISH, ENH_DUTCH,
        ENH_HUNGARIAN, ENH_ROMANIAN, ENH_SLOVENIAN, ENH_SWEDISH, ENH_TURKISH, ENH_UKRANIAN, ENH_ARABIC,
        ENH_CZECH, ENH_INDONESIAN, ENH_THAI, ENH_VIETNAMESE, ENH_GREEK, ENH_FINNISH, ENH_NORWEGIAN,
        ENH_PORTUGUESE_BRAZIL,
        ENH_LANGUAGE_COUNT
    }

    public interface ILanguageNotificationClient
    {
        void LanguageChanged(ENhLanguage eLanguage);
    }

    public interface ILanguageInfo
    {
        void GetType(out ENhLanguage type);
    }

    public interface ILanguageManager
    {
        void GetNhLanguage(out ENhLanguage language);
        void SetNhLanguage(ENhLanguage language);
        void GetSupportedLanguagesCount(out int count);
        void GetSupportedlanguage(int index, out ILanguageInfo info);
        void RegisterNotificationClient(ILanguageNotificationClient client);
        void UnregisterNotificationClient(ILanguageNotificationClient client);
    }

    [ComImport, Guid("8D2E5B71-4C09-4A3F-9E6B-17F0C3A8D254"), CoClass(typeof(LanguageManagerCOMClass))]
    public interface LanguageManagerCOM : ILanguageManager { }

    public class LanguageManagerCOMClass : LanguageManagerCOM
    {
        static ENhLanguage s_language = ENhLanguage.ENH_ENGLISH;
        static readonly List<ILanguageNotificationClient> s_clients = new List<ILanguageNotificationClient>();

        class LanguageInfo : ILanguageInfo
        {
            readonly ENhLanguage _type;
            public LanguageInfo(ENhLanguage type) { _type = type; }
            public void GetType(out ENhLanguage type) { type = _type; }
        }

        public void GetNhLanguage(out ENhLanguage language) { language = s_language; }

        public void SetNhLanguage(ENhLanguage language)
        {
            s_language = language;
            foreach (var client in s_clients.ToArray())
                client.LanguageChanged(language);
        }

        public void GetSupportedLanguagesCount(out int count) { count = (int)ENhLanguage.ENH_LANGUAGE_COUNT; }

        public void GetSupportedlanguage(int index, out ILanguageInfo info) { info = new LanguageInfo((ENhLanguage)index); }

        public void RegisterNotificationClient(ILanguageNotificationClient client) { s_clients.Add(client); }

        public void UnregisterNotificationClient(ILanguageNotificationClient client) { s_clients.Remove(client); }
    }
}
