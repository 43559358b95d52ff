/*
 * Holds a pixel size in millimetres and raises a property-change notice on each real change.
 */
using System.Runtime.Serialization;
using Toolbox.Utils;

namespace ralvaTra.Signum.Data
{
    /// <summary>
    /// Size of one screen pixel in millimetres, as found by the screen calibration.
    /// </summary>
    [DataContract]
    public class PixelSize : NotifyPropertyChanged
    {
        /// <summary>
        /// DataMember sits on the private fields, so deserialization fills them directly without
        /// going through the setters and sends no change notice.
        /// </summary>
        [DataMember] private double _width;
        [DataMember] private double _height;

        public double Width
        {
            get { return _width; }
            set
            {
                // Setting the current value again sends no notice.
                if (_width != value)
                {
                    _width = value;
                    _SendPropertyChanged("Width");
                }
            }
        }

        public double Height
        {
            get { return _height; }
            set
            {
                if (_height != value)
                {
                    _height = value;
                    _SendPropertyChanged("Height");
                }
            }
        }
    }
}
