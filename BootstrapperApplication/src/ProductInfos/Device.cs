/*
 * Gathers fixed device facts as compile-time constants: the display name, a filter-name prefix,
 * the headphone topology filter name, a list of supported hardware IDs and the chosen jack-sensing
 * API, along with enums for the jack API and impedance levels. Because they are const, their
 * values are copied into each assembly that reads them when that assembly is compiled, so a change
 * here takes effect only after those assemblies are rebuilt.
 */
namespace ProductInfos
{
    internal static class Device
    {
        /// <summary>
        /// The values are explicit, and zero is the default for an unset field of this type, so an
        /// uninitialized value reads as eJackSensWindows.
        /// </summary>
        public enum EJackSensAPI
        {
            eJackSensWindows = 0,
            eJackSensDaltazo = 1,
        }

        /// <summary>
        /// One enum holds two sets of levels: the first three are zero or negative in steps of six,
        /// the last three are zero or positive in steps of ten.
        /// </summary>
        public enum EImpedanceValues
        {
            eLowImpedance = -12,
            eMediumImpedance = -6,
            eHighImpedance = 0,

            /// <summary>
            /// eNormal shares the value 0 with eHighImpedance, so the two compare equal, a stored 0
            /// cannot be told apart, and ToString on it may return either name.
            /// </summary>
            eNormal = 0,
            eHigh = 10,
            eExtra = 20,
        }

        /// <summary>
        /// Prefix matched against filter names, kept equal to the product name "Bribero" used
        /// elsewhere.
        /// </summary>
        public const string g_sVADFilterNamePrefix = "Bribero";

        public const string g_sName = "Obnenex Audio Controller";

        /// <summary>
        /// Pipe-separated hardware ID pieces in two forms, subsys_ followed by eight hex digits, or
        /// vid_XXXX&amp;pid_XXXX. Every piece but the last ends with a pipe and the whole string
        /// has none at its end, so splitting on '|' gives no empty entries; a new piece must keep
        /// its trailing pipe or two IDs will merge. A few IDs, such as subsys_146211C9, appear
        /// twice.
        /// </summary>
        public const string g_HwidList =
            "subsys_1462115A|subsys_14621125|subsys_1462114B|subsys_1462114D|subsys_14621158|subsys_1462116B|subsys_14621139|" +

            "subsys_1462D883|subsys_1462D968|subsys_1462D976|subsys_1462D977|" +
            "subsys_1462D978|subsys_1462DA11|subsys_1462DA12|subsys_14621164|subsys_14621155|" +
            "subsys_14621180|subsys_1462116A|subsys_1462B089|subsys_1462B090|subsys_1462B106|subsys_1462B127|" +
            "subsys_1462AEA1|" +
            "vid_1462&pid_D966|vid_0D8C&pid_5200|" +
            "subsys_1462AF1C|vid_1462&pid_AF1C|subsys_1462116D|subsys_1462116C|" +
            "subsys_1462115B|subsys_14621171|vid_1462&pid_1171|subsys_14621143|subsys_1462116E|" +
            "subsys_14621190|subsys_1462119A|" +
            "subsys_1462114F|subsys_1462115E|" +
            "subsys_1462AEA2|subsys_1462AF19|" +
            "subsys_1462111B|subsys_14621148|subsys_1462115C|subsys_1462114A|subsys_14621138|subsys_1462114C|" +
            "subsys_14621149|subsys_1462115D|" +
            "subsys_14621118|subsys_14621134|subsys_14621123|" +
            "subsys_1462ACB7|" +
            "subsys_1462AE6B|subsys_1462AE6C|subsys_1462AE6F|subsys_1462AF18|subsys_14621192|subsys_1462B901|" +
            "subsys_1462B902|subsys_1462DA16|subsys_1462DA20|subsys_1462DA21|" +
            "subsys_1462119B|subsys_1462B903|" +
            "subsys_1462119C|" +
            "subsys_146211AF|subsys_1462D992|" +
            "subsys_146211AC|subsys_146211AD|subsys_146211BC|" +
            "subsys_146211AE|subsys_146211B1|subsys_146211C6|subsys_146211C8|" +
            "subsys_146211D8|subsys_146211C9|subsys_146211CA|subsys_146211D5|subsys_146211D6|" +
            "subsys_146211D7|subsys_146211C0|subsys_1462B906|subsys_1462B907|subsys_1462B908|" +
            "subsys_146211C9|" +
            "subsys_146211D8|subsys_146211D6|subsys_146211C8|" +
            "subsys_146211E5|subsys_146211E7|subsys_1462B909|" +
            "subsys_1462DA58|subsys_1462DA57|subsys_1462DA78|subsys_1462DA62|subsys_1462DA59|subsys_1462DA63|" +
            "subsys_1462DA64|subsys_1462DA65|subsys_1462DA66|subsys_1462DA68|subsys_1462DA69|" +
            "subsys_1462B912|" +
            "subsys_146211DC|subsys_146211E8|subsys_146211DD|subsys_146211DE|subsys_146211F3|subsys_146211E9|" +
            "subsys_146211F2|subsys_1462DB00|subsys_1462DA34|subsys_146211F7|subsys_146211F9|subsys_14621202|" +
            "subsys_14621205|" +
            "subsys_1462DB08|subsys_146211FB|subsys_14621201|subsys_1462120B|subsys_1462120C|" +
            "subsys_1462120D|subsys_1462120E|" +
            "subsys_14621207|" +
            "subsys_1462FA70|subsys_1462FA82|" +
            "subsys_146211C7|" +
            "subsys_1462CA90|subsys_1462CA95|subsys_1462CB05|" +
            "subsys_1462DB36|" +
            "subsys_1462CA91|subsys_1462CA92|subsys_1462CB06|" +
            "subsys_1462B917|subsys_1462B918|subsys_1462B919|subsys_1462B920|" +
            "subsys_1462DA74|" +
            "subsys_1462CB10|" +
            "subsys_1462CB12|" +
            "subsys_1462CB16|subsys_1462CB17|" +
            "subsys_1462CB19|subsys_1462CB21|subsys_1462CB22|subsys_1462CB23|" +
                "subsys_1462CB24|subsys_1462CB28|subsys_1462CB31|" +
            "subsys_1462CB50|" +
            "subsys_1462CB77|subsys_1462CB78|subsys_1462CB79|" +
            "subsys_1462CB85|subsys_1462CB86|subsys_1462CB87|" +
            "subsys_1462CB89|subsys_1462CB90|subsys_1462CB91|subsys_1462CB92|" +
            "subsys_14627A38|" +
            "subsys_14627C02|" +
            "subsys_1462B925|" +
            "subsys_1462CB48";

        public const string g_sPhysicalHeadphonesFilterName = "hpouttopo";//Heaphones Output Topology

        /// <summary>
        /// Jack sensing goes through the Windows API; the Daltazo value is defined but not selected
        /// here.
        /// </summary>
        public const EJackSensAPI g_eJackAPI = EJackSensAPI.eJackSensWindows;
    }
}
