namespace ProductInfos
{
    static class ProductAssembliesInfos
    {
        public const string g_sAssemblyProduct = "Bribero";        //Do not change
        public const string g_sAssemblyDisplayProductName = "Obnenex 2+ Audio Driver";        //Do not change

        public const string g_sAssemblyTechno = "Obnenex";

        public const string g_sAssemblyProductType = "APO";

        public const string g_sAssemblyCompany = "Obnenex";

        public const string g_sAssemblyWebSite = "www.vendor.example";

        /// <summary>
        /// These parts repeat ObnenexSettingsAssemblyInfos and must change together with it.
        /// </summary>
        public const string g_sAssemblyVersionMajor = "2";
        public const string g_sAssemblyVersionMinor = "5";
        public const string g_sAssemblyVersionPatch = "35";

        public const string g_sAssemblyVersion = g_sAssemblyVersionMajor + "." + g_sAssemblyVersionMinor + "." + g_sAssemblyVersionPatch;

        //To minimize the text size let's only export the first 3 integers of the version
        public const string g_sAssemblyShortVersion = g_sAssemblyVersionMajor + "." + g_sAssemblyVersionMinor + "." + g_sAssemblyVersionPatch;

        public const string g_sAssemblyTrademark = "Obnenex";

        public const string g_sAssemblyCopyright = "Copyright Obnenex© 2013";

        /// <summary>
        /// The fourth field is appended to the three-part version, giving "2.5.35.60682".
        /// </summary>
        public const string g_sAssemblyFileVersion = g_sAssemblyVersion + ".60682";

        /// <summary>
        /// Joins company and product with a dot, giving "Obnenex.Bribero".
        /// </summary>
        public const string g_sAssemblyAppUserModelID = g_sAssemblyCompany + "." + g_sAssemblyProduct;

    }
}
