/*
 * Presents a list of Filter entries as four settings: low-pass cutoff, high-pass cutoff, notch on
 * or off, and notch frequency. A band-pass entry carries both cutoffs, its Upper as the low-pass
 * value and its Lower as the high-pass value, and the setters convert between low-pass, high-pass
 * and band-pass entries instead of keeping two. Notch state is the presence of a notch entry, with
 * the frequency cached in a field while none exists. FilterComparer compares helpers by the four
 * derived values through one lazily created instance.
 */
using System.Collections.Generic;
using System.Linq;
using Toolbox.Utils;

namespace ralvaTra.Signum.Data
{
    public class FilterComparer : IEqualityComparer<FilterHelper>
    {
        private static FilterComparer _instance;

        /// <summary>
        /// Created on first access under a lock on the type object, so concurrent first calls get
        /// one instance.
        /// </summary>
        public static FilterComparer Current
        {
            get
            {
                lock (typeof(FilterComparer))
                {
                    if (_instance == null)
                    {
                        _instance = new FilterComparer();
                    }

                    return _instance;
                }
            }
        }

        /// <summary>
        /// Two nulls are equal through ReferenceEquals and exactly one null is unequal; otherwise
        /// the four derived values decide, not the Filters list itself.
        /// </summary>
        public bool Equals(FilterHelper x, FilterHelper y)
        {
            if (ReferenceEquals(x, y))
            {
                return true;
            }

            if (ReferenceEquals(x, null) && !ReferenceEquals(y, null))
            {
                return false;
            }

            if (!ReferenceEquals(x, null) && ReferenceEquals(y, null))
            {
                return false;
            }

            return x.HighPass == y.HighPass
                && x.LowPass == y.LowPass
                && x.Notch == y.Notch
                && x.NotchFrequency == y.NotchFrequency;
        }

        /// <summary>
        /// XOR of the same four values that Equals compares, so equal helpers hash alike.
        /// </summary>
        public int GetHashCode(FilterHelper obj)
        {
            return obj.LowPass.GetHashCode()
                 ^ obj.HighPass.GetHashCode()
                 ^ obj.Notch.GetHashCode()
                 ^ obj.NotchFrequency.GetHashCode();
        }
    }

    public class FilterHelper : NotifyPropertyChanged
    {
        /// <summary>
        /// Type codes matched against Filter.FilterTypeId.
        /// </summary>
        private const short LowPassId = 1;
        private const short HighPassId = 2;
        private const short BandPassId = 3;
        private const short NotchId = 5;

        public FilterHelper(IList<Filter> filters)
        {
            Filters = filters;
        }

        /// <summary>
        /// Held by reference: the setters below add, remove and retype entries in the caller's list
        /// in place.
        /// </summary>
        public IList<Filter> Filters { get; set; }

        public double LowPass
        {
            get
            {
                // SingleOrDefault throws if more than one entry is low-pass or band-pass, so the
                // list must hold at most one such entry.
                var filter = Filters.SingleOrDefault(x => x.FilterTypeId == BandPassId || x.FilterTypeId == LowPassId);
                if (filter != null)
                {
                    return filter.Upper;
                }

                // NaN means there is no low-pass cutoff.
                return double.NaN;
            }
            set
            {
                // Zero, negative or NaN turns low-pass off: a low-pass entry is dropped, and a
                // band-pass entry becomes high-pass, keeping its Lower cutoff.
                if (double.IsNaN(value) || value <= 0.0)
                {
                    var lowpassfilter = Filters.SingleOrDefault(x => x.FilterTypeId == LowPassId);
                    if (lowpassfilter != null)
                    {
                        Filters.Remove(lowpassfilter);
                    }

                    var bandpassfilter = Filters.SingleOrDefault(x => x.FilterTypeId == BandPassId);
                    if (bandpassfilter != null)
                    {
                        bandpassfilter.FilterTypeId = HighPassId;
                    }

                    _SendPropertyChanged("LowPass");
                    return;
                }

                var filter = Filters.SingleOrDefault(x => x.FilterTypeId == BandPassId || x.FilterTypeId == LowPassId);
                if (filter != null)
                {
                    filter.Upper = value;
                }
                else
                {
                    // No entry holds a low-pass cutoff yet. An existing high-pass entry becomes
                    // band-pass with this Upper, e.g. high-pass 0.5 plus low-pass 40 gives one
                    // band-pass entry from 0.5 to 40; otherwise a new low-pass entry is appended.
                    var highpassfilter = Filters.SingleOrDefault(x => x.FilterTypeId == HighPassId);
                    if (highpassfilter != null)
                    {
                        highpassfilter.FilterTypeId = BandPassId;
                        highpassfilter.Upper = value;
                    }
                    else
                    {
                        var newFilter = new Filter(LowPassId, 0.0, value);
                        Filters.Add(newFilter);
                    }
                }

                _SendPropertyChanged("LowPass");
            }
        }

        public double HighPass
        {
            get
            {
                var filter = Filters.SingleOrDefault(x => x.FilterTypeId == BandPassId || x.FilterTypeId == HighPassId);
                if (filter != null)
                {
                    return filter.Lower;
                }

                return double.NaN;
            }
            set
            {
                // Mirror of the low-pass case: a high-pass entry is dropped, and a band-pass entry
                // becomes low-pass, keeping its Upper cutoff.
                if (double.IsNaN(value) || value <= 0.0)
                {
                    var bandpassfilter = Filters.SingleOrDefault(x => x.FilterTypeId == HighPassId);
                    if (bandpassfilter != null)
                    {
                        Filters.Remove(bandpassfilter);
                    }

                    var bandpassfilter2 = Filters.SingleOrDefault(x => x.FilterTypeId == BandPassId);
                    if (bandpassfilter2 != null)
                    {
                        bandpassfilter2.FilterTypeId = LowPassId;
                    }

                    _SendPropertyChanged("HighPass");
                    return;
                }

                var filter = Filters.SingleOrDefault(x => x.FilterTypeId == BandPassId || x.FilterTypeId == HighPassId);
                if (filter != null)
                {
                    filter.Lower = value;
                }
                else
                {
                    // An existing low-pass entry becomes band-pass with this Lower; otherwise a
                    // new high-pass entry is appended.
                    var lowpassfilter = Filters.SingleOrDefault(x => x.FilterTypeId == LowPassId);
                    if (lowpassfilter != null)
                    {
                        lowpassfilter.FilterTypeId = BandPassId;
                        lowpassfilter.Lower = value;
                    }
                    else
                    {
                        var newFilter = new Filter(HighPassId, value, 0.0);
                        Filters.Add(newFilter);
                    }
                }

                _SendPropertyChanged("HighPass");
            }
        }

        /// <summary>
        /// Notch frequency while no notch entry exists, and the value a new notch entry starts
        /// with.
        /// </summary>
        private double _notchFrequency;

        public double NotchFrequency
        {
            get
            {
                // FirstOrDefault is used here, so notch entries after the first are tolerated and
                // ignored.
                var filter = Filters.FirstOrDefault(x => x.FilterTypeId == NotchId);
                if (filter != null)
                {
                    return filter.Upper;
                }

                return _notchFrequency;
            }
            set
            {
                // Compared with the cached field, not the entry; this setter raises no property
                // change.
                if (_notchFrequency == value)
                {
                    return;
                }
                _notchFrequency = value;
                var filter = Filters.FirstOrDefault(x => x.FilterTypeId == NotchId);
                if (filter != null)
                {
                    // A notch entry holds its single frequency in both Upper and Lower.
                    filter.Upper = value;
                    filter.Lower = value;
                }
            }
        }

        public bool Notch
        {
            get
            {
                var filter = Filters.FirstOrDefault(x => x.FilterTypeId == NotchId);
                if (filter != null)
                {
                    return true;
                }

                return false;
            }
            set
            {
                if (value)
                {
                    // Turning the notch on adds an entry at the cached frequency only if none
                    // exists, so repeated true assignments leave one entry.
                    var filter = Filters.FirstOrDefault(x => x.FilterTypeId == NotchId);
                    if (filter == null)
                    {
                        var newFilter = new Filter(NotchId, _notchFrequency, _notchFrequency);
                        Filters.Add(newFilter);
                    }
                }
                else
                {
                    var filter = Filters.FirstOrDefault(x => x.FilterTypeId == NotchId);
                    // The entry's frequency is kept, so switching notch on again uses it.
                    if (filter != null)
                    {
                        _notchFrequency = filter.Upper;
                    }
                    Filters.Remove(filter);
                }

                _SendPropertyChanged("Notch");
            }
        }

        public bool Special { get; set; }

        /// <summary>
        /// Lets go of the filter list; the helper holds nothing else.
        /// </summary>
        public void Dispose()
        {
            // Properties that read Filters throw NullReferenceException after this.
            Filters = null;
        }
    }
}
