/*
 * Sets the settings assembly's product name and its version, joined at compile time from major,
 * minor and patch with dots, giving 2.5.35.
 */
namespace ProductInfos
{
    static class ObnenexSettingsAssemblyInfos
    {
        public const string g_sAssemblyProduct = "Bribero";        //Do not change

        public const string g_sAssemblyVersionMajor = "2";
        public const string g_sAssemblyVersionMinor = "5";
        public const string g_sAssemblyVersionPatch = "35";

        public const string g_sAssemblyVersion = g_sAssemblyVersionMajor + "." + g_sAssemblyVersionMinor + "." + g_sAssemblyVersionPatch;
    }
}
