using System;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.Serialization;
using System.Windows;
using Toolbox.Utils;
using Size = System.Windows.Size;
using Point = System.Windows.Point;

namespace ralvaTra.Signum.Data
{
    /// <summary>
    /// Contains information related to the physical display of information.
    /// </summary>
    [DataContract]
    public class DisplayInfo : ISettingsInfo
    {
        /// <summary>
        /// Base dots per inch
        /// </summary>
        public const double BaseDpi = 96.0;

        /// <summary>
        /// Not data members themselves; they are serialized through the DpiScaleX and DpiScaleY
        /// properties. A stored 0 reads as 1.
        /// </summary>
        private double _dpiScaleX;
        private double _dpiScaleY;

        [DataMember]
        private Timebase _timebase;
        [DataMember]
        private Guid _displayId;
        /// <summary>
        /// The explicit data member names keep the serialized names fixed. Renaming the fields is
        /// fine, but the Name values must stay as they are for existing data to load.
        /// </summary>
        [DataMember(Name = "_pixelWidthMM")]
        private double _actualPixelWidthMm;
        [DataMember(Name = "_pixelHeightMM")]
        private double _actualPixelHeightMM;
        [DataMember]
        private bool _live;


        /// <summary>
        /// The width of the display in pixels.
        /// 0 is not allowed, lowest allowed value is 1.
        /// </summary>
        [DataMember(Name = "_displayWidthPixels")]
        int _scaledDisplayWidthPixels = 1;

        /// <summary>
        /// The height of the display in pixels.
        /// 0 is not allowed, lowest allowed value is 1.
        /// </summary>
        [DataMember(Name = "_displayHeightPixels")]
        int _scaledDisplayHeightPixels = 1;

        /// <summary>
        /// Takes the scale from the service container. A null provider falls back to a scale of 1
        /// in both directions.
        /// </summary>
        public DisplayInfo() : this(ServiceContainer.Current.GetService<IDpiScaleProvider>()) { }

        public DisplayInfo(IDpiScaleProvider dpi)
        {
            if (dpi == null)
            {
                DpiScaleX = 1.0;
                DpiScaleY = 1.0;
                return;
            }
            DpiScaleX = dpi.DpiXFactor;
            DpiScaleY = dpi.DpiYFactor;
        }
        public static DisplayInfo CreateWithDefaults()
        {
            // Built with a null provider, so the width and pixel sizes are converted at scale 1,
            // the scale the defaults are kept at. Width 0 is stored as 1 by the setter.
            return new DisplayInfo(null)
            {
                DisplayId = ContextTypes.MontageTypeId.ReviewMontage,
                DisplayWidthPixels = 0,
                Timebase = new Timebase(TimeBaseUnitType.Paperspeed, 30),
                OnLine = false,
                PixelHeightMM = 0.282,
                PixelWidthMM = 0.282,
                DpiScaleX = 1.0,
                DpiScaleY = 1.0,
            };
        }
        /// <summary>
        /// Gets or sets the DPI scaling factor in the x direction.
        /// </summary>
        [DataMember(Order = 0)]
        public double DpiScaleX
        {
            // A scale of 0 is read as 1, which keeps the scale-back divisions from dividing by
            // zero.
            get { return _dpiScaleX == 0 ? 1 : _dpiScaleX; }
            set
            {
                _dpiScaleX = value;
            }
        }

        /// <summary>
        /// Gets or sets a scaling factor of the Dots per inch in the y - direction.
        /// </summary>
        [DataMember(Order = 0)]
        public double DpiScaleY
        {
            get
            {
                return _dpiScaleY == 0 ? 1 : _dpiScaleY;
            }
            set
            {
                _dpiScaleY = value;
            }
        }

        public Timebase Timebase
        {
            get { return _timebase; }
            set
            {
                _timebase = value;
                _SendPropertyChanged("Timebase");
            }
        }

        public Guid DisplayId
        {
            get { return _displayId; }
            set
            {
                if (_displayId == value)
                    return;
                _displayId = value;
                _SendPropertyChanged("DisplayId");
            }
        }

        /// <summary>
        /// Gets or sets the width of the display, in device independent units.
        /// </summary>
        public int DisplayWidthPixels
        {
            get
            {
                // Stored in physical pixels and returned in device independent units. With scale
                // 1.5, setting 1000 stores 1500 and reading gives 1000 again.
                var ret = _ScaleBackX(_scaledDisplayWidthPixels);
                return (int)Math.Round(ret);
            }
            set
            {
                // The change check compares against the scaled value before clamping. Values of 0
                // or less end up stored as 1.
                var width = (int)Math.Round(_ScaleX(value));
                if (_scaledDisplayWidthPixels == width)
                    return;

                _scaledDisplayWidthPixels = Math.Max(width, 1);
                _SendPropertyChanged("DisplayWidthPixels");
            }
        }

        /// <summary>
        /// Gets the height of the display height, in device independent pixels.
        /// </summary>
        public int DisplayHeightPixels
        {
            get
            {
                var ret = _ScaleBackY(_scaledDisplayHeightPixels);
                return (int)Math.Round(ret);
            }
            set
            {
                var height = (int)Math.Round(_ScaleY(value));
                if (_scaledDisplayHeightPixels == height)
                    return;

                _scaledDisplayHeightPixels = Math.Max(1, height);
                _SendPropertyChanged("DisplayHeightPixels");
            }
        }

        /// <summary>
        /// Gets the width and height of the display (in device independent pixels).
        /// </summary>
        public Size ScaledDisplaySize { get { return new Size(_scaledDisplayWidthPixels, _scaledDisplayHeightPixels); } }

        /// <summary>
        /// Gets or sets the width (in mm) of each pixel of the display.
        /// </summary>
        public double PixelWidthMM
        {
            // Stored unscaled and multiplied by the scale when read. With scale 1.25, setting
            // 0.282 stores 0.2256 and reading gives 0.282.
            get { return _ScaleX(_actualPixelWidthMm); }
            set
            {
                if (PixelWidthMM == value)
                    return;

                _actualPixelWidthMm = _ScaleBackX(value);
                _SendPropertyChanged("PixelWidthMM");
            }
        }

        /// <summary>
        /// Gets or sets the height (in mm) of each pixel of the display.
        /// </summary>
        public double PixelHeightMM
        {
            get { return _ScaleY(_actualPixelHeightMM); }
            set
            {
                if (_actualPixelHeightMM == value)
                    return;
                _actualPixelHeightMM = _ScaleBackY(value);
                _SendPropertyChanged("PixelHeightMM");
            }
        }

        /// <summary>
        /// Raw stored height, without the DPI scale applied.
        /// </summary>
        public double ActualPixelHeightMM { get { return _actualPixelHeightMM; } }

        public bool OnLine
        {
            get { return _live; }
            set
            {
                if (_live == value)
                    return;
                _live = value;
                _SendPropertyChanged("OnLine");
            }
        }

        #region Calculated properties

        /// <summary>
        /// Gets the display width in mm.
        /// </summary>
        public double DisplayWidthMM
        {
            get
            {
                // Width in device independent units times the scaled pixel width, for example 1000
                // × 0.282 = 282 mm.
                return DisplayWidthPixels * this.PixelWidthMM;
            }
        }

        /// <summary>
        /// Gets time span between the left and right edges of the display.
        /// </summary>
        public TimeSpan Duration
        {
            get
            {
                TimeSpan ret;
                // With SecsPerPage the value is the duration in seconds. Otherwise it is a paper
                // speed in mm/s, for example 282 mm / 30 mm/s = 9.4 s.
                if (Timebase.TimebaseUnitType == TimeBaseUnitType.SecsPerPage)
                {
                    ret = Timebase.Value.FromSeconds();
                }
                else
                {
                    ret = (DisplayWidthMM / Timebase.Value).FromSeconds();
                }
                return ret;
            }
        }

        /// <summary>
        /// Gets the display paper speed, in mm/s.
        /// </summary>
        public double PaperSpeed
        {
            get
            {
                // Inverse of Duration: 10 seconds per page on a 282 mm display gives 28.2 mm/s.
                if (Timebase.TimebaseUnitType == TimeBaseUnitType.Paperspeed)
                {
                    return Timebase.Value;
                }
                else
                {
                    return DisplayWidthMM / Timebase.Value;
                }
            }
        }

        /// <summary>
        /// Calculates the number of samples that each pixel represents.
        /// </summary>
        /// <param name="samplingRate">The sampling rate, in hertz.</param>
        /// <param name="useDIPs">Specifies whether the DPI should be utilized.</param>
        public double SamplesPrPixel(double samplingRate, bool useDIPs = true)
        {
            // Example: 256 Hz × 9.4 s / 1000 pixels = 2.4064 samples per pixel. With useDIPs
            // false, the stored physical pixel width is used instead.
            double width = DisplayWidthPixels;
            if (!useDIPs)
            {
                width = ScaledDisplaySize.Width;
            }

            return samplingRate * Duration.TotalSeconds / width;
        }
        #endregion

        public string UniqueId { get { return DisplayId.ToString(); } }

        public event PropertyChangedEventHandler PropertyChanged;
        private void _SendPropertyChanged(string propertyName) { if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs(propertyName)); }

        public object Clone()
        {
            // A null provider starts the clone at scale 1; CopyFrom then overwrites the scale.
            DisplayInfo retVal = new DisplayInfo(null);
            retVal.CopyFrom(this);
            return retVal;
        }

        public void CopyFrom(DisplayInfo value)
        {
            // The scales must be copied first, because the pixel setters below convert using the
            // current scale. Timebase is copied by reference, so the clone and the source share
            // one Timebase object.
            DpiScaleX = value.DpiScaleX;
            DpiScaleY = value.DpiScaleY;
            DisplayId = value.DisplayId;
            OnLine = value.OnLine;
            Timebase = value.Timebase;
            PixelHeightMM = value.PixelHeightMM;
            PixelWidthMM = value.PixelWidthMM;
            DisplayWidthPixels = value.DisplayWidthPixels;
            DisplayHeightPixels = value.DisplayHeightPixels;
        }

        #region ISettingsInfo-nedarvning


        public string Name
        {
            get { return "DisplayInfo"; }
        }

        public void SubscribeToChange() { }

        public void PreApply() { }

        public Guid InfoType { get { return InfoTypes.DisplayInfo; } }

        #endregion

        /// <summary>
        /// Changes the shared Timebase object in place, so every DisplayInfo holding it sees the
        /// new value. 282 mm over 9.4 s gives 30 mm/s; a zero duration gives an infinite paper
        /// speed.
        /// </summary>
        public void SetDuration(TimeSpan duration)
        {
            if (Timebase.TimebaseUnitType == TimeBaseUnitType.SecsPerPage)
            {
                Timebase.Value = duration.TotalSeconds;
            }
            else
            {

                Timebase.Value = DisplayWidthMM / duration.TotalSeconds;
            }
            _SendPropertyChanged("Paperspeed");
            _SendPropertyChanged("Duration");
        }

        /// <summary>
        /// Gets the display DPI.
        /// </summary>
        public Point DPI { get { return new Point(_ScaleX(BaseDpi), _ScaleY(BaseDpi)); } }

        /// <summary>
        /// Converts a size in device independent units to pixels.
        /// </summary>
        /// <param name="deviceIndependentUnits">The value to convert to pixels.</param>
        public Size ConvertToPixels(Size deviceIndependentUnits)
        {
            // Multiplies by the scale; ConvertToDeviceIndependentUnits divides by it.
            return new Size(_ScaleX(deviceIndependentUnits.Width), _ScaleY(deviceIndependentUnits.Height));
        }

        /// <summary>
        /// Converts a point in device independent units to pixels.
        /// </summary>
        /// <param name="deviceIndependnetUnits">The value to convert to pixels.</param>
        public PointF ConvertToPixels(PointF deviceIndependnetUnits)
        {
            return new PointF((float)_ScaleX(deviceIndependnetUnits.X), (float)_ScaleY(deviceIndependnetUnits.Y));
        }

        /// <summary>
        /// Converts a size from pixels to device independent units.
        /// </summary>
        /// <param name="pixels">The value to convert to device indepdendent units.</param>
        public Size ConvertToDeviceIndependentUnits(Size pixels)
        {
            return new Size(_ScaleBackX(pixels.Width), _ScaleBackY(pixels.Height));
        }

        /// <summary>
        /// Converts a point from pixels to device independent units.
        /// </summary>
        /// <param name="pixels">The value to convert to device indepdendent units.</param>
        public PointF ConvertToDeviceIndependentUnits(PointF pixels)
        {
            return new PointF((float)_ScaleBackX(pixels.X), (float)_ScaleBackY(pixels.Y));
        }

        private double _ScaleX(double deviceIndependentUnits)
        {
            return deviceIndependentUnits * DpiScaleX;
        }

        private double _ScaleBackX(double pixels)
        {
            return pixels / DpiScaleX;
        }

        private double _ScaleY(double deviceIndependentUnits)
        {
            return deviceIndependentUnits * DpiScaleY;
        }

        private double _ScaleBackY(double pixels)
        {
            return pixels / DpiScaleY;
        }

        /// <summary>
        /// DisplayInfo keeps no update time; both get and set throw.
        /// </summary>
        public Nullable<DateTime> LastUpdated { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }
    }
}
