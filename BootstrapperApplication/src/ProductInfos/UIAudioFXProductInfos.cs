/*
 * Two compile-time flags: device manager stays enabled, broadcast applications hidden.
 */
namespace ProductInfos
{
    static class UIAudioFXProductInfos
    {
        public const bool g_bDisableDeviceManager = false;

        public const bool g_bShowBroadcastApplications = false;
    }
}
