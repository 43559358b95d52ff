using ralvaTra.Patient.Data;
using ralvaTra.Patient.Extensions;
using ralvaTra.Signum.Data;
using System;
using System.Linq;
using ralvaTra.Signum.ViewModels.Logics;

namespace ralvaTra.Signum.ViewModels.Logics {
    /// <summary>
    /// Reads FENVEZA series descriptions from the state's config cache. After Dispose, or when the
    /// cache or its list is missing, both properties return null.
    /// </summary>
    public class SeriesDescriptionHelper : IDisposable {

        SignumStateManager _state;

        public SeriesDescriptionHelper(SignumStateManager state) {
            _state = state;
        }

        public void Dispose() {
            _state = null;
        }

        /// <summary>
        /// Gets the FENVEZA series description.
        /// </summary>
        /// <value>
        /// The FENVEZA series description.
        /// </value>
        public SeriesDescription FENVEZASeriesDescription {
            get {
                if (_state != null && _state.ConfigCache != null && _state.ConfigCache.SeriesDescriptions != null) {
                    // Returns null when no description has the FENVEZA id; with duplicate ids the
                    // first one wins.
                    return _state.ConfigCache.SeriesDescriptions.FirstOrDefault(x => x.SeriesDescriptionId == SeriesDescriptions.FENVEZA);
                }
                else {
                    return null;
                }
            }
        }

        public SeriesDescription FENVEZACombinationSeriesDescription {
            get {
                if (_state != null && _state.ConfigCache != null && _state.ConfigCache.SeriesDescriptions != null) {
                    return _state.ConfigCache.SeriesDescriptions.FirstOrDefault(x => x.SeriesDescriptionId == SeriesDescriptions.FENVEZACombination);
                }
                else {
                    return null;
                }
            }
        }
    }
}
