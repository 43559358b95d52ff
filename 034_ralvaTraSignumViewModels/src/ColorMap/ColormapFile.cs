using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Windows.Media;

namespace ralvaTra.Signum.ViewModels.ColorMap
{
    /// <summary>
    /// A colour map read from a text file embedded in this assembly: one colour a line, as red,
    /// green and blue from 0 to 255 separated by blanks, tabs or commas.
    /// </summary>
    public class ColormapFile
    {
        public ColormapFile(TextReader reader)
        {
            var colors = new List<Color>();
            string line;
            while ((line = reader.ReadLine()) != null)
            {
                var parts = line.Split(new[] { ' ', '\t', ',' }, StringSplitOptions.RemoveEmptyEntries);
                if (parts.Length < 3)
                    continue;
                colors.Add(Color.FromRgb(
                    byte.Parse(parts[0], CultureInfo.InvariantCulture),
                    byte.Parse(parts[1], CultureInfo.InvariantCulture),
                    byte.Parse(parts[2], CultureInfo.InvariantCulture)));
            }
            ColorPalette = colors;
        }

        public IList<Color> ColorPalette { get; private set; }

        /// <summary>
        /// name is the resource path below the root namespace, e.g. "ColorMap.Jet.txt" for ColorMap/Jet.txt.
        /// </summary>
        public static ColormapFile GetFromResource(string name)
        {
            var assembly = typeof(ColormapFile).Assembly;
            var stream = assembly.GetManifestResourceStream("ralvaTra.Signum.ViewModels." + name);
            if (stream == null)
                throw new FileNotFoundException("Colour map resource not found", name);
            using (var reader = new StreamReader(stream))
                return new ColormapFile(reader);
        }
    }
}
