/*
 * Routes the base item actions to the EditPhoticProgramsViewModel parent. Adding is always enabled
 * and asks the parent for a new program. Deleting removes the parent's editing program from its
 * list, and duplicating asks the parent to copy it.
 */
using Toolbox.Utils;

namespace ralvaTra.Signum.ViewModels.Settings
{
	public class PhoticProgramActionsViewModel : ItemActionsViewModelBase
	{
		private EditPhoticProgramsViewModel _parent;
		public EditPhoticProgramsViewModel Parent
		{
			get { return _parent; }
			set
			{
			        _parent = value;
				_SendPropertyChanged("Parent");
			}
		}

		public PhoticProgramActionsViewModel(SignumStateManager state, EditPhoticProgramsViewModel parent)
			: base(state)
		{
			Parent = parent;
		}

		protected override bool CanAddItem()
		{
			return true;
		}

		protected override void ExecuteAddItem()
		{
			Parent.ExecuteNewPhoticProgram();
		}

		protected override bool CanDeleteItem()
		{
			// Duplicate reuses this check, so both stay disabled until the parent has a program
			// being edited.
			return Parent.EditingPhoticProgram != null;
		}

		protected override void ExecuteDeleteItem()
		{
			Parent.PhoticPrograms.Remove(Parent.EditingPhoticProgram);
		}

		protected override bool CanDuplicateItem()
		{
			return CanDeleteItem();
		}

		protected override void ExecuteDuplicateItem()
		{
			Parent.DuplicatePhoticProgram();
		}
	}
}
