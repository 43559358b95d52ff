/*
 * Shows a list of visits so the user can pick one of them. The list either comes ready-made from
 * the caller or is fetched by id from the patient data source. The pick is held in SelectedVisit,
 * and change notifications let a bound view follow both properties.
 */
using ralvaTra.Patient.Data;
using System;
using System.Collections.Generic;
using System.Linq;
using Toolbox.Utils.Interfaces;
using Toolbox.Utils;
using Toolbox.Utils.UITools;

namespace ralvaTra.Patient.ViewModels
{
    public class SelectAmbiguousVisitViewModel : PatientViewModelBase
    {
        public SelectAmbiguousVisitViewModel(IPatientData source, PatientStateManager state, Guid[] availableIds) : base(source, state, true)
        {
            _LoadVisits(availableIds);
        }
        public SelectAmbiguousVisitViewModel(IPatientData source, PatientStateManager state, Visit[] availableVisits) : base(source, state, true)
        {
            this.Visits = availableVisits;
        }
        public Visit[] Visits { get; private set; }

        /// <summary>
        /// Fetches each visit one at a time, in the order of the ids, so a repeated id gives a
        /// repeated entry and an empty array gives an empty list. Visits is replaced only after
        /// every lookup has finished, and then change notification is sent.
        /// </summary>
        void _LoadVisits(Guid[] ids)
        {
            List<Visit> list = new List<Visit>();
            // The wait cursor is shown only while the data source is being queried.
            using (new WaitCursor())
            {
                foreach (Guid id in ids)
                {
                    Visit visit = _PatientDataSource.GetVisit(id);
                    list.Add(visit);
                }
            }
            this.Visits = list.ToArray();
            _SendPropertyChanged("Visits");
        }
        Visit _selectedVisit;
        public Visit SelectedVisit
        {
            get { return (this._selectedVisit); }
            set
            {
                this._selectedVisit = value;
                _SendPropertyChanged("SelectedVisit");
            }
        }

        /// <summary>
        /// Nothing here depends on static data, so a refresh has nothing to reload.
        /// </summary>
        protected override void _StaticDataRefreshed(RefreshHint hint)
        {
        }
    }
}
