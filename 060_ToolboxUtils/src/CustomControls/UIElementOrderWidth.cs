/*
 * Plain mutable value type holding a header text, a column or row index, a width and a collapsed
 * flag.
 */
namespace Toolbox.Utils.CustomControls
{
    public struct UIElementOrderWidth
    {
        public string headerString;
        public int columnRow;
        public double width;

        public bool collapsed;
    }
}
