using System;
using ralvaTra.Localization;
using ralvaTra.Server.Config.Wizard.ViewModels;

namespace ralvaTra.Acquire.Config.Wizard.ViewModels
{
	/// <summary>
	/// Provides the info text for the final page of an acquire applicationinstallation,
	/// as well as the logic for opening the online order page.
	/// </summary>
	public class DesktopFinalStepViewModel : FinalStepViewModel
	{
		/// <summary>
		/// Constructor 
		/// </summary>
		/// <param name="state">State for the configwizard</param>
		public DesktopFinalStepViewModel(ServerConfigWizardStateManager state)
			: base(state)
		{ }
		/// <summary>
		/// The order page address is read from the OnlineOrderPage app setting; a missing key or
		/// failed launch is shown to the user instead of being thrown.
		/// </summary>
		protected override void ExecuteOpenOrderPage()
		{
			try
			{
				var appSettings = new System.Configuration.AppSettingsReader();
				System.Diagnostics.Process.Start(
					(string)appSettings.GetValue("OnlineOrderPage", typeof(string)));
			}
			catch (Exception ex)
			{
				_DisplayErrorMessage(Strings.ErrorString, ex.Message);
			}
		}

		/// <summary>
		/// Provides the text displayed as info on the final screen
		/// </summary>
		protected override void _SetInfo()
		{
			FinalStepInfo = _LoadString("DesktopFinalStepInfoString");
		}

		/// <summary>
		/// The recorder service is started with a 20000 timeout before leaving the wizard; a
		/// failure is swallowed so the wizard still finishes.
		/// </summary>
		protected override void _OnExecuteNavigateNext()
		{
			try
			{
				WindowsServiceHelper.StartService("Fenmerio.Recorder.Server", 20000, true);
			}
			catch { }
			base._OnExecuteNavigateNext();
		}
	}
}
