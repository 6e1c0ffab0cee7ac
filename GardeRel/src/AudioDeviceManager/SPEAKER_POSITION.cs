namespace AudioDeviceManager
{
    /// <summary>
    /// Index of a speaker's channel in the endpoint volume channels (and in the channel volumes of
    /// a volume notification).
    /// </summary>
    public enum SPEAKER_POSITION
    {
        LEFT = 0,
        RIGHT = 1
    }
}
