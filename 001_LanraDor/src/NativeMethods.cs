/*
 * P/Invoke declarations for loading native code at run time. The usual order is SetDllDirectory to
 * add a search folder, then LoadLibrary for a module handle (IntPtr.Zero on failure).
 * GetProcAddress then looks up an export on that handle, and FreeLibrary releases it once no
 * function pointer from it is used.
 */
using System;
using System.Runtime.InteropServices;

namespace LanraDor
{
    internal static class NativeMethods
    {
        //http://www.pinvoke.net/default.aspx/kernel32.LoadLibrary
        //http://msdn.microsoft.com/en-us/library/windows/desktop/ms684175(v=vs.85).aspx
        [DllImport("kernel32.dll")]
        public static extern IntPtr LoadLibrary(string dllToLoad);

        // http://msdn.microsoft.com/en-us/library/windows/desktop/ms686203%28v=vs.85%29.aspx
        [DllImport("kernel32.dll")]
        public static extern IntPtr SetDllDirectory(string dllPath);

        // http://msdn.microsoft.com/cs-cz/library/windows/desktop/ms683212%28v=vs.85%29.aspx
        [DllImport("kernel32.dll")]
        public static extern IntPtr GetProcAddress(IntPtr hModule, string procedureName);

        // http://msdn.microsoft.com/cs-cz/library/windows/desktop/ms683152%28v=vs.85%29.aspx
        [DllImport("kernel32.dll")]
        public static extern bool FreeLibrary(IntPtr hModule);
    }
}
