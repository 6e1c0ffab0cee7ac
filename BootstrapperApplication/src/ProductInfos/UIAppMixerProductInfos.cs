/*
 * A single compile-time flag that leaves internal speakers disabled.
 */
namespace ProductInfos
{
    static class UIAppMixerProductInfos
    {
        public const bool g_bEnableInternalSpeakers = false;
    }
}
