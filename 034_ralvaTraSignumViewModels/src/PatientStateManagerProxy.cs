/*
 * Patient state manager used by the Signum view models. It adds a notifying list of classification
 * types and a way to release an access code that does not throw. A full refresh first empties the
 * static data, including models and classification types, and then runs the base refresh routine.
 */
using ralvaTra.Patient.Data;
using ralvaTra.Patient.Extensions;
using ralvaTra.Patient.ViewModels;
using ralvaTra.Signum.MachineLearning.Data;
using System;
using System.ServiceModel;

namespace ralvaTra.Signum.ViewModels
{
    /// <summary>
    /// WCF callbacks on this object may run concurrently and are not marshalled to a
    /// synchronization context, so they can arrive on worker threads.
    /// </summary>
    [CallbackBehavior(ConcurrencyMode = ConcurrencyMode.Multiple, UseSynchronizationContext = false)]
    public class PatientStateManagerProxy : PatientStateManager
    {
        #region EVENTS



        #region PROTECTED


        protected override void _RefreshAll()
        {
            this._ClearStaticData();

            // Clearing comes first, so the refresh starts from empty arrays instead of the
            // previous data.
            this._RefreshAll2();
        }


        #endregion


        #endregion


        #region CONSTRUCTORS


        public PatientStateManagerProxy(IPatientData source) : base(source) { }

        protected PatientStateManagerProxy() : base() { }


        #endregion


        #region PROPERTIES


        private ClassificationType[] _classificationTypes;
        public ClassificationType[] ClassificationTypes
        {
            get { return this._classificationTypes; }
            set { this._classificationTypes = value; this._SendPropertyChanged("ClassificationTypes"); }
        }


        #endregion



        protected override void _ClearStaticData()
        {
            base._ClearStaticData();

            // Replaced with empty arrays, not null, so consumers can enumerate them before a
            // refresh fills them.
            this.Models = new Model[0];
            this.ClassificationTypes = new ClassificationType[0];
        }

        internal void ReleaseAccess(Guid accessCode)
        {
            try
            {
                // Any exception from the data source is stored in Error instead of reaching the
                // caller.
                this._PatientData.ReleaseAccess(accessCode);
            }
            catch (Exception exc)
            {
                this.Error = exc;
            }
        }
    }
}
