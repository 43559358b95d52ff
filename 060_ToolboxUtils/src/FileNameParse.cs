/*
 * Splits a backslash-separated path string into directory, file name, extension and name without
 * extension. Any part that is absent stays an empty string.
 */
using System;
using System.IO;
using System.Windows;

namespace Toolbox.Utils
{
    public class FileNameParse
    {
        public FileNameParse(string fromOpen)
        {
            Path = "";
            FileName = "";
            Extension = "";
            FileNameNaked = "";

            // remove file name
            string[] seperators = { "\\" };
            // Every segment but the last is re-joined with its backslash, so "C:\a\b.txt" gives
            // Path "C:\a\" and FileName "b.txt". Input with no backslash becomes the whole
            // FileName.
            var strs = fromOpen.Split(seperators, StringSplitOptions.None);
            for(int m = 0; m < strs.Length; m++)
            {
                if(m < strs.Length - 1)
                    Path += strs[m] + seperators[0];
                else
                    FileName = strs[m];
            }
            // remove file extension
            char[] charSeperators = { '.' };
            strs = FileName.Split(charSeperators);
            // Only the text after the last dot counts as the extension: "a.b.txt" gives "txt" and
            // "a.b". "x." gives an empty Extension and "x".
            if(strs.Length >= 2)
            {
                Extension = strs[strs.Length - 1];
                FileNameNaked = string.Join(".", strs, 0, strs.Length - 1);
            }
            else
                FileNameNaked = FileName;
        }

        public string FileName { get; set; }
        public string Path { get; set; }
        public string Extension { get; set; }
        public string FileNameNaked { get; set; }

    }
}
