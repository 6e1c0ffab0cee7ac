/*
 * Merges the ThemeCassini theme into the given resources. If the first load throws, the message
 * goes to the console and one retry follows, whose exceptions reach the caller.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace GardeRel
{
    class ThemeLoader
    {
        public static void LoadAssociatedTheme(ResourceDictionary resources)
        {
            try
            {
                NhSMTheme.ThemeManager.LoadTheme(resources, "ThemeCassini");
            }
            catch(Exception ex)
            {
                Console.WriteLine(ex.Message);
                NhSMTheme.ThemeManager.LoadTheme(resources, "ThemeCassini");
            }

        }

    }
}
