/*
 * Writes and reads the zip archives used for zipped exams. Zip builds an archive with
 * System.IO.Compression, putting the serialized static info in first under its entry name and then
 * streaming each listed file in 1 MB blocks. Progress is reported as bytes written over total
 * bytes. Unzip uses DotNetZip with a password to extract one named entry into a stream or byte
 * array, and resets a private counter inside that library through reflection before each read.
 */
using log4net;
using Toolbox.Utils;
using Ionic.Zip;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using Toolbox.Utils.Interfaces;
using ralvaTra.Patient.Extensions;
namespace ralvaTra.Signum.FileFormats.ZippedSignum
{
    public class Zipper
    {
        public class ZipFileInfo
        {
            public FileInfo FileInfo { get; set; }

            private string _fileNameInZip;

            /// <summary>
            /// Falls back to the file's own name when no explicit name is set, which places the
            /// file at the archive root.
            /// </summary>
            public string FileNameInZip 
            {
                get 
                {
                    return _fileNameInZip ?? FileInfo?.Name;
                }
                set 
                {
                    _fileNameInZip = value;
                }
            }
        }
        private static readonly ILog _logger = LogManager.GetLogger(typeof(Zipper));

        public static void Zip(string zipFile, string fenvezaFilePath, TaskProgress progressKeeper, List<ZipFileInfo> filesToCompress, byte[] staticInfo, string staticInfoEntryName, string password, int compressionLevel)
        {
            var fileSizeSoFar = 0L;
            // Total bytes of all listed files, used as the progress denominator; the static-info
            // bytes are not counted.
            var totalFilesBeingZipped = filesToCompress.Sum(f=>f.FileInfo.Length);
            // For .e and .fenveza exam files, entry names become paths relative to the exam file,
            // so the folder layout beside it is kept.
            var isECompression = Path.GetExtension(fenvezaFilePath).Equals(".e", StringComparison.OrdinalIgnoreCase);
            isECompression |= Path.GetExtension(fenvezaFilePath).Equals(".fenveza", StringComparison.OrdinalIgnoreCase);
            using (var fs = File.Create(zipFile))
            {
                using (var archive = new ZipArchive(fs, ZipArchiveMode.Create))
                {
                    byte[] buffer = new byte[1024 * 1024];
                    if (staticInfo != null)
                    {
                        using (var zs = archive.CreateEntry(staticInfoEntryName, (CompressionLevel)compressionLevel).Open())
                        {
                            zs.Write(staticInfo, 0, staticInfo.Length);
                        }
                    }
                    var uriToFENVEZAFilePath = new Uri(fenvezaFilePath);
                    for (var f = 0; f < filesToCompress.Count; f++)
                    {
                        var fileToCompress = filesToCompress[f].FileInfo;
                        _logger.Info("Zipping: " + fileToCompress.FullName);
                        var fileName = filesToCompress[f].FileNameInZip;

                        if (isECompression)
                        {
                            var uriToFile = new Uri(fileToCompress.FullName);
                            // Example: exam C:\d\rec.e and video C:\d\vid\a.avi give vid/a.avi.
                            // When the relative URI is empty, the entry keeps its FileNameInZip.
                            var fileFromFenvezaFolder = uriToFENVEZAFilePath.MakeRelativeUri(uriToFile);
                            if (!string.IsNullOrEmpty(fileFromFenvezaFolder.ToString()))
                            {
                                fileName = fileFromFenvezaFolder.ToString();
                            }
                            else
                            {
                                fileName = filesToCompress[f].FileNameInZip;
                            }
                        }
                        using (var zs = archive.CreateEntry(fileName,(CompressionLevel)compressionLevel).Open())
                        {
                            // ReadWrite sharing allows reading files that are still open for
                            // writing elsewhere.
                            using (var fsSource = File.Open(fileToCompress.FullName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                            {
                                long fSizeSoFar = 0;
                                int count = 0;
                                while ((count = fsSource.Read(buffer, 0, buffer.Length)) != 0)
                                {
                                    zs.Write(buffer, 0, count);
                                    fSizeSoFar += count;
                                    fileSizeSoFar += count;
                                    // Cumulative across files: after 30 MB of a 120 MB total,
                                    // Progress is 0.25.
                                    double percentage = fileSizeSoFar / (double)totalFilesBeingZipped;
                                    progressKeeper.Progress = percentage;
                                }
                            }
                        }
                    }
                }
            }
        }

        public static byte[] Unzip(string path, string password, string entryName)
        {
            var outputStream = new MemoryStream();
            Unzip(path, password, entryName, outputStream);
            
            // GetBuffer returns the whole internal buffer, which can be longer than the written
            // data, so it is cut to Position bytes; a missing entry gives an empty array.
            return outputStream.GetBuffer().Take((int)outputStream.Position).ToArray();
        }

        public static void Unzip(string path, string password, string entryName, Stream outputStream)
        {
            _Fix_callCount();
            using (Ionic.Zip.ZipFile zipFile = Ionic.Zip.ZipFile.Read(path))
            {
                zipFile.BufferSize = 1024 * 1024;
                zipFile.Password = password;
                foreach (var ze in zipFile)
                {
                    // Case-insensitive name match; every matching entry is extracted into the same
                    // stream, one after another.
                    if (ze.FileName.Equals(entryName, StringComparison.OrdinalIgnoreCase))
                    {
                        ze.Extract(outputStream);
                    }
                }
            }
        }

        /// <summary>
        /// Looks up DotNetZip's nested ZipEntry+CopyHelper type and sets its private static
        /// callCount field to 0; if the type or field is not found, nothing is changed.
        /// </summary>
        private static void _Fix_callCount()
        { 
            var type = typeof(ZipEntry).Assembly.GetTypes().FirstOrDefault(t => t.FullName == "Ionic.Zip.ZipEntry+CopyHelper");
            if(type != null)
            {
                var field = type.GetField("callCount", System.Reflection.BindingFlags.NonPublic |System.Reflection.BindingFlags.Static);
                if(field != null)
                {
                    field.SetValue(null, 0);
                }

            }
        }
    }
}
