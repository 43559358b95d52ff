/*
 * Sets up how the desktop acquisition client reaches a main server, or runs it standalone, and
 * signs its user in. In standalone mode it makes sure a local user with a PBKDF2 password hash
 * exists, then logs in locally. Otherwise it logs in to the remote server and copies that user
 * into the local database. It then registers the local exam space on the server and stores the
 * server id, address, port, scheme and thumbprint as parameters. Last, it logs in locally with the
 * remote connection attached. In both modes, modality files for the Acquire and Routine modalities
 * are then loaded or created and saved. The client used by the login calls is created in _Load.
 */
using System;
using System.Linq;
using System.ServiceModel;
using System.Windows;
using ralvaTra.Acquire.ViewModels;
using ralvaTra.Acquire.ViewModels.PatientClientLogics;
using ralvaTra.Patient.Data;
using ralvaTra.Patient.Server;
using ralvaTra.Patient.Server.Config.ViewModels;
using ralvaTra.Patient.Server.Data;
using ralvaTra.Patient.ViewModels.Admin;
using ralvaTra.Server.Config.Wizard.ViewModels;
using ralvaTra.Signum.LittleHelper;
using Unity;
using Toolbox.Utils.UITools;
using ralvaTra.Signum.Data;
using ralvaTra.Signum.Data.Packets;
using log4net;

namespace ralvaTra.Acquire.Config.Wizard.ViewModels
{
	/// <summary>
	/// This class manages the view for the MainServerStep in the Acquire Desktop Config Wizard.
	/// </summary>
	public class MainServerStepViewModel : ServerConfigWizardViewModelBase
	{
		/// <summary>
		/// When true, no host or port is needed, but a matching password confirmation is required.
		/// </summary>
		private bool _standalone;
		private IConnection _selectedConnection;
		private string _login;
		private string _password;
		private string _confirmPassword;
		private bool _confirmPasswordVisible;
		/// <summary>
		/// Created in _Load and reused when the step is shown again. It is logged out and disposed
		/// when the application exits.
		/// </summary>
		private AcquireClientSource _patientClient;

		public override Uri ViewPath { get { return new Uri("pack://application:,,,/ralvaTra.Acquire.Controls;component/Config/Wizard/Pages/MainServerStepPage.xaml"); } }

		public bool Standalone
		{
			get { return _standalone; }
			set
			{
				_standalone = value;
				_SendPropertyChanged("Standalone");
				_SendPropertyChanged("ConfirmPasswordVisible");
				_SendPropertyChanged("ShowPasswordError");
			}
		}

		public IConnection SelectedConnection
		{
			get { return _selectedConnection; }
			set
			{
				_selectedConnection = value;
				_SendPropertyChanged("SelectedConnection");
			}
		}

		public string Login
		{
			get { return _login; }
			set
			{
				_login = value;
				_SendPropertyChanged("Login");
			}
		}

		public string Password
		{
			get { return _password; }
			set
			{
				_password = value;
				_SendPropertyChanged("Password");
			}
		}

		public string ConfirmPassword
		{
			get { return _confirmPassword; }
			set
			{
				_confirmPassword = value;
				_SendPropertyChanged("ConfirmPassword");
				_SendPropertyChanged("ShowPasswordError");
			}
		}

		/// <summary>
		/// The getter follows Standalone rather than the stored field, so the confirmation box
		/// shows only in standalone mode.
		/// </summary>
		public bool ConfirmPasswordVisible
		{
			get { return Standalone; }
			set
			{
				_confirmPasswordVisible = value;
				_SendPropertyChanged("ConfirmPasswordVisible");
			}
		}

		/// <summary>
		/// False if either field is null or empty. Otherwise it uses a case-sensitive ordinal
		/// comparison, so "Abc" and "abc" do not match.
		/// </summary>
		public bool PasswordsConfirmedMatching
		{
			get
			{
				return
					!string.IsNullOrEmpty(Password) &&
					!string.IsNullOrEmpty(ConfirmPassword) &&
					string.Equals(Password, ConfirmPassword, StringComparison.Ordinal);
			}
		}

		/// <summary>
		/// Applies only in standalone mode, where the confirmation box exists. The Standalone and
		/// ConfirmPassword setters both raise change notices for it.
		/// </summary>
		public bool ShowPasswordError
		{
			get { return Standalone && !PasswordsConfirmedMatching; }
		}

		internal IPatientData PatientData
		{
			get
			{
				return _patientClient;
			}
		}

		/// <summary>
		/// Creates an ViewModel for the MainServerStep Config Stage
		/// </summary>
		/// <param name="state"></param>
		public MainServerStepViewModel(ServerConfigWizardStateManager state) : base(state)
		{
			// An empty ConnectionV1 is set at construction so that _LoadValues, _LoadDefaults and
			// _CanNavigateNext can cast and fill it.
			SelectedConnection = new ConnectionV1
			{
				Identity = string.Empty,
				ServerCertificateThumbprint = string.Empty,
			};
		}

		protected override void _OnApplicationExit(object sender, ExitEventArgs e)
		{
			if (_patientClient != null)
			{
				_patientClient.Logout();
				_patientClient.Dispose();
				_patientClient = null;
			}
			base._OnApplicationExit(sender, e);
		}

		/// <summary>
		/// In remote mode both the host and the port text must be non-blank. Login, Password and a
		/// matching confirmation are needed in either mode.
		/// </summary>
		protected override bool _CanNavigateNext()
		{
			return base._CanNavigateNext()
				   && (Standalone
					   || (!string.IsNullOrWhiteSpace(SelectedConnection.Host)
						   && !string.IsNullOrWhiteSpace((SelectedConnection as ConnectionV1).PortString)))
				   && !string.IsNullOrWhiteSpace(Login)
				   && !string.IsNullOrWhiteSpace(Password)
				   && !ShowPasswordError;
		}

		protected override void _OnExecuteNavigateNext()
		{
			var pinViewModel = new PinViewModel();
			pinViewModel.CreateDefaultPinFile();
			using (new WaitCursor(false))
				using (var context = new PatientEntities(ConnectionStringHelper.ConnectionString))
				{
					var user = context.Users.SingleOrDefault(u => u.Login == Login);
					// True only when no local user has a PBKDF2 hash yet. Only then does
					// standalone mode create the user or give an existing one a hash; otherwise it
					// goes straight to the login.
					var noExistingPasswordUsers = context.Users.Count(u => u.Password2 != null) == 0;
					try
					{
						if (Standalone)
						{
							if (noExistingPasswordUsers)
							{
								if (user == null)
								{
									var userSetting = UserSetting.CreateDefaultUserSetting();
									context.UserSettings.AddObject(userSetting);
									// The new local user gets Login as both name and login, the
									// default role, and the default user group as its group and
									// default group.
									user = User.CreateUser(Guid.NewGuid(), Login, Login, false, Roles.DefaultRoleId, true, false, DateTime.Now, 0, false, userSetting.UserSettingId);
									user.Salt = PatientUserValidator.GeneratePBKDF2Salt();
									user.Password2 = PatientUserValidator.CalculatePBKDF2Hash(user.Salt, Password);
									user.UserGroups.Add(context.UserGroups.Single(u => u.UserGroupId == UserGroups.DefaultUserGroupId));
									user.DefaultGroupId = UserGroups.DefaultUserGroupId;
									context.Users.AddObject(user);
								}
								else if (user.Password2 == null)
								{
									user.Salt = PatientUserValidator.GeneratePBKDF2Salt();
									user.Password2 = PatientUserValidator.CalculatePBKDF2Hash(user.Salt, Password);
								}
								context.SaveChanges();
							}
							SelectedConnection.ConnectionId = ConnectionTypes.DesktopConnectionId;
							// Standalone logs in with a null connection, and the step's connection
							// id is set to the desktop connection id.
							_patientClient.Login((IConnection)null, Login, Password,true);
						}
						else
						{
							// Login remote only
							_patientClient.LoginRemoteOnly(SelectedConnection, Login, Password);

							// Copy exam space and users from remote
							if (user == null)
							{
								// The remote user is copied with the same ids. Missing role and
								// site rows are added with placeholder names so the copied user's
								// references resolve locally.
								user = _patientClient.GetLoggedInUser();
								if (context.Roles.Count(r => r.RoleId == user.RoleId) == 0)
									context.Roles.AddObject(Role.CreateRole(user.RoleId, user.Role?.RoleName ?? "Temp New Role Name", 1));

								if (context.Sites.Count(s => s.SiteId == user.SiteId) == 0)
									context.Sites.AddObject(Site.CreateSite(user.SiteId.Value, "Temp Site"));

								context.UserSettings.AddObject(UserSetting.CreateUserSetting(user.UserSettingId));
								var newUser = User.CreateUser(user.UserId, user.UserName, user.Login, user.Deleted, user.RoleId, user.Admin, user.DomainUser, user.PasswordChangeDate, user.WrongPasswordEntries, user.LockedOut, user.UserSettingId);
								newUser.SiteId = user.SiteId;
								newUser.Admin = user.Admin;
								newUser.Password2 = user.Password2;
								newUser.Salt = user.Salt;
								context.Users.AddObject(newUser);
							}

							context.SaveChanges();

							// The user is read again after saving so that both copied and existing
							// users are handled the same way. If it still has no hash, one is
							// computed from the entered password.
							user = context.Users.SingleOrDefault(u => u.Login == Login);
							if (user.Password2 == null)
							{
								user.Salt = PatientUserValidator.GeneratePBKDF2Salt();
								user.Password2 = PatientUserValidator.CalculatePBKDF2Hash(user.Salt, Password);
								user.PasswordChangeDate = DateTime.UtcNow;
							}

							context.SaveChanges();

							// Exam Space.
							var localExamSpace = context.GetLocalBedForComputer();
							if (localExamSpace != null)
							{
								localExamSpace.ConfigSyncSiteId = user.SiteId;
								// AddOrGetBedFromServer returns null on any failure, and then the
								// local bed is kept. If the server returns a different bed, the
								// local row is deleted and the server bed's id becomes the
								// recorder id.
								var examSpace = AddOrGetBedFromServer(localExamSpace) ?? localExamSpace;
								if (!examSpace.Equals(localExamSpace))
								{
									context.Beds.DeleteObject(localExamSpace);
									context.SaveChanges();
								}
								context.SetParameter(Parameters.RecorderID, examSpace.BedId.ToString());
							}

							// A missing server id becomes 0. If the id cannot be set or validated,
							// the exception thrown here is not caught, because only LoginFault is
							// handled below.
							SelectedConnection.ConnectionId = _patientClient.GetServerId().GetValueOrDefault();
							if (context.SetOrValidateMainServerId(SelectedConnection.ConnectionId) == false)
								throw new Exception("Failed to set main server id");

							context.SetParameter(Parameters.SyncServerAddress, SelectedConnection.Host);
							context.SetParameter(Parameters.SyncServerPort, SelectedConnection.Port.ToString());
							context.SetParameter(Parameters.SyncServerScheme, SelectedConnection.ConnectionScheme.ToString());

							// Ends the remote-only session, puts the remote connection on the
							// login state, then logs in locally with the same credentials.
							_patientClient.Logout();
							((AcquireLoginState)_patientClient.ClientLogics.LoginState).RemoteConnection = SelectedConnection;
							_patientClient.Login((IConnection)null, Login, Password,true);

							if (SelectedConnection.ServerCertificateThumbprint != null)
								context.SetParameter(Parameters.SyncServerCertificateThumbprint, SelectedConnection.ServerCertificateThumbprint);
							else _logger.Warn("ServerCertificateThumbprint is null");
						}
					}
					catch (FaultException<LoginFault> bam)
					{
						// A login fault shows its localized text and ends the step: no modality
						// files are written and navigation does not advance.
						_logger.Error(bam);
						MessageBox.Show(bam.Detail.LocalizedDescription);
						return;
					}
				}
			try
			{
				// Both files are marked as standalone acquisition. Any failure in this block is
				// only logged, and navigation still goes on.
				var qRaModel = new ModalityFileViewModel(State.IsAcquireConfigWizard);
				var qnaModel = new ModalityFileViewModel(State.IsAcquireConfigWizard);
				qRaModel.IsStandaloneAcquisition = true;
				qnaModel.IsStandaloneAcquisition = true;
				string qPath = string.Empty, qnaPath = string.Empty;
				using (var context = new PatientEntities(ralvaTra.Patient.Server.Data.ConnectionStringHelper.ConnectionString))
				{
					Modality acqModality = context.Modalities.First(m => m.ModalityId == Modalities.Acquire);
					qRaModel.Modality = acqModality;
					_LoadOrCreateModalityfile(qRaModel, ref qPath);
					Modality qModality = context.Modalities.First(m => m.ModalityId == Modalities.Routine);
					qnaModel.Modality = qModality;
					_LoadOrCreateModalityfile(qnaModel, ref qnaPath);
					// If no record application is set, the executable in the entry assembly's
					// folder is used: fenmerio.acquire.exe for Acquire and
					// fenmerio.acquire.pro.exe for Routine.
					if (string.IsNullOrEmpty(qRaModel.RecordApplication))
					{
						qRaModel.RecordApplication = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetEntryAssembly().Location), "fenmerio.acquire.exe");
					}
					if (string.IsNullOrEmpty(qnaModel.RecordApplication))
					{
						qnaModel.RecordApplication = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetEntryAssembly().Location), "fenmerio.acquire.pro.exe");
					}
				}
				qRaModel.Save(qPath);
				qnaModel.Save(qnaPath);
			}
			catch (Exception ex)
			{
				_logger.Error(ex);
			}
			base._OnExecuteNavigateNext();
		}

		#region overrides

		protected override void _Load()
		{
			// When the step is shown again, the existing client is reused but any earlier session
			// is logged out first.
			if (_patientClient == null)
				_patientClient = new AcquireClientSource(Environment.UserName);
			else if (_patientClient.IsLoggedIn())
				_patientClient.Logout();

			base._Load();
		}
		protected override void _LoadValues()
		{
			using (var context = new PatientEntities(ConnectionStringHelper.ConnectionString))
			{
				var address = context.GetParameter(Parameters.SyncServerAddress);
				var portString = context.GetParameter(Parameters.SyncServerPort);

				// A missing or unreadable scheme falls back to HTTPS.
				if (!Enum.TryParse(context.GetParameter(Parameters.SyncServerScheme), out Scheme scheme))
					scheme = Scheme.Https;

				var connection = SelectedConnection as ConnectionV1;

				connection.Host
					= address;

				// A missing stored port falls back by scheme: 23150 for HTTP and 443 otherwise.
				if (scheme == Scheme.Http)
					connection.PortString
						= portString ?? 23150.ToString();
				else
					connection.PortString
						= portString ?? 443.ToString();

				connection.ConnectionScheme = 
					scheme;
				connection.SetPortOnConnectionScheme 
					= true;
			}
		}

		protected override void _LoadDefaults()
		{
			Standalone
				= false;
			SelectedConnection.Port = 23150;
		}

		#endregion

		private void _LoadOrCreateModalityfile(ModalityFileViewModel model, ref string filePath)
		{
			// The file name depends on the modality and the connection chosen in this step,
			// reached through the state. The state must therefore be a
			// DesktopConfigWizardStateManager.
			filePath = model.Modality.ClientModalityXmlFileName(((DesktopConfigWizardStateManager)State).MainServerStepViewModel.SelectedConnection);

			// An existing template that loads is used as it is. Otherwise an empty file is created
			// and loaded. If creating it fails, the error goes to the global error handler and
			// filePath keeps the computed name.
			if (ModalityXmlFileHelper.TemplateExists(filePath) && model.LoadFile(filePath))
				return;
			try
			{
				var createTool = new ModalityXmlFileHelper(State.IsAcquireConfigWizard);
				filePath = createTool.CreateEmptyFile(filePath, model.Modality, true);
				model.LoadFile(filePath);
			}
			catch
			{
				ErrorHandler.Current.Error = new Exception(_LoadString("XMLFileWriteBodyError"));
			}
		}

		public Bed AddOrGetBedFromServer(Bed localExamSpace)
		{
			try
			{
				if (localExamSpace == null)
					return null;

				var allExamSpaces = _patientClient.GetBeds();
				// Matches by bed id first, then by computer name. Duplicate ids make
				// SingleOrDefault throw, which ends in the catch and returns null.
				var bed = allExamSpaces.SingleOrDefault(b => b.BedId == localExamSpace.BedId)
								?? allExamSpaces.FirstOrDefault(b => b.ComputerName == localExamSpace.ComputerName);

				if (bed == null)
				{
					// If the name is already used by a server bed, a unique one is made before
					// insertion. The inserted local bed is then returned as the match.
					var newExamSpaceName = NamingHelper.CreateUniqueName(localExamSpace.BedName, allExamSpaces.Select(es => es.BedName), 0);
					if (newExamSpaceName != localExamSpace.BedName)
						localExamSpace.BedName = newExamSpaceName;
					_patientClient.InsertBed(localExamSpace);
					return localExamSpace;
				}
				return bed;
			}
			catch (Exception ex)
			{
				// Any failure returns null here; the caller then keeps the local bed.
				_logger.Error("Failed updating Exam Space", ex);
				return null;
			}
		}

		private static ILog _logger = LogManager.GetLogger(typeof(MainServerStepViewModel));
	}
}
