/*
 * Declares cdecl P/Invoke entry points of the Java Access Bridge, along with sequential UTF-16
 * structs whose fixed-size buffers must match the layout the bridge writes. Callers get a VM id
 * and context handles from getAccessibleContextFromHWND, getAccessibleContextAt or the parent and
 * child lookups. They pass both to the other calls and release each context afterwards.
 */
using System;
using System.Runtime.InteropServices;

namespace Obnevio.Connector.JABProxy
{
    /// <summary>
    /// Calls of the Java Access Bridge (the 64-bit bridge DLL of a Windows JRE). The Java VM id and the accessible
    /// contexts are handles of that bridge; every context received must be released with releaseJavaObject.
    /// </summary>
    internal static class JABAPI
    {
        /// <summary>
        /// The DLL is located and loaded on the first call into any method here; if it cannot be
        /// found, that call throws DllNotFoundException.
        /// </summary>
        private const string DLL = "WindowsAccessBridge-64.dll";

        [DllImport(DLL, CallingConvention = CallingConvention.Cdecl)]
        public static extern void Windows_run();

        /// <summary>
        /// Without a MarshalAs, each bool return is marshaled as a 4-byte Win32 BOOL.
        /// </summary>
        [DllImport(DLL, CallingConvention = CallingConvention.Cdecl)]
        public static extern bool isJavaWindow(IntPtr hwnd);

        [DllImport(DLL, CallingConvention = CallingConvention.Cdecl)]
        public static extern bool getAccessibleContextFromHWND(IntPtr hwnd, out int vmID, out IntPtr ac);

        [DllImport(DLL, CallingConvention = CallingConvention.Cdecl)]
        public static extern bool getVersionInfo(int vmID, out AccessBridgeVersionInfo info);

        /// <summary>
        /// info must point to unmanaged memory at least Marshal.SizeOf an AccessibleContextInfo and
        /// is read back only after a true return; SetLastError lets Marshal.GetLastWin32Error
        /// report a failure.
        /// </summary>
        [DllImport(DLL, CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
        public static extern bool getAccessibleContextInfo(int vmID, IntPtr ac, IntPtr info);

        /// <summary>
        /// items is filled the same way, with an AccessibleTextItemsInfo for the text at index.
        /// </summary>
        [DllImport(DLL, CallingConvention = CallingConvention.Cdecl)]
        public static extern bool getAccessibleTextItems(int vmID, IntPtr ac, IntPtr items, int index);

        /// <summary>
        /// len is a short, so the buffer length passed can be at most 32767.
        /// </summary>
        [DllImport(DLL, CallingConvention = CallingConvention.Cdecl)]
        public static extern bool getCurrentAccessibleValueFromContext(int vmID, IntPtr ac, IntPtr value, short len);

        [DllImport(DLL, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        public static extern bool setTextContents(int vmID, IntPtr ac, string text);

        /// <summary>
        /// Two context handles are compared through the bridge rather than by IntPtr value.
        /// </summary>
        [DllImport(DLL, CallingConvention = CallingConvention.Cdecl)]
        public static extern bool isSameObject(int vmID, IntPtr obj1, IntPtr obj2);

        [DllImport(DLL, CallingConvention = CallingConvention.Cdecl)]
        public static extern void releaseJavaObject(int vmID, IntPtr obj);

        [DllImport(DLL, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr getAccessibleParentFromContext(int vmID, IntPtr ac);

        [DllImport(DLL, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr getAccessibleChildFromContext(int vmID, IntPtr ac, int index);

        [DllImport(DLL, CallingConvention = CallingConvention.Cdecl)]
        public static extern bool isAccessibleChildSelectedFromContext(int vmID, IntPtr ac, int index);

        [DllImport(DLL, CallingConvention = CallingConvention.Cdecl)]
        public static extern bool getAccessibleContextAt(int vmID, IntPtr acParent, int x, int y, out IntPtr ac);

        [DllImport(DLL, CallingConvention = CallingConvention.Cdecl)]
        public static extern bool requestFocus(int vmID, IntPtr ac);
    }

    /// <summary>
    /// Description of one accessible context, as the bridge fills it.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    internal struct AccessibleContextInfo
    {
        /// <summary>
        /// Every SizeConst counts UTF-16 chars, so Name and Description take 2048 bytes each and
        /// the four 256-char fields take 512 each, which puts IndexInParent at byte 6144; changing
        /// any size or order shifts every later field.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 1024)]
        public string Name;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 1024)]
        public string Description;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
        public string Role;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
        public string Role_EN_US;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
        public string States;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
        public string States_EN_US;
        public int IndexInParent;
        public int ChildrenCount;
        public int X;
        public int Y;
        public int Width;
        public int Height;
        /// <summary>
        /// The six ints take 24 bytes, and the five bools are marshaled as 4-byte BOOLs for 20
        /// more, so the struct ends at 6188 bytes.
        /// </summary>
        public bool AccessibleComponent;
        public bool AccessibleAction;
        public bool AccessibleSelection;
        public bool AccessibleText;
        public bool AccessibleInterfaces;
    }

    /// <summary>
    /// The letter, word and sentence at one index of an accessible text.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    internal struct AccessibleTextItemsInfo
    {
        /// <summary>
        /// A single UTF-16 char ahead of the buffers, read through Letter.
        /// </summary>
        private char _letter;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
        public string Word;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 1024)]
        public string Sentence;

        /// <summary>
        /// A NUL letter gives an empty string rather than a one-char "\0"; 'a' gives "a".
        /// </summary>
        public string Letter => _letter == '\0' ? string.Empty : _letter.ToString();
    }

    /// <summary>
    /// Versions of the Java VM and of the bridge parts serving one window.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    internal struct AccessBridgeVersionInfo
    {
        /// <summary>
        /// Four 256-char buffers, 2048 bytes in all.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
        public string VMversion;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
        public string bridgeJavaClassVersion;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
        public string bridgeJavaDLLVersion;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
        public string bridgeWinDLLVersion;
    }
}
