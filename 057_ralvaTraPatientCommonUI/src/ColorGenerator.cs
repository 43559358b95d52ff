/*
 * Generates a sequence of related colours from one base colour by rotating its hue. GetColor
 * converts the base colour to hue, saturation and brightness with RgbToHsb, turns the hue by 30
 * degrees per index, and converts back with HsbToRgb. Indices 0 to 11 give twelve hues around the
 * wheel; from 12 on the same hues come back with a brightness shift so they differ from the first
 * round. The base colour is set at construction and never changed, so the same index always yields
 * the same colour.
 */
using System;
using System.Windows.Media;

namespace ralvaTra.Patient.CommonUI
{
    public class ColorGenerator
    {
        private Color _baseColor;

        public ColorGenerator(Color baseColor)
        {
            _baseColor = baseColor;
        }

        /// <summary>
        /// Example: index 13 gives step 390, reduced to 30, so the hue turns 30 degrees, and since
        /// 13 / 12 is 1 the brightness shift below applies. Any index of 12 or more gets the same
        /// single shift, so index 25 yields the same colour as index 13.
        /// </summary>
        public Color GetColor(int index)
        {
            // The step is reduced below 360, and the rotated hue is wrapped back into range.
            var step = 30*index;
            if (step >= 360)
            {
                step %= 360;
            }
            var hsb = RgbToHsb(_baseColor);
            hsb.H += step;
            if (hsb.H >= 360)
            {
                hsb.H -= 360;
            }
            var color = HsbToRgb(hsb);
            if (index / 12 == 0)
            {
                return color;
            }
            // Bright colours are darkened and dark ones lightened. Traced through: B 0.8 gives
            // 0.3, B 0.65 gives 0.29, B 0.55 gives 0.35 and B 0.3 gives 0.5, so each band keeps
            // the result inside 0 to 1.
            var sign = -1;
            if (hsb.B < 0.5)
            {
                sign = 1;
            }
            double koeff;
            if (hsb.B > 0.75)
            {
                koeff = 1/2.0;
            }
            else if (hsb.B > 0.6)
            {
                koeff = 0.36;
            }
            else
            {
                koeff = 0.2;
            }
            hsb.B += koeff*sign;
            return HsbToRgb(hsb);
        }

        /// <summary>
        /// Hue is in degrees, while saturation, brightness and alpha are fractions from 0 to 1.
        /// </summary>
        public struct HsbColor
        {
            public double A;
            public double H;
            public double S;
            public double B;
        }

        /// <summary>
        /// Uses the usual RGB-to-HSV formulas. Example: pure green (0, 255, 0) has its max on the
        /// green channel, so H = 2 + 0 = 2, times 60 gives 120, S = 255 / 255 = 1 and B = 1.
        /// </summary>
        public static HsbColor RgbToHsb(Color rgbColor)
        {
            var hsbColor = new HsbColor();

            int r = rgbColor.R;
            int g = rgbColor.G;
            int b = rgbColor.B;
            int a = rgbColor.A;

            double min = Math.Min(Math.Min(r, g), b);
            double max = Math.Max(Math.Max(r, g), b);
            var delta = max - min;

            // Black has no defined hue or saturation, and returning here avoids dividing by a zero
            // max.
            if (max == 0)
            {
                hsbColor.H = 0.0;
                hsbColor.S = 0.0;
                hsbColor.B = 0.0;
                hsbColor.A = a/255.0;

                return hsbColor;
            }

            hsbColor.A = a/255.0;

            // For a gray input delta is zero, so the hue computed here is not a usable number. S
            // still comes out zero, and HsbToRgb's gray branch never reads H.
            if (r == max)
            {
                hsbColor.H = (g - b)/delta;
            }
            else if (g == max)
            {
                hsbColor.H = 2 + (b - r)/delta;
            }
            else if (b == max)
            {
                hsbColor.H = 4 + (r - g)/delta;
            }

            hsbColor.H *= 60;
            // A red-dominant colour with blue above green gives a negative value; for example,
            // -0.5 becomes -30 and is wrapped to 330.
            if (hsbColor.H < 0)
            {
                hsbColor.H += 360;
            }

            hsbColor.S = delta/max;
            hsbColor.B = max/255;

            return hsbColor;
        }

        /// <summary>
        /// Picks one of six 60-degree hue sectors and builds the channels from brightness B and the
        /// helpers p, q and t. Example: H 90, S 1, B 1 gives hue 1.5, sector 1 and f 0.5, so p is
        /// 0, q is 0.5 and t is 0.5. The result is (127, 255, 0), because the byte casts truncate.
        /// </summary>
        public static Color HsbToRgb(HsbColor hsbColor)
        {
            var rgbColor = new Color();

            // saturation of zero means it is a shade of gray
            if (hsbColor.S == 0)
            {
                rgbColor.A = (byte) (hsbColor.A*255);
                rgbColor.R = (byte) (hsbColor.B*255);
                rgbColor.G = (byte) (hsbColor.B*255);
                rgbColor.B = (byte) (hsbColor.B*255);
                return rgbColor;
            }

            // A hue of exactly 360 is treated as 0, so the sector index stays within 0 to 5.
            var hue = (hsbColor.H == 360) ? 0.0 : hsbColor.H/60.0;

            var i = (int) Math.Truncate(hue);
            var f = hue - i;

            var p = hsbColor.B*(1.0 - hsbColor.S);
            var q = hsbColor.B*(1.0 - hsbColor.S*f);
            var t = hsbColor.B*(1.0 - hsbColor.S*(1.0 - f));

            double r, g, b;
            switch (i)
            {
                case 0:
                    r = hsbColor.B;
                    g = t;
                    b = p;
                    break;
                case 1:
                    r = q;
                    g = hsbColor.B;
                    b = p;
                    break;
                case 2:
                    r = p;
                    g = hsbColor.B;
                    b = t;
                    break;
                case 3:
                    r = p;
                    g = q;
                    b = hsbColor.B;
                    break;
                case 4:
                    r = t;
                    g = p;
                    b = hsbColor.B;
                    break;
                // Covers sector 5, hues from 300 up to 360.
                default:
                    r = hsbColor.B;
                    g = p;
                    b = q;
                    break;
            }

            rgbColor.A = (byte) (hsbColor.A*255);
            rgbColor.R = (byte) (r*255);
            rgbColor.G = (byte) (g*255);
            rgbColor.B = (byte) (b*255);

            return rgbColor;
        }
    }
}
