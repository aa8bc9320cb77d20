namespace VelraVia.SIP
{
    #region Using Directives

    using System.Runtime.InteropServices;

    #endregion Using Directives

    /// <summary>
    /// Same values as VelraVia.Native.AccentState; they must stay as numbered since they go to
    /// native code.
    /// </summary>
    internal enum AccentState
    {
        ACCENT_DISABLED = 0,
        ACCENT_ENABLE_GRADIENT = 1,
        ACCENT_ENABLE_TRANSPARENTGRADIENT = 2,
        ACCENT_ENABLE_BLURBEHIND = 3,
        ACCENT_INVALID_STATE = 4
    }

    /// <summary>
    /// Sequential layout keeps the four fields in the order the native side reads them.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct AccentPolicy
    {
        public AccentState AccentState;
        public int AccentFlags;
        public int GradientColor;
        public int AnimationId;
    }
}
