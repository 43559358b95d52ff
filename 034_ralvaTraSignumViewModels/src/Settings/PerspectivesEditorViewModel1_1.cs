/*
 * Adds user-group handling to the perspectives editor. The selected perspective is shared with a
 * UserGroupsAssociationsViewModel, whose add and remove actions are gated by this class's
 * predicates. On servers at version 1.1 or later, the montage list is narrowed to montages that
 * share a permitted group with the selected perspective. New and duplicated perspectives are
 * filled from the state's config cache and from the association model's groups.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using ralvaTra.Patient.Data;
using ralvaTra.Patient.ViewModels;
using ralvaTra.Signum.Data;

namespace ralvaTra.Signum.ViewModels.Settings
{
	public class PerspectivesEditorViewModel1_1 : PerspectivesEditorViewModel
	{
		public override Perspective SelectedPerspective
		{
			get { return base.SelectedPerspective; }
			set
			{
				base.SelectedPerspective = value;
				// Each selection change retargets the association model, so its add and remove
				// checks below run against the perspective now selected.
				UserGroupsAssociationsViewModel.Item = value;
			}
		}

		public override IEnumerable<Montage> AvailableMontages
		{
			get
			{
				// Filtering needs all three conditions; without a login, an older server or a
				// selected perspective, every montage from the base is returned.
				if (_PatientState.LoginViewModel.IsLoggedIn
					&& _PatientState.ServerVersion >= new Version(1, 1)
					&& SelectedPerspective != null)
				{
					// A montage is kept when its permitted group ids and the perspective's share
					// at least one id; for example, groups {1,2} against {2,5} keep it, and {1}
					// against {5} drops it.
					return base.AvailableMontages.Where(m => m.PermittedUserGroupIds.Intersect(SelectedPerspective.PermittedUserGroupIds).Count() > 0);
				}
				else
				{
					return base.AvailableMontages;
				}
			}
		}

		public UserGroupsAssociationsViewModel UserGroupsAssociationsViewModel { get; private set; }

		public PerspectivesEditorViewModel1_1(SignumStateManager state, PatientStateManager patientState)
			: base(state, patientState)
		{
			// The two predicates are passed as callbacks and the last two arguments are null.
			UserGroupsAssociationsViewModel = new UserGroupsAssociationsViewModel(patientState, _CanAddUserGroupToPerspective, _CanRemoveUserGroupFromPerspective, null, null);
		}

		private bool _CanAddUserGroupToPerspective()
		{
			// The reader perspective can never gain groups; adding needs a selected group that the
			// perspective does not yet hold, so add and remove are never both enabled for the same
			// selection.
			return SelectedPerspective != null
				&& SelectedPerspective.PerspectiveId != Perspective.ReaderPerspectiveId
				&& UserGroupsAssociationsViewModel.SelectedUserGroup != null
				&& !SelectedPerspective.UserGroups.Contains(UserGroupsAssociationsViewModel.SelectedUserGroup);
		}

		private bool _CanRemoveUserGroupFromPerspective()
		{
			return SelectedPerspective != null
				&& SelectedPerspective.PerspectiveId != Perspective.ReaderPerspectiveId
							&& UserGroupsAssociationsViewModel.SelectedUserGroup != null
							&& SelectedPerspective.UserGroups.Contains(UserGroupsAssociationsViewModel.SelectedUserGroup);
		}

		protected override Perspective _CreateNewPerspective()
		{
			var perspective = base._CreateNewPerspective();
			perspective.Populate(State.ConfigCache);
			// A new perspective gets its own collection copied from every group the association
			// model lists; a duplicate below keeps the collection from the base copy and only gets
			// PopulateUserGroups.
			perspective.UserGroups = new ObservableCollection<UserGroup>(UserGroupsAssociationsViewModel.UserGroups);
			perspective.PopulateUserGroups(UserGroupsAssociationsViewModel.UserGroups);
			return perspective;
		}

		protected override Perspective _CreateDuplicatePerspective(Perspective original)
		{
			var duplicate = base._CreateDuplicatePerspective(original);
			duplicate.Populate(State.ConfigCache);
			duplicate.PopulateUserGroups(UserGroupsAssociationsViewModel.UserGroups);
			return duplicate;
		}
	}
}
