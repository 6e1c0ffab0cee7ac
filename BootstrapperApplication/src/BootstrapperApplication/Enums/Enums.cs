/*
 * Lists what an install run can do or end in, the states a Burn bundle passes through, and one
 * error code with its explicit numeric value.
 */
namespace BootstrapperApplication.Enums
{
    public enum InstallationMode
    {
        Undefined,

        Install,
        Uninstall,
        Repair,
        Cancel,

        UACRefused,

        RestartNeeded,
    }

    public enum BurnInstallationState
    {
        Initializing,
        Present,
        NotPresent,
        Newer,
        Applying,
        Applied,
        Failed
    }

    public enum WixError
    {
        InstallUserExit = 1602,
    }
}
