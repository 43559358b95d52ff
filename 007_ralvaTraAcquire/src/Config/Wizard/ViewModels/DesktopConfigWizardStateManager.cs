using System;
using System.Collections.Generic;
using ralvaTra.Patient.Server.Config.ViewModels;
using ralvaTra.Patient.Server.Logics.License;
using ralvaTra.Server.Config.Wizard.ViewModels;
using Toolbox.Utils;

namespace ralvaTra.Acquire.Config.Wizard.ViewModels
{
	/// <summary>
	/// Responsible for Acquire Desktop ConfigWizard statemanagement.
	/// </summary>
	public class DesktopConfigWizardStateManager : ServerConfigWizardStateManager
	{
		/// <summary>
		/// Null until Activated is first read; afterwards the cached result is returned and
		/// activation is not retried for the life of this instance.
		/// </summary>
		private bool? _activated;

		/// <summary>
		/// Constructor. Marks the wizard as an Acquire config wizard.
		/// </summary>
		public DesktopConfigWizardStateManager() : base()
		{
			IsAcquireConfigWizard = true;
		}

		#region overrides
		/// <summary>
		/// Test Activation before value is used.
		/// </summary>
		public override bool Activated
		{
			get
			{
				// Only the first read contacts the licence service, so later reads cannot change
				// the answer even if activation succeeds elsewhere.
				if (!_activated.HasValue)
				{
					using (var licenseWrapper = new LicensePurchaserWrapper())
					{
						try
						{
							var result = licenseWrapper.ActivateDesktop2(Tools.GetThisProcessVersion());

							// Activation counts as successful only when a non-empty key comes
							// back.
							if (string.IsNullOrEmpty(result.ActivationKey))
								_activated = false;
							else
								_activated = true;
						}
						catch (Exception e)
						{
							// Any failure, including an unreachable licence service, is cached as
							// not activated rather than thrown to the caller.
							_activated = false;
							_Logger.Error((object)e);
						}
					}
				}
				return _activated.Value;
			}
		}

		/// <summary>
		/// SelectNotchFrequencyViewModel used for setting frequency choice.
		/// </summary>
		public SelectNotchFrequencyStepViewModel SelectNotchFrequencyViewModel
		{
			get;
			private set;
		}

		/// <summary>
		/// MainServerViewModel used for setting up connection to main signum server.
		/// </summary>
		public MainServerStepViewModel MainServerStepViewModel
		{
			get;
			private set;
		}

		/// <summary>
		/// SelectImportBehaviorViewModel used for setting up sync record transfer.
		/// </summary>
		public SelectImportBehaviorStepViewModel SelectImportBehaviorStepViewModel
		{
			get;
			private set;
		}

		/// <summary>
		/// Creates all the viewmodels.
		/// </summary>
		protected override void _CreateViewModels()
		{
			StartPageViewModel = new DesktopStartPageViewModel(this);
			CertificateStepViewModel = new CertificateStepViewModel(this);
			SqlServerUpgradeStepViewModel = new SqlServerUpgradeStepViewModel(this);
			// Both properties refer to the same instance, so base code reaching either one sees
			// the upgrade step.
			SqlServerStepViewModel = SqlServerUpgradeStepViewModel;
			PatientServerConfigurationStepViewModel = new DesktopPatientServerConfigurationStepViewModel(this);
			MainServerStepViewModel = new MainServerStepViewModel(this);
			SelectNotchFrequencyViewModel = new SelectNotchFrequencyStepViewModel(this);
			// Created but not placed in the step list; other steps reach it through
			// State.ActivateStepViewModel.
			ActivateStepViewModel = new DesktopActivateStepViewModel(this);
			FinalStepViewModel = new DesktopFinalStepViewModel(this);
		}

		/// <summary>
		/// Defines the list of steps.
		/// </summary>
		protected override void _SetSteps()
		{
			// The order of this list is the page order; the main server step comes after the
			// folder and notch frequency steps.
			_steps = new List<ServerConfigWizardViewModelBase>
			{
				StartPageViewModel,
				CertificateStepViewModel,
				SqlServerUpgradeStepViewModel,
				PatientServerConfigurationStepViewModel,
				SelectNotchFrequencyViewModel,
				MainServerStepViewModel,
				FinalStepViewModel
			};
		}

		protected override ralvaTra.Patient.Server.Config.ViewModels.AdministratorViewModel _CreateAdminViewModel()
		{
			return new ralvaTra.Patient.Server.Config.ViewModels.AdministratorViewModel(false, true);
		}
		#endregion
	}
}
