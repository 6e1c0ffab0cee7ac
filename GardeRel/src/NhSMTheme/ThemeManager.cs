using System;
using System.Windows;
using System.Windows.Controls;

namespace NhSMTheme
{
    static class ThemeManager
    {
        public static bool LoadTheme(ResourceDictionary resources, string themeName)
        {
            try
            {

                LoadResources(resources, "Themes/" + themeName + "/Theme.xaml");
                return true;
            }
            catch
            {
                // The caught exception is not kept; only the theme name reaches the message.
                throw new ThemeNotFoundException("Theme " + themeName + " not found");
            }
        }

        //--------------------Helper method for resources--------------
        static void LoadResources(ResourceDictionary resources, string xamlResourceFile)
        {
            string assembly = typeof(ThemeManager).Assembly.GetName().Name;
            string uri = "pack://application:,,,/" + assembly + ";component/" + xamlResourceFile;
            ResourceDictionary dictionary = new ResourceDictionary();
            dictionary.Source = new Uri(uri);
            // Appended last, so its keys take precedence over those of earlier merged
            // dictionaries.
            resources.MergedDictionaries.Add(dictionary);
        }

    }
}
