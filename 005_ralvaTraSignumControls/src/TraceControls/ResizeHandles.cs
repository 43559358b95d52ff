/*
 * Bit flags naming the edges that show resize handles; corner values and AllHandles are OR
 * combinations of single edges.
 */
namespace ralvaTra.Signum.Controls.TraceControls
{
    public enum ResizeHandles
    {
        NoHandles = 0,
        Left = 1,
        Top = 2,
        Right = 4,
        Bottom = 8,
        TopRight = Top | Right,
        TopLeft = Top | Left,
        BottomRight = Bottom | Right,
        BottomLeft = Bottom | Left,
        AllHandles = Left | Top | Right | Bottom
    };
}
