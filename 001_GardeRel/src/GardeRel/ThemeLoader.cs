using System;
using System.Windows;
using System.Windows.Controls;

namespace GardeRel
{
    class ThemeLoader
    {
        /// <summary>
        /// Always loads ThemeCassini. After a failure it logs and tries once more, so a second
        /// failure reaches the caller.
        /// </summary>
        public static void LoadAssociatedTheme(ResourceDictionary control)
        {
            try
            {
                NhSMTheme.ThemeManager.LoadTheme(control, "ThemeCassini");
            }
            catch(Exception ex)
            {
                Console.WriteLine(ex.Message);
                NhSMTheme.ThemeManager.LoadTheme(control, "ThemeCassini");
            }

        }

    }
}
