/*
 * Lets the user choose a review perspective for one exam type, starting from the logged-in user's
 * saved default. The constructor builds a filtered, name-sorted view source over the config
 * cache's perspectives and moves its current item to that default. Each change of the current item
 * maps the item's Id back to a Perspective object from the cache. Update re-reads the cache's
 * perspectives into the view source on the dispatcher.
 */
using ralvaTra.Patient.Data;
using ralvaTra.Patient.ViewModels;
using ralvaTra.Signum.Data;
using ralvaTra.Signum.ViewModels.Logics;
using log4net;
using System;
using System.Linq;
using System.Windows.Data;
using Toolbox.Utils;
using Toolbox.Utils.Interfaces;

namespace ralvaTra.Signum.ViewModels.Settings
{
    public class PerspectiveForExamTypeViewModel : ViewModelBase
    {
        protected SignumStateManager _state;
        private ExamType _examType;
        private static ILog _logger = LogManager.GetLogger(typeof(PerspectiveForExamTypeViewModel));

        public PerspectiveForExamTypeViewModel(PatientStateManager patientState, SignumStateManager signumState, ExamType examType)
        {
            _state = signumState;
            // If the state or cache is missing, the constructor logs a warning and returns, so
            // ExamType and PerspectivesViewSource stay unset.
            if (_state == null || signumState.ConfigCache == null)
            {
                _logger.Warn("State or ConfigCache is null");
                return;
            }

           
            ExamType = examType;

            PerspectivesViewSource = new ConfigCollectionViewSource("Name", _PerspectivesFilter, _PerspectiveCurrentChanged, typeof(Perspective), signumState.ConfigCache, addNullItem: false, addSortdescription: true );

            // SingleOrDefault gives null when no perspective has the saved id, and the ?. operator
            // then passes a null id to MoveCurrentTo. If two perspectives share that id,
            // SingleOrDefault throws.
            var defaultPersepective = signumState.ConfigCache.Perspectives.SingleOrDefault(p => p.PerspectiveId ==
                (patientState.LoginViewModel.LoggedInUser.UserSetting.GetDefaultPerspectiveForExamType(examType.ExamTypeId)));

            PerspectivesViewSource.MoveCurrentTo(defaultPersepective?.PerspectiveId, false);
        }

        public void Update()
        {
            _DispatcherInvoke(() =>
            {
                try
                {
                    if (_state?.ConfigCache?.Perspectives != null)
                    {
                        // An exception during the refresh is logged and not rethrown.
                        PerspectivesViewSource.UpdateFrom(_state.ConfigCache.Perspectives, false, forceUpdate: true);
                    }
                }
                catch (Exception ex)
                {
                    _logger.Error(ex);
                }
            });
        }

        private void _PerspectiveCurrentChanged(object sender, EventArgs e)
        {
            var item = PerspectivesViewSource.GetCurrentItem();
            // Perspective becomes null when nothing is current or when no cached perspective has
            // the item's Id.
            Perspective = _state?.ConfigCache?.Perspectives?.FirstOrDefault(p => p.PerspectiveId == item?.Id);
        }

        private void _PerspectivesFilter(object sender, FilterEventArgs e)
        {
            // Only non-null items are judged. An item passes if it is a ConfigItem of review type
            // or if it meets the Id test.
            if(e.Item !=null)
                e.Accepted = (e.Item as ConfigItem)?.TypeId == PerspectiveTypes.Review || (e.Item as ConfigItem)?.Id == Guid.Empty;
        }

        public ExamType ExamType
        {
            get { return _examType; }
            set { _examType = value; _SendPropertyChanged("ExamType"); }
        }

        /// <summary>
        /// This is a plain auto-property, so assigning it raises no PropertyChanged, unlike
        /// ExamType.
        /// </summary>
        public Perspective Perspective { get; set; }

        public ConfigCollectionViewSource PerspectivesViewSource { get; set; }


      
    }
}
