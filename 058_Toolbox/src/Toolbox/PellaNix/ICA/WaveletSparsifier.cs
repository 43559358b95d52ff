/*
 * Settings holder implementing ISparsifier: level count, wavelet type, structure and direction,
 * each a get/set property over a field left at its default until assigned; no transform runs here.
 */
using System;

namespace Toolbox.PellaNix.ICA
{
    public class WaveletSparsifier : ISparsifier
    {
        int _levels;
        WaveletType _type;
        WaveletStructure _structure;
        WaveletDirection _direction;

        public int Levels { get { return _levels; } set { _levels = value; } }
        public WaveletType Type { get { return _type; } set { _type = value; } }
        public WaveletStructure Structure { get { return _structure; } set { _structure = value; } }
        public WaveletDirection Direction { get { return _direction; } set { _direction = value; } }
    }
}
