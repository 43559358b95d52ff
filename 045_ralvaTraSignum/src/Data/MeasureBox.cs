using System.Runtime.Serialization;
using System.Windows;

#if NoNameSpaces
#else
namespace ralvaTra.Signum.Data
{
#endif
    /// <summary>
    /// A way to show a result by a colored rectangle. Can be used both on Canvas or graphics.
    /// <remarks>
    /// The definitions of heights and offsets is done in micro volts, the conversion
    /// to pixels will be done at the level of the visualization.
    /// </remarks>
    /// </summary>
    [DataContract]
    public class MeasureBox : SignumDataBase
    {
        [DataMember]
        private double _microOffset;
        /// <summary>
        /// The offset in microvolts,  positive means above 0, negative, below.
        /// </summary>
        public double OffsetInMicroVolts { get => _microOffset; set => _microOffset = value; }

        [DataMember]
        private double _microHeight;
        public MeasureBox(double offsetMicroVolts, double heightMicroVolts)
        {
            _microOffset = offsetMicroVolts;
            _microHeight = heightMicroVolts;
        }

             

        /// <summary>
        /// The height of the selection rectangle. This selection rectangle is
        ///  centered around the 'time-axis' unless a non zero correction is made
        /// by modifying OffsetInMicroVolts.
        /// </summary>
        public double HeightInMicroVolts { get => _microHeight; set => _microHeight = value; }
    } // End class MeasureBox
    
#if NoNameSpaces
#else
} 
#endif
