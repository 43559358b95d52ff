/*
 * Option bag for the ICA routines, made of plain properties over private fields; every flag starts
 * false and both limits start at zero, so a caller must set each option it relies on.
 */
namespace Toolbox.PellaNix.ICA
{
    public class ICAParams
    {
        /// <summary>
        /// Public field with no property wrapper; it stays null until assigned.
        /// </summary>
        public double[] SplitFrequencies = null;
        bool _whitening = false, _determEQ1 = false,_fullMatrix=false,_useOldMix=false;
        int _maxIterations=0;
        double _maxSeconds=0;

        public bool Whitening { get { return _whitening; } set { _whitening = value; } }
        public bool DetermEQ1 { get { return _determEQ1; } set { _determEQ1 = value; } }
        public bool FullMatrix { get { return _fullMatrix; } set { _fullMatrix = value; } }
        public bool UseOldMix { get { return _useOldMix; } set { _useOldMix = value; } }
        public int MaxIterations { get { return _maxIterations; } set { _maxIterations = value; } }
        public double MaxSeconds { get { return _maxSeconds; } set { _maxSeconds = value; } }
    }
}
