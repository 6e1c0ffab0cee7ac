namespace GardeRel
{
    /// <summary>
    /// What a keyboard shortcut is assigned to. The enum name is what the confirmation popups show.
    /// ShortCutTypeNum counts the types and also stands for "nothing assigned".
    /// </summary>
    public enum ShortcutType
    {
        NONE,
        ONOFFLaunchpad,
        ONOFFSoundTracker,
        SwitchConfigLaunchpad,
        PlaySoundLaunchpad,
        PlaySoundLaunchpad1,
        PlaySoundLaunchpad2,
        PlaySoundLaunchpad3,
        PlaySoundLaunchpad4,
        PlaySoundLaunchpad5,
        PlaySoundLaunchpad6,
        ShortCutTypeNum
    }
}
