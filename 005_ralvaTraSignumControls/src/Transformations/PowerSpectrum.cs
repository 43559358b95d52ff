/*
 * Renders a block-by-bin power image for a transformation display. Each segment's first series is
 * read as consecutive blocks of SamplingRate × BlockSize samples. The lowest bins of each block
 * are scaled to bytes and stored in a raw image that has one column per block and one row per bin.
 * A background task fills this raw image incrementally, resuming from a saved segment and sample
 * cursor. Then, on the UI thread, pixel maps are built from the current zoom and segment
 * durations, and the raw image is remapped into an Indexed8 bitmap. A legacy path, chosen by the
 * data item's IsLegacy flag, recomputes everything synchronously and stores bins top-down.
 */
using ralvaTra.Patient.Controls;
using ralvaTra.Signum.Data;
using static ralvaTra.Signum.Data.Overview;
using ralvaTra.Signum.Data.Packets;
using ralvaTra.Signum.ViewModels;
using static ralvaTra.Signum.ViewModels.ZoomProperties;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Toolbox.PellaNix;
using Toolbox.Utils;

namespace ralvaTra.Signum.Controls.Transformations
{
    public class PowerSpectrum : TransformationDisplay
    {
        /// <summary>
        /// Name of the template part that must be an Image. OnApplyTemplate looks it up, and the
        /// bitmap is shown through it.
        /// </summary>
        const string ElementImage = "PART_Image";

        Image _image;
        WriteableBitmap _bitmap;
        /// <summary>
        /// One byte per block and bin, stored row by row with _totalBlocks bytes per row and
        /// _processBins rows. Block c and bin b sit at b * _totalBlocks + c.
        /// </summary>
        byte[] _rawImage;
        /// <summary>
        /// Indexed8 pixel buffer of destWidth * destHeight bytes. Remap fills it, and its contents
        /// are then written into _bitmap.
        /// </summary>
        byte[] _destinationImage;
        /// <summary>
        /// Block count of each segment, indexed like the segment list. Summing the earlier entries
        /// gives a segment's first raw column.
        /// </summary>
        int[] _blocks;

        public static Guid UniqueTypeId = new Guid("{F1055708-D257-4EA9-B3FD-A30DBB869E74}");

        public static readonly DependencyProperty BitmapPaletteProperty = DependencyProperty.Register("BitmapPalette", typeof(BitmapPalette), typeof(PowerSpectrum));
        public static readonly DependencyProperty BlockSizeProperty = DependencyProperty.Register("BlockSize", typeof(ValueWithUnit), typeof(PowerSpectrum));
        public static readonly DependencyProperty MaximumPowerProperty = DependencyProperty.Register("MaximumPower", typeof(ValueWithUnit), typeof(PowerSpectrum));
        /// <summary>
        /// Set from the TransformationItem's IsLegacy flag when the DataContext changes. It selects
        /// the legacy refresh and map-building paths.
        /// </summary>
        bool _isLegacy = false;
        int _totalBlocks;
        /// <summary>
        /// Resume cursor for incremental calculation. _lastSegment is the segment being filled, and
        /// _lastSample is the sample index inside it to restart from. Both return to 0 on a forced
        /// reset or when the raw buffer is reallocated.
        /// </summary>
        int _lastSegment;
        int _lastSample;
        /// <summary>
        /// For each destination pixel, _xMap holds the raw image column and _yMap the raw row to
        /// sample from. Both have the same length as _destinationImage.
        /// </summary>
        float[] _xMap;
        float[] _yMap;
        /// <summary>
        /// Height of the raw image: Overview.MaxValue divided by the bin spacing, rounded to the
        /// nearest whole number.
        /// </summary>
        int _processBins;

        /// <summary>
        /// Points the default style key at this type so WPF looks up a theme style for it. That
        /// template has to supply the PART_Image element.
        /// </summary>
        static PowerSpectrum()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(PowerSpectrum), new FrameworkPropertyMetadata(typeof(PowerSpectrum)));
        }

        /// <summary>
        /// Serialises the background calculation against map building and drawing on the UI thread.
        /// The C# lock is reentrant, so _Draw can call _CreateDestImage while already holding it.
        /// </summary>
        object _calculateLock = new object();
        public PowerSpectrum()
        {
            // Offers six MaxAmplitudes choices in Hz and passes 30, one of the listed values, to
            // Select.
            double[] maxAmplitudes = new double[] { 10, 20, 30, 40, 60, 120 };
            MaxAmplitudes = new ValuesWithUnit(maxAmplitudes, "Hz", 0, "MaxAmplitudes", "MaxAmplitude");
            MaxAmplitudes.Select(30);
        }

        /// <summary>
        /// Ignores a zoom equal to the current one. Otherwise the zoom is stored even while hidden,
        /// so a later refresh uses it. Only the maps are rebuilt and redrawn, because zoom changes
        /// which raw columns are sampled, not the raw image itself.
        /// </summary>
        protected override void _ZoomPropertiesChanged(object sender, ZoomPropertiesChangedEventArgs e)
        {
            try
            {
                if (_currentZoom != null && _currentZoom.ZoomEquals(e))
                    return;
                _currentZoom = e;
                if (Visibility != Visibility.Visible)
                    return;
                _CreateDestImage(true);
                _Draw();
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
            }
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // _image stays null when the template has no Image part, and _Refresh returns early
            // until it is set.
            _image = GetTemplateChild(ElementImage) as Image;
        }

        public BitmapPalette BitmapPalette
        {
            get { return (BitmapPalette)GetValue(BitmapPaletteProperty); }
            set { SetValue(BitmapPaletteProperty, value); }
        }
        public ValueWithUnit BlockSize
        {
            get { return (ValueWithUnit)GetValue(BlockSizeProperty); }
            set { SetValue(BlockSizeProperty, value); }
        }
        public ValueWithUnit MaximumPower
        {
            get { return (ValueWithUnit)GetValue(MaximumPowerProperty); }
            set { SetValue(MaximumPowerProperty, value); }
        }

        /// <summary>
        /// An empty dictionary first triggers a forced refresh, which resets the cursor and lets
        /// the calculation drop the raw image. The following normal refresh continues the
        /// incremental calculation from the saved cursor.
        /// </summary>
        protected override void item_dataChanged(Dictionary<int, List<FloatSerie>> data)
        {
            try
            {
                var sw = Stopwatch.StartNew();

                lock (data)
                {
                    this.TransformationData = data;
                }

                if (TransformationData != null)
                {
                    lock (TransformationData)
                    {
                        if (TransformationData.Count == 0)
                        {
                            _Refresh(true);
                        }
                    }
                }

                _Refresh(false);
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
            }
        }
        protected override void _SetSignalUnit(TransformationItem item)
        {
            // Power values are labelled µV². The label is also pushed onto the item when one is
            // given.
            _signalUnitText = "µV²";

            if (item != null)
            {
                item.SignalUnit = _signalUnitText;
            }
        }

        protected override void _CleanupTransformationDisplay()
        {
            base._CleanupTransformationDisplay();
        }

        /// <summary>
        /// BlockSize, MaximumPower and Overview changes alter the raw image's layout or
        /// intensities, so they force a full recalculation. A palette change only needs a new
        /// bitmap, because the palette is fixed when the WriteableBitmap is created; the raw image
        /// is kept.
        /// </summary>
        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            try
            {
                if (e.Property == OverviewProperty)
                {
                    _Refresh(true);
                }
                else if (e.Property == FrameworkElement.DataContextProperty)
                {
                    var item = (TransformationItem)DataContext;
                    if (item != null)
                    {
                        _isLegacy = item.IsLegacy;
                    }
                }
                else if (e.Property == BlockSizeProperty)
                {
                    _Refresh(true);
                }
                else if (e.Property == BitmapPaletteProperty)
                {
                    _CreateDestImage(true);
                    _Draw();
                }
                else if (e.Property == MaximumPowerProperty)
                {
                    _Refresh(true);
                }

                base.OnPropertyChanged(e);
            }
            catch (Exception eee)
            {
                State.Error = eee;
            }
        }

        /// <summary>
        /// ScalingMode changes the byte scaling, and MaxValue changes how many bins are kept, so
        /// both force a full recalculation.
        /// </summary>
        protected override void Overview_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "ScalingMode" || e.PropertyName == "MaxValue")
            {
                _Refresh(true);
            }
        }

        /// <summary>
        /// With forceReset the calculation restarts from the first segment; otherwise it continues
        /// from the saved cursor. It returns early while hidden or while any input is missing,
        /// dropping _rawImage in that case only on a forced reset.
        /// </summary>
        private void _Refresh(bool forceReset = false)
        {

            if (forceReset)
            {
                _lastSegment = 0;
                _lastSample = 0;
            }
            if (Visibility != Visibility.Visible
                || Overview == null
                || BlockSize == null
                || TransformationData == null
                || _image == null)
            {
                if (forceReset)
                {
                    _rawImage = null;
                }
                return;
            }

            // The legacy path runs synchronously on the calling thread instead of in a task.
            if (_isLegacy)
            {
                _Refresh_Legacy(forceReset);
                return;
            }

            if (_Segments == null)
                return;

            var segments = _Segments.Clone();
            if (segments == null)
                return;


            // Dependency property and Overview values are read here on the UI thread, because WPF
            // dependency properties cannot be read from the background task. The task receives
            // them as arguments instead.
            var maxValue = Overview.MaxValue;
            var blockSize = BlockSize.Value;
            var scalingMode = Overview.ScalingMode;
            var maximumPower = MaximumPower.Value;

            // forceReset is captured and passed by ref. If _CalculateImage reallocates the raw
            // buffer, the dispatcher callback therefore also rebuilds the maps. Dispatcher.Invoke
            // blocks the task until the rebuild and draw have run on the UI thread.
            Task.Run(() =>
            {
                try
                {
                    _CalculateImage(segments, maxValue, blockSize, scalingMode, maximumPower, ref forceReset);
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        try
                        {
                            _CreateDestImage(forceReset);
                            _Draw();
                        }
                        catch (Exception ex)
                        {
                            _logger.Error(ex);
                        }
                    });
                }
                catch (Exception ex)
                {
                    _logger.Error(ex);
                }
            });

        }

        /// <summary>
        /// Fills _rawImage from TransformationData, which is keyed by segment index, using each
        /// segment's first series. Its samples are consecutive blocks of iblockSize values; inside
        /// a block, the sample position is the bin index, and only bins below _processBins are
        /// stored. Example: sampling rate 2 and blockSize 10 give iblockSize 20, so sample 45 falls
        /// in block 2 at bin 5.
        /// </summary>
        void _CalculateImage(ralvaTra.Signum.Data.Segments segments, double maxValue, double blockSize, DisplayScalingMode scalingMode, double maximumPower, ref bool forceReset)
        {
            try
            {
                lock (_calculateLock)
                {
                    if (forceReset)
                    {
                        _lastSegment = 0;
                        _lastSample = 0;
                    }
                    lock (TransformationData)
                    {
                        if (TransformationData.Count == 0)
                        {
                            if (forceReset)
                            {
                                _rawImage = null;
                            }
                            return;
                        }

                        // The bin spacing is the FirstX of the first series in segment 0 that has
                        // a positive FirstX. Without such a series nothing is computed, which also
                        // avoids dividing by zero.
                        var serie = TransformationData[0].FirstOrDefault(x => x.FirstX > 0);
                        if (serie == null)
                            return;
                        var serieStep = serie.FirstX;
                        if (serieStep == 0)
                            return;

                        // Rounded to the nearest bin count: MaxValue 30 and FirstX 0.5 give 60
                        // bins.
                        _processBins = (int)(maxValue / serieStep + 0.5);
                        _blocks = new int[segments.Count];
                        _totalBlocks = 0;
                        for (int i = 0; i < segments.Count; i++)
                        {
                            // Each segment gets ceil(duration / blockSize) columns. For example, a
                            // 25 s segment with blockSize 10 gets 3 blocks, the last one only
                            // partly covered.
                            int totalBlocks = (int)Math.Ceiling(segments[i].Duration.TotalSeconds / blockSize);
                            _blocks[i] = totalBlocks;
                            _totalBlocks += totalBlocks;
                        }

                        // A change in image size invalidates everything written so far. The buffer
                        // is reallocated, the cursor restarts, and forceReset is raised for the
                        // caller.
                        if (_rawImage == null || _rawImage.Length != _totalBlocks * _processBins)
                        {
                            _rawImage = new byte[_totalBlocks * _processBins];
                            _lastSegment = 0;
                            _lastSample = 0;
                            forceReset = true;
                        }

                        // Adds up the block counts of all earlier segments, so blockBase becomes
                        // the resume segment's first raw column.
                        int blockBase = 0;
                        for (int i = 0; i < _lastSegment; i++)
                        {
                            blockBase += _blocks[i];
                        }
                        uint segmentSamples = 0;
                        for (int n = _lastSegment; n < segments.Count; n++)
                        {
                            // Stops at the first segment with no data yet. A later refresh
                            // continues from the same cursor.
                            if (!TransformationData.ContainsKey(n))
                                break;
                            float[] sampleData = TransformationData[n][0].Samples as float[];
                            uint segmentStart = 0;
                            segmentSamples = TransformationData[n][0].GetSamplesInSegment(segments[n], blockSize);
                            int blocks = _blocks[n];
                            if (segmentStart >= TransformationData[n][0].Count)
                                break;
                            // Clamps the sample count to what the series holds, so a segment still
                            // being delivered is processed up to its current end.
                            if (segmentStart + segmentSamples > (uint)TransformationData[n][0].Count)
                                segmentSamples = (uint)(TransformationData[n][0].Count - segmentStart);
                            // Samples per block, rounded: a sampling rate of 256 with blockSize 2
                            // gives 512.
                            int iblockSize = (int)(TransformationData[n][0].SamplingRate * blockSize + 0.5);
                            int blockOffset = 0;
                            // Resumes at _lastSample, so earlier samples of a partly processed
                            // segment are not written again.
                            for (int i = _lastSample; i < segmentSamples; i++)
                            {
                                blockOffset = i / iblockSize;
                                var yRaw = sampleData[segmentStart + i];
                                int shiftX = i - blockOffset * iblockSize;

                                if (shiftX < _processBins)
                                {
                                    // Stores at row shiftX and column blockBase + blockOffset. For
                                    // example, with _totalBlocks 7, bin 5 of block 2 in a segment
                                    // starting at column 3 lands at 5 * 7 + 5 = 40.
                                    int offset = shiftX * _totalBlocks + blockOffset + blockBase;
                                    byte yPixel = _GetSpectrumIntensity(yRaw, scalingMode, maximumPower);
                                    _rawImage[offset] = yPixel;
                                }
                                _lastSample = i;
                            }
                            // A segment counts as finished only when its last sample fell in its
                            // final block; the cursor then moves to the next segment. Otherwise
                            // the cursor stays on this segment, and later segments wait for more
                            // data.
                            if (blockOffset == blocks - 1)
                            {
                                _lastSample = 0;
                                _lastSegment = n + 1;
                            }
                            else
                            {
                                _lastSegment = n;
                                break;
                            }
                            blockBase += blocks;
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                _logger.Error(ex);
            }
        }

        /// <summary>
        /// Legacy calculation: recomputes every segment from sample 0, truncating BlockSize to
        /// whole seconds. Bins are written in reverse row order, so row 0 holds the highest kept
        /// bin. It reads ScalingMode and MaximumPower directly and ends by rebuilding the pixel
        /// maps.
        /// </summary>
        private void _Refresh_Legacy(bool forceReset = false)
        {
            if (Overview == null
                || BlockSize == null
                || TransformationData == null
                || TransformationData.Count == 0
                || _image == null)
            {
                if (forceReset)
                {
                    _rawImage = null;
                }
                return;
            }
            if (_Segments == null)
                return;
            var segments = _Segments.Clone();
            if (segments == null)
                return;

            var serie = TransformationData[0].FirstOrDefault(x => x.FirstX > 0);
            if (serie == null)
                return;

            int blockSize = (int)BlockSize.Value;
            int iblockSize = (int)(TransformationData[0][0].SamplingRate * blockSize + 0.5);
            double serieStep = TransformationData[0][0].FirstX;
            if (serieStep == 0)
                return;

            _processBins = (int)(Overview.MaxValue / serieStep + 0.5);
            _blocks = new int[segments.Count];
            _totalBlocks = 0;
            for (int i = 0; i < segments.Count; i++)
            {
                int totalBlocks = (int)Math.Ceiling(segments[i].Duration.TotalSeconds / blockSize);
                _blocks[i] = totalBlocks;
                _totalBlocks += totalBlocks;
            }

            if (_rawImage == null || _rawImage.Length != _totalBlocks * _processBins)
            {
                _rawImage = new byte[_totalBlocks * _processBins];
                forceReset = true;
            }

            int blockBase = 0;
            for (int n = 0; n < segments.Count; n++)
            {
                // Stops at the first segment index beyond the data count or with an empty series
                // list.
                if (n >= TransformationData.Count)
                    break;
                if (TransformationData[n].Count == 0)
                    break;

                iblockSize = (int)(TransformationData[n][0].SamplingRate * blockSize + 0.5);
                float[] sampleData = TransformationData[n][0].Samples as float[];
                int blocks = _blocks[n];

                for (int i = 0; i < sampleData.Length; i++)
                {
                    int blockOffset = i / iblockSize;
                    // Samples beyond the segment's block count are ignored.
                    if (blockOffset >= blocks)
                        break;
                    int shiftX = i - blockOffset * iblockSize;
                    if (shiftX < _processBins)
                    {
                        // Reverses the row order: with 60 bins, bin 0 goes to row 59 and bin 59 to
                        // row 0.
                        shiftX = _processBins - shiftX - 1;
                        int offset = shiftX * _totalBlocks + blockOffset + blockBase;
                        byte yPixel = 0;

                        switch (Overview.ScalingMode)
                        {
                            case DisplayScalingMode.Linear:
                                yPixel = (byte)(Math.Min(1.0, sampleData[i] / MaximumPower.Value) * 255);
                                break;
                            case DisplayScalingMode.Sqrt:
                                yPixel = (byte)(Math.Min(1.0, Math.Sqrt(sampleData[i]) / Math.Sqrt(MaximumPower.Value)) * 255);
                                break;
                            case DisplayScalingMode.Log:
                                yPixel = (byte)(Math.Min(1.0, Math.Log10(sampleData[i] + 1f) / Math.Log10(MaximumPower.Value + 1.0)) * 255);
                                break;
                        }
                        _rawImage[offset] = yPixel;
                    }
                }
                blockBase += blocks;
            }
            _CreateDestImage(forceReset);
        }

        /// <summary>
        /// Legacy map builder: for each pixel column, it finds the segment containing that column's
        /// time and gives the whole column one raw column. Rows map top-down to y / destHeight *
        /// _processBins, which matches the reversed rows of the legacy raw image. Nothing is built
        /// if the zoom reaches past ExamDuration.
        /// </summary>
        private void _CreateDestImage_Legacy(bool forceReset = false)
        {
            if (Overview == null
                || _rawImage == null
                || _rawImage.Length == 0)
            {
                return;
            }

            TimeSpan zoomStart = _currentZoom.ZoomStartTime;
            TimeSpan zoomLength = _currentZoom.ZoomDuration;

            if (zoomLength == TimeSpan.Zero)
                return;

            if (_Segments == null)
                return;
            var segments = _Segments.Clone();
            int destWidth = (int)ActualWidth;
            int destHeight = (int)ActualHeight;
            if ((_bitmap == null
                 || destWidth != _bitmap.Width
                 || _destinationImage.Length != destWidth * destHeight)
                || forceReset)
            {
                if (zoomStart + zoomLength > segments.ExamDuration)
                    return;

                int blockSize = (int)BlockSize.Value;
                double zoomLengthSec = zoomLength.TotalSeconds;

                double segmentEnd = 0;

                int segmentIndex = 0;

                _destinationImage = new byte[destWidth * destHeight];
                _bitmap = new WriteableBitmap(destWidth, destHeight,
                    96, 96, PixelFormats.Indexed8, BitmapPalette);

                _xMap = new float[destWidth * destHeight];
                _yMap = new float[destWidth * destHeight];

                int heightBase = 0;

                for (int x = 0; x < destWidth; x++)
                {
                    double time = ((double)x / destWidth) * zoomLengthSec + zoomStart.TotalSeconds;

                    while (time - (segmentEnd + segments[segmentIndex].Duration.TotalSeconds) > 0)
                    {
                        segmentEnd += segments[segmentIndex].Duration.TotalSeconds;
                        heightBase += _blocks[segmentIndex];
                        segmentIndex++;
                        if (segmentIndex == _blocks.Length)
                            return;
                    }

                    double blockOffset = heightBase + ((time - segmentEnd) / blockSize);
                    for (int y = 0; y < destHeight; y++)
                    {
                        int index = y * destWidth + x;
                        float yOffset = ((float)y / (float)destHeight) * _processBins;
                        _xMap[index] = (int)blockOffset;
                        _yMap[index] = yOffset;
                    }
                }
            }
        }
        /// <summary>
        /// Scales a sample to the range up to 1 against maximumPower, clipped at 1. Example with
        /// maximumPower 100 and sample 25: Linear gives 0.25, Sqrt gives 5 / 10 = 0.5, and Log
        /// gives log10(26) / log10(101) ≈ 0.706. Any other mode gives 0.
        /// </summary>
        protected virtual double _GetIntensity(float sampleValue, DisplayScalingMode scalingMode, double maximumPower)
        {
            double intensity = 0;
            switch (scalingMode)
            {
                case DisplayScalingMode.Linear:
                    intensity = Math.Min(1.0, sampleValue / maximumPower);
                    break;
                case DisplayScalingMode.Sqrt:
                    intensity = Math.Min(1.0, Math.Sqrt(sampleValue) / Math.Sqrt(maximumPower));
                    break;
                case DisplayScalingMode.Log:
                    intensity = Math.Min(1.0, Math.Log10(sampleValue + 1f) / Math.Log10(maximumPower + 1.0));
                    break;
            }
            return intensity;
        }

        /// <summary>
        /// Turns the intensity into a palette index by truncating intensity * 255: 0.25 gives 63,
        /// 0.5 gives 127, and 0.706 gives 180.
        /// </summary>
        protected virtual byte _GetSpectrumIntensity(float sampleValue, DisplayScalingMode scalingMode, double maximumPower)
        {
            var intensity = _GetIntensity(sampleValue, scalingMode, maximumPower);
            return ((byte)(intensity * 255));
        }

        /// <summary>
        /// Builds Remap's per-pixel source maps from the current zoom and segment durations, sized
        /// to _contentGrid. The maps, buffer and bitmap are rebuilt only when the size changes, the
        /// bitmap is missing, or forceReset is set. Otherwise the previous maps stay in use.
        /// </summary>
        void _CreateDestImage(bool forceReset = false)
        {
            lock (_calculateLock)
            {
                if (Overview == null)
                    return;

                if (_isLegacy)
                {
                    _CreateDestImage_Legacy(forceReset);
                    return;
                }
                if (_contentGrid == null)
                    return;

                int destWidth = (int)_contentGrid.ActualWidth;
                int destHeight = (int)_contentGrid.ActualHeight;

                // The height must exceed 1 because the row mapping below divides by destHeight -
                // 1.
                if (destWidth == 0 || destHeight <= 1)
                    return;

                if ((_bitmap == null
                     || destWidth != _bitmap.Width
                     || _destinationImage.Length != destWidth * destHeight)
                    || forceReset)
                {
                    if (_destinationImage == null || _destinationImage.Length != destWidth * destHeight)
                    {
                        _destinationImage = new byte[destWidth * destHeight];
                    }
                    else if (_destinationImage != null)
                    {
                        _destinationImage.Zero();
                    }

                    // The palette is fixed when the bitmap is created, so a palette change needs
                    // this rebuild.
                    _bitmap = new WriteableBitmap(destWidth, destHeight,
                    96, 96, PixelFormats.Indexed8, BitmapPalette);
                    _image.Source = _bitmap;

                    _xMap = new float[destWidth * destHeight];
                    _yMap = new float[destWidth * destHeight];

                    // Pixels the mapping loop never reaches, such as times past the last segment,
                    // keep the value set here.
                    _xMap.SetC(float.MaxValue, 0, destWidth * destHeight);
                    _yMap.SetC(float.MaxValue, 0, destWidth * destHeight);

                    // Without raw data or a zoom span, the new bitmap and buffer are kept, but no
                    // pixel gets mapped.
                    if (_rawImage == null
                     || _rawImage.Length == 0
                     || _currentZoom == null
                     || _currentZoom.ZoomDuration == TimeSpan.Zero)
                    {
                        return;
                    }

                    TimeSpan zoomStart = _currentZoom.ZoomStartTime;
                    TimeSpan zoomLength = _currentZoom.ZoomDuration;

                    if (_Segments == null)
                        return;
                    var segments = _Segments.Clone();
                    if (segments.Count == 0)
                        return;

                    lock (TransformationData)
                    {
                        if (TransformationData.Count == 0)
                            return;
                    }

                    int heightBase = 0;
                    int blockSize = (int)BlockSize.Value;

                    double zoomLengthSec = zoomLength.TotalSeconds;
                    double segmentEnd = 0;
                    int segmentIndex = 0;

                    // Pixel x maps to time x / destWidth * zoom length + zoom start. Because time
                    // rises with x, segmentIndex only moves forward. heightBase collects the block
                    // columns of the segments passed, and the walk stops once the time lies past
                    // the last segment.
                    for (int x = 0; x < destWidth; x++)
                    {
                        double time = ((double)x / (double)destWidth) * zoomLengthSec + zoomStart.TotalSeconds;
                        while (time - (segmentEnd + segments[segmentIndex].Duration.TotalSeconds) > 0)
                        {
                            segmentEnd += segments[segmentIndex].Duration.TotalSeconds;
                            heightBase += _blocks[segmentIndex];
                            segmentIndex++;
                            if (segmentIndex == _blocks.Length)
                                return;
                        }

                        // Example: segments of 25 s and 40 s with blockSize 10 have 3 and 4
                        // blocks. Time 32 s lies in the second segment, so 3 + (32 - 25) / 10 =
                        // 3.7, which is floored to column 3.
                        float blockOffset = (float)Math.Floor(heightBase + ((time - segmentEnd) / blockSize));

                        for (int y = 0; y < destHeight; y++)
                        {
                            int index = y * destWidth + x;
                            // Flips the rows so bin 0 is at the bottom: row 0 maps to bin
                            // _processBins - 1 and the last row to bin 0. With 101 rows and 60
                            // bins, row 50 gives (1 - 0.5) * 59 = 29.5, stored as 30 after the
                            // half-pixel offset.
                            float yOffset = (1 - ((float)y / (float)(destHeight - 1))) * (_processBins - 1);

                            _xMap[index] = blockOffset;
                            _yMap[index] = yOffset + 0.5f;
                        }
                    }
                }
            }

        }

        /// <summary>
        /// Redraws from the existing raw image. It reuses or rebuilds the maps, remaps the
        /// _totalBlocks by _processBins raw image into the destination buffer, and writes that
        /// buffer into the bitmap. If no bitmap exists yet but data and a tall enough grid do, it
        /// starts a forced background recalculation whose callback draws again.
        /// </summary>
        protected override void _Draw()
        {
            lock (_calculateLock)
            {
                Stopwatch w = Stopwatch.StartNew();
                if (double.IsNaN(ActualHeight) || ActualHeight < 1)
                {
                    return;
                }

                TransformationItem item = DataContext as TransformationItem;
                // The legacy choice is made here from the DataContext item rather than from
                // _isLegacy.
                if (item != null && item.IsLegacy)
                {
                    _Draw_Legacy();
                    return;
                }

                _DrawLabelHeader(false);
                if (_bitmap == null
                    || TransformationData == null
                    || Overview == null)
                {
                    if (_bitmap == null
                        && TransformationData != null
                        && Overview != null
                        && (int)_contentGrid.ActualHeight > 1)
                    {
                        _Refresh(true);
                    }
                    else
                    {
                        return;
                    }
                }

                lock (TransformationData)
                {
                    if (TransformationData.Count == 0)
                    {
                        return;
                    }
                }
                if (_Segments == null)
                    return;
                if (_contentGrid.ActualWidth == 0 || _contentGrid.ActualHeight == 0)
                    return;

                if (_rawImage == null)
                    return;

                int destWidth = (int)_contentGrid.ActualWidth;
                int destHeight = (int)_contentGrid.ActualHeight;

                // Called without forceReset, so the maps are rebuilt only if the grid size changed
                // or no bitmap exists.
                _CreateDestImage();

                if (_rawImage.Length == 0
                    || _destinationImage.Length == 0
                    || _xMap.Length == 0
                    || _yMap.Length == 0)
                {
                    return;
                }


                int filter = 4;
                Toolbox.PellaNix.ImageProc.Transforms.Remap(_rawImage, _destinationImage,
                    _xMap, _yMap,
                    _totalBlocks, _processBins,
                    destWidth, destHeight, filter);

                var rect = new Int32Rect(0, 0, destWidth, destHeight);
                // Indexed8 uses one byte per pixel, so the stride equals the pixel width.
                int stride = _bitmap.PixelWidth * _bitmap.Format.BitsPerPixel / 8;

                Stopwatch sw = Stopwatch.StartNew();
                // The bitmap object is replaced whenever the maps are rebuilt, so the image is
                // pointed at the current one before the pixels are written.
                if (_image.Source != _bitmap)
                {
                    _image.Source = _bitmap;
                }

                _bitmap.WritePixels(rect, _destinationImage, stride, 0);
            }


        }

        /// <summary>
        /// Legacy draw: runs the same sequence as _Draw, but without the lock, without the
        /// recalculation trigger, and without an explicit Remap filter argument.
        /// </summary>
        protected void _Draw_Legacy()
        {
            Stopwatch w = Stopwatch.StartNew();
            if (double.IsNaN(ActualHeight) || ActualHeight < 1)
            {
                return;
            }

            base._DrawLabelHeader(false);
            if (_bitmap == null
                || TransformationData == null
                || TransformationData.Count == 0
                || Overview == null)
            {
                return;
            }

            if (_Segments == null)
                return;

            if (_contentGrid.ActualWidth == 0 || _contentGrid.ActualHeight == 0)
                return;

            if (_rawImage == null)
                return;

            int destWidth = (int)_contentGrid.ActualWidth;
            int destHeight = (int)_contentGrid.ActualHeight;

            double blockSize = BlockSize.Value;

            _CreateDestImage();

            if (_rawImage.Length == 0
             || _destinationImage.Length == 0
             || _xMap.Length == 0
             || _yMap.Length == 0)
            {
                return;
            }

            Toolbox.PellaNix.ImageProc.Transforms.Remap(_rawImage, _destinationImage,
                _xMap, _yMap,
                _totalBlocks, _processBins,
                destWidth, destHeight);

            var rect = new Int32Rect(0, 0, destWidth, destHeight);
            int stride = _bitmap.PixelWidth * _bitmap.Format.BitsPerPixel / 8;
            _bitmap.WritePixels(rect, _destinationImage, stride, 0);
        }

        /// <summary>
        /// Wheel down doubles MaximumPower, which dims the image; wheel up halves it, which
        /// brightens it. For example, 100 becomes 200 or 50. Setting MaximumPower forces a
        /// background recalculation through OnPropertyChanged, while the _Draw call immediately
        /// redraws the current raw image.
        /// </summary>
        protected override void OnMouseWheel(MouseWheelEventArgs e)
        {
            try
            {
                e.Handled = true;
                if (e.Delta < 0)
                {
                    var span1 = new ValueWithUnit(MaximumPower.Value * 2, "µV^2");
                    MaximumPower = span1;
                }

                else
                {
                    var span2 = new ValueWithUnit(MaximumPower.Value * 0.5, "µV^2");
                    MaximumPower = span2;
                }

                _Draw();
            }
            catch (Exception ex)
            {
                State.Error = ex;
            }
        }
    }
}
