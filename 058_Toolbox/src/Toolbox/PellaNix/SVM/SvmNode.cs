/*
 * One sparse feature entry, pairing an integer Index with its Value.
 */
using System;

namespace Toolbox.PellaNix.SVM
{
    public class SvmNode
    {
        public int Index;
        public double Value;
    }
}
