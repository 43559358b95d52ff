using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace ralvaTra.Signum.Data
{
    /// <summary>
    /// Contains collection of amplifier setup changes. Orderd by time.
    /// </summary>
    [DataContract]
    public class AsRecordedAmplifierSetupCollection : ACollectionBase<AmplifierSetup>
    {
        public AsRecordedAmplifierSetupCollection()
        {

        }

        /// <summary>
        /// Create a catalog of <see cref="AmplifierSetup"/> entries.
        /// </summary>
        /// <param name="setups">Amplifier Setups</param>
        public AsRecordedAmplifierSetupCollection(IEnumerable<AmplifierSetup> setups) : base(setups)
        {

        }

        /// <summary>
        /// Add setup to the catalog. If not set the timestamp of the setup change is set to <see cref="DateTime.Now"/>
        /// </summary>
        /// <param name="element"></param>
        public override void Add(AmplifierSetup element)
        {
            // The passed setup object itself is stamped with local time, so the caller sees the
            // change.
            if (!element.ChangeTime.HasValue)
                element.ChangeTime = DateTime.Now;

            base.Add(element);
        }

        /// <summary>
        /// Returns the amplifier setup that was active at a certain time but only if the change
        /// was set. If the timestamp is before any of the known setup entries this method returns <c>null</c>
        /// </summary>
        /// <param name="timestamp">At which timpestamp</param>
        /// <returns>Setup active at given time</returns>
        public AmplifierSetup GetAmplifierSetup(DateTime timestamp)
        {
            // A null ChangeTime never satisfies the lifted <= and sorts first, so such entries are
            // never returned. OrderBy is stable, so among equal times the one stored last wins.
            // Returns null when nothing is at or before the timestamp.
            return _elements.OrderBy(s => s.ChangeTime).LastOrDefault(s => s.ChangeTime <= timestamp);
        }


        /// <summary>
        /// Returns the input montage for a given timestamp
        /// </summary>
        /// <param name="dateTime">Specific timestamp</param>
        /// <returns>Montage at timestap. If the timestamp represents a time prior to any amplifier setup change the first known montage is returned</returns>
        public Montage GetInputMontage(DateTime dateTime)
        {   
            var setup = _elements.OrderBy(s => s.ChangeTime).LastOrDefault(s => s.ChangeTime <= dateTime);

            if (setup == null)
            {
                if (_elements == null || _elements.Count == 0)
                {
                    // An empty collection yields a montage built from null instead of throwing.
                    var emptyMontage = new Montage(null);
                    return emptyMontage;
                }
                else
                {
                    // Falls back to the first stored setup in collection order, which is the
                    // earliest only if setups were stored in time order.
                    setup = _elements.First();
                }
            }

            return (setup.GetInputMontage());
        }

        /// <summary>
        /// Returns all labes that occured in the used amplifier setups
        /// </summary>
        /// <returns></returns>
        public List<string> GetAllInputLabels()
        {
            List<string> labels = new List<string>();

            foreach (AmplifierSetup setup in _elements)
            {
                labels.AddRange(setup.GetInputMontage().AllLabels);
            }

            // Labels repeated across setups appear once, in order of first occurrence; the
            // comparison is case-sensitive.
            return labels.Distinct().ToList();
        }

        /// <summary>
        /// Get an <see cref="EventMarker"/> list with events indicating some changes to the amplifier setup. So for example if an electrode was changed or removed.
        /// </summary>
        /// <returns>EventMarker list</returns>
        public IEnumerable<EventMarker> GetAmplifierSetupChangedEvents()
        {
            List<EventMarker> result = new List<EventMarker>();

            AmplifierSetup lastSetup = null;

            // We enumerate and compare the changes to the current setup to the last setup.
            // If some changes occured we create an EventMarker
            foreach (var currentSetup in this)
            {
                // The finally also runs on continue, so lastSetup advances on every pass. The
                // first setup has no predecessor and never produces an event. Setups are compared
                // in stored order, not sorted by ChangeTime.
                try
                {
                    if (lastSetup == null)
                        continue;


                    AmplifierSetupChanges changes = currentSetup.GetChangesComparedTo(lastSetup);

                    if (changes.IsEmpty)
                        continue;

                    // A setup without a ChangeTime yields an event at DateTime.MinValue.
                    result.Add(new EventMarker(currentSetup.ChangeTime.GetValueOrDefault(), TimeSpan.Zero, EventTypes.AmplifierSetupChanged)
                    {
                        AnalysisSessionId = Guid.Empty,
                        AmplifierSetupChanges = changes,
                        CreatedBy = changes.UserName,
                        CreationDate = currentSetup.ChangeTime.GetValueOrDefault()                        
                    });
                }
                finally
                {
                    lastSetup = currentSetup;
                }
            }

            return result;
        }
    }
}
