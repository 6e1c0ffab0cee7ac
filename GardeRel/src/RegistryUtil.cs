/*
 * Reads and writes per-user registry values under a configurable root path, and reads machine-wide
 * string values. The App functions join the static root (SOFTWARE unless SetRegistryAppPath
 * changes it) with an optional subpath. They pass the result to the generic functions, which open
 * the key under HKEY_CURRENT_USER or HKEY_LOCAL_MACHINE. Typed getters call private object
 * overloads that return whatever is stored, keep it only if its runtime type matches and otherwise
 * return the caller's default. Every registry exception is swallowed: reads yield the default, and
 * writes or deletes do nothing.
 */
using System;
using System.Windows;
using Microsoft.Win32;

public class RegistryUtil
{
    /// <summary>
    /// Static, so SetRegistryAppPath changes the root for every caller in the process.
    /// </summary>
    private static String RegKeyAppPath = "SOFTWARE";

    public static void SetRegistryAppPath(string AAppPath)
    {
        RegistryUtil.RegKeyAppPath = AAppPath;
    }

    //Application Specific Functions
    public static int GetAppCurrentUserRegistryKey(string APath, string AKey, int ADefaultValue)
    {
        // The cast to object selects the private object overload; without it this call would
        // resolve back to this method and recurse.
        object TempValue = RegistryUtil.GetAppCurrentUserRegistryKey(APath, AKey, (object)ADefaultValue);
        if (TempValue is int)
            return (int)TempValue;
        return ADefaultValue;
    }

    /// <summary>
    /// Ints are stored as DWORD, longs as QWORD and strings as REG_SZ, which are the types the
    /// matching getters check for.
    /// </summary>
    public static void SetAppCurrentUserRegistryKey(string APath, string AKey, int AValue)
    {
        RegistryUtil.SetAppCurrentUserRegistryKey(APath, AKey, AValue, RegistryValueKind.DWord);
    }

    public static long GetAppCurrentUserRegistryKey(string APath, string AKey, long ADefaultValue)
    {
        object TempValue = RegistryUtil.GetAppCurrentUserRegistryKey(APath, AKey, (object)ADefaultValue);
        // A DWORD value comes back from the registry as int, so reading it through this long
        // overload fails the check and returns the default.
        if (TempValue is long)
            return (long)TempValue;
        return ADefaultValue;
    }

    public static void SetAppCurrentUserRegistryKey(string APath, string AKey, long AValue)
    {
        RegistryUtil.SetAppCurrentUserRegistryKey(APath, AKey, AValue, RegistryValueKind.QWord);
    }
    public static string GetAppCurrentUserRegistryKey(string APath, string AKey, string ADefaultValue)
    {
        object TempValue = RegistryUtil.GetAppCurrentUserRegistryKey(APath, AKey, (object)ADefaultValue);
        if (TempValue is string)
            return (string)TempValue;
        return ADefaultValue;
    }

    public static void SetAppCurrentUserRegistryKey(string APath, string AKey, string AValue)
    {
        RegistryUtil.SetAppCurrentUserRegistryKey(APath, AKey, AValue, RegistryValueKind.String);
    }

    static object GetAppCurrentUserRegistryKey(string APath, string AKey, object ADefaultValue)
    {
        string RegPath = RegistryUtil.RegKeyAppPath;

        // An empty APath reads directly under the root. Otherwise the two are joined with a
        // backslash: root SOFTWARE and APath A\B give SOFTWARE\A\B.
        if (APath != "")
        {
            RegPath = RegPath + @"\" + APath;
        }

        return RegistryUtil.GetCurrentUserRegistryKey(RegPath, AKey, ADefaultValue);
    }

    static void SetAppCurrentUserRegistryKey(string APath, string AKey, object AValue, RegistryValueKind AValueKind)
    {
        string RegPath = RegistryUtil.RegKeyAppPath;

        if (APath != "")
        {
            RegPath = RegPath + @"\" + APath;
        }
        RegistryUtil.SetCurrentUserRegistryKey(RegPath, AKey, AValue, AValueKind);
    }

    public static void DeleteAppCurrentUserRegistryKey(string APath, string AKey)
    {
        string RegPath = RegistryUtil.RegKeyAppPath;

        if (APath != "")
        {
            RegPath = RegPath + @"\" + APath;
        }

        RegistryUtil.DeleteCurrentUserRegistryKey(RegPath, AKey);
    }

    //Generic functions
    public static string GetCurrentUserRegistryKey(string APath, string AKey, string ADefaultValue)
    {
        object TempValue = RegistryUtil.GetCurrentUserRegistryKey(APath, AKey, (object)ADefaultValue);
        if (TempValue is string)
            return (string)TempValue;
        return ADefaultValue;
    }

    /// <summary>
    /// Returns the stored value of any type. When the key or value is missing, or any exception
    /// occurs, it returns the default; callers filter the type.
    /// </summary>
    static object GetCurrentUserRegistryKey(string APath, string AKey, object ADefaultValue)
    {
        object RetValue = ADefaultValue;
        try
        {
            RegistryKey WorkAreaKey = Registry.CurrentUser.OpenSubKey(APath);
            if (WorkAreaKey != null)
            {
                object TempValue = WorkAreaKey.GetValue(AKey);
                if (TempValue != null)
                    RetValue = TempValue;
                WorkAreaKey.Close();
            }
        }
        catch
        {
        }
        return RetValue;
    }

    static void SetCurrentUserRegistryKey(string APath, string AKey, object AValue, RegistryValueKind AValueKind)
    {
        try
        {
            // CreateSubKey creates any missing keys along the path and opens the last one for
            // writing.
            RegistryKey WorkAreaKey = Registry.CurrentUser.CreateSubKey(APath);
            if (WorkAreaKey != null)
            {
                WorkAreaKey.SetValue(AKey, AValue, AValueKind);
                WorkAreaKey.Close();
            }
        }
        catch
        {
        }
    }

    public static void DeleteCurrentUserRegistryKey(string APath, string AKey)
    {
        try
        {
            // Opened writable because DeleteValue needs write access. Only the named value is
            // removed, never the key itself.
            RegistryKey WorkAreaKey = Registry.CurrentUser.OpenSubKey(APath, true);
            if (WorkAreaKey != null)
            {
                // DeleteValue throws on a missing value, so the value's presence is checked first.
                if (WorkAreaKey.GetValue(AKey) != null)
                    WorkAreaKey.DeleteValue(AKey);
                WorkAreaKey.Close();
            }
        }
        catch
        {
        }
    }

    /// <summary>
    /// HKEY_LOCAL_MACHINE is only read in this class, under the same root-plus-subpath scheme as
    /// the per-user functions.
    /// </summary>
    public static string GetAppHKLMRegistryKey(string APath, string AKey, string ADefaultValue)
    {
        string RegPath = RegistryUtil.RegKeyAppPath;

        if (APath != "")
        {
            RegPath = RegPath + @"\" + APath;
        }

        return RegistryUtil.GetHKLMRegistryKey(RegPath, AKey, ADefaultValue);
    }

    public static string GetHKLMRegistryKey(string APath, string AKey, string ADefaultValue)
    {
        object TempValue = RegistryUtil.GetHKLMRegistryKey(APath, AKey, (object)ADefaultValue);
        if (TempValue is string)
            return (string)TempValue;
        return ADefaultValue;
    }

    static object GetHKLMRegistryKey(string APath, string AKey, object ADefaultValue)
    {
        object RetValue = ADefaultValue;
        try
        {
            RegistryKey WorkAreaKey = Registry.LocalMachine.OpenSubKey(APath);
            if (WorkAreaKey != null)
            {
                // Values that are not strings are returned as they are; the string overload turns
                // them into the default.
                object TempValue = WorkAreaKey.GetValue(AKey);
                if (TempValue != null)
                    RetValue = TempValue;
                WorkAreaKey.Close();
            }
        }
        catch
        {
        }
        return RetValue;
    }

}
