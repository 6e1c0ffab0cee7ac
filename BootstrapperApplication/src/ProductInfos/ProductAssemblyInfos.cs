/*
 * Three install-behaviour switches as constants: language choice, downgrade permission and
 * deleting preferences.
 */
namespace ProductInfos
{
    static class ProductAssemblyInfos
    {
        public const bool g_bUseEnglishAsInstallationLanguage = false;

        public const bool g_bAllowDowngrade = false;

        public const bool g_bDeletePreferences = true;
    }
}
