namespace VelraVia.SIP
{
    #region Using Directives

    using System;
    using System.Runtime.InteropServices;

    #endregion Using Directives

    /// <summary>
    /// 19 selects the accent policy; keep in step with VelraVia.Native.
    /// </summary>
    internal enum WindowCompositionAttribute
    {
        WCA_ACCENT_POLICY = 19
    }

    /// <summary>
    /// Data must point to unmanaged memory holding the structure, with SizeOfData set to its size
    /// in bytes.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct WindowCompositionAttributeData
    {
        public WindowCompositionAttribute Attribute;
        public IntPtr Data;
        public int SizeOfData;
    }
}
