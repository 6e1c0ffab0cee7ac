namespace GardeRel
{
    /// <summary>
    /// The tab a DisabledPopUp sits on. Playback and SoundTracker list output devices, Microphone
    /// lists input devices.
    /// </summary>
    public enum TabEnum
    {
        Playback,
        Microphone,
        SoundTracker
    }
}
