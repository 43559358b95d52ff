using System.Collections.Generic;

namespace ralvaTra.Signum.Data
{
    /// <summary>
    /// Provides an interface for filter manipulation. It can create and hold a list of filters for further use.
    /// </summary>
    public class FilterBuilder
    {
        /// <summary>
        /// Builder state lives in the helper; each setter writes straight through to it, and Build
        /// reads its filter list back.
        /// </summary>
        private readonly FilterHelper _filterHelper;

        /// <summary>
        /// This is the default constructor of the builder class.
        /// </summary>
        private FilterBuilder()
        {
            // Every builder starts from an empty filter list, so a chain only contains what its
            // own calls set.
            _filterHelper = new FilterHelper(new List<Filter>());
        }

        /// <summary>
        /// The factory function of the builder class.
        /// </summary>
        public static FilterBuilder Create
        {
            // This is a property, not a cached instance: each read builds a fresh builder, so
            // separate chains never share filters.
            get
            {
                return new FilterBuilder();
            }
        }

        /// <summary>
        /// Sets a high-pass filter and adds it with the corresponding value to the list of filters. Overrides previous filters.
        /// </summary>
        /// <param name="value">The value of the high-pass filter.</param>
        public FilterBuilder HighPass(double value)
        {
            _filterHelper.HighPass = value;
            return this;
        }

        /// <summary>
        /// Sets a low-pass filter and adds it with the corresponding value to the list of filters. Overrides previous filters.
        /// </summary>
        /// <param name="value">The value of the low-pass filter.</param>
        public FilterBuilder LowPass(double value)
        {
            _filterHelper.LowPass = value;
            return this;
        }

        /// <summary>
        /// Sets and adds a notch filter to the list of filters.
        /// </summary>
        /// <param name="enabled">Shows whether the notch filter is enabled or not.</param>
        public FilterBuilder Notch(bool enabled)
        {
            _filterHelper.Notch = enabled;
            return this;
        }

        /// <summary>
        /// Sets the frequency of the notch filter.
        /// </summary>
        /// <param name="frequency">The notch frequency.</param>
        public FilterBuilder NotchFrequency(double frequency)
        {
            _filterHelper.NotchFrequency = frequency;
            return this;
        }

        /// <summary>
        /// The list of filters are retured. This is the last command after Builder can be destroyed.
        /// </summary>
        /// <returns>The list of filters.</returns>
        public IList<Filter> Build()
        {
            // No checks are made here; a high-pass above the low-pass, or a notch frequency with
            // notch disabled, is passed on as set.
            return _filterHelper.Filters;
        }
    }
}
