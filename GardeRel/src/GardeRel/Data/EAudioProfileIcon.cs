namespace GardeRel.Data
{
    /// <summary>
    /// Profile icons. Member names equal the radio button names of EditProfileWindow and the
    /// factory profile names; EAudioProfileIcon_enum_count stands for "no icon".
    /// </summary>
    public enum EAudioProfileIcon
    {
        Shooter,
        Roleplay,
        Racing,
        Com,
        Strategy,
        Music,
        Movie,
        Custom1,
        Custom2,
        Custom3,
        Custom4,
        Custom5,
        EAudioProfileIcon_enum_count
    }
}
