/*
 * Returns only the executable file name for a process ID. It first reads the process's main module
 * path and, if that throws, scans WMI Win32_Process instances for a matching ProcessId and takes
 * its Name. An empty string comes back when the fallback finds no match.
 */
using System;
using System.Diagnostics;
using System.Management;
using System.IO;

namespace Common
{
    public class ProcessHelper
    {
        public static string GetProcessExeName(int processID)
        {
            Process process;
            string exePath;
            try
            {
                using (process = Process.GetProcessById(processID))
                {
                    exePath = process.MainModule.FileName;
                    return Path.GetFileName(exePath);
                }
            }

            catch
            {
                // The fallback covers processes whose main module cannot be read, and IDs that no
                // longer exist. A missing ID scans every instance and ends with the empty string.
                using (ManagementClass mgmtClass = new ManagementClass("Win32_Process"))
                using (ManagementObjectCollection mgmtClassInstances = mgmtClass.GetInstances())
                {
                    foreach (ManagementObject mgmtObject in mgmtClassInstances)
                    {
                        using (mgmtObject)
                        {
                            // WMI reports ProcessId as an unsigned 32-bit value, so it is unboxed
                            // as uint before the conversion to int.
                            int pid = (int)((uint)mgmtObject["ProcessId"]);
                            if (pid == processID)
                            {
                                try
                                {
                                    return (String)mgmtObject["Name"];
                                }
                                catch (Exception ex) { Console.WriteLine(ex.Message); }
                            }
                        }
                    }
                }
            }

            return "";
        }
    }
}
