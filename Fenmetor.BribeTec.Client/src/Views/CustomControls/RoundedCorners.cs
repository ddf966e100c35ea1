using System;

namespace Fenmetor.BribeTec.Client.Views.CustomControls
{
    /// <summary>
    /// The corners of an AdvancedFrame that are rounded; the platforms' renderers round only
    /// these. Corners combine, for instance TopLeft | TopRight for a tab.
    /// </summary>
    [Flags]
    public enum RoundedCorners
    {
        None = 0,
        TopLeft = 1,
        TopRight = 2,
        BottomLeft = 4,
        BottomRight = 8,
        Top = TopLeft | TopRight,
        Bottom = BottomLeft | BottomRight,
        All = Top | Bottom
    }
}
