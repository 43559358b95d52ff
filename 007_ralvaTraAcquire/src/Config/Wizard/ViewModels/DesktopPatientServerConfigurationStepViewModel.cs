/*
 * Sets up the desktop version of the patient server configuration step, which only deals with
 * folders. The user can go on once a workarea path is entered. Going on tells the activation step
 * to skip its view, then creates the workarea and archive directories. Both paths start as
 * c:\workarea and c:\archive, and the video and services port loaders do nothing.
 */
using System;
using ralvaTra.Patient.Data;
using ralvaTra.Server.Config.Wizard.ViewModels;

namespace ralvaTra.Acquire.Config.Wizard.ViewModels
{
	public class DesktopPatientServerConfigurationStepViewModel : PatientServerConfigurationStepViewModel
	{
		public override Uri ViewPath { get { return new Uri("pack://application:,,,/ralvaTra.Acquire.Controls;component/Config/Wizard/Pages/DesktopPatientServerConfigurationStepPage.xaml"); } }

		public override string ServicesPort
		{
			get { throw new NotImplementedException(); }
			set { throw new NotImplementedException(); }
		}

		public override string VideoServerPort
		{
			get { throw new NotImplementedException(); }
			set { throw new NotImplementedException(); }
		}

		public DesktopPatientServerConfigurationStepViewModel(Server.Config.Wizard.ViewModels.ServerConfigWizardStateManager state)
			: base(state)
		{ }

		protected override bool _OnCanNavigateNext()
		{
			return !string.IsNullOrWhiteSpace(WorkareaPath);
		}

		protected override void _OnNavigateNext()
		{
			// The cast fails if the state's activation step is not an ActivateStepViewModelBase.
			// That failure and any other are logged, and directory setup still runs.
			try
			{
				((ActivateStepViewModelBase)State.ActivateStepViewModel).SkipActivationViewOnNext();
			}
			catch (Exception ex)
			{
				_Logger.Error("Unable to execute the ActivateStep", ex);
			}

			_SetupDirectories();
		}

		protected override void _SetupDirectories()
		{
			_SetupWorkareaDirectories();
			_SetupArchiveDirectories();
		}

		protected override void _LoadDefaultVideoSettings(PatientEntities context)
		{ }

		protected override void _LoadDefaultServicesPort()
		{ }

		protected override void _LoadDefaults()
		{
			WorkareaPath = @"c:\workarea";
			ArchivePath = @"c:\archive";
		}
	}
}
