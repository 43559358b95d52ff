using System;

using Toolbox.Utils;
using Toolbox.Utils.Interfaces;

using ralvaTra.Patient.Client.Logics;
using ralvaTra.Patient.Data;
using ralvaTra.Patient.Extensions;
using ralvaTra.Patient.ViewModels;

namespace ralvaTra.Patient.Client.Controls.ViewModels
{
	#region Patient Client State Enumeration

	/// <summary>
	/// Enumerates the possible patient client states.
	/// </summary>
	public enum PatientClientState
	{
		/// <summary>
		/// The patient client state during startup.
		/// </summary>
		StartingUp,

		/// <summary>
		/// The patient client state when the user has logged out.
		/// </summary>
		Disconnected,

		/// <summary>
		/// The patient client state while the client is in connection
		/// with the host.
		/// </summary>
		Connected,

		/// <summary>
		/// The patient client state during a task.
		/// </summary>
		TaskRunning,

		/// <summary>
		/// The patient client state while shutting down.
		/// </summary>
		ShuttingDown
	}

	#endregion Patient Client State Enumeration

	/// <summary>
	/// Implements the patient client (PC) login state manager.
	/// </summary>
	public class PatientClientStateManager : PatientStateManager
	{
		#region PatientClientStateManager Public Properties

		/// <summary>
		/// Plain property with no change notification. Readers such as ToolTipImagePath must be
		/// refreshed by other means.
		/// </summary>
		public PatientClientState CurrentState { get; set; }

		#endregion Properties

        public ClientLogics ClientLogics
        {
            // The cast relies on the constructor having assigned a PatientClientSource.
            get { return ((PatientClientSource)_PatientClient).ClientLogics; }
        }

		#region PatientClientStateManager Public Methods

		public PatientClientStateManager(IPatientData source) : base(source)
		{
            _PatientClient = new PatientClientSource(string.Format(@"{0}\{1}", System.Environment.UserDomainName, System.Environment.UserName));

			// Remains StartingUp until connecting sets Disconnected.
			CurrentState = PatientClientState.StartingUp;

			// Make sure that we can be found when someone
			// request the Errorhandler interface.
			ServiceContainer.Current.AddService<IErrorHandler>(this);
		}

		#endregion PatientClientStateManager Public Methods

		#region PatientClientStateManager Protected Methods

		/// <summary>
		/// Login and logout switch between Disconnected and Connected. A cancelled shutdown also
		/// forces Connected.
		/// </summary>
		protected override void _LoginViewModelLoggedOut(object sender, EventArgs e)
		{
			CurrentState = PatientClientState.Disconnected;
		}

		protected override void _LoginViewModelLoggedIn(object sender, EventArgs e)
		{
			CurrentState = PatientClientState.Connected;
		}

		protected override bool _ConnectToPatientClient(int? timeoutSecs = default(int?))
		{
			// Set the internal classes on the PC to use the
			// Client as data source.
			(_PatientData as IPatientDataProxy).DataSource = _PatientClient;
			// The data source is switched to the client before the login service and subscriptions
			// use it.
			LoginViewModel.SetLoginService(_PatientClient);

			// Subscribe ourselves to changes on the host.
			_SubscribeToChanges();
			// Set after subscribing, and stays Disconnected until the user logs in. Connecting
			// always reports success.
			CurrentState = PatientClientState.Disconnected;

			return true;
		}

		protected override void _SubscribeToChanges()
		{
			ClientLogics.SubscribeClient(this);	
		}

		protected override void _NotifyImportProcessCompleted(TaskInfo[] tasks)
		{

		}

		public override void RefreshStaticData(RefreshHint hint)
		{
		}
		#endregion PatientClientStateManager Protected Methods
	}
}
