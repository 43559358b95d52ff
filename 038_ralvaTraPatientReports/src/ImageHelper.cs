/*
 * Caches report images as files in two folders, Small and Full, under the user's temp directory,
 * and converts between those files, System.Drawing images, WPF BitmapImage objects and byte
 * arrays. Both folder properties create the folders on first use, so every path built from them
 * points into an existing directory. GetImageParagraph stores each image's file name in its Tag,
 * and ImageToByte later reads that name back to load the cached copy from one of the folders.
 * GetImageStream re-encodes an image in the format named by its file extension, so the name
 * decides the output bytes.
 */
using System;
using System.IO;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Drawing.Imaging;

namespace ralvaTra.Patient.Reports
{
    public static class ImageHelper
    {
        private static string _TempPath
        {
            get
            {
                return Path.GetTempPath();
            }
        }
        /// <summary>
        /// Set only after both folders were created without an exception, so a failed attempt is
        /// retried on the next path access.
        /// </summary>
        private static bool _imageFolderCreated;

        /// <summary>
        /// Reading this property creates both cache folders if needed; the returned path ends in a
        /// backslash.
        /// </summary>
        public static string ReportImagePathSmall
        {
            get
            {
                _CreateImagePath();
                return Path.Combine(_TempPath, @"ReportImages\Small\");
            }
        }
        public static string ReportImagePathFull
        {
            get
            {
                _CreateImagePath();
                return Path.Combine(_TempPath, @"ReportImages\Full\");
            }
        }


        private static void _CreateImagePath()
        {
            if (_imageFolderCreated) return;
            try
            {
                Directory.CreateDirectory(Path.Combine(_TempPath, @"ReportImages\Small\"));
                Directory.CreateDirectory(Path.Combine(_TempPath, @"ReportImages\Full\"));
                _imageFolderCreated = true;
            }
            catch (Exception)
            {
                throw;
            }
        }

        public static byte[] ReportImageToByte(string imageName, bool full)
        {
            return _GetBytes(imageName, full);
        }

        /// <summary>
        /// Finds the cached file by the name stored in the image's Tag, not by its source URI; full
        /// chooses between the Full and Small folders.
        /// </summary>
        public static byte[] ImageToByte(Image image, bool full)
        {
            try
            {
                string imageName = image.Tag as string;
                string name1 = (image.Source as BitmapImage).UriSource.AbsolutePath;
                return _GetBytes(imageName, full);
            }
            catch (Exception)
            {
                throw;
            }


        }

        /// <summary>
        /// Width comes from the decoded bitmap in WPF device-independent units and is capped at
        /// 600, the same cap GetImageParagraph applies; for example, 800 becomes 600 and 450 stays
        /// 450.
        /// </summary>
        public static int GetImageWidth(string imageName)
        {
            var uri = new Uri(imageName);
            var bitmap = new BitmapImage(uri);
            var im = new Image { Source = bitmap };
            var width = im.Source.Width;
            if (width > 600)
            {
                width = 600;
            }
            return (int)width;
        }

        /// <summary>
        /// The same imageName is both the file looked up in the chosen folder and the name
        /// GetImageStream reads the output format from.
        /// </summary>
        private static byte[] _GetBytes(string imageName, bool full)
        {
            return full ? GetImageStream(global::System.Drawing.Image.FromFile(Path.Combine(ReportImagePathFull, imageName)), imageName) : GetImageStream(global::System.Drawing.Image.FromFile(Path.Combine(ReportImagePathSmall, imageName)), imageName);
        }

        public static byte[] GetBytesFromImageName(string imageName)
        {
            return GetImageStream(global::System.Drawing.Image.FromFile(Path.Combine(imageName)), imageName);
        }

        public static byte[] GetImageStream(global::System.Drawing.Image drawimage, string imageName)
        {
            try
            {
                var memStream = new MemoryStream();
                // The format key is the text after the last dot, lowercased, so "scan.JPG" gives
                // "jpg". A name with no dot uses the whole name, because LastIndexOf returns -1
                // and the substring then starts at 0.
                switch (imageName.Substring(imageName.LastIndexOf('.') + 1).ToLower())
                {
                    case "png":
                        drawimage.Save(memStream, ImageFormat.Png);
                        break;
                    case "jpg":
                        drawimage.Save(memStream, ImageFormat.Jpeg);
                        break;
                    case "bmp":
                        drawimage.Save(memStream, ImageFormat.Bmp);
                        break;
                    case "tiff":
                        drawimage.Save(memStream, ImageFormat.Tiff);
                        break;
                    case "gif":
                        drawimage.Save(memStream, ImageFormat.Gif);
                        break;
                    // Any other extension, such as "jpeg" or "tif", gives null instead of bytes.
                    default:
                        memStream = null;
                        break;
                }
                if (memStream == null)
                {
                    return null;
                }
                memStream.Position = 0;
                return memStream.ToArray();
            }
            catch (Exception)
            {
                throw;
            }
        }

        public static byte[] GetBytes(string imageName)
        {
            return GetImageStream(global::System.Drawing.Image.FromFile(imageName), imageName);
        }

        /// <summary>
        /// True when no file of this name is cached in the Full folder yet, meaning the full image
        /// still has to be fetched.
        /// </summary>
        public static bool NeedToGetFullImage(string imageName)
        {
            return !File.Exists(Path.Combine(ReportImagePathFull, imageName));
        }


        /// <summary>
        /// Decodes the bytes and writes them to the Full or Small folder; an existing file of that
        /// name is kept and not overwritten.
        /// </summary>
        public static void ImageToFolder(byte[] dbImage, string imageName, int width, bool full = true)
        {
            string imagePath = full
                                   ? Path.Combine(ReportImagePathFull, imageName)
                                   : Path.Combine(ReportImagePathSmall, imageName);

            var ms = new MemoryStream(dbImage);
            var img = global::System.Drawing.Image.FromStream(ms);
            img.Tag = imageName;
            if (!File.Exists(imagePath))
            {
                img.Save(imagePath);
            }
            ms.Close();
        }

        /// <summary>
        /// The BitmapImage keeps the MemoryStream as its StreamSource, which is what lets
        /// BufferFromImage read the bytes back.
        /// </summary>
        public static BitmapImage ImageFromBuffer(Byte[] bytes)
        {
            var stream = new MemoryStream(bytes);
            var image = new BitmapImage();
            image.BeginInit();
            image.StreamSource = stream;
            image.EndInit();

            return image;
        }

        /// <summary>
        /// Returns bytes only for images built from a stream, as ImageFromBuffer builds them; a
        /// bitmap with no StreamSource, or an empty one, gives null.
        /// </summary>
        public static byte[] BufferFromImage(BitmapImage imageSource)
        {
            Stream stream = imageSource.StreamSource;
            Byte[] buffer = null;
            if (stream != null && stream.Length > 0)
            {
                stream.Position = 0;
                // The position is reset first so every byte is read, and leaveOpen true keeps the
                // bitmap's stream usable after the reader is disposed.
                using (BinaryReader br = new BinaryReader(stream, System.Text.Encoding.UTF8, true))
                    buffer = br.ReadBytes((Int32)stream.Length);
            }

            return buffer;
        }

        /// <summary>
        /// The bitmap must have a UriSource. Its file name goes into Tag so that ImageToByte can
        /// find the cached file later, and the width is capped at 600 as in GetImageWidth.
        /// </summary>
        public static Paragraph GetImageParagraph(BitmapImage bitmap)
        {
            if (bitmap == null) return null;
            var paragraph = new Paragraph();
            var img = new Image { Source = bitmap };
            var width = img.Source.Width;
            if (width > 600)
            {
                width = 600;
            }
            img.Width = width;
            string name = bitmap.UriSource.AbsoluteUri;
            string fileName = Path.GetFileName(name);
            img.Tag = fileName;
            paragraph.Inlines.Add(img);
            return paragraph;
        }
    }
}
