/*
 * Declares the entry points of the native SMDisplayClient.dll for managed callers; all use cdecl
 * and return IntPtr. Every entry point except Init and OnPaint takes an IntPtr named pgfxClient as
 * its first argument. No managed logic is added, so the lifetime of that pointer and the order of
 * calls are left to the callers.
 */
using System;
using System.Runtime.InteropServices;

public class SoundTrackerDisplay
{
    /// <summary>
    /// The loader finds this DLL at the first call to any entry point. If it cannot be found, that
    /// call throws DllNotFoundException.
    /// </summary>
    private const string SMDisplayDLLName = "SMDisplayClient.dll";

    /// <summary>
    /// By default, bool is marshalled as a 4-byte Win32 BOOL.
    /// </summary>
    [DllImport(SMDisplayDLLName, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
    public extern static IntPtr Init(bool bFitToClient);

    [DllImport(SMDisplayDLLName, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
    public extern static IntPtr Uninit(IntPtr pgfxClient);

    [DllImport(SMDisplayDLLName, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
    public extern static IntPtr Start(IntPtr pgfxClient);

    [DllImport(SMDisplayDLLName, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
    public extern static IntPtr Stop(IntPtr pgfxClient);

    [DllImport(SMDisplayDLLName, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
    public extern static IntPtr OnPaint();

    [DllImport(SMDisplayDLLName, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
    public extern static IntPtr SetTarget(IntPtr pgfxClient, IntPtr hWnd, IntPtr ParenthWnd, Int32 Width, Int32 Height);

    [DllImport(SMDisplayDLLName, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
    public extern static IntPtr SetBackground(IntPtr pgfxClient, IntPtr pImageData, Int32 Width, Int32 Height);

    /// <summary>
    /// Width and height are passed by reference, so the native side can write into the caller's
    /// variables.
    /// </summary>
    [DllImport(SMDisplayDLLName, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
    public extern static IntPtr GetCurrentImage(IntPtr pgfxClient, ref Int32 puWidth, ref Int32 puHeight, IntPtr pImageData);

    /// <summary>
    /// puBytes is passed by reference in the same way, so the native side can write back into the
    /// caller's variable.
    /// </summary>
    [DllImport(SMDisplayDLLName, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
    public extern static IntPtr GetCurrentImageBytes(IntPtr pgfxClient, ref Int32 puBytes);
}
