/*
 * Observable collection of Language items, for binding to LanguageComboBox.LanguageList.
 */
using System.Collections.ObjectModel;

using LanguageManagerCOMLib;

namespace LanguageManager
{
    public class LanguageList : ObservableCollection<Language>
    {
        public LanguageList()
            : base()
        {
        }
    }
}
