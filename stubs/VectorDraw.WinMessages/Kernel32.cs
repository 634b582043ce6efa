// Stand-in for VectorDraw's native helpers: only the members this tree calls.
using System;
using System.Runtime.InteropServices;

namespace VectorDraw.WinMessages
{
    /// <summary>Loads native modules on Windows; elsewhere nothing loads.</summary>
    public static class Kernel32
    {
        /// <summary>True when running on Mono.</summary>
        public static bool IsMonoVM => Type.GetType("Mono.Runtime") != null;

        private static bool IsWindows => Environment.OSVersion.Platform == PlatformID.Win32NT;

        public static IntPtr LoadLibrary(string fileName) => IsWindows ? NativeLoadLibrary(fileName) : IntPtr.Zero;

        public static IntPtr GetProcAddress(IntPtr module, string procName) =>
            IsWindows && module != IntPtr.Zero ? NativeGetProcAddress(module, procName) : IntPtr.Zero;

        public static IntPtr GlobalFree(IntPtr handle) => IsWindows ? NativeGlobalFree(handle) : IntPtr.Zero;

        /// <summary>Copies the bytes of a global memory block.</summary>
        public static byte[] HandleToBytes(IntPtr handle)
        {
            if (handle == IntPtr.Zero || !IsWindows)
                return null;
            var size = (int)NativeGlobalSize(handle).ToInt64();
            var pointer = NativeGlobalLock(handle);
            try
            {
                var bytes = new byte[size];
                Marshal.Copy(pointer, bytes, 0, size);
                return bytes;
            }
            finally
            {
                NativeGlobalUnlock(handle);
            }
        }

        [DllImport("kernel32.dll", EntryPoint = "LoadLibrary", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern IntPtr NativeLoadLibrary(string fileName);

        [DllImport("kernel32.dll", EntryPoint = "GetProcAddress", CharSet = CharSet.Ansi, SetLastError = true)]
        private static extern IntPtr NativeGetProcAddress(IntPtr module, string procName);

        [DllImport("kernel32.dll", EntryPoint = "GlobalFree")]
        private static extern IntPtr NativeGlobalFree(IntPtr handle);

        [DllImport("kernel32.dll", EntryPoint = "GlobalSize")]
        private static extern IntPtr NativeGlobalSize(IntPtr handle);

        [DllImport("kernel32.dll", EntryPoint = "GlobalLock")]
        private static extern IntPtr NativeGlobalLock(IntPtr handle);

        [DllImport("kernel32.dll", EntryPoint = "GlobalUnlock")]
        private static extern bool NativeGlobalUnlock(IntPtr handle);
    }
}
