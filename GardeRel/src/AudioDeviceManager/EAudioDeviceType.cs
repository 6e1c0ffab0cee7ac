namespace AudioDeviceManager
{
    /// <summary>
    /// The endpoint form factor (Windows EndpointFormFactor, the value of
    /// PKEY_AudioEndpoint_FormFactor), followed by the device types that only a form factor
    /// override gives.
    /// </summary>
    public enum EAudioDeviceType
    {
        RemoteNetworkDevice = 0,
        Speakers = 1,
        LineLevel = 2,
        Headphones = 3,
        Microphone = 4,
        Headset = 5,
        Handset = 6,
        UnknownDigitalPassthrough = 7,
        SPDIF = 8,
        DigitalAudioDisplayDevice = 9,
        UnknownFormFactor = 10,

        InternalSpeakers = 11,
        InternalMicrophone = 12,
        HiFiHeadphones = 13,
        HiFiSpeakers = 14
    }
}
