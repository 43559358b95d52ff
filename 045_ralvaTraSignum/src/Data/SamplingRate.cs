/*
 * A rate is a fraction Numerator / Denominator. Equality, ordering and hashing all go through
 * Value, so different fractions of the same rate count as equal.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;

namespace ralvaTra.Signum.Data
{
    /// <summary>
    /// A sampling rate as the fraction Numerator / Denominator in Hz; blittable, so it sits inside
    /// the marshalled packet and serie headers.
    /// </summary>
    [Serializable]
    [DataContract]
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct SamplingRate : IEquatable<SamplingRate>, IComparable<SamplingRate>, IComparable
    {
        /// <summary>
        /// Sequential layout with Pack = 1 gives eight bytes: Numerator, then Denominator.
        /// </summary>
        [DataMember] public int Numerator;
        [DataMember] public int Denominator;

        public SamplingRate(int rate) : this(rate, 1) { }

        /// <summary>
        /// A rate in Hz; fractional rates are kept to a thousandth of a hertz.
        /// </summary>
        public SamplingRate(double rate) : this((int)Math.Round(rate * 1000), 1000)
        {
            // Reduces the fraction with Euclid's algorithm. Example: 250.5 Hz becomes 250500/1000,
            // the greatest common divisor is 500, and the result is 501/2. Math.Abs lets negative
            // rates reduce too.
            int a = Math.Abs(Numerator), b = Denominator;
            while (b != 0) { int t = a % b; a = b; b = t; }
            if (a > 1) { Numerator /= a; Denominator /= a; }
        }

        public SamplingRate(int numerator, int denominator)
        {
            Numerator = numerator;
            Denominator = denominator;
        }

        public double Value
        {
            // A zero Denominator, as in a default instance, gives 0 instead of infinity or NaN.
            get { return Denominator == 0 ? 0.0 : (double)Numerator / Denominator; }
        }

        public static implicit operator double(SamplingRate rate)
        {
            return rate.Value;
        }

        public static bool operator ==(SamplingRate a, SamplingRate b)
        {
            // Compares values, so 500/1 equals 1000/2.
            return a.Value == b.Value;
        }

        public static bool operator !=(SamplingRate a, SamplingRate b)
        {
            return !(a == b);
        }

        public bool Equals(SamplingRate other)
        {
            return this == other;
        }

        public int CompareTo(SamplingRate other)
        {
            return Value.CompareTo(other.Value);
        }

        public int CompareTo(object obj)
        {
            // An object that is not a SamplingRate makes the cast throw.
            return CompareTo((SamplingRate)obj);
        }

        public override bool Equals(object obj)
        {
            return obj is SamplingRate && this == (SamplingRate)obj;
        }

        public override int GetHashCode()
        {
            // Hashing Value keeps equal rates such as 500/1 and 1000/2 on one hash.
            return Value.GetHashCode();
        }

        public override string ToString()
        {
            // With the invariant culture, 501/2 prints as "250.5" whatever the local decimal
            // separator is.
            return Value.ToString(System.Globalization.CultureInfo.InvariantCulture);
        }
    }
}
