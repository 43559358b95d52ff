/*
 * Exposes resource keys for three brushes, scoped to this assembly through typeof(Brushes). Each
 * getter builds a new ComponentResourceKey, which compares equal to any other key with the same
 * type and id.
 */
using System.Windows;
using System.Windows.Media;

namespace ralvaTra.Signum.Controls
{
    public class Brushes
    {
        public static ComponentResourceKey TraceBackgroundBrushKey
        {
            get
            {
                return new ComponentResourceKey(typeof(Brushes), "TraceBackgroundBrush");
            }
        }
        public static ComponentResourceKey TransparentNormalDarkBrushKey
        {
            get
            {
                return new ComponentResourceKey(typeof(Brushes), "TransparentNormalDarkBrush");
            }
        }
        public static ComponentResourceKey DarkBorderBrushKey
        {
            get
            {
                return new ComponentResourceKey(typeof(Brushes), "DarkBorderBrush");
            }
        }
    }
}
