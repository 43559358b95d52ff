/*
 * Backs the item commands for the program selected in the parent editor. It holds Frequency,
 * Duration and Intensity as input values. These are validated by building a throwaway
 * PhoticProgramItem and reading its IDataErrorInfo results. Adding appends an item to the parent's
 * EditingPhoticProgram and selects it, while deleting goes to the parent, which removes the
 * selected item and renumbers the rest.
 */
using ralvaTra.Signum.Data;
using System;
using System.Linq;
using System.ComponentModel;
using ralvaTra.Signum.ViewModels;
using Toolbox.Utils.Interfaces;

namespace ralvaTra.Signum.ViewModels.Settings
{
    public class PhoticProgramItemsActionsViewModel : ItemActionsViewModelBase, IDataErrorInfo
    {
        #region properties
        private EditPhoticProgramsViewModel _parent;
        public EditPhoticProgramsViewModel Parent
        {
            get { return _parent; }
            set
            {
                _parent = value;
                _SendPropertyChanged(nameof(Parent));
            }
        }
        private int _frequency;
        public int Frequency
        {
            get { return _frequency; }
            set
            {
                _frequency = value;
                _SendPropertyChanged(nameof(Frequency));
            }
        }

        private int _duration;
        public int Duration
        {
            get { return _duration; }
            set
            {
                _duration = value;
                _SendPropertyChanged(nameof(Duration));
            }
        }

        private int _intensity;
        public int Intensity
        {
            get { return _intensity; }
            set
            {
                _intensity = value;
                _SendPropertyChanged(nameof(Intensity));
            }
        }
        #endregion

        #region construction and destruction
        /// <summary>
        /// Frequency starts at 0, Duration at 1 and Intensity at 7. Starting Duration at 1 lets
        /// CanAddItem's non-zero duration check pass from the start.
        /// </summary>
        public PhoticProgramItemsActionsViewModel(SignumStateManager state, EditPhoticProgramsViewModel parent) : base(state)
        {
            Parent = parent;
            Duration = 1;
            Intensity = 7;
        }
        #endregion

        #region ItemActionBase interface
        protected override void ExecuteAddItem()
        {
            // Validation is repeated here, so an invalid entry shows an error message instead of
            // being added.
            if (!string.IsNullOrEmpty(Error))
            {
                _GetService<IMessageBoxService>().ShowErrorMessage(_LoadString("ErrorString"), Error);
                return;
            }

            try
            {
                //parent Signum PhoticProgram add PhoticProgramItem
                Parent.EditingPhoticProgram.AddPhoticProgramItem(Frequency, Duration, Intensity);

                // Selects the last element of Items, which is the new item when
                // AddPhoticProgramItem appends it.
                Parent.EditingPhoticProgramItem = Parent.EditingPhoticProgram.Items.Last();
            }
            catch (Exception e)
            {
                State.Error = e;
            }
        }
        protected override bool CanAddItem()
        {
            // Adding needs valid values, a non-zero duration and a selected program.
            return string.IsNullOrEmpty(Error) && Duration != 0 && Parent.EditingPhoticProgram != null; 
        }

        protected override void ExecuteDeleteItem()
        {
            Parent.ExecuteDeleteSelectedPhoticProgramItem();
        }
        protected override bool CanDeleteItem()
        {
            return Parent.EditingPhoticProgramItem != null;
        }

        #endregion

        #region IDataErrorInfo Members

        /// <summary>
        /// Each query builds a new item from the current values, with 0 as its third argument, so
        /// errors always reflect the latest input.
        /// </summary>
        public string this[string columnName]
        {
            get
            {
                return new PhoticProgramItem(Frequency, Duration, 0, Intensity)[columnName];
            }
        }

        public string Error
        {
            get
            {
                return new PhoticProgramItem(Frequency, Duration, 0, Intensity).Error;
            }
        }


        #endregion
    }
}
