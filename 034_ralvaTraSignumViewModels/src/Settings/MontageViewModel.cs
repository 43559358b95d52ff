/*
 * Keeps a settings-editor list of montages and a selected montage in step with the reader state,
 * the patient state and the config cache. The list is a filtered view of montage config items, and
 * its current item drives the SelectedMontage setter. That setter swaps the "as recorded" entry
 * for the montage actually in effect, refreshes trace labels, raises change notifications and
 * hands the montage to the user-group association view model. Add, duplicate and delete change the
 * Montages collection on the dispatcher, then rebuild the view and move its cursor. A one-shot 500
 * ms timer then calls SendKickMe on the group view model, and Dispose unhooks the state and
 * patient handlers added in the constructor.
 */
using ralvaTra.Signum.Data;
using ralvaTra.Signum.ViewModels.Logics;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System;
using Toolbox.Utils;
using Toolbox.Utils.UITools;
using System.ComponentModel;
using System.Text;
using Toolbox.Utils.Interfaces;
using System.Timers;
using System.Windows.Data;
using ralvaTra.Patient.ViewModels;
using ralvaTra.Patient.Extensions;
using ralvaTra.Patient.Data;

namespace ralvaTra.Signum.ViewModels.Settings
{
    public class MontageViewModel : LabelViewModelBase
	{
        private bool _isAutoAdvanceEnabled;

        /// <summary>
        /// Backing field for SelectedMontageTraces; it is reset to null whenever a montage is added
        /// or a montage selection is finished.
        /// </summary>
        private MontageTrace[] _selectedMontageTraces;

        public MontageTracesViewModel MontageTracesViewModel { get; private set; }
        public UserGroupsAssociationsViewModel UserGroupsAssociationsViewModel { get; private set; }

        /// <summary>
        /// Handlers are hooked before the child view models exist, and the initial selection is set
        /// before MontagesListViewSource is built, which the setter allows because it never touches
        /// the view source.
        /// </summary>
        public MontageViewModel( SignumStateManager state, ralvaTra.Patient.ViewModels.PatientStateManager patientState, MontageGroupViewModel groupVm ) : base( state, patientState, groupVm )
		{
			State.PerspectiveChanged += _StatePerspectiveChanged;
			State.ConfigLoaded += _ConfigLoaded;

			State.ExamOpened += _ExamOpened;
			State.ExamClosed += _ExamClosed;

			if( _PatientState != null )
			{
				_PatientState.Ready += _OnPatientReady;
			}

			MontageTracesViewModel = new MontageTracesViewModel( state, this );
            // The association view model asks this class whether a group may be added or removed
            // and calls _PreRemoveUserGroupFromMontage before a removal, so that hook can veto by
            // throwing.
            UserGroupsAssociationsViewModel = new UserGroupsAssociationsViewModel( patientState, _CanAddUserGroupToMontage, _CanRemoveUserGroupFromMontage, null, _PreRemoveUserGroupFromMontage );

            // Defaults to review, but it only matters when a perspective exists; with no
            // perspective nothing is selected here and the SelectedMontage getter falls back to
            // the first montage later.
            bool reviewMontages = true;
            if( state.Perspective != null )
            {
                reviewMontages = state.Perspective.PerspectiveTypeId == PerspectiveTypes.Review;
            }

            // Only the perspective's Montage is checked for null, yet a non-review perspective
            // selects its AcquireMontage instead.
            if( state.Perspective != null && state.Perspective.Montage != null )
            {
                if( reviewMontages )
                {
                    SelectedMontage = state.Perspective.Montage;
                }
                else
                {
                    SelectedMontage = state.Perspective.AcquireMontage;
                }
            }

            // The view source is created on the dispatcher with this class's filter and
            // current-changed handlers, and name edits made through its items are copied back to
            // the montages by _OnMontageConfigItemPropertyChanged.
            _DispatcherInvoke( () =>
                {
                    MontagesListViewSource = new ConfigCollectionViewSource
                        (
                            "Index+Name",
                            _MontagesViewSource_Filter,
                            _MontagesViewSource_CurrentChanged,
                            null,
                            null,
                            false,
                            false
                        );

                    ( MontagesListViewSource.Source as ConfigItemsObservableCollection ).ConfigItemPropertyChanged += _OnMontageConfigItemPropertyChanged;
                }
            );
		}

        /// <summary>
        /// Vetoes removing a group from the selected montage while any editable perspective both
        /// permits that group and uses this montage, throwing an InvalidOperationException that
        /// lists those perspective names one per line. Literal backslash-n sequences in the
        /// resource string are turned into real line breaks before formatting.
        /// </summary>
        void _PreRemoveUserGroupFromMontage( UserGroup selectedUserGroup )
        {
            IEnumerable<Perspective> referencingPerspectives =
                                    State.ConfigCache.PerspectivesEditable.Where( p => p.PermittedUserGroupIds.Contains( selectedUserGroup.UserGroupId ) && p.Montage.MontageId == SelectedMontage.MontageId );

            StringBuilder buff = new StringBuilder();
            foreach( Perspective p in referencingPerspectives )
            {
                buff.AppendLine( p.Name );
            }

            if( referencingPerspectives.Count() > 0 )
            {
                throw new InvalidOperationException( String.Format( _LoadString( "UnableToRemoveUserGroupDueToPerspectiveString" ).Replace( @"\n", Environment.NewLine ), buff.ToString().TrimEnd( '\n' ) ) );
            }
        }

        /// <summary>
        /// A group can be added only to a selected montage that is not "as recorded", and only if
        /// the group selected in the association view model is not already on it.
        /// </summary>
        bool _CanAddUserGroupToMontage()
        {
            return SelectedMontage != null &&
                   SelectedMontage.MontageId != Montage.AsRecordedMontageId &&
                   UserGroupsAssociationsViewModel.SelectedUserGroup != null &&
                   !SelectedMontage.UserGroups.Contains( UserGroupsAssociationsViewModel.SelectedUserGroup );
        }

        /// <summary>
        /// Mirror of _CanAddUserGroupToMontage: the selected group must already be on the selected,
        /// non-"as recorded" montage.
        /// </summary>
        bool _CanRemoveUserGroupFromMontage()
        {
            return SelectedMontage != null &&
                   SelectedMontage.MontageId != Montage.AsRecordedMontageId &&
                   UserGroupsAssociationsViewModel.SelectedUserGroup != null &&
                   SelectedMontage.UserGroups.Contains( UserGroupsAssociationsViewModel.SelectedUserGroup );
        }

        /// <summary>
        /// The traces child is told first, so it finishes its own closing work before the base
        /// class runs.
        /// </summary>
        public override void OnSettingsEditorClosing()
        {
            MontageTracesViewModel.OnSettingsEditorClosing();

            base.OnSettingsEditorClosing();
        }

		/// <summary>
		/// The filter rejects every item while no user is logged in, so once the patient state is
		/// ready the view is rebuilt and the cursor reset to the first visible montage.
		/// </summary>
		private void _OnPatientReady()
		{
            _DispatcherInvoke
            (
                () =>
                    {
                        MontagesListViewSource.UpdateFrom( Montages, false, true, false );
                        MontagesListViewSource.View.MoveCurrentToFirst();
                    }
            );
		}

		/// <summary>
		/// The filter shows "as recorded" only while the state is open, so the view is rebuilt; the
		/// current item is kept if it survived and otherwise the first item is taken.
		/// </summary>
		private void _ExamOpened()
		{
            _DispatcherInvoke( () =>
                {
                    MontagesListViewSource.UpdateFrom( Montages, false, true, false );
                    if( MontagesListViewSource.GetCurrentItem() == null )
                        MontagesListViewSource.View.MoveCurrentToFirst();
                }
            );
		}

		/// <summary>
		/// Same rebuild as on opening, which here hides "as recorded" again and moves off it when
		/// it was current.
		/// </summary>
		private void _ExamClosed()
		{
            _DispatcherInvoke(
                () =>
                {
                    MontagesListViewSource.UpdateFrom( Montages, false, true, false );
                    if( MontagesListViewSource.GetCurrentItem() == null )
                        MontagesListViewSource.View.MoveCurrentToFirst();
                }
            );
		}

		/// <summary>
		/// Reacts only when the AllChannelControl flag is among the changed properties, and only if
		/// the perspective supplies a value.
		/// </summary>
		private void _StatePerspectiveChanged( object sender, PerspectiveUpdatedEventArgs e )
		{
			if( e.Changed.HasFlag( PerspectiveChangedProperties.AllChannelControl ) )
			{
				var allChannelControl = State?.Perspective?.AllChannelControl;
				if( allChannelControl != null )
				{
                    _SetACCForAllMontages( allChannelControl );
				}
			}
		}

        /// <summary>
        /// Pushes the same all-channel control to every montage in the collection, selected or not.
        /// </summary>
        void _SetACCForAllMontages( AllChannelControl allChannelControl )
        {
            foreach( var m in Montages )
            {
                m.SetACC( allChannelControl );
            }
        }

		/// <summary>
		/// Cache status changes are followed only after a config load, and the view is rebuilt from
		/// the loaded montages.
		/// </summary>
		private void _ConfigLoaded()
		{
			State.ConfigCache.ConfigCacheStatusChanged += _ConfigCacheStatusChanged;
            _DispatcherInvoke( () => MontagesListViewSource.UpdateFrom( Montages, false, false, true ) );
		}

		/// <summary>
		/// Used by ExecuteAddItem to give a new montage the label system of the perspective being
		/// edited.
		/// </summary>
		private Perspective _CurrentPerspective
		{
			get
			{
				// prefer editable, fallback to state.
				Perspective p = State.ConfigCache.PerspectivesEditable
									.FirstOrDefault( p2 => p2.PerspectiveId == State.Perspective.PerspectiveId );
				if( p == null )
				{
					p = State.Perspective;
				}
				return p;
			}
		}

		/// <summary>
		/// When cache changes are applied, the montages are rebuilt, so the selection is kept by id
		/// rather than by instance. If the remembered id is gone, FirstOrDefault yields null and
		/// the setter falls back to the first montage. Exceptions thrown directly here are logged
		/// instead of escaping the event.
		/// </summary>
		private void _ConfigCacheStatusChanged( object sender, ConfigCacheEventArgs e )
		{
			try
			{
				if( e.Applied )
				{
					_DispatcherInvoke( () =>
						{
							if( State.ReviewDisplay != null )
							{
                                _SetACCForAllMontages( State.ReviewDisplay.GetAllChannelControl() );
							}

							Guid currentMontageId = Guid.Empty;
							if( SelectedMontage != null )
							{
								currentMontageId = SelectedMontage.MontageId;
							}

                            MontagesListViewSource.UpdateFrom( Montages, false, false, true );

							if( currentMontageId != Guid.Empty )
							{
								SelectedMontage = ( from m in Montages
													where m.MontageId == currentMontageId
													select m ).FirstOrDefault();
							}

							// Clears the trace selection so that no trace from before the reload
							// stays selected.
							SelectedMontageTrace = null;
						}
					);
				}
			}
			catch( Exception ex )
			{
				_Logger.Error( "_ConfigCacheStatusChanged event handler error.", ex );
			}
		}

		/// <summary>
		/// Needs a selected montage, whose DisplayId the new one copies. The name counts the
		/// editable montages, so with 12 of them it becomes "NewMontage_12". The new montage also
		/// gets the current perspective's label system, the review display's all-channel control
		/// and the logged-in user's default group. Moving the cursor to its id selects it through
		/// _MontagesViewSource_CurrentChanged.
		/// </summary>
		protected override void ExecuteAddItem()
		{
			_DispatcherInvoke( () =>
				{
					Montage m = new Montage( "NewMontage_" + State.ConfigCache.MontagesEditable.Count().ToString(), Guid.NewGuid(), SelectedMontage.DisplayId, null, 0, new Guid[] { } );
					m.LabelSystemId = _CurrentPerspective?.LabelSystemId;

					if( State.ReviewDisplay != null )
					{
						m.SetACC( State.ReviewDisplay.GetAllChannelControl() );
					}

					User currentUser = _PatientState.LoginViewModel.LoggedInUser;
					m.UserGroups.Add( currentUser.DefaultGroup );

					Montages.Add( m );

					SelectedMontageTrace = null;
					SelectedMontageTraces = null;

					MontagesListViewSource.UpdateFrom( Montages, false, false, true );
					MontagesListViewSource.MoveCurrentTo( m.MontageId );

                    base.ExecuteAddItem();
				}
			);
		}

		/// <summary>
		/// Predefined montages can never be deleted, and nothing can be deleted before the config
		/// cache exists.
		/// </summary>
		protected override bool CanDeleteItem()
		{
			if( State == null || State.ConfigCache == null )
			{
				return false;
			}

			return SelectedMontage != null && !ralvaTra.Signum.Data.Montages.IsPredefined( SelectedMontage.MontageId );
		}

		/// <summary>
		/// The montage is captured first because moving the cursor fires
		/// _MontagesViewSource_CurrentChanged, which changes SelectedMontage to the neighbouring
		/// item before the removal.
		/// </summary>
		protected override void ExecuteDeleteItem()
		{
			_DispatcherInvoke( () =>
				{
					Montage montage = SelectedMontage;

					// move to montage below to-be deleted one:
					MontagesListViewSource.MoveCurrentToNextOrPrev( false );
					Montages.Remove( montage );
					MontagesListViewSource.UpdateFrom( Montages, false, false, true );
				}
			);
		}


		/// <summary>
		/// Guards deletion: if any editable perspective uses the selected montage, an error listing
		/// those perspectives is shown and nothing is deleted. Without a message box service the
		/// delete is still refused, just silently.
		/// </summary>
		protected override void _ExecuteDeleteItem()
		{
			List<Perspective> usedByPerspectives = State.ConfigCache.PerspectivesEditable
											.Where( p => p?.MontageId == SelectedMontage?.MontageId )
											.ToList();
			if( usedByPerspectives.Count > 0 )
			{
                IMessageBoxService messageBoxService = ServiceContainer.Current.GetService<IMessageBoxService>();
                if( messageBoxService != null )
                {
                    string message = _LoadString( "MontageIsUsedByPerspectivesString" );
                    string list = UITools.GetQuotedList( usedByPerspectives.Select( p => p.Name ).ToArray() );
                    string formattedMessage = String.Format( message, SelectedMontage.Name, list );

                    messageBoxService.ShowErrorMessage( _LoadString( "ErrorString" ), formattedMessage );
                }
				return;
			}

			base._ExecuteDeleteItem();
		}

		/// <summary>
		/// Any selected montage, predefined ones included, may be duplicated.
		/// </summary>
		protected override bool CanDuplicateItem()
		{
			return SelectedMontage != null;
		}

		/// <summary>
		/// The copy is renamed against all existing names through NamingHelper and given the
		/// editable user groups before being added and made current.
		/// </summary>
		protected override void ExecuteDuplicateItem()
		{
			_DispatcherInvoke( () =>
				{
					Montage m = SelectedMontage.Duplicate() as Montage;

                    var names = Montages.Select( _l => _l.Name );
                    m.Name = NamingHelper.CreateUniqueName( m.Name, names, 32 );
                    m.PopulateUserGroups( UserGroupsAssociationsViewModel.UserGroups );
					Montages.Add( m );

					// refresh ListView for new montage to show up.
					MontagesListViewSource.UpdateFrom( Montages, false, false, true );
					// move cursor to new montage
					MontagesListViewSource.MoveCurrentTo( m.MontageId );
				}
			);
		}

		/// <summary>
		/// Raises a change notification on every assignment, even when the value is unchanged.
		/// </summary>
		public bool IsAutoAdvanceEnabled
		{
			get
			{
				return _isAutoAdvanceEnabled;
			}

			set
			{
				_isAutoAdvanceEnabled = value;
				_SendPropertyChanged( "IsAutoAdvanceEnabled" );
			}
		}

		#region IConfigListViewModel implementation
		public ConfigCollectionViewSource MontagesListViewSource { get; private set; }
		#endregion IConfigListViewModel implementation

		/// <summary>
		/// Maps the view's current config item to the montage with the same id; with no current
		/// item the setter receives null and falls back to the first montage.
		/// </summary>
		private void _MontagesViewSource_CurrentChanged( object sender, EventArgs e )
		{
			ConfigItem current = MontagesListViewSource.GetCurrentItem();
			Montage montage = Montages?.FirstOrDefault( m => m.MontageId == current?.Id );
			this.SelectedMontage = montage;
		}

		/// <summary>
		/// The checks run in order: a non-ConfigItem, an overview montage and the input montage are
		/// rejected. "As recorded" passes only while the state is open. Nothing passes without a
		/// logged-in user, and any remaining item must match a montage that permits that user. For
		/// example, "as recorded" with an open state and a permitted user is accepted, while with
		/// the state closed it is rejected before the user check.
		/// </summary>
		void _MontagesViewSource_Filter( object sender, FilterEventArgs e )
		{
			ConfigItem item = e.Item as ConfigItem;
			if( item == null )
			{
				e.Accepted = false;
				return;
			}

			e.Accepted = item.TypeId != ContextTypes.MontageTypeId.OverviewMontage;

			if( e.Accepted && item.Id == Montage.InputMontageId )
			{
				e.Accepted = false;
			}

			if( e.Accepted && item.Id == Montage.AsRecordedMontageId )
			{
				if( !( State?.IsOpen ?? false ) )
				{
					e.Accepted = false;
				}
			}

			if( _PatientState?.LoginViewModel?.LoggedInUser == null )
			{
				e.Accepted = false;
				return;
			}

			if( e.Accepted )
			{
				Montage mon = Montages.FirstOrDefault( x => x.MontageId == item.Id );
				if( mon == null || !mon.IsUserAllowed( _PatientState.LoginViewModel.LoggedInUser ) )
				{
					e.Accepted = false;
					return;
				}
			}
		}

		/// <summary>
		/// Only Name edits are copied back, and items without a matching montage are ignored.
		/// </summary>
		void _OnMontageConfigItemPropertyChanged( object sender, PropertyChangedEventArgs e )
		{
			ConfigItem montageItem = sender as ConfigItem;
			if( montageItem == null || e.PropertyName != "Name" )
			{
				return;
			}

			Montage m = Montages.FirstOrDefault( x => x.MontageId == montageItem.Id );
			if( m != null )
			{
				m.Name = montageItem.Name;
			}
		}
		/// <summary>
		/// Raises a change notification on every assignment, like IsAutoAdvanceEnabled.
		/// </summary>
		public MontageTrace[] SelectedMontageTraces
		{
			get
			{
				return _selectedMontageTraces;
			}

			set
			{
				_selectedMontageTraces = value;
				_SendPropertyChanged( "SelectedMontageTraces" );
			}
		}

        /// <summary>
        /// Nothing selected or the "as recorded" entry both count as read-only.
        /// </summary>
        public bool IsMontageReadOnly
        {
            get
            {
                return SelectedMontage == null || SelectedMontage.MontageId == Montage.AsRecordedMontageId;
            }
        }

        private Montage _selectedMontage;
		/// <summary>
		/// Reading this selects the first montage lazily when nothing is selected yet, so a getter
		/// call can change state.
		/// </summary>
		public Montage SelectedMontage
		{
			get
			{
				if( _selectedMontage == null && Montages != null )
				{
					_selectedMontage = Montages.FirstOrDefault();
				}
				return _selectedMontage;
			}

			// Assigning the current instance, or assigning before a config cache exists, does
			// nothing. Null is replaced by the first montage, and on an empty collection First
			// throws, which the InvalidOperationException handler rethrows.
			set
			{
				try
				{
					if( State == null || State.ConfigCache == null || value == _selectedMontage )
					{
						return;
					}

					// Do this to prevent out of memory error from going back and forth between this and reader.
					// When switching from montage x to montage y quickly, _FinishSettingSelectedMontage() can mess things up so just reevaluate each time.
					if( value == null )
					{
						if( Montages != null )
						{
							_selectedMontage = Montages.First();
						}
						else
						{
							_selectedMontage = null;
						}
					}
					else
					{
						_selectedMontage = value;
					}

					// For "as recorded", a changed notification goes out first and the field is
					// then replaced by the montage actually in effect. If no review display exists
					// that montage stays null, so the finishing step and the user-group update are
					// skipped. Choosing any other montage drops the cached one, so the next "as
					// recorded" selection rebuilds it.
					if( _selectedMontage != null )
					{
						if( _selectedMontage.MontageId == Montage.AsRecordedMontageId )
						{
							if( _realAsRecordedMontage == null )
							{
								_UpdateRealAsRecordedMontage();
							}

							// Signal UI that montage has changed:
							_SendPropertyChanged( "SelectedMontage" );

							// for the purpose of this Montage vm, "as recorded" montage is equal to "real" as recorded montage:
							_selectedMontage = _realAsRecordedMontage;
						}
						else
						{
							_realAsRecordedMontage = null;
						}

						_FinishSettingSelectedMontage();
					}
					else
					{
						// With no montage at all, the label set is cleared instead.
						_SetMontageLabels( null );
					}

                    // The association view model edits the groups of the montage finally held in
                    // the field, which is the in-effect montage when "as recorded" was chosen.
                    if( _selectedMontage != null )
                    {
                        // populate editable user groups
                        _selectedMontage.PopulateUserGroups( UserGroupsAssociationsViewModel.UserGroups );
                        UserGroupsAssociationsViewModel.Item = _selectedMontage;
                    }
                }
                catch( InvalidOperationException ex )
                {
                    // Only InvalidOperationExceptions mentioning DeferRefresh are swallowed; other
                    // ones are rethrown, and every other exception type is stored on State.Error
                    // rather than thrown.
                    if( !ex.Message.ToLower().Contains( "deferrefresh" ) )
                    {
                        // Deserialization thread unhandled exception: System.InvalidOperationException: DeferRefresh is not allowed during an AddNew or EditItem transaction.
                        throw;
                    }
                }
                catch( Exception ex )
                {
                    State.Error = ex;
                }
            }
		}

		/// <summary>
		/// Public entry for the finishing step, so callers can reapply labels and notifications
		/// without reassigning the selection.
		/// </summary>
		public void FinishSettingSelectedMontage()
		{
			_FinishSettingSelectedMontage();
		}

		/// <summary>
		/// Non-null while a kick is pending, so repeated selections within 500 ms start no second
		/// timer.
		/// </summary>
		Timer _kickTimer;

		/// <summary>
		/// Every trace gets a snapshot array of all labels, or an empty array when there are none.
		/// The trace selection is then cleared, the UI is notified and the montage's own labels are
		/// set. Finally the delayed kick is armed.
		/// </summary>
		private void _FinishSettingSelectedMontage()
		{
			if( _selectedMontage == null )
			{
				return;
			}

			foreach( MontageTrace mt in _selectedMontage.Traces )
			{
				// Montages should not know (nor care) about the actual filter , they simply know what labels are "in there", otherwise serialization become very problematic (or cumbersome at least)
				mt.ActiveLabels = ( AllLabels != null ) ? AllLabels.ToArray() : new Label[] { }; // this is done when loading and saving the montage for the first time
			}

			SelectedMontageTrace = null;
			SelectedMontageTraces = null;

			// Signal UI that montage has changed:
			_SendPropertyChanged( "SelectedMontage" );
			_SendPropertyChanged( "IsMontageReadOnly" );

			_SendPropertyChanged( "MontageTraces" );

            // Labels come from FENVEZA-series active and reference inputs. A label used as both
            // appears only once.
            _SetMontageLabels
            (
                _selectedMontage.Traces.Where( t => t.Active != null && t.Active.SeriesDescriptionId == SeriesDescriptions.FENVEZA ).Select( t => t.Active ).Union
                (
                    _selectedMontage.Traces.Where( t => t.Reference != null && t.Reference.SeriesDescriptionId == SeriesDescriptions.FENVEZA ).Select( t => t.Reference )
                ).Distinct()
            );

			// AutoReset is false, so the timer fires once, 500 ms after the first finish that
			// found no pending timer.
			if( _kickTimer == null )
			{
				// The montage view model relies on the reader for filtering.
				_kickTimer = new Timer( 500 );
				_kickTimer.Elapsed += _OnKickMe;
				_kickTimer.AutoReset = false;
				_kickTimer.Enabled = true;
			}
		}

		/// <summary>
		/// Runs on a timer thread. It dispatches SendKickMe to the UI, logging any error, then
		/// disposes the timer and clears the field so the next selection can arm a new one.
		/// </summary>
		void _OnKickMe( object sender, ElapsedEventArgs e )
		{
			try
			{
				_DispatcherInvoke( () =>
					{
						try
						{
							_groupVm?.SendKickMe();
						}
						catch( Exception exc )
						{
							_Logger.Error( exc );
						}
					}
				);

				_kickTimer.Stop();
				_kickTimer.Dispose();
				_kickTimer = null;

			}
			catch( Exception exc )
			{
				_Logger.Error( exc );
			}
		}

		private Montage _realAsRecordedMontage = null;
		/// <summary>
		/// Does nothing without a review display and info manager. In "as recorded" mode it takes
		/// the montage info at the current page start; otherwise it asks the as-recorded montage
		/// for the one at that page and display. The result is a Clone&lt;Montage&gt; that takes
		/// its user groups from the single "as recorded" entry in Montages.
		/// </summary>
		private void _UpdateRealAsRecordedMontage()
		{
			if( State.ReviewDisplay == null || State.ReviewDisplay.InfoManager == null )
			{
				return;
			}

			// Get actual montage from "As Recorded".
			if( State.ReviewDisplay.InfoManager.InAsRecorded )
			{
				_realAsRecordedMontage = ( State.ReviewDisplay.InfoManager.GetInfo( InfoTypes.MontageInfo, State.PagerManager.PageStart ) as Montage ).Clone<Montage>();
			}
			else
			{
				_realAsRecordedMontage = ( State.ReviewDisplay.InfoManager.AsRecordedMontage.GetMontage( State.PagerManager.PageStart, State.ReviewDisplay.DisplayInfo.DisplayId, true ) ).Clone<Montage>();
			}

			_realAsRecordedMontage.UserGroups = Montages.Single( m => m.MontageId == Montage.AsRecordedMontageId ).UserGroups;
		}

		/// <summary>
		/// Goes through the SelectedMontage getter, so reading it may trigger the lazy
		/// first-montage selection.
		/// </summary>
		public ObservableCollection<MontageTrace> MontageTraces
		{
			get
			{
				if( SelectedMontage == null )
				{
					return null;
				}

				return SelectedMontage.Traces;
			}
		}

		private MontageTrace _selectedMontageTrace = null;
		/// <summary>
		/// Calls SubscribeToChange on each newly selected trace; re-selecting the same trace
		/// returns early without subscribing again.
		/// </summary>
		public MontageTrace SelectedMontageTrace
		{
			get
			{
				return _selectedMontageTrace;
			}

			set
			{
				if( value == _selectedMontageTrace )
				{
					return;
				}

				_selectedMontageTrace = value;

				if( _selectedMontageTrace != null )
				{
					_selectedMontageTrace.SubscribeToChange();
				}

				_SendPropertyChanged( "SelectedMontageTrace" );
			}

		}

		/// <summary>
		/// For a reader state with an info manager, a review perspective selects the montage in
		/// effect at the page start, refreshing the in-effect "as recorded" montage, and any other
		/// perspective selects its acquire montage. Single throws unless exactly one montage has
		/// that id. The list cursor then follows the selection. Without an info manager the
		/// selection is only re-finished, when some trace has no active input.
		/// </summary>
		public void SelectCurrentMontage()
		{
			if( State is ReaderStateManager reader && reader.ReviewDisplay.InfoManager != null )
			{
				Guid? monId;
				if( reader.Perspective.PerspectiveTypeId == PerspectiveTypes.Review )
				{
					Montage currentMontage = reader.ReviewDisplay.InfoManager.GetInfo( InfoTypes.MontageInfo, reader.PagerManager.PageStart ) as Montage;

					if( currentMontage?.MontageId == Montage.AsRecordedMontageId )
					{
						_UpdateRealAsRecordedMontage();
					}

					this.SelectedMontage = Montages.Single( m => m.MontageId == currentMontage.MontageId );
				}
				else
				{
					Montage currentMontage = reader.Perspective.AcquireMontage;
					this.SelectedMontage = Montages.Single( m => m.MontageId == currentMontage.MontageId );
				}

				monId = SelectedMontage?.MontageId;

				MontagesListViewSource.MoveCurrentTo( monId, true );
			}
			else
			{
				// No InfoManager so apply...
				if( _selectedMontage?.Traces?.Any( t => t.Active == null ) == true )
				{
					_FinishSettingSelectedMontage();
				}
			}
		}

        /// <summary>
        /// Unhooks the handlers added in the constructor, disposes the base, then disposes and
        /// clears both child view models; after this the child properties are null.
        /// </summary>
        public override void Dispose()
        {
            if( State != null )
            {
                State.PerspectiveChanged -= _StatePerspectiveChanged;
                State.ConfigLoaded -= _ConfigLoaded;

                State.ExamOpened -= _ExamOpened;
                State.ExamClosed -= _ExamClosed;
            }

            if( _PatientState != null )
            {
                _PatientState.Ready -= _OnPatientReady;
            }

            base.Dispose();

            MontageTracesViewModel.Dispose();
            MontageTracesViewModel = null;

            UserGroupsAssociationsViewModel.Dispose();
            UserGroupsAssociationsViewModel = null;
        }
	}
}
