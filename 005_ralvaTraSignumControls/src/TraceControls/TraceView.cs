/*
 * Renders trace packets into a WPF Image by drawing into a per-pixel uint array and copying it
 * into a Bgra32 WriteableBitmap. _DrawTraces checks the scaled size, creates or reuses the bitmap
 * and the array, and clears a reused array. It then either writes an empty frame when the packets
 * carry no data, or lets each visible signal series draw into the array before the bitmap is
 * updated. The bitmap, array and image are shared protected state, and the virtual steps let
 * subclasses change clearing, no-data handling, drawing and the final copy. Reusing the bitmap
 * between calls can be turned off with the UseOptimizedBitmapRendering app setting.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Toolbox.Utils;
using ralvaTra.Signum.Data.Packets;
using SignalType = ralvaTra.Signum.Data.Packets.DisplaySerie.DisplayTypeFlag;
using System.Linq;
using System.Windows.Threading;
using System.Diagnostics.Contracts;
using log4net;
using System.Configuration;
using System.Drawing;
using Toolbox.Utils.UITools;
using log4net.Repository.Hierarchy;
using ralvaTra.Signum.Data;
using Image = System.Windows.Controls.Image;
using Size = System.Windows.Size;

namespace ralvaTra.Signum.Controls.TraceControls
{
    /// <summary>
    /// Represents the area in which the traces are drawn.
    /// </summary>
    [TemplatePart(Name = ElementImage, Type = typeof(Image))]
    public class TraceView : ATraceView
    {

        #region member members
        private static readonly ILog _logger = LogManager.GetLogger(typeof(TraceView));

        private bool _useOptimizedBitmapRendering;
        #endregion

        /// <summary>
        /// Constructor.
        /// </summary>
        public TraceView()
            : base()
        {
            // Reuse is the default; only a value that parses as a bool overrides it, so a missing
            // or malformed setting keeps true.
            _useOptimizedBitmapRendering = true;
            
            // Configure using the configuration if present
            try
            {
                object trackingconfig = ConfigurationManager.AppSettings["UseOptimizedBitmapRendering"];
                bool track = true;
                if (trackingconfig != null && bool.TryParse(trackingconfig.ToString(), out track))
                {
                    _useOptimizedBitmapRendering = track;
                }
            }
            catch(Exception e)
            {
                // Errors while reading the configuration are logged at Info level and leave the
                // default in place.
                TraceView._logger.Info("Error parsing key value: ", e);
            }
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        static TraceView()
        {
            // Makes the control look up its default style under the TraceView type key.
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(TraceView), new FrameworkPropertyMetadata(typeof(TraceView)));
        }        

        #region Template parts
        private const string ElementImage = "PART_Image";
        #endregion Template parts

        #region Template parts entities
        /// <summary>
        /// Null until the template is applied; drawing and resizing both stop early while it is
        /// missing.
        /// </summary>
        protected Image _image;
        #endregion Template parts entities
        /// <summary>
        /// Reused across draws; _RestoreArea clears it so that the next draw allocates one at the
        /// current size.
        /// </summary>
        protected WriteableBitmap _bitmap;
        /// <summary>
        /// One Bgra32 pixel per element in row-major order, Width*Height long; a 100x50 area needs
        /// 5000 entries.
        /// </summary>
        protected uint[] _map;

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
           
            // Assign custom template parts
            _image = this.GetTemplateChild(ElementImage) as Image;
            
        }

        protected override void _RestoreArea()
        {
            // The next _DrawTraces finds null and builds a bitmap sized to the current
            // _scaledSize.
            _bitmap = null;
        }

        protected override void _DrawTraces(IPacket[] packets)
        {
            // Needs at least one whole pixel in each direction, because the casts below truncate
            // and a 0.5 size would become zero.
            if(DisplayService == null || DisplayService.DisplayInfo == null || _scaledSize.IsEmpty || _scaledSize.Width < 1 || _scaledSize.Height < 1)
                return;

            // The cast truncates, so a scaled width of 99.7 gives 99 pixels.
            Int32Rect dataRectInt = new Int32Rect(0, 0, (int)_scaledSize.Width, (int)_scaledSize.Height);

            if (!_useOptimizedBitmapRendering)
                _bitmap = null;

            //Reset the bitmap if necessary
            if (_bitmap == null)
            {       
                if (dataRectInt.Width <= 0)
                {
                    return;
                }

                // Uses the display's DPI so the bitmap lines up with device pixels.
                _bitmap = new WriteableBitmap(dataRectInt.Width, dataRectInt.Height,
                                                DisplayService.DisplayInfo.DPI.X, DisplayService.DisplayInfo.DPI.Y,
                                                PixelFormats.Bgra32, null);

                // The new bitmap is kept even without an image, so the first draw after the
                // template loads reuses it.
                if (_image == null) //Control not loaded yet!
                    return;
            }

            // Reassigned only when it differs, e.g. after a new bitmap was created.
            if (_image != null && _image.Source != _bitmap)
                _image.Source = _bitmap;

            int size = dataRectInt.Width * dataRectInt.Height;

            //Reset the bitmap map if necessary
            if (_map == null || _map.Length != size)
            {
                // A fresh array is already zeroed, so clearing is needed only when the old array
                // is reused.
                _map = new uint[size];
            }
            else
            {
                _PrepareMapForDrawing();
            }

            //We received packets that do NOT contain any actual data: Instead of handling data,
            //just black out the area!
            if (!_IsDataAvailable(packets))
            {
                _HandleNoData(dataRectInt);
                return;
            }

            //Compute the map
            _WriteToMap(dataRectInt, packets);

            // The base _WriteBitmap ignores these rectangles and copies the whole area; overrides
            // receive them to write less.
            var updateRects = _GetUpdateDataRect(packets);
            _WriteBitmap(dataRectInt, updateRects, _map);
        }

        protected virtual void _WriteBitmap(Int32Rect dataRectInt, Int32Rect[] rectUpdate, uint[] _map)
        {
            // Stride in bytes, rounded up to whole bytes: for Bgra32 (32 bits) and 100 pixels,
            // (3200+7)/8 = 400.
            int size_row = (dataRectInt.Width * _bitmap.Format.BitsPerPixel + 7) / 8;
            _bitmap.WritePixels(dataRectInt, _map, size_row, 0);
        }

        protected virtual void _PrepareMapForDrawing()
        {
            Array.Clear(_map, 0, _map.Length);
        }

        protected virtual void _HandleNoData(Int32Rect dataRectInt)
        {
            // With the base clearing, the map holds only zeros here, which in Bgra32 set every
            // channel, alpha included, to zero.
            int size_row = (dataRectInt.Width * _bitmap.Format.BitsPerPixel + 7) / 8;
            _bitmap.WritePixels(dataRectInt, _map, size_row, 0);
        }

        protected virtual void _WriteToMap(Int32Rect dataRectInt, IPacket[] packets)
        {
            Int32Rect[] rectUpdate = _GetUpdateDataRect(packets);

            for (int i_packets = 0; i_packets < packets.Count(); i_packets++)
            {
                // Only DisplayPacket is handled; any other packet type fails the cast on the next
                // line.
                Contract.Assert(packets[i_packets] is DisplayPacket);
                DisplayPacket dp = (DisplayPacket)packets[i_packets];

                // Pixel row for each trace index in this packet, found by converting a data y
                // value to pixels and rounding.
                var y_pos = DisplayService.GetAllYPositions(dp.TraceIndices.ToArray(), y => (int)(Math.Round(DisplayService.DisplayInfo.ConvertToPixels(new PointF(0, y)).Y)));
                foreach (var serie in dp)
                {
                    // Series that are switched off or are not plain signals are skipped.
                    if (serie.On && serie.DisplayType == SignalType.Signal)
                    {
                        // y_pos is indexed by the series' Index; the map width serves as the row
                        // length, and rows 0 to Height-1 are the vertical range.
                        serie.WriteToMap(_map, dataRectInt.Width, 0, y_pos[serie.Index], 0, dataRectInt.Height - 1, true);
                    }
                }
            }
        }

        protected override void _OnResize(Size newSize)
        {
            // Returns only when both dimensions are non-positive, or before the template has
            // supplied the image.
            if ((newSize.Width <= 0 && newSize.Height <= 0) || _image == null )
                return;

            if (DisplayService == null || !IsVisible)
            {
                return;
            }
            
            // The Image gets pixel dimensions, while TraceViewSize keeps the unconverted size.
            Size size = DisplayService.DisplayInfo.ConvertToPixels(newSize);

            _image.Width = size.Width;
            _image.Height = size.Height;

            TraceViewSize = newSize;
        }
    }
}
