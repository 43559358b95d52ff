/*
 * Header values for a recording; the constructor presets version 3 and the frame duration.
 */
using System;
using Toolbox.Utils;


namespace ralvaTra.Signum.FileFormats.Signum
{
    public class SignumFileHeader
    {
        public SignumFileHeader()
        {
            Version = 3;
            DataFrameDuration = Tools.FromSeconds( 1 );
        }


        public int Version { get; set; }

        /// <summary>
        /// No default here, so this stays DateTime's default until assigned.
        /// </summary>
        public DateTime RecordingStart { get; set; }
        public TimeSpan DataFrameDuration { get; set; }
    }
}
