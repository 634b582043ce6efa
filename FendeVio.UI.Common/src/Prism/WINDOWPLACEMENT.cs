/*
 * Sequential-layout struct matching the Win32 WINDOWPLACEMENT record for interop. The field order
 * and types must match the native layout.
 */
namespace FendeVio.UI.Common.Prism
{
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Runtime.InteropServices;

    [Serializable]
    [StructLayout(LayoutKind.Sequential)]
    public struct WINDOWPLACEMENT
    {
        public int length;
        public int flags;
        public int showCmd;
        public POINT minPosition;
        public POINT maxPosition;
        public RECT normalPosition;
    }
}
