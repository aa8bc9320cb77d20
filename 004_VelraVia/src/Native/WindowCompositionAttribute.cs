/*
 * Describes one window composition attribute for native calls: Attribute selects it, Data points
 * to its value, and SizeOfData gives its byte size.
 */
namespace VelraVia.Native
{
    using System;
    using System.Runtime.InteropServices;

    internal enum WindowCompositionAttribute
    {
        WCA_ACCENT_POLICY = 19
    }

    [StructLayout(LayoutKind.Sequential)]
    internal struct WindowCompositionAttributeData
    {
        public WindowCompositionAttribute Attribute;
        public IntPtr Data;
        public int SizeOfData;
    }
}
